/*
 * Clears cached discount-order data whenever a DiscountOrderProduct entity changes, through
 * nopCommerce's cache event consumer base.
 */
using MelveVo.Plugin.Misc.DiscountOrder.Domain;
using MelveVo.Plugin.Misc.DiscountOrder.Infrastructure.Cache;
using Nop.Core;
using Nop.Data;
using Nop.Services.Caching;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.DiscountOrder.Services.Caching
{
    public class DiscountOrderProductEventConsumer : CacheEventConsumer<DiscountOrderProduct>
    {
        protected override async Task ClearCacheAsync(DiscountOrderProduct entity)
        {
            // Uses the same prefix as the category consumer, so a product change and a category
            // change clear the same cached entries.
            await RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountOrder_Pattern_PrefixCacheKey);
        }
    }
}
