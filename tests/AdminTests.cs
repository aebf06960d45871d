/*
 * Exercises the plugin's admin pages over HTTP through a HostFixture that is shared by every test
 * in the class. Each test requests pages or posts forms with the fixture's administrator client
 * and checks the returned HTML or JSON. Several tests then read the database directly through
 * Query and Setting, so they prove what was stored, not only what was shown. The last test sends
 * the same kinds of requests with a guest client and expects 403 from every one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace MelveVo.Plugin.Misc.DiscountOrder.Tests
{
    public class AdminTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture _host;

        public AdminTests(HostFixture host) => _host = host;

        [Fact]
        public async Task MenuItemsAndConfigurationUrlOpenWorkingPages()
        {
            var home = await _host.Admin.GetStringAsync("/Admin");
            // Only anchors whose text is exactly one of the three menu titles count, so
            // Assert.Equal(3, ...) also fails if a menu item is missing or renamed.
            var links = Regex.Matches(home, "<a href=\"([^\"]+)\">(Configuration|Discounted products|Discounted categories)</a>").Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(3, links.Count);
            // The plugin's Configure link is matched by an absolute http URL rather than by the
            // menu pattern, and it is checked along with the three menu links.
            links.Add(Regex.Match(home, "href=\"(http[^\"]+)\">Configure<").Groups[1].Value);
            foreach (var link in links)
                Assert.Equal(HttpStatusCode.OK, (await _host.Admin.GetAsync(link)).StatusCode);
        }

        [Fact]
        public async Task ConfigurePageShowsStoredValues()
        {
            // The values are written straight into the Setting table for store 0 under the
            // lowercase "discountordersettings." keys, so the page must show stored values rather
            // than defaults.
            _host.Query("UPDATE Setting SET Value = 'LastXXXProduct' WHERE Name = 'discountordersettings.discountordertype' AND StoreId = 0");
            _host.Query("UPDATE Setting SET Value = 'SPRING' WHERE Name = 'discountordersettings.couponcode' AND StoreId = 0");

            var page = await _host.Admin.GetStringAsync("/Admin/DiscountOrderSettings/Configure");

            Assert.Contains("<option selected=\"selected\" value=\"LastXXXProduct\">The last N products</option>", page);
            Assert.Contains("name=\"CouponCode\" value=\"SPRING\"", page);
            Assert.Contains("<label for=\"MinimumOrderAmount\">Minimum order amount</label>", page);
            // With no store scope chosen, no per-store override checkbox may be rendered.
            Assert.DoesNotContain("Enabled_OverrideForStore", page);
        }

        [Fact]
        public async Task SaveNormalizesStoresAndKeepsTheDiscountsCoupon()
        {
            // The negative inputs test clamping on save: ProductNumber -3 is stored as 1, and
            // MinimumOrderAmount -5 and MinimumCartQuantity -1 are stored as 0, while
            // DiscountPercentage 12.5 is kept as sent.
            var page = await _host.Configure(new Dictionary<string, string>
            {
                ["ProductNumber"] = "-3", ["MinimumOrderAmount"] = "-5", ["MinimumCartQuantity"] = "-1", ["CouponCode"] = "SAVE10", ["DiscountPercentage"] = "12.5"
            });

            Assert.Contains("The plugin has been saved successfully.", page);
            Assert.Equal("1", _host.Setting("ProductNumber"));
            Assert.Equal("0", _host.Setting("MinimumOrderAmount"));
            Assert.Equal("0", _host.Setting("MinimumCartQuantity"));
            Assert.Equal("12.5", _host.Setting("DiscountPercentage"));
            // The coupon code must also reach the Discount row named 'Discount Order', not only
            // the settings.
            Assert.Equal("SAVE10", _host.Query("SELECT CouponCode FROM Discount WHERE Name = 'Discount Order'").Single()[0]);

            //per store: only the overridden value is stored for the chosen store
            var storeId = (await HostFixture.PostJson(_host.Admin, "/api/stores", new { name = "Second", url = "http://second/" })).GetProperty("id").GetInt32();
            var scoped = _host.Client("1", storeScope: storeId);
            // Only Enabled carries an override flag, so Enabled is stored for the new store.
            // ProductNumber 4 has no flag, so nothing is stored for that store and the shared
            // value stays at the 1 saved earlier in this test.
            page = await _host.Configure(new Dictionary<string, string> { ["Enabled"] = "false", ["Enabled_OverrideForStore"] = "true", ["ProductNumber"] = "4" }, scoped);
            Assert.Equal("False", _host.Setting("Enabled", storeId));
            Assert.Equal("True", _host.Setting("Enabled"));
            Assert.Null(_host.Setting("ProductNumber", storeId));
            Assert.Equal("1", _host.Setting("ProductNumber"));
            // Either attribute order around the name is accepted, because the test only needs the
            // override box to come back checked.
            Assert.Matches("type=\"checkbox\"[^>]*checked=\"checked\"[^>]*name=\"Enabled_OverrideForStore\"|name=\"Enabled_OverrideForStore\"[^>]*checked", page);
        }

        /// <summary>
        /// Page 1 with a PageSize of 100 is meant to fit every row of the grid on one page, so the
        /// later Single and DoesNotContain checks see the whole list.
        /// </summary>
        private async Task<JsonElement> List(string action) =>
            await (await HostFixture.PostForm(_host.Admin, "/Admin/DiscountOrderAdmin/" + action, new Dictionary<string, string> { ["Page"] = "1", ["PageSize"] = "100" }))
                .Content.ReadFromJsonAsync<JsonElement>();

        [Fact]
        public async Task ProductsAreAddedListedAndDeleted()
        {
            var productId = await _host.AddProduct("Listed boot", 10);
            await HostFixture.PostForm(_host.Admin, "/Admin/DiscountOrderAdmin/ProductInsert", new Dictionary<string, string> { ["ProductId"] = productId.ToString(), ["StoreId"] = "1" });

            var row = (await List("ProductList")).GetProperty("data").EnumerateArray().Single(r => r.GetProperty("productId").GetInt32() == productId);
            Assert.Equal("Listed boot", row.GetProperty("productName").GetString());
            // Store id 1 appears by its store name, and the row's own id, not the product id, is
            // what ProductDelete takes.
            Assert.Equal("Your store name", row.GetProperty("store").GetString());

            await HostFixture.PostForm(_host.Admin, "/Admin/DiscountOrderAdmin/ProductDelete", new Dictionary<string, string> { ["id"] = row.GetProperty("id").ToString() });
            Assert.DoesNotContain((await List("ProductList")).GetProperty("data").EnumerateArray(), r => r.GetProperty("productId").GetInt32() == productId);
        }

        [Fact]
        public async Task CategoriesAreAddedListedAsBreadcrumbsAndDeleted()
        {
            var parentId = (await HostFixture.PostJson(_host.Admin, "/api/categories", new { name = "Shoes" })).GetProperty("id").GetInt32();
            var childId = (await HostFixture.PostJson(_host.Admin, "/api/categories", new { name = "Boots", parentCategoryId = parentId })).GetProperty("id").GetInt32();
            // The category dropdown shows the parent path HTML-encoded as "&gt;&gt;", while the
            // JSON grid below returns the raw "Shoes >> Boots".
            Assert.Contains(">Shoes &gt;&gt; Boots</option>", await _host.Admin.GetStringAsync("/Admin/DiscountOrderAdmin/CategoryList"));

            await HostFixture.PostForm(_host.Admin, "/Admin/DiscountOrderAdmin/CategoryInsert", new Dictionary<string, string> { ["CategoryId"] = childId.ToString(), ["StoreId"] = "0" });

            var row = (await List("CategoryList")).GetProperty("data").EnumerateArray().Single(r => r.GetProperty("categoryId").GetInt32() == childId);
            Assert.Equal("Shoes >> Boots", row.GetProperty("category").GetString());
            // StoreId "0", posted on insert, is shown in the grid as "All stores".
            Assert.Equal("All stores", row.GetProperty("store").GetString());

            await HostFixture.PostForm(_host.Admin, "/Admin/DiscountOrderAdmin/CategoryDelete", new Dictionary<string, string> { ["id"] = row.GetProperty("id").ToString() });
            Assert.DoesNotContain((await List("CategoryList")).GetProperty("data").EnumerateArray(), r => r.GetProperty("categoryId").GetInt32() == childId);
        }

        [Fact]
        public async Task PopupSavesThePickedProductsForAStore()
        {
            var productId = await _host.AddProduct("Picked hat", 5);
            Assert.Contains($"value=\"{productId}\" /> Picked hat", await _host.Admin.GetStringAsync("/Admin/DiscountOrderAdmin/ProductAddPopup"));

            // The save field is sent with an empty value, because the form-value check in the
            // stub's FormValueRequiredAttribute looks only at which keys are present.
            var response = await _host.Admin.PostAsync("/Admin/DiscountOrderAdmin/ProductAddPopup",
                new FormUrlEncodedContent(new[] { KeyValuePair.Create("SelectedProductIds", productId.ToString()), KeyValuePair.Create("storeId", "1"), KeyValuePair.Create("save", "") }));

            Assert.Contains("window.opener.loadGrid", await response.Content.ReadAsStringAsync());
            // The store is compared as the long 1L because Query returns this integer column as
            // Int64. The row proves the picked product was saved for store 1.
            Assert.Equal(1L, _host.Query($"SELECT StoreId FROM DiscountOrderProduct WHERE ProductId = {productId}").Single()[0]);
        }

        [Fact]
        public async Task CustomersWhoAreNotAdministratorsAreRefused()
        {
            // Client() with no arguments acts as a customer who may not use the admin area.
            var guest = _host.Client();
            foreach (var url in new[] { "/Admin", "/Admin/DiscountOrderSettings/Configure", "/Admin/DiscountOrderSettings/GetLogFile", "/Admin/DiscountOrderSettings/ClearLogFile",
                "/Admin/DiscountOrderAdmin/ProductList", "/Admin/DiscountOrderAdmin/CategoryList", "/Admin/DiscountOrderAdmin/ProductAddPopup" })
                Assert.Equal(HttpStatusCode.Forbidden, (await guest.GetAsync(url)).StatusCode);
            // Each post carries save and ProductId=1, so actions that are selected by a form value
            // are still reached and refused rather than going unmatched.
            foreach (var action in new[] { "DiscountOrderSettings/Configure", "DiscountOrderAdmin/ProductList", "DiscountOrderAdmin/ProductInsert", "DiscountOrderAdmin/ProductDelete",
                "DiscountOrderAdmin/CategoryList", "DiscountOrderAdmin/CategoryInsert", "DiscountOrderAdmin/CategoryDelete", "DiscountOrderAdmin/ProductAddPopup" })
                Assert.Equal(HttpStatusCode.Forbidden, (await HostFixture.PostForm(guest, "/Admin/" + action, new Dictionary<string, string> { ["save"] = "", ["ProductId"] = "1" })).StatusCode);
            // No DiscountOrderProduct row for product 1 in store 0 may exist, which shows that the
            // refused ProductInsert and ProductAddPopup posts saved nothing.
            Assert.Empty(_host.Query("SELECT * FROM DiscountOrderProduct WHERE ProductId = 1 AND StoreId = 0"));
        }
    }
}
