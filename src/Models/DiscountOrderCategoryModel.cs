using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.DiscountOrder.Models
{
    /// <summary>
    /// Represents discount category model
    /// </summary>
    public record DiscountOrderCategoryModel : BaseNopEntityModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets a discountOrderType identifier
        /// </summary>
        public int DiscountOrderTypeId { get; set; }

        /// <summary>
        /// Gets or sets a category identifier
        /// </summary>
        public int CategoryId { get; set; }

        /// <summary>
        /// Gets or sets a store identifier
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// Gets or sets a store
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.Field.DiscountOrderProduct.Store")]
        public string Store { get; set; }

        /// <summary>
        /// Gets or sets a category
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.Field.DiscountOrderProduct.Category")]
        public string Category { get; set; }

        #endregion
    }
}
