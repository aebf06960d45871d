/*
 * Declares data access for the plugin's two record kinds, discounted products and discounted
 * categories. Each kind gets the same five operations: the list for a store, a paged list, one
 * record by id, delete and insert. No update is declared, so through this interface a changed
 * record can only be replaced by deleting it and inserting it again.
 */
using MelveVo.Plugin.Misc.DiscountOrder.Domain;
using Nop.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.DiscountOrder.Services
{
    public interface IDiscountOrderService
    {
        Task<IList<DiscountOrderProduct>> GetDiscountOrderProductsPerStoreAsync(int storeId = 0);

        /// <summary>
        /// When the paging arguments are left out, the call asks for page 0 with a page size of
        /// int.MaxValue - 1, which is one page as large as an int allows. The category method below
        /// uses the same defaults.
        /// </summary>
        Task<IPagedList<DiscountOrderProduct>> GetAllDiscountOrderProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue - 1, int storeId = 0);

        Task<DiscountOrderProduct> GetDiscountOrderProductByIdAsync(int discountOrderProductId);

        Task DeleteDiscountOrderProductAsync(DiscountOrderProduct discountOrderProduct);

        Task InsertDiscountOrderProductAsync(DiscountOrderProduct discountOrderProduct);

        Task<IList<DiscountOrderCategory>> GetDiscountOrderCategoriesPerStoreAsync(int storeId = 0);

        Task<IPagedList<DiscountOrderCategory>> GetAllDiscountOrderCategoriesAsync(int pageIndex = 0, int pageSize = int.MaxValue - 1, int storeId = 0);

        Task<DiscountOrderCategory> GetDiscountOrderCategoryByIdAsync(int discountOrderCategoryId);

        Task DeleteDiscountOrderCategoryAsync(DiscountOrderCategory discountOrderCategory);

        Task InsertDiscountOrderCategoryAsync(DiscountOrderCategory discountOrderCategory);
    }
}
