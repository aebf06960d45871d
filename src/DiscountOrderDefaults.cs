namespace MelveVo.Plugin.Misc.DiscountOrder
{
    /// <summary>
    /// Represents plugin constants
    /// </summary>
    public static class DiscountOrderDefaults
    {
        /// <summary>
        /// Prefix of the plugin's locale resources
        /// </summary>
        public const string ResourcesPrefix = "Plugins.Misc.DiscountOrder";

        public const string DiscountName = Constants.DiscountName;

        /// <summary>
        /// Folder of the plugin
        /// </summary>
        public const string DISCOUNT_ORDER_REFERENCENAME = PluginLog.SystemName;
    }
}
