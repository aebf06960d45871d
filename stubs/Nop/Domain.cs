// Stand-in for the host platform's Nop.Core.Domain entities and settings: only the fields that are read here.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
    }

    public class Category : BaseEntity
    {
        public string Name { get; set; }
        public int ParentCategoryId { get; set; }
    }

    public class ProductCategory : BaseEntity
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
    }

    public class CatalogSettings : ISettings
    {
        public bool IgnoreStoreLimitations { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Username { get; set; }
        public bool IsAdministrator { get; set; }

        /// <summary>Applied discount coupon codes, comma separated</summary>
        public string DiscountCouponCodes { get; set; }
    }

    public class RewardPointsSettings : ISettings
    {
    }
}

namespace Nop.Core.Domain.Discounts
{
    public enum DiscountType
    {
        /// <summary>
        /// Only this member is declared here; nopCommerce's enum has further discount types, with
        /// the order subtotal one keeping this value.
        /// </summary>
        AssignedToOrderSubTotal = 20
    }

    public class Discount : BaseEntity
    {
        public string Name { get; set; }
        public DiscountType DiscountType { get; set; }
        public bool RequiresCouponCode { get; set; }
        public string CouponCode { get; set; }
        public decimal DiscountAmount { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public enum ShoppingCartType
    {
        /// <summary>
        /// Wishlist is not declared here, though nopCommerce's enum has it.
        /// </summary>
        ShoppingCart = 1
    }

    public class ShoppingCartItem : BaseEntity
    {
        public int CustomerId { get; set; }
        public int StoreId { get; set; }
        public ShoppingCartType ShoppingCartType { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public string AttributesXml { get; set; }
    }

    public class ShoppingCartSettings : ISettings
    {
    }
}

namespace Nop.Core.Domain.Shipping
{
    public class ShippingSettings : ISettings
    {
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

namespace Nop.Core.Domain.Tax
{
    public enum TaxDisplayType
    {
        IncludingTax = 0,
        ExcludingTax = 10
    }

    public class TaxSettings : ISettings
    {
        public bool ForceTaxExclusionFromOrderSubtotal { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class LocaleStringResource : BaseEntity
    {
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Plugins
{
    /// <summary>A plug-in the host has installed, with the version it had then</summary>
    public class InstalledPlugin : BaseEntity
    {
        public string SystemName { get; set; }
        public string Version { get; set; }
    }
}
