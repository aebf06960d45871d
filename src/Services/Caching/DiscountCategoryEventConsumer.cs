using MelveVo.Plugin.Misc.DiscountOrder.Domain;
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
            await RemoveByPrefixAsync(DiscountOrderCategoryByCustomerIdsAndSumPricesDefaults.PrefixCacheKey);
        }
    }
}
