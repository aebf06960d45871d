/*
 * Admin form model for the discount-order settings. Most setting properties pair with an
 * _OverrideForStore flag, which records whether the value applies only to the store chosen by
 * ActiveStoreScopeConfiguration rather than to all stores. Labels come from locale resources
 * through NopResourceDisplayName keys. Dropdown settings hold the selected value as a string, and
 * a list of SelectListItem options sits beside each one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.DiscountOrder.Models
{
    public record DiscountOrderSettingsModel : BaseNopModel, ISettingsModel
    {
        public DiscountOrderSettingsModel()
        {
            // The option lists start empty rather than null, so a view that enumerates them before
            // they are filled sees zero items instead of failing.
            AvailableSortProductKeys = new List<SelectListItem>();
            AvailableDiscountOrderTypes = new List<SelectListItem>();
        }

        /// <summary>
        /// This is the store id whose values the form edits; in nopCommerce, 0 means the shared
        /// values for all stores.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.Enabled")]
        public bool Enabled { get; set; }
        public bool Enabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.DiscountOrderType")]
        public string DiscountOrderType { get; set; }
        public bool DiscountOrderType_OverrideForStore { get; set; }
        /// <summary>
        /// These are the choices for the DiscountOrderType dropdown; the value of the selected item
        /// binds back to DiscountOrderType.
        /// </summary>
        public IList<SelectListItem> AvailableDiscountOrderTypes { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.ProductNumber")]
        public int ProductNumber { get; set; }
        public bool ProductNumber_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.SortProductKey")]
        public string SortProductKey { get; set; }
        public bool SortProductKey_OverrideForStore { get; set; }
        /// <summary>
        /// These are the choices for the SortProductKey dropdown; the value of the selected item
        /// binds back to SortProductKey.
        /// </summary>
        public IList<SelectListItem> AvailableSortProductKeys { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.DiscountPercentage")]
        public decimal DiscountPercentage { get; set; }
        public bool DiscountPercentage_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.MinimumOrderAmount")]
        public decimal MinimumOrderAmount { get; set; }
        public bool MinimumOrderAmount_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.MinimumCartQuantity")]
        public int MinimumCartQuantity { get; set; }
        public bool MinimumCartQuantity_OverrideForStore { get; set; }

        /// <summary>
        /// UIHint selects the nullable date-time editor, so leaving the field blank binds null
        /// instead of a default date.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.StartDate")]
        [UIHint("DateTimeNullable")]
        public DateTime? StartDateUtc { get; set; }
        public bool StartDateUtc_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.EndDate")]
        [UIHint("DateTimeNullable")]
        public DateTime? EndDateUtc { get; set; }
        public bool EndDateUtc_OverrideForStore { get; set; }

        /// <summary>
        /// From here on, CouponCode, SerialNumber, StoreUrl, showDebugInfo and IsRegisted have no
        /// matching _OverrideForStore flag on this model.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.CouponCode")]
        public string CouponCode { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.StoreUrl")]
        public string StoreUrl { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        /// <summary>
        /// This has no display attribute, so no localized label is attached to it.
        /// </summary>
        public bool IsRegisted { get; set; }
    }
}
