namespace MelveVo.Plugin.Misc.DiscountOrder
{
    /// <summary>
    /// Represents a rule of the order discount
    /// </summary>
    public enum DiscountOrderType
    {
        /// <summary>
        /// Every Nth product of the sorted list
        /// </summary>
        ForEachXXXProduct = 0,

        /// <summary>
        /// The cheapest product for each N products
        /// </summary>
        CheaperXXXProduct = 1,

        /// <summary>
        /// Only the Nth product of the sorted list
        /// </summary>
        ForOneProduct = 2,

        /// <summary>
        /// The last N products of the sorted list
        /// </summary>
        LastXXXProduct = 3,

        /// <summary>
        /// Every Nth piece of the same product
        /// </summary>
        TheSameProduct = 4,

        /// <summary>
        /// Every Nth piece of the same product with the same attributes
        /// </summary>
        TheSameProductAttributes = 5,

        /// <summary>
        /// A discounted product added from the product picker
        /// </summary>
        Category = 6
    }
}
