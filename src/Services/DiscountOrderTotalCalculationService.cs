/*
 * Replaces the order subtotal discount of the inherited order total calculation with a discount
 * computed by this plugin from the shopping cart, but only when that discount is larger.
 * GetOrderSubtotalDiscountAsync first takes the base result, then runs a chain of checks on the
 * plugin settings, the coupon code, the date window and the cart, and any failed check hands back
 * the base result unchanged. The cart that passes is narrowed to items whose product or category
 * is listed for the current store. Those items are expanded into one price per unit, optionally
 * sorted, and passed to the discount rule chosen by DiscountOrderType. Debug text is gathered in
 * string builders and written through the logger only when showDebugInfo is set.
 */
using MelveVo.Plugin.Misc.DiscountOrder.Domain;
using MelveVo.Plugin.Misc.DiscountOrder.Extentions;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Tax;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.DiscountOrder.Services
{
    /// <summary>
    /// Derives from the platform's OrderTotalCalculationService and overrides a single step, the
    /// subtotal discount, so every other part of the order total calculation is inherited
    /// unchanged.
    /// </summary>
    public class DiscountOrderTotalCalculationService : OrderTotalCalculationService
    {
        private readonly CatalogSettings _catalogSettings;
        private readonly IAddressService _addressService;
        private readonly ICheckoutAttributeParser _checkoutAttributeParser;
        private readonly ICustomerService _customerService;
        private readonly IDiscountService _discountService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IGiftCardService _giftCardService;
        private readonly IOrderService _orderService;
        private readonly IPaymentService _paymentService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IProductService _productService;
        private readonly IRewardPointService _rewardPointService;
        private readonly IShippingService _shippingService;
        private readonly IShoppingCartService _shoppingCartService;
        private readonly IStoreContext _storeContext;
        private readonly ITaxService _taxService;
        private readonly IWorkContext _workContext;
        private readonly RewardPointsSettings _rewardPointsSettings;
        private readonly ShippingSettings _shippingSettings;
        private readonly ShoppingCartSettings _shoppingCartSettings;
        private readonly TaxSettings _taxSettings;
        private readonly ICategoryService _categoryService;
        /// <summary>
        /// Plugin data service that supplies the per-store lists of discounted products and
        /// categories used to filter the cart.
        /// </summary>
        private readonly IDiscountOrderService _discountOrderService;
        /// <summary>
        /// Plugin settings read on every call; they decide whether the discount runs, which units
        /// qualify and which rule prices them.
        /// </summary>
        private readonly DiscountOrderSettings _discountOrderSettings;
        /// <summary>
        /// Receives every debug message of this class; it is built in the constructor rather than
        /// injected.
        /// </summary>
        private readonly ZENDATRALogger _logger;

        /// <summary>
        /// Takes the same dependencies as the base service plus the plugin's category service, data
        /// service and settings; the shared ones are forwarded to the base constructor and also
        /// stored in this class's own fields, except the shipping plugin manager, which is only
        /// forwarded.
        /// </summary>
        public DiscountOrderTotalCalculationService(CatalogSettings catalogSettings, 
            IAddressService addressService, 
            ICheckoutAttributeParser checkoutAttributeParser, 
            ICustomerService customerService, 
            IDiscountService discountService, 
            IGenericAttributeService genericAttributeService, 
            IGiftCardService giftCardService, 
            IOrderService orderService, 
            IPaymentService paymentService, 
            IPriceCalculationService priceCalculationService, 
            IProductService productService, 
            IRewardPointService rewardPointService, 
            IShippingPluginManager shippingPluginManager, 
            IShippingService shippingService,
            IShoppingCartService shoppingCartService, 
            IStoreContext storeContext, 
            ITaxService taxService, 
            IWorkContext workContext, 
            RewardPointsSettings rewardPointsSettings, 
            ShippingSettings shippingSettings, 
            ShoppingCartSettings shoppingCartSettings, 
            TaxSettings taxSettings, 
            ICategoryService categoryService,
            IDiscountOrderService discountOrderService,
            DiscountOrderSettings discountOrderSettings
            ) : base(catalogSettings, addressService, checkoutAttributeParser, customerService, 
                discountService, genericAttributeService, giftCardService, 
                orderService, paymentService, priceCalculationService, 
                productService, rewardPointService, shippingPluginManager, 
                shippingService, shoppingCartService, storeContext, taxService, workContext, 
                rewardPointsSettings, shippingSettings, shoppingCartSettings, taxSettings)
        {
            _catalogSettings = catalogSettings;
            _addressService = addressService;
            _checkoutAttributeParser = checkoutAttributeParser;
            _customerService = customerService;
            _discountService = discountService;
            _genericAttributeService = genericAttributeService;
            _giftCardService = giftCardService;
            _orderService = orderService;
            _paymentService = paymentService;
            _priceCalculationService = priceCalculationService;
            _productService = productService;
            _rewardPointService = rewardPointService;
            _rewardPointsSettings = rewardPointsSettings;
            _shippingService = shippingService;
            _shoppingCartService = shoppingCartService;
            _storeContext = storeContext;
            _taxService = taxService;
            _workContext = workContext;
            _shippingSettings = shippingSettings;
            _shoppingCartSettings = shoppingCartSettings;
            _taxSettings = taxSettings;
            _categoryService = categoryService;
            _discountOrderService = discountOrderService;
            _discountOrderSettings = discountOrderSettings;
            // Each instance of this service constructs its own logger with a literal argument
            // instead of getting one from dependency injection.
            _logger = new ZENDATRALogger(true);
        }

        /// <summary>
        /// Sends one message to the logger; every caller checks showDebugInfo before calling it.
        /// </summary>
        private async Task DebugMessageAsync(string message)
        {
            await _logger.LogMessageAsync(message);
        }

        /// <summary>
        /// Returns the larger of the base subtotal discount and the plugin discount, together with
        /// the discounts that produced it. Each failed precondition returns the base tuple as it
        /// came, so with the plugin disabled or its conditions unmet the order is priced as if the
        /// plugin were absent.
        /// </summary>
        protected override async Task<(decimal discountAmount, List<Discount> appliedDiscounts)> GetOrderSubtotalDiscountAsync(Customer customer, decimal orderSubTotal)
        {
            // The base result is computed first so that every early exit can return it and the
            // final comparison has something to beat.
            var (discountAmount, appliedDiscounts) = await base.GetOrderSubtotalDiscountAsync(customer, orderSubTotal);
            var pluginSettings = _discountOrderSettings;
            if (!pluginSettings.Enabled)
                return (discountAmount, appliedDiscounts);

            if (pluginSettings.showDebugInfo)
            {
                // These rounded values are used only in the log line; all computation below works
                // on unrounded amounts.
                var roundOrderSubTotal = await _priceCalculationService.RoundPriceAsync(orderSubTotal);
                var roundDiscountAmount = await _priceCalculationService.RoundPriceAsync(discountAmount);

                await DebugMessageAsync($"GetOrderSubtotalDiscount roundOrderSubTotal {roundOrderSubTotal} " +
                    $"roundDiscountAmount {roundDiscountAmount} " +
                    $"DiscountOrderType {pluginSettings.DiscountOrderType} " +
                    $"ProductNumber {pluginSettings.ProductNumber} " +
                    $"MinimumOrderAmount {pluginSettings.MinimumOrderAmount} " +
                    $" MinimumCartQuantity {pluginSettings.MinimumCartQuantity} " +
                    $"DiscountPercentage {pluginSettings.DiscountPercentage}");
            }

            //order subtotal do naliczznia rabatu
            if (pluginSettings.MinimumOrderAmount < 0 || pluginSettings.ProductNumber <= 0)
                return (discountAmount, appliedDiscounts);

            // The preceding check already requires ProductNumber to be positive, which keeps the
            // loop steps of the ForEach and TheSameProduct rules and the divisor of
            // CheaperXXXProduct above zero. A subtotal equal to MinimumOrderAmount still
            // qualifies.
            if (orderSubTotal < pluginSettings.MinimumOrderAmount)
                return (discountAmount, appliedDiscounts);

            //czy kod rabatowy jest wymagany
            if (!string.IsNullOrWhiteSpace(pluginSettings.CouponCode))
            {
                // The coupon check runs only when a code is configured; it passes when any code
                // the customer has applied matches ignoring case, so "summer" matches "SUMMER".
                var valid = false;
                var discountCouponCodes = await _customerService.ParseAppliedDiscountCouponCodesAsync(customer);
                if (discountCouponCodes != null && discountCouponCodes.Any(x => x.Equals(pluginSettings.CouponCode, StringComparison.InvariantCultureIgnoreCase)))
                {
                    valid = true;
                }

                if (!valid)
                    return (discountAmount, appliedDiscounts);
            }

            // Fetched before the date checks; it becomes the single entry of appliedDiscounts only
            // if the plugin discount wins at the end.
            var discount = await _discountService.GetDiscountOrderAsync();
            var currentDate = DateTime.UtcNow;

            if (pluginSettings.StartDateUtc != null)
            {
                // SpecifyKind labels the stored value as UTC without shifting it, so it can be
                // compared directly with UtcNow; a start later than now means the promotion has
                // not begun, while a start equal to now passes.
                var startDate = DateTime.SpecifyKind((DateTime)pluginSettings.StartDateUtc, DateTimeKind.Utc);
                if (startDate.CompareTo(currentDate) > 0)
                    return (discountAmount, appliedDiscounts);
            }

            if (pluginSettings.EndDateUtc != null)
            {
                // An end earlier than now means the promotion has expired; an end equal to now
                // still passes.
                var endDate = DateTime.SpecifyKind((DateTime)pluginSettings.EndDateUtc, DateTimeKind.Utc);
                if (endDate.CompareTo(currentDate) < 0)
                    return (discountAmount, appliedDiscounts);
            }

            var store = await _storeContext.GetCurrentStoreAsync();

            // The cart is loaded again from the customer and the current store instead of being
            // passed in, so only shopping cart items of this store are considered.
            var cart = await _shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, storeId: store.Id);
            if (!cart.Any())
                return (discountAmount, appliedDiscounts);

            if (pluginSettings.MinimumCartQuantity > 0)
            {
                // Quantities are summed over all lines of the unfiltered cart, so two lines with
                // quantities 2 and 3 count as 5 against the minimum.
                if (cart.Sum(c => c.Quantity) < pluginSettings.MinimumCartQuantity)
                    return (discountAmount, appliedDiscounts);
            }

            // Both lists are specific to the current store and decide which cart lines are
            // eligible below.
            var discountProducts = await _discountOrderService.GetDiscountOrderProductsPerStoreAsync(store.Id);
            var discountCategories = await _discountOrderService.GetDiscountOrderCategoriesPerStoreAsync(store.Id);

            var sb = new StringBuilder();
            if (pluginSettings.showDebugInfo)
            {
                sb.AppendLine($"GetOrderSubtotalDiscount cart {cart.Count} discountProducts {discountProducts.Count}  " +
                $"discountCategories {discountCategories.Count()}");

                if (discountCategories.Any())
                {
                    sb.AppendLine($"GetOrderSubtotalDiscount discountCategories {string.Join(", ", discountCategories.Select(c => c.CategoryId))}");
                }
            }

            // When neither list has entries the whole cart stays eligible; otherwise the cart is
            // replaced by the matching lines only.
            if (discountProducts.Any() || discountCategories.Any())
            {
                var cartItems = new List<ShoppingCartItem>();

                foreach (var scItem in cart)
                {
                    sb.AppendLine($"GetOrderSubtotalDiscount discountCategories scItem.ProductId {scItem.ProductId}");
                    // A direct product match skips the category lookup; the continue here and the
                    // break below ensure each cart line is added at most once, even when several
                    // of its categories are listed.
                    if (discountProducts.Any(dp => dp.ProductId == scItem.ProductId))
                    {
                        sb.AppendLine($"GetOrderSubtotalDiscount ProductIdFound");
                        cartItems.Add(scItem);
                        continue;
                    }

                    // Categories are looked up per cart line, so this loop makes one service call
                    // for every line that has no direct product match.
                    var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(scItem.ProductId, true);

                    foreach (var pc in productCategories)
                    {
                        sb.Append($"GetOrderSubtotalDiscount CategoryId {pc.CategoryId}");
                        if (discountCategories.Any(dp => dp.CategoryId == pc.CategoryId))
                        {
                            sb.AppendLine($"GetOrderSubtotalDiscount CategoryIdFound");
                            cartItems.Add(scItem);
                            break;
                        }

                        sb.AppendLine($"GetOrderSubtotalDiscount CategoryIdNotFound");
                    }
                }

                // From here on cart holds only the eligible lines, and the TheSameProduct rules
                // below group these lines, not the full cart.
                cart = cartItems;
            }

            if (pluginSettings.showDebugInfo)
            {
                sb.AppendLine($"GetOrderSubtotalDiscount cartItems {cart.Count()}");
                await _logger.LogMessageAsync(sb.ToString());
            }

            // If filtering removed every line, nothing is left to discount.
            if (!cart.Any())
                return (discountAmount, appliedDiscounts);

            var allowedUnitPrice = new List<decimal>();

            // Unit prices include tax only when the customer is shown prices with tax and the
            // settings do not force tax to be excluded from the subtotal.
            var includeTax = await _workContext.GetTaxDisplayTypeAsync() == TaxDisplayType.IncludingTax && !_taxSettings.ForceTaxExclusionFromOrderSubtotal;

            //make list all product price do order
            foreach (var shoppingCartItem in cart)
            {
                // Each unit becomes one entry: a line with quantity 3 at a unit price of 12
                // contributes 12, 12 and 12, so the rules below can pick single units. A line
                // whose product cannot be loaded contributes nothing.
                var (priceCart, _, _) = await _shoppingCartService.GetUnitPriceAsync(shoppingCartItem, true);

                var product = await _productService.GetProductByIdAsync(shoppingCartItem.ProductId);
                if (product != null)
                {
                    var (itemSubTotal, _) = await _taxService.GetProductPriceAsync(product, priceCart, includeTax, customer);

                    for (var i = 1; i <= shoppingCartItem.Quantity; i++)
                    {
                        allowedUnitPrice.Add(itemSubTotal);
                    }
                }
            }

            // Any other SortProductKey keeps cart order; ForEachXXXProduct, ForOneProduct and
            // LastXXXProduct depend on this order, while CheaperXXXProduct sorts again on its own.
            if (pluginSettings.SortProductKey == SortProductKey.PriceLowToHigh)
            {
                allowedUnitPrice = allowedUnitPrice.OrderBy(p => p).ToList();
            }
            else if (pluginSettings.SortProductKey == SortProductKey.PriceHighToLow)
            {
                allowedUnitPrice = allowedUnitPrice.OrderByDescending(p => p).ToList();
            }

            var sb2 = new StringBuilder();
            if (pluginSettings.showDebugInfo)
            {
                sb2.AppendLine($"GetOrderSubtotalDiscount sorted sortProductKey {pluginSettings.SortProductKey}");
                foreach (var price in allowedUnitPrice)
                {
                    sb2.AppendLine($"GetOrderSubtotalDiscount price {price}");
                }
                await _logger.LogMessageAsync(sb2.ToString());
            }

            // The examples below use unit prices 10, 20, 30, 40, 50 in this order, ProductNumber 2
            // and DiscountPercentage 10.
            var countOrderProduct = allowedUnitPrice.Count();
            var myDiscountPrice = decimal.Zero;
            sb2.Clear();

            switch (pluginSettings.DiscountOrderType)
            {
                // Discounts every ProductNumber-th unit, counted from 1: positions 2 and 4 hold 20
                // and 40, giving (20 + 40) * 10 / 100 = 6.
                case DiscountOrderType.ForEachXXXProduct:
                    sb2.AppendLine($"GetOrderSubtotalDiscount ForEachXXXProduct {pluginSettings.ProductNumber}  SortProductKey {pluginSettings.SortProductKey}");

                    for (var i = pluginSettings.ProductNumber; i <= countOrderProduct; i += pluginSettings.ProductNumber)
                    {
                        myDiscountPrice += allowedUnitPrice[i - 1] * pluginSettings.DiscountPercentage / 100;
                        sb2.AppendLine($"GetOrderSubtotalDiscount allowedUnitPrice[i] {allowedUnitPrice[i - 1]}");
                    }
                    break;
                case DiscountOrderType.CheaperXXXProduct:
                    // Sorts ascending whatever SortProductKey says, then discounts the cheapest
                    // count / ProductNumber units; integer division gives 5 / 2 = 2, so 10 and 20
                    // give (10 + 20) * 10 / 100 = 3.
                    allowedUnitPrice = allowedUnitPrice.OrderBy(p => p).ToList();
                    var countDiscountOrderProduct = countOrderProduct / pluginSettings.ProductNumber;
                    sb2.AppendLine($"GetOrderSubtotalDiscount CheaperXXXProduct {pluginSettings.ProductNumber} countDiscountOrderProduct {countDiscountOrderProduct} SortProductKey {pluginSettings.SortProductKey}");

                    for (var j = 0; j < countDiscountOrderProduct; j++)
                    {
                        myDiscountPrice += allowedUnitPrice[j] * pluginSettings.DiscountPercentage / 100;
                        sb2.AppendLine($"GetOrderSubtotalDiscount allowedUnitPrice[j] {allowedUnitPrice[j]}");
                    }
                    break;
                case DiscountOrderType.ForOneProduct:
                    // Discounts only the single unit at position ProductNumber, here 20, giving 2;
                    // with fewer units than ProductNumber the discount stays zero.
                    if (countOrderProduct < pluginSettings.ProductNumber)
                        break;

                    myDiscountPrice += allowedUnitPrice[pluginSettings.ProductNumber - 1] * pluginSettings.DiscountPercentage / 100;
                    if (pluginSettings.showDebugInfo)
                    {
                        sb2.AppendLine($"GetOrderSubtotalDiscount ForOneProduct {pluginSettings.ProductNumber} unitPrice {allowedUnitPrice[pluginSettings.ProductNumber - 1]} SortProductKey {pluginSettings.SortProductKey} myDiscountPrice {myDiscountPrice}");
                        await _logger.LogMessageAsync(sb2.ToString());
                    }

                    break;
                case DiscountOrderType.LastXXXProduct:
                    sb2.AppendLine($"GetOrderSubtotalDiscount LastXXXProduct {pluginSettings.ProductNumber} SortProductKey {pluginSettings.SortProductKey}");

                    // Walks back from the last unit and stops once more than ProductNumber units
                    // are taken, so 50 and 40 give (50 + 40) * 10 / 100 = 9; with fewer units than
                    // ProductNumber all of them are discounted.
                    for (var k = countOrderProduct - 1; k >= 0; k--)
                    {
                        if (countOrderProduct - k > pluginSettings.ProductNumber)
                            break;

                        myDiscountPrice += allowedUnitPrice[k] * pluginSettings.DiscountPercentage / 100;
                        sb2.AppendLine($"GetOrderSubtotalDiscount allowedUnitPrice[j] {allowedUnitPrice[k]}");
                    }
                    break;
                case DiscountOrderType.TheSameProduct:
                    sb2.AppendLine($"GetOrderSubtotalDiscount TheSameProduct {pluginSettings.ProductNumber}");

                    // Groups eligible lines by product and adds up their quantities, so a product
                    // in two lines with quantities 2 and 1 forms one group of 3; only groups
                    // reaching ProductNumber, and MinimumCartQuantity when that is positive, are
                    // priced.
                    var sameProductQuantities = cart.GroupBy(c => c.ProductId).Select(t => new { t.Key, quantity = t.Sum(k => k.Quantity) }).Where(c => c.quantity >= pluginSettings.ProductNumber).ToList();
                    foreach (var discountProduct in sameProductQuantities)
                    {
                        sb2.AppendLine($"GetOrderSubtotalDiscount Product: {discountProduct.Key} quantity {discountProduct.quantity}");

                        if (pluginSettings.MinimumCartQuantity > 0 && discountProduct.quantity < pluginSettings.MinimumCartQuantity)
                        {
                            sb2.AppendLine($"GetOrderSubtotalDiscount MinimumCartQuantity {pluginSettings.MinimumCartQuantity}");
                            continue;
                        }

                        var sameProductUnitPrices = new List<decimal>();
                        // Prices are rebuilt per group, one entry per unit in cart order and
                        // unsorted, then every ProductNumber-th unit is discounted; three units at
                        // 15 with ProductNumber 3 give 15 * 10 / 100 = 1.5.
                        foreach (var scItem in cart.Where(c => c.ProductId == discountProduct.Key))
                        {
                            var (priceCart, _, _) = await _shoppingCartService.GetUnitPriceAsync(scItem, true);

                            var product = await _productService.GetProductByIdAsync(scItem.ProductId);
                            if (product != null)
                            {
                                var (itemSubTotal, _) = await _taxService.GetProductPriceAsync(product, priceCart, includeTax, customer);

                                for (var i = 1; i <= scItem.Quantity; i++)
                                {
                                    sameProductUnitPrices.Add(itemSubTotal);
                                }
                            }
                        }

                        for (var i = pluginSettings.ProductNumber; i <= sameProductUnitPrices.Count(); i += pluginSettings.ProductNumber)
                        {
                            myDiscountPrice += sameProductUnitPrices[i - 1] * pluginSettings.DiscountPercentage / 100;
                            sb2.AppendLine($"GetOrderSubtotalDiscount allowedUnitPrice[i] {sameProductUnitPrices[i - 1]}");
                        }

                    }
                    break;
                case DiscountOrderType.TheSameProductAttributes:
                    sb2.AppendLine($"GetOrderSubtotalDiscount TheSameProduct {pluginSettings.ProductNumber}");
                    // Works like TheSameProduct, but the group key also holds AttributesXml, so
                    // the same product with different attribute selections forms separate groups,
                    // and the strings must match exactly.
                    var sameProductAttributesQuantities = cart.GroupBy(c => new { c.ProductId, c.AttributesXml }).Select(t => new { t.Key.ProductId, t.Key.AttributesXml, quantity = t.Sum(k => k.Quantity) }).Where(c => c.quantity >= pluginSettings.ProductNumber).ToList();
                    foreach (var discountProduct in sameProductAttributesQuantities)
                    {
                        sb2.AppendLine($"GetOrderSubtotalDiscount Product: {discountProduct.ProductId} overrideAttributesXml {discountProduct.AttributesXml} quantity {discountProduct.quantity}");

                        if (pluginSettings.MinimumCartQuantity > 0 && discountProduct.quantity < pluginSettings.MinimumCartQuantity)
                        {
                            sb2.AppendLine($"GetOrderSubtotalDiscount MinimumCartQuantity {pluginSettings.MinimumCartQuantity}");
                            continue;
                        }

                        var sameProductUnitPrices = new List<decimal>();
                        // Only lines with both the same product and the same attribute string feed
                        // this group's unit prices, and again every ProductNumber-th unit is
                        // discounted.
                        foreach (var scItem in cart.Where(c => c.ProductId == discountProduct.ProductId && c.AttributesXml == discountProduct.AttributesXml))
                        {
                            var (priceCart, _, _) = await _shoppingCartService.GetUnitPriceAsync(scItem, true);

                            var product = await _productService.GetProductByIdAsync(scItem.ProductId);
                            if (product != null)
                            {
                                var (itemSubTotal, _) = await _taxService.GetProductPriceAsync(product, priceCart, includeTax, customer);

                                for (var i = 1; i <= scItem.Quantity; i++)
                                {
                                    sameProductUnitPrices.Add(itemSubTotal);
                                }
                            }
                        }

                        for (var i = pluginSettings.ProductNumber; i <= sameProductUnitPrices.Count(); i += pluginSettings.ProductNumber)
                        {
                            myDiscountPrice += sameProductUnitPrices[i - 1] * pluginSettings.DiscountPercentage / 100;
                            sb2.AppendLine($"GetOrderSubtotalDiscount allowedUnitPrice[i] {sameProductUnitPrices[i - 1]}");
                        }

                    }
                    break;
            }

            if (pluginSettings.showDebugInfo)
            {
                sb2.AppendLine($"GetOrderSubtotalDiscount myDiscountPrice {myDiscountPrice}");
                await _logger.LogMessageAsync(sb2.ToString());
            }

            // The plugin discount replaces the base result only when strictly larger; the applied
            // discounts then become a list holding just the plugin discount, and a tie keeps the
            // base result.
            if (myDiscountPrice > discountAmount)
            {
                if (pluginSettings.showDebugInfo)
                {
                    var roundOrderSubTotal = await _priceCalculationService.RoundPriceAsync(orderSubTotal);
                    var roundDiscountAmount = await _priceCalculationService.RoundPriceAsync(discountAmount);
                    var roundMyDiscountPrice = await _priceCalculationService.RoundPriceAsync(myDiscountPrice);
                    await DebugMessageAsync($"GetOrderSubtotalDiscount res roundOrderSubTotal {roundOrderSubTotal} " +
                    $"roundDiscountAmount {roundDiscountAmount} " +
                    $"roundMyDiscountPrice {roundMyDiscountPrice}");
                }

                discountAmount = myDiscountPrice;
                appliedDiscounts = new List<Discount> { discount };
            }

            // Clamps the returned amount so the caller never receives a negative discount.
            if (discountAmount < decimal.Zero)
                discountAmount = decimal.Zero;

            return (discountAmount, appliedDiscounts);
        }
    }
}
