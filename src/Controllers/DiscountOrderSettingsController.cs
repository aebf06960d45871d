/*
 * Serves the admin configuration page for the discount-order plugin and its log-file actions. The
 * GET Configure loads the settings for the active store scope, fills a ConfigureModel with values,
 * dropdown options and per-store override flags, and queues error notifications about the plugin's
 * registration state and the order total service. The POST Configure clamps and stores the
 * submitted values, clears the settings cache once, and then re-renders through the GET action so
 * the saved state and queued notifications appear together. ClearLogFile and GetLogFile act on the
 * logger's file and fall back to the configure page.
 */
using MelveVo.Plugin.Misc.DiscountOrder.Extentions;
using MelveVo.Plugin.Misc.DiscountOrder.Models;
using MelveVo.Plugin.Misc.DiscountOrder.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.DiscountOrder.Controllers
{
    [Area(AreaNames.Admin)]
    [AuthorizeAdmin]
    public class DiscountOrderSettingsController : BasePluginController
    {
        #region Fields

        private readonly ISettingService _settingService;
        private readonly IPermissionService _permissionService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IDiscountService _discountService;
        private readonly IStoreContext _storeContext;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;

        /// <summary>
        /// Created by the constructor rather than injected, so each controller instance has its own
        /// copy; its registration and expiry flags drive the notifications and model fields below.
        /// </summary>
        private readonly TestDataPlugin TestDataPlugin;
        private readonly ZENDATRALogger _logger;

        #endregion

        #region Ctor

        /// <summary>
        /// Only the platform services come from dependency injection; the registration helper and
        /// the logger are built directly here.
        /// </summary>
        public DiscountOrderSettingsController(ISettingService settingService,
            IPermissionService permissionService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IDiscountService discountService,
            IStoreContext storeContext,
            IOrderTotalCalculationService orderTotalCalculationService
            )
        {
            _settingService = settingService;
            _permissionService = permissionService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _discountService = discountService;
            _storeContext = storeContext;
            _orderTotalCalculationService = orderTotalCalculationService;


            TestDataPlugin = new TestDataPlugin();
            _logger = new ZENDATRALogger(false);
        }

        #endregion


        #region Utilities

        /// <summary>
        /// Views live inside the plugin folder, so the full virtual path is passed to View instead
        /// of relying on normal view discovery.
        /// </summary>
        private string AdminViewPath(string viewName)
        {
            return "~/Plugins/Misc.DiscountOrder/Views/" + viewName;
        }

        // Notifications
        private void ErrorNotification(string message, bool encode = true)
        {
            _notificationService.ErrorNotification(message, encode);
        }
        private void SuccessNotification(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }

        // Check Plugin Serial Number
        private async Task CheckSerialNumber()
        {
            // The expiry check runs first, so an expired plugin gets only the expired message and
            // never the not-registered message.
            if (TestDataPlugin.IsExpired)
            {
                // Error !!! Plugin is exipired, show message
                var locale_resource = await _localizationService.GetResourceAsync("Plugins.Misc.DiscountOrder.Error.IsExpired");
                ErrorNotification(locale_resource);
            }
            else if (!TestDataPlugin.IsRegisted)
            {
                var locale_resource = await _localizationService.GetResourceAsync("Plugins.Misc.DiscountOrder.Error.NotRegisted");
                ErrorNotification(locale_resource);
            }
        }


        #endregion


        #region Methods

        public async Task<IActionResult> Configure()
        {
            // Every action in this controller checks the ManageDiscounts permission before doing
            // anything else, on top of the admin-only attributes on the class.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return AccessDeniedView();

            // Awaited before any of the localized strings below are looked up.
            await InstallLocaleResources.UpdateAsync();


            // A scope of 0 means all stores; a positive value is the store currently chosen in the
            // admin store switcher, and the settings loaded here are that store's values.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var discountOrderSettings = await _settingService.LoadSettingAsync<DiscountOrderSettings>(storeScope);

            var model = new ConfigureModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                Enabled = discountOrderSettings.Enabled,
                ProductNumber = discountOrderSettings.ProductNumber,
                DiscountPercentage = discountOrderSettings.DiscountPercentage,
                MinimumOrderAmount = discountOrderSettings.MinimumOrderAmount,
                MinimumCartQuantity = discountOrderSettings.MinimumCartQuantity,
                StartDateUtc = discountOrderSettings.StartDateUtc,
                CouponCode = discountOrderSettings.CouponCode,
                EndDateUtc = discountOrderSettings.EndDateUtc,
                showDebugInfo = discountOrderSettings.showDebugInfo,
                SerialNumber = discountOrderSettings.SerialNumber
            };

            foreach (var option in Enum.GetValues<DiscountOrderType>())
            {
                // The enum name is the option value, which the POST action parses back with
                // Enum.Parse; Selected marks the currently stored type.
                model.AvailableDiscountOrderTypes.Add(new SelectListItem
                {
                    Text = await _localizationService.GetLocalizedEnumAsync(option),
                    Value = option.ToString(),
                    Selected = option == discountOrderSettings.DiscountOrderType
                });
            }

            foreach (var option in Enum.GetValues<SortProductKey>())
            {
                // ConvertEnum turns the enum name into display text, for example PriceLowToHigh
                // becomes "Price Low To High", while Value keeps the raw name for parsing.
                model.AvailableSortProductKeys.Add(new SelectListItem { Text = CommonHelper.ConvertEnum(option.ToString()), Value = option.ToString(), Selected = option == discountOrderSettings.SortProductKey });
            }


            // Override checkboxes are shown only when a single store is in scope; at scope 0 they
            // keep their defaults.
            if (storeScope > 0)
            {
                model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(discountOrderSettings, x => x.Enabled, storeScope);
                model.DiscountOrderType_OverrideForStore = await _settingService.SettingExistsAsync(discountOrderSettings, x => x.DiscountOrderType, storeScope);
                model.ProductNumber_OverrideForStore = await _settingService.SettingExistsAsync(discountOrderSettings, x => x.ProductNumber, storeScope);
                model.DiscountPercentage_OverrideForStore = await _settingService.SettingExistsAsync(discountOrderSettings, x => x.DiscountPercentage, storeScope);
                model.SortProductKey_OverrideForStore = await _settingService.SettingExistsAsync(discountOrderSettings, x => x.SortProductKey, storeScope);

                model.MinimumOrderAmount_OverrideForStore = await _settingService.SettingExistsAsync(discountOrderSettings, x => x.MinimumOrderAmount, storeScope);
                model.MinimumCartQuantity_OverrideForStore = await _settingService.SettingExistsAsync(discountOrderSettings, x => x.MinimumCartQuantity, storeScope);
                model.StartDateUtc_OverrideForStore = await _settingService.SettingExistsAsync(discountOrderSettings, x => x.StartDateUtc, storeScope);
                model.EndDateUtc_OverrideForStore = await _settingService.SettingExistsAsync(discountOrderSettings, x => x.EndDateUtc, storeScope);
            }


            model.IsRegisted = TestDataPlugin.IsRegisted;
            model.StoreUrl = TestDataPlugin.StoreUrl;
            if (TestDataPlugin.IsExpired)
            {
                // Error !!! Plugin is exipired, show message
                var locale_resource = await _localizationService.GetResourceAsync("Plugins.Misc.DiscountOrder.Error.IsExpired");
                ErrorNotification(locale_resource);
            }


            // Check that the order total calculation service is overridden
            if (!(_orderTotalCalculationService is DiscountOrderTotalCalculationService))
            {
                var locale_resource = await _localizationService.GetResourceAsync("Plugins.Misc.DiscountOrder.Error.ServiceNotOverride");
                ErrorNotification(string.Format(locale_resource, _orderTotalCalculationService.GetType().Name));
            }


            await CheckSerialNumber();

            return View(AdminViewPath("Configure.cshtml"), model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigureModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return AccessDeniedView();


            // When validation fails, the page is rebuilt by the GET action from the stored
            // settings.
            if (!ModelState.IsValid)
                return await Configure();

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var discountOrderSettings = await _settingService.LoadSettingAsync<DiscountOrderSettings>(storeScope);
            discountOrderSettings.Enabled = model.Enabled;
            discountOrderSettings.ProductNumber = model.ProductNumber;
            discountOrderSettings.DiscountPercentage = model.DiscountPercentage;
            discountOrderSettings.MinimumOrderAmount = model.MinimumOrderAmount;
            discountOrderSettings.MinimumCartQuantity = model.MinimumCartQuantity;
            discountOrderSettings.StartDateUtc = model.StartDateUtc;
            discountOrderSettings.EndDateUtc = model.EndDateUtc;
            discountOrderSettings.CouponCode = model.CouponCode;


            // An empty submitted value falls back to ForEachXXXProduct; a non-empty value that is
            // not an enum member name makes Enum.Parse throw.
            DiscountOrderType discountOrderType = DiscountOrderType.ForEachXXXProduct;
            if (!string.IsNullOrEmpty(model.DiscountOrderType))
            {
                discountOrderType = Enum.Parse<DiscountOrderType>(model.DiscountOrderType);
            }
            discountOrderSettings.DiscountOrderType = discountOrderType;


            // Same pattern as the order type: an empty string falls back to PriceLowToHigh.
            var sortProductKey = SortProductKey.PriceLowToHigh;
            if (!string.IsNullOrEmpty(model.SortProductKey))
            {
                sortProductKey = Enum.Parse<SortProductKey>(model.SortProductKey);
            }
            discountOrderSettings.SortProductKey = sortProductKey;


            // Values are clamped before saving: a ProductNumber of 0 or -3 is stored as 1, a
            // MinimumOrderAmount of -5 becomes 0, and a negative cart quantity becomes 0.
            if (discountOrderSettings.ProductNumber <= 0)
            {
                discountOrderSettings.ProductNumber = 1;
            }
            if (discountOrderSettings.MinimumOrderAmount < Decimal.Zero)
            {
                discountOrderSettings.MinimumOrderAmount = Decimal.Zero;
            }
            if (discountOrderSettings.MinimumCartQuantity < 0)
            {
                discountOrderSettings.MinimumCartQuantity = 0;
            }


            discountOrderSettings.showDebugInfo = model.showDebugInfo;

            // Null or empty input is stored as an empty string; otherwise surrounding spaces are
            // trimmed, so "  ABC  " is saved as "ABC".
            discountOrderSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();


            // These three values are saved with store id 0, so they are shared by all stores
            // whatever scope is selected; the final false skips the cache clear for each save.
            await _settingService.SaveSettingAsync(discountOrderSettings, x => x.showDebugInfo, 0, false);
            await _settingService.SaveSettingAsync(discountOrderSettings, x => x.SerialNumber, 0, false);
            await _settingService.SaveSettingAsync(discountOrderSettings, x => x.CouponCode, 0, false);

            // Each overridable setting is written for the selected store when the scope is 0 or
            // its override box is ticked; otherwise the store-specific value is removed so the
            // store falls back to the shared one.
            await _settingService.SaveSettingOverridablePerStoreAsync(discountOrderSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(discountOrderSettings, x => x.DiscountOrderType, model.DiscountOrderType_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(discountOrderSettings, x => x.ProductNumber, model.ProductNumber_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(discountOrderSettings, x => x.MinimumCartQuantity, model.MinimumCartQuantity_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(discountOrderSettings, x => x.SortProductKey, model.SortProductKey_OverrideForStore, storeScope, false);

            await _settingService.SaveSettingOverridablePerStoreAsync(discountOrderSettings, x => x.DiscountPercentage, model.DiscountPercentage_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(discountOrderSettings, x => x.MinimumOrderAmount, model.MinimumOrderAmount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(discountOrderSettings, x => x.StartDateUtc, model.StartDateUtc_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(discountOrderSettings, x => x.EndDateUtc, model.EndDateUtc_OverrideForStore, storeScope, false);

            //now clear settings cache
            await _settingService.ClearCacheAsync();

            // Refresh After Config
            await _discountService.GetDiscountOrderAsync();
            // Called after the new settings are saved and the cache is cleared, so the
            // registration state shown on the re-rendered page reflects the new serial number.
            await TestDataPlugin.RefreshRegisterAsync();

            // Notification
            var locale_config_save = await _localizationService.GetResourceAsync("Admin.Plugins.Saved");
            // The success message is queued before re-rendering, so it appears along with any
            // error notifications that the GET action adds.
            SuccessNotification(locale_config_save);

            // Renders the page directly instead of redirecting, reloading the settings that were
            // just saved.
            return await Configure();
        }


        public async Task<IActionResult> ClearLogFile()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return AccessDeniedView();

            // After the log file is cleared, the user is sent back to the configure page.
            _logger.ClearLogFile();

            return RedirectToAction("Configure", "DiscountOrderSettings", new { area = AreaNames.Admin });
        }
        public async Task<IActionResult> GetLogFile()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return AccessDeniedView();

            // When the logger returns null there is nothing to download, so the action redirects
            // to the configure page.
            var data = await _logger.ReadAllBytesAsync();
            if (data != null)
                return File(data, MimeTypes.TextPlain, Path.GetFileName(_logger.GetLogFilePath()));

            return RedirectToAction("Configure", "DiscountOrderSettings", new { area = AreaNames.Admin });
        }

        #endregion
    }
}
