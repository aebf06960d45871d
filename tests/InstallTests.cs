/*
 * Checks that the first start of the host creates the plugin's two tables, default settings and
 * locale resources, and that a second start on the same file leaves them as they are.
 */
using System.Linq;
using Xunit;

namespace MelveVo.Plugin.Misc.DiscountOrder.Tests
{
    public class InstallTests
    {
        [Fact]
        public void StartInstallsTablesSettingsAndResourcesOnce()
        {
            using var host = new HostFixture();

            var columns = host.Query("SELECT name FROM pragma_table_info('DiscountOrderProduct')").Select(r => r[0]).ToList();
            Assert.Equal(new object[] { "Id", "DiscountOrderTypeId", "ProductId", "StoreId" }, columns);
            columns = host.Query("SELECT name FROM pragma_table_info('DiscountOrderCategory')").Select(r => r[0]).ToList();
            Assert.Equal(new object[] { "Id", "DiscountOrderTypeId", "CategoryId", "StoreId" }, columns);
            Assert.Equal("ForEachXXXProduct", host.Setting("DiscountOrderType"));
            Assert.Equal("2", host.Setting("ProductNumber"));
            Assert.Equal("107", host.Setting("Version"));
            Assert.Equal("Every Nth product", host.Query("SELECT ResourceValue FROM LocaleStringResource WHERE ResourceName = 'enums.melvevo.plugin.misc.discountorder.discountordertype.foreachxxxproduct'").Single()[0]);

            //a second start finds it installed
            host.Query("UPDATE Setting SET Value = '5' WHERE Name = 'discountordersettings.productnumber'");
            // Start-up runs again on the same file. The hand-edited 5 surviving and the single
            // InstalledPlugin row show that the install step did not run a second time.
            HostFixture.Restart(host.DatabasePath).Factory.Dispose();
            Assert.Equal("5", host.Setting("ProductNumber"));
            Assert.Single(host.Query("SELECT * FROM InstalledPlugin"));
        }
    }
}
