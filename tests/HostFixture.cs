/*
 * Starts the host under WebApplicationFactory on a SQLite file of its own and hands out HTTP
 * clients that name a customer, store and scope through request headers. It also reads that file
 * directly with SQL. Tests act over HTTP and then check stored rows with Query and Setting.
 * Restart opens another host on an existing file without taking ownership of it. The assembly
 * attribute makes tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveVo.Plugin.Misc.DiscountOrder.Tests
{
    /// <summary>
    /// The stand-in host started on a SQLite file of its own, with an administrator's client
    /// </summary>
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// True only when this fixture created the file, so a fixture made by Restart leaves the
        /// shared file for its owner to delete.
        /// </summary>
        private readonly bool _ownsDatabase;

        public HostFixture() : this(null)
        {
        }

        /// <summary>
        /// Starts the host again on the SQLite file of another fixture
        /// </summary>
        public static HostFixture Restart(string databasePath) => new(databasePath);

        private HostFixture(string databasePath)
        {
            _ownsDatabase = databasePath == null;
            DatabasePath = databasePath ?? Path.Combine(Path.GetTempPath(), "discountorder-" + Guid.NewGuid().ToString("N") + ".db");
            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
                builder.UseSetting("ConnectionStrings:Nop", "Data Source=" + DatabasePath));
            // Creating this client starts the server, so the host's start-up, plugin install
            // included, runs as soon as a fixture is built; Restart relies on this.
            Admin = Client("1");
        }

        public string DatabasePath { get; }
        public WebApplicationFactory<Program> Factory { get; }
        public HttpClient Admin { get; }

        /// <summary>
        /// A client for a customer (a new guest when none is named) in a store
        /// </summary>
        public HttpClient Client(string customerId = null, int storeId = 0, int storeScope = 0)
        {
            var client = Factory.CreateClient();
            // A header is added only when a value is given, so a store or scope of 0 sends no
            // header at all.
            if (customerId != null)
                client.DefaultRequestHeaders.Add("customerId", customerId);
            if (storeId > 0)
                client.DefaultRequestHeaders.Add("storeId", storeId.ToString());
            if (storeScope > 0)
                client.DefaultRequestHeaders.Add("storeScope", storeScope.ToString());
            return client;
        }

        public List<object[]> Query(string sql)
        {
            // Pooling is off, so each call opens and fully closes the file. Statements that change
            // rows also go through here and return an empty list.
            using var connection = new SqliteConnection("Data Source=" + DatabasePath + ";Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Looks up the row under the lowercased settings key for one store and returns null when
        /// there is none.
        /// </summary>
        public string Setting(string name, int storeId = 0) =>
            Query($"SELECT Value FROM Setting WHERE Name = 'discountordersettings.{name.ToLowerInvariant()}' AND StoreId = {storeId}").FirstOrDefault()?[0] as string;

        /// <summary>
        /// Returns the response unchecked, unlike PostJson, which throws on any failure status.
        /// </summary>
        public static async Task<HttpResponseMessage> PostForm(HttpClient client, string url, IDictionary<string, string> form) =>
            await client.PostAsync(url, new FormUrlEncodedContent(form));

        public static async Task<JsonElement> PostJson(HttpClient client, string url, object body)
        {
            var response = await client.PostAsJsonAsync(url, body);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<JsonElement>();
        }

        public async Task<int> AddProduct(string name, decimal price, params int[] categoryIds) =>
            (await PostJson(Admin, "/api/products", new { name, price, categoryIds })).GetProperty("id").GetInt32();

        /// <summary>
        /// Saves the configure page with these values over a plain enabled set-up
        /// </summary>
        public async Task<string> Configure(IDictionary<string, string> values, HttpClient client = null)
        {
            // Every save starts from these values, so a field the caller leaves out returns to its
            // default rather than keeping the last saved value. For example, a call with only
            // CouponCode still saves ForEachXXXProduct, ProductNumber 2 and 50 percent.
            var form = new Dictionary<string, string>
            {
                ["Enabled"] = "true", ["DiscountOrderType"] = "ForEachXXXProduct", ["ProductNumber"] = "2", ["SortProductKey"] = "PriceLowToHigh",
                ["DiscountPercentage"] = "50", ["MinimumOrderAmount"] = "0", ["MinimumCartQuantity"] = "0", ["CouponCode"] = "", ["SerialNumber"] = "", ["save"] = ""
            };
            foreach (var (key, value) in values)
                form[key] = value;
            var response = await PostForm(client ?? Admin, "/Admin/DiscountOrderSettings/Configure", form);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The cart of a new guest with these items (product, quantity, attributes), read back
        /// </summary>
        public async Task<JsonElement> Cart(int storeId, params (int productId, int quantity, string attributesXml)[] items)
        {
            // A new guest per call keeps items from earlier carts out of this one.
            var guest = Client(storeId: storeId);
            foreach (var (productId, quantity, attributesXml) in items)
                await PostJson(guest, "/api/cart", new { productId, quantity, attributesXml });
            return await guest.GetFromJsonAsync<JsonElement>("/api/cart");
        }

        public void Dispose()
        {
            Factory.Dispose();
            // Pooled connections are cleared before the file is deleted, so none still holds it
            // open.
            SqliteConnection.ClearAllPools();
            if (_ownsDatabase)
                File.Delete(DatabasePath);
        }
    }
}
