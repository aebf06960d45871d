/*
 * Checks the discount the host reports on a guest's cart, using only the host's HTTP endpoints.
 * Each test lists products or categories through the plugin's admin forms and saves a
 * configuration with HostFixture.Configure. It then builds a fresh guest cart and reads subTotal
 * and discount from its JSON. The class shares one host and database, so every test creates its
 * own products and saves its settings before reading a cart.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MelveVo.Plugin.Misc.DiscountOrder.Tests
{
    public class CartTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture _host;

        public CartTests(HostFixture host) => _host = host;

        /// <summary>
        /// Lists a product for one store through the plugin's admin insert form, at store 0 unless
        /// told otherwise. The response is not checked, so a failed insert shows up only as a
        /// missing discount later.
        /// </summary>
        private Task ListProduct(int productId, int storeId = 0) =>
            HostFixture.PostForm(_host.Admin, "/Admin/DiscountOrderAdmin/ProductInsert", new Dictionary<string, string> { ["ProductId"] = productId.ToString(), ["StoreId"] = storeId.ToString() });

        /// <summary>
        /// Creates a new category through the host API and lists that category, not its products,
        /// at store 0. The test below shows that a product in such a category is discounted without
        /// a listing of its own.
        /// </summary>
        private async Task<int> ListedCategory()
        {
            var categoryId = (await HostFixture.PostJson(_host.Admin, "/api/categories", new { name = "Listed" })).GetProperty("id").GetInt32();
            await HostFixture.PostForm(_host.Admin, "/Admin/DiscountOrderAdmin/CategoryInsert", new Dictionary<string, string> { ["CategoryId"] = categoryId.ToString(), ["StoreId"] = "0" });
            return categoryId;
        }

        private static decimal Discount(JsonElement cart) => cart.GetProperty("discount").GetDecimal();

        [Fact]
        public async Task CartGetsThePluginsDiscount()
        {
            var productId = await _host.AddProduct("Boot", 100);
            await ListProduct(productId);
            await _host.Configure(new Dictionary<string, string>());

            // An empty Configure saves the defaults: ForEachXXXProduct, ProductNumber 2 and 50
            // percent. Two units at 100 give a subtotal of 200 and a discount of 50, which is half
            // of one unit, leaving 150.
            var cart = await _host.Cart(0, (productId, 2, null));

            Assert.Equal(200m, cart.GetProperty("subTotal").GetDecimal());
            Assert.Equal(50m, Discount(cart));
            Assert.Equal(150m, cart.GetProperty("discountedSubTotal").GetDecimal());
            Assert.Equal(new[] { "Discount Order" }, cart.GetProperty("appliedDiscounts").EnumerateArray().Select(d => d.GetString()));
        }

        /// <summary>
        /// Units sorted cheapest first are 10 10 10 30 30 40 40 40, with subtotal 30 + 120 + 60 =
        /// 210, at 50 percent and ProductNumber 3. The expected values match these units:
        /// ForEachXXXProduct takes the 3rd and 6th units (10 + 40, halved to 25), CheaperXXXProduct
        /// two 10s (10), ForOneProduct one 10 (5) and LastXXXProduct the three 40s (60).
        /// </summary>
        [Theory]
        [InlineData("ForEachXXXProduct", 25)]
        [InlineData("CheaperXXXProduct", 10)]
        [InlineData("ForOneProduct", 5)]
        [InlineData("LastXXXProduct", 60)]
        [InlineData("TheSameProduct", 25)]
        [InlineData("TheSameProductAttributes", 5)]
        public async Task EachRuleTypeDiscountsItsUnits(string discountOrderType, decimal expected)
        {
            var categoryId = await ListedCategory();
            var a = await _host.AddProduct("A", 10, categoryId);
            var b = await _host.AddProduct("B", 40, categoryId);
            var c = await _host.AddProduct("C", 30, categoryId);
            await _host.Configure(new Dictionary<string, string> { ["DiscountOrderType"] = discountOrderType, ["ProductNumber"] = "3" });

            //unit prices 10 10 10 30 30 40 40 40; B in two attribute sets
            var cart = await _host.Cart(0, (a, 3, null), (b, 2, "<a>red</a>"), (b, 1, "<a>blue</a>"), (c, 2, null));

            Assert.Equal(210m, cart.GetProperty("subTotal").GetDecimal());
            // TheSameProduct matches counting by product: A and B (both sets together) each reach
            // three units, and 10 + 40 halved is 25. TheSameProductAttributes also splits B into
            // red (2) and blue (1), leaving only A: 10 halved is 5.
            Assert.Equal(expected, Discount(cart));
        }

        [Fact]
        public async Task OnlyListedProductsAndCategoriesWithinTheLimitsAreDiscounted()
        {
            var categoryId = await ListedCategory();
            var listed = await _host.AddProduct("Listed", 20);
            var inCategory = await _host.AddProduct("In category", 100, categoryId);
            var other = await _host.AddProduct("Other", 1000);
            await ListProduct(listed);
            // ForOneProduct with ProductNumber 1 discounts one eligible unit. Sorted dearest
            // first, that is the category product at 100, giving 50; the unlisted product at 1000,
            // which would give 500, is not picked.
            await _host.Configure(new Dictionary<string, string> { ["DiscountOrderType"] = "ForOneProduct", ["ProductNumber"] = "1", ["SortProductKey"] = "PriceHighToLow" });
            Assert.Equal(50m, Discount(await _host.Cart(0, (listed, 1, null), (inCategory, 1, null), (other, 1, null))));
            Assert.Equal(10m, Discount(await _host.Cart(0, (listed, 1, null), (other, 1, null))));

            await _host.Configure(new Dictionary<string, string> { ["DiscountOrderType"] = "ForOneProduct", ["ProductNumber"] = "1", ["SortProductKey"] = "PriceLowToHigh" });
            Assert.Equal(10m, Discount(await _host.Cart(0, (listed, 1, null), (inCategory, 1, null))));

            // Each save starts again from Configure's defaults (ForEachXXXProduct, ProductNumber
            // 2) and breaks one condition for a cart of 20 + 100 = 120 in two units. The
            // conditions are: plugin off, a minimum of 120.01, three units required, a start date
            // ahead, an end date passed, or a 3rd unit that two units never reach.
            foreach (var limits in new[]
            {
                new Dictionary<string, string> { ["Enabled"] = "false" },
                new Dictionary<string, string> { ["MinimumOrderAmount"] = "120.01" },
                new Dictionary<string, string> { ["MinimumCartQuantity"] = "3" },
                new Dictionary<string, string> { ["StartDateUtc"] = "2999-01-01T00:00" },
                new Dictionary<string, string> { ["EndDateUtc"] = "2000-01-01T00:00" },
                new Dictionary<string, string> { ["ProductNumber"] = "3" }
            })
            {
                await _host.Configure(limits);
                Assert.Equal(0m, Discount(await _host.Cart(0, (listed, 1, null), (inCategory, 1, null))));
            }

            // Limits equal to the cart, 120 and 2 units, still pass, so both minimums are
            // inclusive; the second unit at 100 is halved to 50.
            await _host.Configure(new Dictionary<string, string> { ["MinimumOrderAmount"] = "120", ["MinimumCartQuantity"] = "2", ["StartDateUtc"] = "2000-01-01T00:00", ["EndDateUtc"] = "2999-01-01T00:00" });
            Assert.Equal(50m, Discount(await _host.Cart(0, (listed, 1, null), (inCategory, 1, null))));
        }

        [Fact]
        public async Task CouponCodeIsRequiredWhenSetAndFollowsTheDiscount()
        {
            var productId = await _host.AddProduct("Coupon boot", 100);
            await ListProduct(productId);
            await _host.Configure(new Dictionary<string, string> { ["CouponCode"] = "WINTER" });
            Assert.Equal(0m, Discount(await _host.Cart(0, (productId, 2, null))));

            var guest = _host.Client();
            await HostFixture.PostJson(guest, "/api/cart", new { productId, quantity = 2 });
            // The host's coupon endpoint refuses a wrong code but accepts the stored code in
            // lowercase. That code unlocks the usual 50 off two units at 100.
            Assert.False((await guest.PostAsJsonAsync("/api/cart/coupon", new { couponCode = "SUMMER" })).IsSuccessStatusCode);
            await HostFixture.PostJson(guest, "/api/cart/coupon", new { couponCode = "winter" });
            Assert.Equal(50m, Discount(await guest.GetFromJsonAsync<JsonElement>("/api/cart")));

            //editing the discount's coupon code in the host changes the plugin's
            var discount = (await _host.Admin.GetFromJsonAsync<JsonElement>("/api/discounts")).EnumerateArray().Single(d => d.GetProperty("name").GetString() == "Discount Order");
            await HostFixture.PostJson(_host.Admin, $"/api/discounts/{discount.GetProperty("id")}", new { couponCode = "SPRING" });
            Assert.Contains("name=\"CouponCode\" value=\"SPRING\"", await _host.Admin.GetStringAsync("/Admin/DiscountOrderSettings/Configure"));
            Assert.Equal(0m, Discount(await guest.GetFromJsonAsync<JsonElement>("/api/cart")));
            // Saving the defaults clears the coupon code again, because later tests in this shared
            // host expect discounts without one.
            await _host.Configure(new Dictionary<string, string>());
        }

        [Fact]
        public async Task ListChangesApplyAtOnceAndPerStore()
        {
            var secondStore = (await HostFixture.PostJson(_host.Admin, "/api/stores", new { name = "Second", url = "http://second/" })).GetProperty("id").GetInt32();
            var productId = await _host.AddProduct("Store boot", 100);
            await ListProduct(productId, secondStore);
            await ListProduct(await _host.AddProduct("First store hat", 5), 1);
            await _host.Configure(new Dictionary<string, string>());

            // The product is listed only for the second store. A cart there gets half of one unit,
            // while a store 1 cart gets nothing.
            Assert.Equal(50m, Discount(await _host.Cart(secondStore, (productId, 2, null))));
            Assert.Equal(0m, Discount(await _host.Cart(1, (productId, 2, null))));

            var id = _host.Query($"SELECT Id FROM DiscountOrderProduct WHERE ProductId = {productId}").Single()[0];
            await HostFixture.PostForm(_host.Admin, "/Admin/DiscountOrderAdmin/ProductDelete", new Dictionary<string, string> { ["id"] = id.ToString() });
            // The delete takes effect on the very next cart, with no configuration save in
            // between.
            Assert.Equal(0m, Discount(await _host.Cart(secondStore, (productId, 2, null))));

            await ListProduct(productId, 1);
            Assert.Equal(50m, Discount(await _host.Cart(1, (productId, 2, null))));
        }

        [Fact]
        public async Task DebugLogIsWrittenDownloadedAndCleared()
        {
            var productId = await _host.AddProduct("Logged boot", 100);
            await ListProduct(productId);
            // Log files live in a log folder under the host's content root. Removing it first
            // means the assertions read only what this test writes.
            var logFolder = Path.Combine(_host.Factory.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath, "log");
            if (Directory.Exists(logFolder))
                Directory.Delete(logFolder, true);
            await _host.Configure(new Dictionary<string, string> { ["showDebugInfo"] = "true" });

            await _host.Cart(0, (productId, 2, null));

            var log = await _host.Admin.GetAsync("/Admin/DiscountOrderSettings/GetLogFile");
            Assert.Equal("text/plain", log.Content.Headers.ContentType.MediaType);
            Assert.Contains("GetOrderSubtotalDiscount myDiscountPrice 50", await log.Content.ReadAsStringAsync());

            await _host.Admin.GetAsync("/Admin/DiscountOrderSettings/ClearLogFile");
            await _host.Configure(new Dictionary<string, string>());
            // After clearing, with debug output off again under the default save, the endpoint
            // answers with an HTML page instead of a plain-text file.
            Assert.Equal("text/html", (await _host.Admin.GetAsync("/Admin/DiscountOrderSettings/GetLogFile")).Content.Headers.ContentType.MediaType);
        }
    }
}
