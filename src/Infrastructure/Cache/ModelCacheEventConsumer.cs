using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.DiscountOrder.Infrastructure.Cache
{
    /// <summary>
    /// Model cache event consumer (used for caching of presentation layer models)
    /// </summary>
    public class ModelCacheEventConsumer
    {
        /// <summary>
        /// Key pattern to clear cache 
        /// </summary>
        public const string DiscountOrder_Pattern_PrefixCacheKey = "MelveVo.DiscountOrder.";

        /// <summary>
        /// Gets a key for discount order product caching
        /// </summary>
        public static CacheKey DiscountOrder_Product_CacheKey => new CacheKey("MelveVo.DiscountOrder.product-{0}", DiscountOrder_Pattern_PrefixCacheKey);

        /// <summary>
        /// Gets a key for discount order category caching
        /// </summary>
        public static CacheKey DiscountOrder_Category_CacheKey => new CacheKey("MelveVo.DiscountOrder.category-{0}", DiscountOrder_Pattern_PrefixCacheKey);
    }
}
