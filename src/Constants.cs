namespace MelveVo.Plugin.Misc.DiscountOrder
{
    public static class Constants
    {
        /// <summary>
        /// Table of the discounted products
        /// </summary>
        public const string DiscountOrderProductTableName = "DiscountOrderProduct";

        /// <summary>
        /// Table of the discounted categories
        /// </summary>
        public const string DiscountOrderCategoryTableName = "DiscountOrderCategory";

        public const string TableProductName = DiscountOrderProductTableName;

        public const string TableCategoryName = DiscountOrderCategoryTableName;

        /// <summary>
        /// Name of the plugin's discount
        /// </summary>
        public const string DiscountName = "Discount Order";

        /// <summary>
        /// Coupon code of the plugin's discount while none is set
        /// </summary>
        public const string DiscountCouponCode = "DISCOUNTORDER";
    }
}
