/*
 * Carries the paging and search data for the discount category list, plus an empty category record
 * for an add form and option lists of categories and stores.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.DiscountOrder.Models
{
    /// <summary>
    /// Represents a discount category search model
    /// </summary>
    public record DiscountOrderCategorySearchModel : BaseSearchModel
    {
        #region Ctor

        public DiscountOrderCategorySearchModel()
        {
            // Created here so an add form always binds to a non-null record.
            AddDiscountOrderCategoryModel = new DiscountOrderCategoryModel();

            // Both option lists start empty and are filled by whoever prepares the model.
            AvailableCategories = new List<SelectListItem>();
            AvailableStores = new List<SelectListItem>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a discountOrderCategory model
        /// </summary>
        public DiscountOrderCategoryModel AddDiscountOrderCategoryModel { get; set; }

        public IList<SelectListItem> AvailableCategories { get; set; }
        public IList<SelectListItem> AvailableStores { get; set; }

        public bool HideStoresList { get; set; }

        #endregion
    }
}
