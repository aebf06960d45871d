/*
 * Drives the plugin's lifecycle through the admin Install and Uninstall forms and through a
 * restart after its stored versions are lowered. It also covers serial number handling on the
 * configure page. Results are checked in the database and in the pages served.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace MelveVo.Plugin.Misc.DiscountOrder.Tests
{
    public class LifecycleTests
    {
        /// <summary>
        /// Counts the plugin's footprint, its two tables plus its settings and locale resources, so
        /// one number can be compared before uninstall, after it and after reinstall.
        /// </summary>
        private static int PluginRows(HostFixture host) =>
            host.Query("SELECT name FROM sqlite_master WHERE name IN ('DiscountOrderProduct', 'DiscountOrderCategory')").Count +
            host.Query("SELECT Name FROM Setting WHERE Name LIKE 'discountordersettings.%'").Count +
            host.Query("SELECT ResourceName FROM LocaleStringResource WHERE ResourceName LIKE '%discountorder%'").Count;

        [Fact]
        public async Task UninstallRemovesTablesSettingsAndResourcesUntilInstalledAgain()
        {
            using var host = new HostFixture();
            var form = new Dictionary<string, string> { ["systemName"] = "Misc.DiscountOrder" };
            var installed = PluginRows(host);

            await HostFixture.PostForm(host.Admin, "/Admin/Home/Uninstall", form);

            Assert.Equal(0, PluginRows(host));
            // Once the plugin is uninstalled, its configure page is gone and the admin page no
            // longer links to its product list.
            Assert.Equal(HttpStatusCode.NotFound, (await host.Admin.GetAsync("/Admin/DiscountOrderSettings/Configure")).StatusCode);
            Assert.DoesNotContain("/Admin/DiscountOrderAdmin/ProductList", await host.Admin.GetStringAsync("/Admin"));

            await HostFixture.PostForm(host.Admin, "/Admin/Home/Install", form);

            Assert.Equal(installed, PluginRows(host));
            Assert.Equal(HttpStatusCode.OK, (await host.Admin.GetAsync("/Admin/DiscountOrderSettings/Configure")).StatusCode);
        }

        [Fact]
        public void NewerPluginVersionRaisesTheSettingsVersion()
        {
            using var host = new HostFixture();
            // Both stored versions are set below the plugin's own before the restart, so start-up
            // finds an older install to update.
            host.Query("UPDATE InstalledPlugin SET Version = '1.00'");
            host.Query("UPDATE Setting SET Value = '100' WHERE Name = 'discountordersettings.version'");

            HostFixture.Restart(host.DatabasePath).Factory.Dispose();

            Assert.Equal("107", host.Setting("Version"));
            Assert.Equal("1.07", host.Query("SELECT Version FROM InstalledPlugin").Single()[0]);
        }

        [Fact]
        public async Task SavedSerialNumberIsRefusedAndTheNoticeShown()
        {
            using var host = new HostFixture();

            // The spaces around the serial number are trimmed on save. The page returned by the
            // save and the product list page both carry the not-registered notice.
            var page = await host.Configure(new Dictionary<string, string> { ["SerialNumber"] = " ABCD-1234 " });

            Assert.Equal("ABCD-1234", host.Setting("SerialNumber"));
            Assert.Contains("Not registered", page);
            Assert.Contains("The plugin is not registered for this store.", page);
            Assert.Contains("The plugin is not registered for this store.", await host.Admin.GetStringAsync("/Admin/DiscountOrderAdmin/ProductList"));
        }
    }
}
