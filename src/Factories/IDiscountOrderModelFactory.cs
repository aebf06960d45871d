/*
 * Declares the admin list preparation for the plugin's discounted products and discounted
 * categories. For each kind, one method fills a search model and the other builds the list model
 * from a search model of that same kind.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.DiscountOrder.Models;

namespace MelveVo.Plugin.Misc.DiscountOrder.Factories
{
    /// <summary>
    /// Represents the discountOrder model factory
    /// </summary>
    public interface IDiscountOrderModelFactory
    {
        Task<DiscountOrderProductSearchModel> PrepareDiscountOrderProductSearchModelAsync(DiscountOrderProductSearchModel searchModel);

        Task<DiscountOrderProductListModel> PrepareDiscountOrderProductListModelAsync(DiscountOrderProductSearchModel searchModel);

        Task<DiscountOrderCategorySearchModel> PrepareDiscountOrderCategorySearchModelAsync(DiscountOrderCategorySearchModel searchModel);

        Task<DiscountOrderCategoryListModel> PrepareDiscountOrderCategoryListModelAsync(DiscountOrderCategorySearchModel searchModel);
    }
}
