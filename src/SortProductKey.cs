namespace MelveVo.Plugin.Misc.DiscountOrder
{
    /// <summary>
    /// Represents the order of the cart's unit prices
    /// </summary>
    public enum SortProductKey
    {
        PriceLowToHigh = 0,
        PriceHighToLow = 1
    }
}
