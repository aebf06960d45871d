using System;
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.DiscountOrder
{
    /// <summary>
    /// Represents settings of the DiscountOrder plugin
    /// </summary>
    public class DiscountOrderSettings : ISettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether to enable the plugin
        /// </summary>
        public bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets a valid Order Discount Type
		/// </summary>
		public DiscountOrderType DiscountOrderType { get; set; }

		/// <summary>
		/// Gets or sets the number of the most relevant product for the order discount  
		/// </summary>
		public int ProductNumber { get; set; }

		/// <summary>
		/// Gets or sets the discount percentage 
		/// </summary>
		public decimal DiscountPercentage { get; set; }

		/// <summary>
		/// Gets or sets the minimum order amount 
		/// </summary>
		public decimal MinimumOrderAmount { get; set; }

		/// <summary>
		/// Gets or sets the minimum product quantity 
		/// </summary>
		public int MinimumCartQuantity { get; set; }

		/// <summary>
		/// Gets or sets a valid key for sorting products
		/// </summary>
		public SortProductKey SortProductKey { get; set; }

		/// <summary>
		/// Gets or sets the start date
		/// </summary>
		public DateTime? StartDateUtc { get; set; }

		/// <summary>
		/// Gets or sets the end date
		/// </summary>
		public DateTime? EndDateUtc { get; set; }

		/// <summary>
		/// Gets or sets an option to show debuging info on log
		/// </summary>
		public bool showDebugInfo { get; set; }

		/// <summary>
		/// Gets or sets a coupon code to validate when a customer order
		/// </summary>
		public string CouponCode { get; set; }

        /// <summary>
        /// Gets or sets a license serial number of the plugin
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the app version which created this setting row
        /// </summary>
        public int Version { get; set; }
    }

}
