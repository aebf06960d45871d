using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.DiscountOrder.Models
{
    /// <summary>
    /// Represents discount product model
    /// </summary>
    public record DiscountOrderProductModel : BaseNopEntityModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets a discountOrderType identifier
        /// </summary>
        public int DiscountOrderTypeId { get; set; }

        /// <summary>
        /// Gets or sets a product identifier
        /// </summary>
        public int ProductId { get; set; }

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
        /// Gets or sets a product
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.DiscountOrder.Field.DiscountOrderProduct.Product")]
        public string ProductName { get; set; }

        #endregion
    }
}
