/*
 * Builds the admin search and list models for the discount-order product and category grids. The
 * search-model methods set grid paging, fill the store choices, and decide whether to hide the
 * store filter; the category one also fills the category choices. The list-model methods read one
 * page of discount-order records from IDiscountOrderService, using the search model's one-based
 * Page and its PageSize. They then turn each record into a grid row, adding a product name or
 * category breadcrumb and a store name. All stores and the all-stores label are loaded once per
 * call, so every row resolves against the same data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.DiscountOrder.Domain;
using MelveVo.Plugin.Misc.DiscountOrder.Models;
using MelveVo.Plugin.Misc.DiscountOrder.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.DiscountOrder.Factories
{
    /// <summary>
    /// Represents the discountOrder model factory implementation
    /// </summary>
    public class DiscountOrderModelFactory : IDiscountOrderModelFactory
    {
        #region Fields

        /// <summary>
        /// The factory keeps only these injected services and settings, so nothing is cached
        /// between calls.
        /// </summary>
        private readonly IBaseAdminModelFactory _baseAdminModelFactory;
        private readonly IDiscountOrderService _discountOrderService;
        private readonly IStoreService _storeService;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly ILocalizationService _localizationService;
        private readonly CatalogSettings _catalogSettings;

        #endregion

        #region Ctor

        public DiscountOrderModelFactory(IBaseAdminModelFactory baseAdminModelFactory,
            IDiscountOrderService discountOrderService,
            IStoreService storeService,
            IProductService productService,
            ICategoryService categoryService,
            ILocalizationService localizationService,
            CatalogSettings catalogSettings)
        {
            _baseAdminModelFactory = baseAdminModelFactory;
            _discountOrderService = discountOrderService;
            _storeService = storeService;
            _productService = productService;
            _categoryService = categoryService;
            _localizationService = localizationService;
            _catalogSettings = catalogSettings;
        }

        #endregion

        #region Methods

        #region discountOrder product

        /// <summary>
        /// Prepare discountOrder product search model
        /// </summary>
        /// <param name="searchModel">DiscountOrder product search model</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the discountOrder product search model
        /// </returns>
        public virtual async Task<DiscountOrderProductSearchModel> PrepareDiscountOrderProductSearchModelAsync(DiscountOrderProductSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            // Paging values are set on the search model here because the list method later pages
            // by searchModel.PageSize.
            searchModel.SetGridPageSize();

            //prepare available stores
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores);

            // The store filter is hidden when CatalogSettings ignores store limitations, or when
            // the available stores allow no selection.
            searchModel.HideStoresList = _catalogSettings.IgnoreStoreLimitations || searchModel.AvailableStores.SelectionIsNotPossible();

            return searchModel;
        }

        /// <summary>
        /// Prepare paged discountOrder product list model
        /// </summary>
        /// <param name="searchModel">DiscountOrder product search model</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the discountOrder product list model
        /// </returns>
        public virtual async Task<DiscountOrderProductListModel> PrepareDiscountOrderProductListModelAsync(DiscountOrderProductSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //get discountOrder products
            var discountOrderProducts = await _discountOrderService.GetAllDiscountOrderProductsAsync(pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

            //prepare list model
            var stores = await _storeService.GetAllStoresAsync();
            // Like the store list loaded just above, the label is fetched once outside the row
            // projection, so rows with StoreId 0 reuse it without another localization lookup.
            string forAllStore = await _localizationService.GetResourceAsync("Admin.Common.All");
            // PrepareToGridAsync combines the paging data of searchModel and the paged list with
            // the rows the delegate yields. Because Page is one-based, Page 1 became pageIndex 0
            // in the query above.
            var model = await new DiscountOrderProductListModel().PrepareToGridAsync(searchModel, discountOrderProducts, () =>
            {
                return discountOrderProducts.SelectAwait(async x =>
                {
                    // ToModel copies the entity's own fields, while the product name and store
                    // text are added below.
                    var discountOrderProductModel = x.ToModel<DiscountOrderProductModel>();

                    var product = await _productService.GetProductByIdAsync(x.ProductId);

                    // If no product matches ProductId, ProductName is left null and the row is
                    // still returned.
                    discountOrderProductModel.ProductName = product?.Name;

                    // StoreId 0 marks a record that applies to all stores, so the row gets the
                    // localized label and skips the store lookup.
                    if (x.StoreId == 0)
                    {
                        discountOrderProductModel.Store = forAllStore;
                        return discountOrderProductModel;
                    }

                    // This searches the in-memory store list. A nonzero StoreId with no match,
                    // such as 7 when no store has Id 7, falls through to the "Deleted" text.
                    var store = stores.FirstOrDefault(s => s.Id == x.StoreId);
                    if (store != null)
                    {
                        discountOrderProductModel.Store = store.Name;
                    }
                    else
                    {
                        discountOrderProductModel.Store = "Deleted";
                    }

                    return discountOrderProductModel;
                });

            });

            return model;
        }

        #endregion

        #region discountOrder category

        /// <summary>
        /// Prepare discountOrder category search model
        /// </summary>
        /// <param name="searchModel">DiscountOrder category search model</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the discountOrder category search model
        /// </returns>
        public virtual async Task<DiscountOrderCategorySearchModel> PrepareDiscountOrderCategorySearchModelAsync(DiscountOrderCategorySearchModel searchModel)
        {
            // The null check comes before any change to the search model.
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            searchModel.SetGridPageSize();

            //prepare available stores
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores);

            // Hiding follows the same rule as the product search model.
            searchModel.HideStoresList = _catalogSettings.IgnoreStoreLimitations || searchModel.AvailableStores.SelectionIsNotPossible();

            //prepare available categories
            var categories = await _categoryService.GetAllCategoriesAsync(showHidden: true);

            // Each category becomes one option, with its Id as the value and its breadcrumb joined
            // by ">>" as the text. The already loaded list is passed to the breadcrumb call, and
            // showHidden true also lists hidden categories.
            foreach (var category in categories)
            {
                searchModel.AvailableCategories.Add(new SelectListItem
                {
                    Value = category.Id.ToString(),
                    Text = await _categoryService.GetFormattedBreadCrumbAsync(category, categories, separator: ">>")
                });
            }

            return searchModel;
        }

        /// <summary>
        /// Prepare paged discountOrder category list model
        /// </summary>
        /// <param name="searchModel">DiscountOrder category search model</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the discountOrder category list model
        /// </returns>
        public virtual async Task<DiscountOrderCategoryListModel> PrepareDiscountOrderCategoryListModelAsync(DiscountOrderCategorySearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            //get discountOrder categories
            var discountOrderCategories = await _discountOrderService.GetAllDiscountOrderCategoriesAsync(pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

            //prepare list model
            var stores = await _storeService.GetAllStoresAsync();
            // The all-stores label here is read from a different resource key than the one used by
            // the product grid.
            string forAllStore = await _localizationService.GetResourceAsync("Admin.Configuration.Settings.StoreScope.AllStores");
            // The paging data comes from searchModel and the paged record list. The rows are built
            // by the delegate, in the same way as in the product list.
            var model = await new DiscountOrderCategoryListModel().PrepareToGridAsync(searchModel, discountOrderCategories, () =>
            {
                return discountOrderCategories.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var discountOrderCategoryModel = x.ToModel<DiscountOrderCategoryModel>();

                    //fill in additional values (not existing in the entity)
                    var category = await _categoryService.GetCategoryByIdAsync(x.CategoryId);
                    // If the category no longer exists, the Category text is left unset and only
                    // the store text is filled.
                    if (category!=null)
                    {
                        // This call gets only the category, so the breadcrumb is resolved
                        // separately for each row.
                        discountOrderCategoryModel.Category = await _categoryService.GetFormattedBreadCrumbAsync(category);
                    }
                    
                    // StoreId 0 gets the all-stores label and returns early, as in the product
                    // list.
                    if (x.StoreId == 0)
                    {
                        discountOrderCategoryModel.Store = forAllStore;
                        return discountOrderCategoryModel;
                    }

                    // The in-memory store list is searched again. An unmatched nonzero StoreId
                    // shows "Deleted".
                    var store = stores.FirstOrDefault(s => s.Id == x.StoreId);
                    if (store != null)
                    {
                        discountOrderCategoryModel.Store = store.Name;
                    }
                    else
                    {
                        discountOrderCategoryModel.Store = "Deleted";
                    }
                    
                    return discountOrderCategoryModel;
                });

            });

            return model;
        }

        #endregion
        #endregion
    }
}
