/*
 * Keeps per-store discount entries for products and for categories, each kind in its own
 * repository, and the two halves mirror each other. Each half has a cached per-store read that
 * wraps an uncached paged query. That query keeps the given store's rows plus rows with StoreId 0
 * and sorts them by descending id. Lookup by id, insert, update and delete go straight to the
 * repository, and this class never clears the cached lists after a write.
 */
using MelveVo.Plugin.Misc.DiscountOrder.Domain;
using MelveVo.Plugin.Misc.DiscountOrder.Infrastructure.Cache;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Data;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.DiscountOrder.Services
{
    /// <summary>
    /// Every public method is virtual, so a subclass can replace any single operation and leave the
    /// rest as they are.
    /// </summary>
    public class DiscountOrderService : IDiscountOrderService
    {
        #region Ctor

        /// <summary>
        /// Source for product discount rows, used by both the cached and the paged product reads.
        /// </summary>
        private readonly IRepository<DiscountOrderProduct> _discountOrderProductRepository;
        private readonly IRepository<DiscountOrderCategory> _discountOrderCategoryRepository;
        /// <summary>
        /// Shared by both per-store reads; separate key templates keep product and category lists
        /// in separate cache entries.
        /// </summary>
        private readonly IStaticCacheManager _staticCacheManager;

        /// <summary>
        /// Stores the three dependencies as given, without null checks, so a missing one fails only
        /// when first used.
        /// </summary>
        public DiscountOrderService(IRepository<DiscountOrderProduct> discountOrderProductRepository,
                                        IRepository<DiscountOrderCategory> discountOrderCategoryRepository, 
                                        IStaticCacheManager staticCacheManager)
        {
            _discountOrderProductRepository = discountOrderProductRepository;
            _discountOrderCategoryRepository = discountOrderCategoryRepository;
            _staticCacheManager = staticCacheManager;
        }

        #endregion

        #region Product

        /// <summary>
        /// Get all discountOrderProduct
        /// </summary>
        /// <param name="storeId">Store identifier</param>
        public virtual async Task<IList<DiscountOrderProduct>> GetDiscountOrderProductsPerStoreAsync(int storeId = 0)
        {
            // The key includes storeId, so each store id, including 0, gets its own cached list;
            // store 3 and store 0 never share an entry.
            var key = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.DiscountOrder_Product_CacheKey, storeId);
            // On a cache miss the factory runs the paged query with page 0 and size int.MaxValue -
            // 1, which in effect loads every matching row; that paged result is what gets cached
            // and returned as a list.
            return await _staticCacheManager.GetAsync(key, async () => await GetAllDiscountOrderProductsAsync(storeId: storeId));
        }

        /// <summary>
        /// Get all discountOrderProduct
        /// </summary>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="storeId">Store identifier</param>
        public virtual async Task<IPagedList<DiscountOrderProduct>> GetAllDiscountOrderProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue - 1, int storeId = 0)
        {
            return await _discountOrderProductRepository.GetAllPagedAsync(query =>
            {
                // A storeId of 0 or below skips filtering and returns rows for every store; a
                // positive storeId also keeps rows with StoreId 0. For example, storeId 2 returns
                // rows with StoreId 2 and 0 but not 5.
                if (storeId > 0)
                    query = query.Where(discountOrderProducts => discountOrderProducts.StoreId == storeId || discountOrderProducts.StoreId == 0);

                // Add order by id desc
                query = query.OrderByDescending(x => x.Id);

                // The query is sorted before it is returned for paging, so the highest ids come
                // first and page boundaries stay the same between calls.
                return query;
            }, pageIndex, pageSize, false);
        }

        /// <summary>
        /// Get discountOrderProduct by identifier key
        /// </summary>
        /// <param name="discountOrderProductId">discountOrderProduct identifier key</param>
        /// <returns>discountOrderProduct</returns>
        public virtual async Task<DiscountOrderProduct> GetDiscountOrderProductByIdAsync(int discountOrderProductId)
        {
            // An id of 0 returns null without a repository call; negative ids are still passed on.
            if (discountOrderProductId == 0)
                return null;

            return await _discountOrderProductRepository.GetByIdAsync(discountOrderProductId);
        }

        /// <summary>
        /// Delete discountOrderProduct
        /// </summary>
        /// <param name="discountOrderProduct">discountOrderProduct</param>
        public virtual async Task DeleteDiscountOrderProductAsync(DiscountOrderProduct discountOrderProduct)
        {
            // Rejects null before any repository work, so nothing is deleted for a bad argument.
            if (discountOrderProduct == null)
                throw new System.ArgumentNullException(nameof(discountOrderProduct));
            // Cached per-store product lists are not refreshed here and may still hold the deleted
            // row.
            await _discountOrderProductRepository.DeleteAsync(discountOrderProduct);
        }

        /// <summary>
        /// Inserts discountOrderProduct
        /// </summary>
        /// <param name="discountOrderProduct">discountOrderProduct</param>
        public virtual async Task InsertDiscountOrderProductAsync(DiscountOrderProduct discountOrderProduct)
        {
            if (discountOrderProduct == null)
                throw new System.ArgumentNullException(nameof(discountOrderProduct));
            // The new row is not added to any cached per-store list by this call.
            await _discountOrderProductRepository.InsertAsync(discountOrderProduct);
        }

        /// <summary>
        /// Updates the discountOrderProduct
        /// </summary>
        /// <param name="discountOrderProduct">discountOrderProduct</param>
        public virtual async Task UpdateDiscountOrderProductAsync(DiscountOrderProduct discountOrderProduct)
        {
            if (discountOrderProduct == null)
                throw new System.ArgumentNullException(nameof(discountOrderProduct));
            // Changes reach cached product lists only once their cache entries are rebuilt.
            await _discountOrderProductRepository.UpdateAsync(discountOrderProduct);
        }

        #endregion

        #region Category

        /// <summary>
        /// Get all discountOrderCategory
        /// </summary>
        /// <param name="storeId">Store identifier</param>
        public virtual async Task<IList<DiscountOrderCategory>> GetDiscountOrderCategoriesPerStoreAsync(int storeId = 0)
        {
            // Uses the category key template with storeId, so category lists are cached per store,
            // separately from product lists.
            var key = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.DiscountOrder_Category_CacheKey, storeId);
            // A cache miss loads every matching category row through the paged query below, with
            // default paging.
            return await _staticCacheManager.GetAsync(key, async () => await GetAllDiscountOrderCategoriesAsync(storeId: storeId));
        }

        /// <summary>
        /// Get all discountOrderCategory
        /// </summary>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="storeId">Store identifier</param>
        public virtual async Task<IPagedList<DiscountOrderCategory>> GetAllDiscountOrderCategoriesAsync(int pageIndex = 0, int pageSize = int.MaxValue - 1, int storeId = 0)
        {
            return await _discountOrderCategoryRepository.GetAllPagedAsync(query =>
            {
                // Same rule as for products: a positive storeId returns that store's rows plus
                // store-wide rows with StoreId 0, and otherwise every row.
                if (storeId > 0)
                    query = query.Where(discountOrderCategories => discountOrderCategories.StoreId == storeId || discountOrderCategories.StoreId == 0);

                // Add order by id desc
                query = query.OrderByDescending(x => x.Id);

                // Sorted by descending id before paging, so the newest ids are on the first page.
                return query;
            }, pageIndex, pageSize, false);
        }

        /// <summary>
        /// Get discountOrderCategory by identifier key
        /// </summary>
        /// <param name="discountOrderCategoryId">discountOrderCategory identifier key</param>
        /// <returns>discountOrderCategory</returns>
        public virtual async Task<DiscountOrderCategory> GetDiscountOrderCategoryByIdAsync(int discountOrderCategoryId)
        {
            // Id 0 yields null without touching the repository.
            if (discountOrderCategoryId == 0)
                return null;

            return await _discountOrderCategoryRepository.GetByIdAsync(discountOrderCategoryId);
        }

        /// <summary>
        /// Delete discountOrderCategory
        /// </summary>
        /// <param name="discountOrderCategory">discountOrderCategory</param>
        public virtual async Task DeleteDiscountOrderCategoryAsync(DiscountOrderCategory discountOrderCategory)
        {
            if (discountOrderCategory == null)
                throw new System.ArgumentNullException(nameof(discountOrderCategory));
            // Deletes straight through the repository; cached category lists keep their old
            // contents.
            await _discountOrderCategoryRepository.DeleteAsync(discountOrderCategory);
        }

        /// <summary>
        /// Inserts discountOrderCategory
        /// </summary>
        /// <param name="discountOrderCategory">discountOrderCategory</param>
        public virtual async Task InsertDiscountOrderCategoryAsync(DiscountOrderCategory discountOrderCategory)
        {
            if (discountOrderCategory == null)
                throw new System.ArgumentNullException(nameof(discountOrderCategory));
            // Inserts directly; cached category lists for any store do not include the new row
            // yet.
            await _discountOrderCategoryRepository.InsertAsync(discountOrderCategory);
        }

        /// <summary>
        /// Updates the discountOrderCategory
        /// </summary>
        /// <param name="discountOrderCategory">discountOrderCategory</param>
        public virtual async Task UpdateDiscountOrderCategoryAsync(DiscountOrderCategory discountOrderCategory)
        {
            if (discountOrderCategory == null)
                throw new System.ArgumentNullException(nameof(discountOrderCategory));
            // Updates directly; a cached category list may still hold the old values of this row.
            await _discountOrderCategoryRepository.UpdateAsync(discountOrderCategory);
        }
        #endregion
    }
}
