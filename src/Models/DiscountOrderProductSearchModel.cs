/*
 * Carries the admin product-list search state: paging from BaseSearchModel, an embedded add form
 * and a store selector.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.DiscountOrder.Models
{
    public record DiscountOrderProductSearchModel : BaseSearchModel
    {

        #region Ctor

        /// <summary>
        /// Sets non-null defaults so views can bind the add form and enumerate stores without null
        /// checks.
        /// </summary>
        public DiscountOrderProductSearchModel()
        {
            AddDiscountOrderProductModel = new DiscountOrderProductModel();
            AvailableStores = new List<SelectListItem>();
        }

        #endregion Ctor

        #region Properties

        public DiscountOrderProductModel AddDiscountOrderProductModel { get; set; }

        public IList<SelectListItem> AvailableStores { get; set; }

        public bool HideStoresList { get; set; }

        #endregion Properties

    }
}
