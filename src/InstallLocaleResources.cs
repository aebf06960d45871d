/*
 * Keeps the plugin's locale strings in one static dictionary and writes them through the
 * localization service resolved from the engine context. Install writes every entry. Update writes
 * only the keys that the service cannot resolve yet, so text edited in the admin stays. Uninstall
 * removes the dictionary's keys and then every resource under the prefix it is given. The
 * dictionary is the only state, and all three operations read it.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.DiscountOrder
{
    /// <summary>
    /// Installs, updates and removes the plugin's locale resources
    /// </summary>
    public static class InstallLocaleResources
    {
        /// <summary>
        /// Key prefix for field labels. For example, Fields + "Enabled" gives
        /// "Admin.MelveVo.Plugin.Misc.DiscountOrder.Enabled".
        /// </summary>
        private const string Fields = "Admin.MelveVo.Plugin.Misc.DiscountOrder.";
        /// <summary>
        /// Key prefix for enum texts: "Enums.", then the full name of DiscountOrderType, then a
        /// dot. It is followed by a member name, which is the key form nopCommerce's enum
        /// localization looks up. A renamed DiscountOrderType member loses its text unless its key
        /// here is renamed too.
        /// </summary>
        private const string Enums = "Enums.MelveVo.Plugin.Misc.DiscountOrder.DiscountOrderType.";

        /// <summary>
        /// The initializer sets entries through the indexer. A key written twice therefore keeps
        /// the last value silently instead of throwing. The ServiceNotOverride text holds a {0}
        /// placeholder, so it has to be formatted before it is shown.
        /// </summary>
        public static readonly IDictionary<string, string> Resources = new Dictionary<string, string>
        {
            ["Admin.DiscountOrder"] = "Order discount",
            ["Admin.DiscountOrder.Configuration"] = "Configuration",
            ["Admin.DiscountOrder.DiscountOrderDetail"] = "Discounted products",
            ["Admin.DiscountOrder.DiscountLevelDetail"] = "Discounted categories",
            [Fields + "Enabled"] = "Enabled",
            [Fields + "DiscountOrderType"] = "Discount type",
            [Fields + "ProductNumber"] = "Product number",
            [Fields + "SortProductKey"] = "Sort products by",
            [Fields + "DiscountPercentage"] = "Discount percentage",
            [Fields + "MinimumOrderAmount"] = "Minimum order amount",
            [Fields + "MinimumCartQuantity"] = "Minimum cart quantity",
            [Fields + "StartDate"] = "Start date (UTC)",
            [Fields + "EndDate"] = "End date (UTC)",
            [Fields + "CouponCode"] = "Coupon code",
            [Fields + "SerialNumber"] = "Serial number",
            [Fields + "StoreUrl"] = "Store URL",
            [Fields + "showDebugInfo"] = "Write debug log",
            [Fields + "Field.DiscountOrderProduct.Store"] = "Store",
            [Fields + "Field.DiscountOrderProduct.Product"] = "Product",
            [Fields + "Field.DiscountOrderProduct.Category"] = "Category",
            [Enums + "ForEachXXXProduct"] = "Every Nth product",
            [Enums + "CheaperXXXProduct"] = "The cheapest product of every N products",
            [Enums + "ForOneProduct"] = "Only the Nth product",
            [Enums + "LastXXXProduct"] = "The last N products",
            [Enums + "TheSameProduct"] = "Every Nth piece of the same product",
            [Enums + "TheSameProductAttributes"] = "Every Nth piece of the same product with the same attributes",
            [Enums + "Category"] = "Category",
            [DiscountOrderDefaults.ResourcesPrefix + ".AdminSide.Common.TestDataPlugin.Expired"] = "The plugin licence has expired.",
            [DiscountOrderDefaults.ResourcesPrefix + ".AdminSide.Common.TestDataPlugin.NotRegistered"] = "The plugin is not registered for this store.",
            [DiscountOrderDefaults.ResourcesPrefix + ".Error.IsExpired"] = "The plugin licence has expired.",
            [DiscountOrderDefaults.ResourcesPrefix + ".Error.NotRegisted"] = "The plugin is not registered for this store.",
            [DiscountOrderDefaults.ResourcesPrefix + ".Error.ServiceNotOverride"] = "The order total calculation service is not overridden: {0} is in use, so no order discount is granted."
        };

        /// <summary>
        /// Adds every entry, or overwrites it, so text that was edited in the admin under these
        /// keys is replaced by the defaults here.
        /// </summary>
        public static async Task InstallAsync()
        {
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
        }

        /// <summary>
        /// Adds the resources that are missing, leaving edited ones as they are
        /// </summary>
        public static async Task UpdateAsync()
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var missing = new Dictionary<string, string>();
            foreach (var resource in Resources)
            {
                // A resource key that is not found comes back as the key itself, so equality marks
                // it as missing. A stored text that happens to equal its own key is also counted
                // as missing and gets rewritten.
                if (await localizationService.GetResourceAsync(resource.Key) == resource.Key)
                    missing.Add(resource.Key, resource.Value);
            }

            // Skips the service call when every key already exists.
            if (missing.Any())
                await localizationService.AddOrUpdateLocaleResourceAsync(missing);
        }

        /// <summary>
        /// Deletes in two passes. The first removes exactly the dictionary's keys, including those
        /// outside any shared prefix such as "Admin.DiscountOrder". The second removes every
        /// resource whose key starts with resourcesPrefix, which catches keys under that prefix
        /// that the dictionary does not list.
        /// </summary>
        public static async Task UnInstallAsync(string resourcesPrefix)
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            await localizationService.DeleteLocaleResourcesAsync(Resources.Keys.ToList());
            await localizationService.DeleteLocaleResourcesAsync(resourcesPrefix);
        }
    }
}
