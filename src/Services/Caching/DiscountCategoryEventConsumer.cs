/*
 * Clears cached discount-order data whenever a DiscountOrderCategory entity changes, through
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
    public class DiscountCategoryEventConsumer : CacheEventConsumer<DiscountOrderCategory>
    {
        protected override async Task ClearCacheAsync(DiscountOrderCategory entity)
        {
            // Clearing the whole prefix rather than one key forces every cached discount-order
            // entry to be rebuilt on its next read.
            await RemoveByPrefixAsync(ModelCacheEventConsumer.DiscountOrder_Pattern_PrefixCacheKey);
        }
    }
}
