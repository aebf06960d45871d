namespace MelveVo.Plugin.Misc.DiscountOrder
{
    public static class PluginLog
    {
        /// <summary>
        /// System name of the plugin
        /// </summary>
        public const string SystemName = "Misc.DiscountOrder";
    }
}
