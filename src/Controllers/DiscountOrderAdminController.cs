/*
 * Serves the admin pages and data-grid endpoints that manage the plugin's discount-order product
 * and category lists. Each action first checks the ManageDiscounts permission. On failure, page
 * actions return the access-denied view and grid endpoints return the DataTables access-denied
 * JSON. GET actions build a search model through the plugin's model factory and render a view from
 * the plugin folder. POST list actions return the factory's list model as JSON, and the insert and
 * delete actions map or look up entities and pass them to the discount-order service. The two list
 * pages also queue an error notification when the test-data plugin reports it is expired or not
 * registered.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using MelveVo.Plugin.Misc.DiscountOrder.Domain;
using MelveVo.Plugin.Misc.DiscountOrder.Factories;
using MelveVo.Plugin.Misc.DiscountOrder.Models;
using MelveVo.Plugin.Misc.DiscountOrder.Services;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.DiscountOrder.Controllers
{
    /// <summary>
    /// Routes this controller into the Admin area for signed-in admins; each action still checks
    /// ManageDiscounts on its own.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class DiscountOrderAdminController : BasePluginController
    {
        #region Fields

        /// <summary>
        /// Used only by the add-product popup, to build the core product-picker search model.
        /// </summary>
        private readonly ICategoryModelFactory _categoryModelFactory;
        /// <summary>
        /// Builds every search and list model for the two grids, so this controller does no paging
        /// or filtering itself.
        /// </summary>
        private readonly IDiscountOrderModelFactory _discountOrderModelFactory;
        private readonly IProductService _productService;
        private readonly IPermissionService _permissionService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IDiscountOrderService _discountOrderService;

        /// <summary>
        /// Created in the constructor rather than injected; LogTestDataPluginAsync reads its
        /// IsExpired and IsRegisted flags.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;
        private readonly ZENDATRALogger _zendatraLogger;

        #endregion

        #region Ctor

        /// <summary>
        /// Everything except the last two fields comes from dependency injection.
        /// </summary>
        public DiscountOrderAdminController(
            ICategoryModelFactory categoryModelFactory,
            IDiscountOrderModelFactory discountOrderModelFactory,
            IProductService productService,
            IPermissionService permissionService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IDiscountOrderService discountOrderService
            )
        {
            _categoryModelFactory = categoryModelFactory;
            _discountOrderModelFactory = discountOrderModelFactory;
            _productService = productService;
            _permissionService = permissionService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _discountOrderService = discountOrderService;
            _testDataPlugin = new TestDataPlugin();
            _zendatraLogger = new ZENDATRALogger(false);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Builds a full virtual path so View() loads the Razor file from the plugin folder. For
        /// example, "Products" becomes ~/Plugins/ followed by the plugin reference name and
        /// /Views/Products.cshtml.
        /// </summary>
        private string GetPluginViewPath(string viewName)
        {
            return "~/Plugins/" + DiscountOrderDefaults.DISCOUNT_ORDER_REFERENCENAME + "/Views/" + viewName + ".cshtml";
        }

        /// <summary>
        /// Thin wrapper whose default of true keeps the message for the next request, so it still
        /// shows after a redirect.
        /// </summary>
        private void ErrorNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.ErrorNotification(message, persistForTheNextRequest);
        }

        /// <summary>
        /// Same wrapper for success messages, also persisting to the next request by default.
        /// </summary>
        private void SuccessNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.SuccessNotification(message, persistForTheNextRequest);
        }

        /// <summary>
        /// Expiry is checked first, so an expired plugin gets only the expired message. The
        /// not-registered message appears only when the plugin is not expired. Both texts are
        /// localized resource strings.
        /// </summary>
        private async Task LogTestDataPluginAsync()
        {
            if (_testDataPlugin.IsExpired)
            {
                string message = await _localizationService.GetResourceAsync("Plugins.Misc.DiscountOrder.AdminSide.Common.TestDataPlugin.Expired");
                ErrorNotification(message, true);
            }
            else 
                if (!_testDataPlugin.IsRegisted)
            {
                string message = await _localizationService.GetResourceAsync("Plugins.Misc.DiscountOrder.AdminSide.Common.TestDataPlugin.NotRegistered");
                ErrorNotification(message, true);
            }
        }

        #endregion

        #region Actions

        #region Products

        /// <summary>
        /// Initial page load for the product grid. The grid rows are fetched afterwards through the
        /// POST overload.
        /// </summary>
        public async Task<IActionResult> ProductList()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return AccessDeniedView();

            DiscountOrderProductSearchModel searchModel = await _discountOrderModelFactory.PrepareDiscountOrderProductSearchModelAsync(new DiscountOrderProductSearchModel());
            // Runs after the model is prepared, so any notification is queued in time for the view
            // rendered below.
            await LogTestDataPluginAsync();

            return View(GetPluginViewPath("Products"), searchModel);
        }

        /// <summary>
        /// Called by the DataTables grid; searchModel carries the paging and filter values that the
        /// factory applies.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> ProductList(DiscountOrderProductSearchModel searchModel)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return await AccessDeniedDataTablesJson();

            DiscountOrderProductListModel model = await _discountOrderModelFactory.PrepareDiscountOrderProductListModelAsync(searchModel);

            return Json(model);
        }

        [HttpPost]
        public async Task<IActionResult> ProductInsert(DiscountOrderProductModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return await AccessDeniedDataTablesJson();

            // Maps the posted grid row to the entity with the admin mapper extension before the
            // service stores it.
            DiscountOrderProduct discountOrderProduct = model.ToEntity<DiscountOrderProduct>();

            await _discountOrderService.InsertDiscountOrderProductAsync(discountOrderProduct);

            return Json(new { success = true });
        }

        /// <summary>
        /// An unknown id is silently skipped, and a NullJsonResult is returned in both cases so the
        /// grid simply reloads.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> ProductDelete(int id)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return await AccessDeniedDataTablesJson();

            DiscountOrderProduct discountOrderProduct = await _discountOrderService.GetDiscountOrderProductByIdAsync(id);

            if(discountOrderProduct != null)
                await _discountOrderService.DeleteDiscountOrderProductAsync(discountOrderProduct);

            return new NullJsonResult();
        }

        public async Task<IActionResult> ProductAddPopup()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return AccessDeniedView();

            // Reuses the core add-product-to-category search model, so the popup can search the
            // whole catalog.
            var model = await _categoryModelFactory.PrepareAddProductToCategorySearchModelAsync(new AddProductToCategorySearchModel());

            return View(GetPluginViewPath("ProductAddPopup"), model);
        }

        /// <summary>
        /// FormValueRequired("save") selects this overload only when the posted form contains a
        /// "save" field. storeId falls back to 0 when it is not posted.
        /// </summary>
        [HttpPost]
        [FormValueRequired("save")]
        public async Task<IActionResult> ProductAddPopup(AddProductToCategoryModel model, int storeId = 0)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return AccessDeniedView();

            // A null selection inserts nothing, but the popup still refreshes below.
            if (model.SelectedProductIds != null)
            {
                foreach (var id in model.SelectedProductIds)
                {
                    // Each id is confirmed to exist before a row is inserted. For example, with
                    // selected ids [5, 9] where product 9 does not exist, only one row, for
                    // product 5, is written.
                    var product = await _productService.GetProductByIdAsync(id);
                    if (product != null)
                    {
                        await _discountOrderService.InsertDiscountOrderProductAsync(
                            new DiscountOrderProduct
                            {
                                ProductId = id,
                                StoreId = storeId,
                                DiscountOrderTypeId = (int)DiscountOrderType.Category
                            }
                        );                       
                    }
                }
            }

            // Tells the popup view to refresh, and a fresh empty search model is rendered so the
            // picker starts clean.
            ViewBag.RefreshPage = true;

            return View(GetPluginViewPath("ProductAddPopup"), new AddProductToCategorySearchModel());
        }

        #endregion

        #region Categories

        /// <summary>
        /// Mirrors ProductList for categories: permission check, search-model preparation,
        /// test-data notification, then the plugin's Categories view.
        /// </summary>
        public async Task<IActionResult> CategoryList()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return AccessDeniedView();

            DiscountOrderCategorySearchModel searchModel = await _discountOrderModelFactory.PrepareDiscountOrderCategorySearchModelAsync(new DiscountOrderCategorySearchModel());
            await LogTestDataPluginAsync();

            return View(GetPluginViewPath("Categories"), searchModel);
        }

        [HttpPost]
        public async Task<IActionResult> CategoryList(DiscountOrderCategorySearchModel searchModel)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return await AccessDeniedDataTablesJson();

            // The factory filters and pages the category rows using the values the grid posted in
            // searchModel.
            DiscountOrderCategoryListModel model = await _discountOrderModelFactory.PrepareDiscountOrderCategoryListModelAsync(searchModel);

            return Json(model);
        }

        [HttpPost]
        public async Task<IActionResult> CategoryInsert(DiscountOrderCategoryModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return await AccessDeniedDataTablesJson();

            // Maps the posted category row to its entity through the same admin mapper extension
            // used for products.
            DiscountOrderCategory discountOrderCategory = model.ToEntity<DiscountOrderCategory>();

            await _discountOrderService.InsertDiscountOrderCategoryAsync(discountOrderCategory);

            return Json(new { success = true });
        }

        [HttpPost]
        public async Task<IActionResult> CategoryDelete(int id)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return await AccessDeniedDataTablesJson();

            // As with products, a missing category is ignored and the grid receives an empty JSON
            // result either way.
            DiscountOrderCategory discountOrderCategory = await _discountOrderService.GetDiscountOrderCategoryByIdAsync(id);

            if(discountOrderCategory != null)
                await _discountOrderService.DeleteDiscountOrderCategoryAsync(discountOrderCategory);

            return new NullJsonResult();
        }

        #endregion

        #endregion
    }
}
