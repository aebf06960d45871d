// Stand-in for the host platform's Nop.Services library: the services the plug-in calls, doing the host's work
// plainly over the repositories (no tax rates, prices round to 2 places, the host grants no order discount of its own).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Tax;

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    /// <summary>Hands an event to every registered consumer of its type</summary>
    public class EventPublisher : IEventPublisher
    {
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            // An exception from a consumer goes straight to the caller here and skips the
            // remaining consumers; nopCommerce catches and logs each consumer's exception and goes
            // on with the next.
            foreach (var consumer in EngineContext.Current.Resolve<IEnumerable<IConsumer<TEvent>>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Caching
{
    using Nop.Services.Events;

    public abstract class CacheEventConsumer<TEntity> : IConsumer<EntityInsertedEvent<TEntity>>, IConsumer<EntityUpdatedEvent<TEntity>>, IConsumer<EntityDeletedEvent<TEntity>>
        where TEntity : BaseEntity
    {
        protected abstract Task ClearCacheAsync(TEntity entity);

        protected Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters) =>
            EngineContext.Current.Resolve<IStaticCacheManager>().RemoveByPrefixAsync(prefix, prefixParameters);

        public Task HandleEventAsync(EntityInsertedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public Task HandleEventAsync(EntityUpdatedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public Task HandleEventAsync(EntityDeletedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>Settings as "{class}.{property}" rows per store; a store without its own value reads store 0's</summary>
    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository) => _settingRepository = settingRepository;

        private static string GetKey(Type type, string propertyName) => (type.Name + "." + propertyName).ToLowerInvariant();

        private static string GetKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            GetKey(typeof(T), ((MemberExpression)keySelector.Body).Member.Name);

        private async Task<Setting> GetSettingAsync(string key, int storeId) =>
            (await _settingRepository.GetAllAsync(q => q.Where(s => s.Name == key && s.StoreId == storeId))).FirstOrDefault();

        private async Task SetSettingAsync(Type type, string key, object value, int storeId)
        {
            var text = value == null ? string.Empty : TypeDescriptor.GetConverter(type).ConvertToInvariantString(value);
            var setting = await GetSettingAsync(key, storeId);
            if (setting == null)
                await _settingRepository.InsertAsync(new Setting { Name = key, Value = text, StoreId = storeId });
            else
            {
                setting.Value = text;
                await _settingRepository.UpdateAsync(setting);
            }
        }

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => (T)await LoadSettingAsync(typeof(T), storeId);

        public async Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            var stored = await _settingRepository.GetAllAsync(q => q.Where(s => s.StoreId == storeId || s.StoreId == 0));
            foreach (var property in type.GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                var key = GetKey(type, property.Name);
                var setting = stored.Where(s => s.Name == key).OrderByDescending(s => s.StoreId).FirstOrDefault();
                if (setting != null)
                    property.SetValue(settings, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(setting.Value));
            }
            return settings;
        }

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
                await SetSettingAsync(property.PropertyType, GetKey(typeof(T), property.Name), property.GetValue(settings), storeId);
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new() =>
            SetSettingAsync(typeof(TPropType), GetKey(keySelector), keySelector.Compile()(settings), storeId);

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                await SaveSettingAsync(settings, keySelector, storeId, clearCache);
            else if (await GetSettingAsync(GetKey(keySelector), storeId) is { } setting)
                await _settingRepository.DeleteAsync(setting);
        }

        public async Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
            await GetSettingAsync(GetKey(keySelector), storeId) != null;

        public async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var prefix = typeof(T).Name.ToLowerInvariant() + ".";
            foreach (var setting in await _settingRepository.GetAllAsync(q => q.Where(s => s.Name.StartsWith(prefix))))
                await _settingRepository.DeleteAsync(setting);
        }

        /// <summary>Settings are read from the database each time: there is no settings cache to clear</summary>
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct;
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix);
    }

    /// <summary>One language; resource names compare case-insensitively and a missing one reads as its key</summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly IRepository<LocaleStringResource> _repository;

        public LocalizationService(IRepository<LocaleStringResource> repository) => _repository = repository;

        public async Task<string> GetResourceAsync(string resourceKey)
        {
            var name = resourceKey.ToLowerInvariant();
            return (await _repository.GetAllAsync(q => q.Where(r => r.ResourceName == name))).FirstOrDefault()?.ResourceValue ?? resourceKey;
        }

        /// <summary>
        /// A missing resource gives the key itself here; nopCommerce falls back to the enum name
        /// split into words by CommonHelper.ConvertEnum.
        /// </summary>
        public Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue) where TEnum : struct =>
            GetResourceAsync($"Enums.{typeof(TEnum)}.{enumValue}");

        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            var existing = await _repository.GetAllAsync();
            foreach (var (key, value) in resources)
            {
                var resource = existing.FirstOrDefault(r => r.ResourceName == key.ToLowerInvariant());
                if (resource == null)
                    await _repository.InsertAsync(new LocaleStringResource { ResourceName = key.ToLowerInvariant(), ResourceValue = value });
                else if (resource.ResourceValue != value)
                {
                    resource.ResourceValue = value;
                    await _repository.UpdateAsync(resource);
                }
            }
        }

        public async Task DeleteLocaleResourcesAsync(IList<string> resourceNames)
        {
            var names = resourceNames.Select(n => n.ToLowerInvariant()).ToList();
            foreach (var resource in await _repository.GetAllAsync(q => q.Where(r => names.Contains(r.ResourceName))))
                await _repository.DeleteAsync(resource);
        }

        public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix)
        {
            var prefix = resourceNamePrefix.ToLowerInvariant();
            foreach (var resource in await _repository.GetAllAsync(q => q.Where(r => r.ResourceName.StartsWith(prefix))))
                await _repository.DeleteAsync(resource);
        }
    }
}

namespace Nop.Services.Messages
{
    using Microsoft.AspNetCore.Http;

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>Notifications of the request, shown by the admin layout</summary>
    public class NotificationService : INotificationService
    {
        public const string ItemsKey = "nop.notifications";
        private readonly IHttpContextAccessor _httpContextAccessor;

        public NotificationService(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

        private void Add(string type, string message)
        {
            // Notifications live in HttpContext.Items, so they last only for the current request;
            // nopCommerce keeps them in TempData, where they survive a redirect.
            var items = _httpContextAccessor.HttpContext?.Items;
            if (items == null)
                return;
            if (items[ItemsKey] is not List<(string Type, string Message)> list)
                items[ItemsKey] = list = new List<(string, string)>();
            list.Add((type, message));
        }

        /// <summary>
        /// The encode flag is ignored and the message is stored as given; nopCommerce HTML-encodes
        /// the message when encode is true.
        /// </summary>
        public void SuccessNotification(string message, bool encode = true) => Add("success", message);
        public void ErrorNotification(string message, bool encode = true) => Add("error", message);
    }
}

namespace Nop.Services.Security
{
    public class PermissionRecord
    {
        public string SystemName { get; set; }
    }

    public static class StandardPermissionProvider
    {
        public static readonly PermissionRecord AccessAdminPanel = new() { SystemName = "AccessAdminPanel" };
        public static readonly PermissionRecord ManageDiscounts = new() { SystemName = "ManageDiscounts" };
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(PermissionRecord permission);
    }

    /// <summary>Administrators hold every permission, other customers none</summary>
    public class PermissionService : IPermissionService
    {
        private readonly IWorkContext _workContext;

        public PermissionService(IWorkContext workContext) => _workContext = workContext;

        /// <summary>
        /// The permission argument is ignored; nopCommerce checks the permission against the
        /// current customer's roles.
        /// </summary>
        public async Task<bool> AuthorizeAsync(PermissionRecord permission) => (await _workContext.GetCurrentCustomerAsync()).IsAdministrator;
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }

    public class StoreService : IStoreService
    {
        private readonly IRepository<Store> _storeRepository;

        public StoreService(IRepository<Store> storeRepository) => _storeRepository = storeRepository;

        public Task<IList<Store>> GetAllStoresAsync() => _storeRepository.GetAllAsync(q => q.OrderBy(s => s.Id));
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;

        public ProductService(IRepository<Product> productRepository) => _productRepository = productRepository;

        public Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);
    }

    public interface ICategoryService
    {
        Task<IList<Category>> GetAllCategoriesAsync(bool showHidden = false);
        Task<Category> GetCategoryByIdAsync(int categoryId);
        Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>");
        Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);
    }

    public class CategoryService : ICategoryService
    {
        private readonly IRepository<Category> _categoryRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;

        public CategoryService(IRepository<Category> categoryRepository, IRepository<ProductCategory> productCategoryRepository)
        {
            _categoryRepository = categoryRepository;
            _productCategoryRepository = productCategoryRepository;
        }

        /// <summary>
        /// showHidden is ignored and every category is returned, ordered by name; nopCommerce
        /// leaves out unpublished and restricted categories unless showHidden is set.
        /// </summary>
        public Task<IList<Category>> GetAllCategoriesAsync(bool showHidden = false) => _categoryRepository.GetAllAsync(q => q.OrderBy(c => c.Name));

        public Task<Category> GetCategoryByIdAsync(int categoryId) => _categoryRepository.GetByIdAsync(categoryId);

        /// <summary>"Parent >> Child" from the root down</summary>
        public async Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>")
        {
            allCategories ??= await GetAllCategoriesAsync();
            var names = new List<string>();
            for (var current = category; current != null && names.Count <= allCategories.Count; current = allCategories.FirstOrDefault(c => c.Id == current.ParentCategoryId))
                names.Insert(0, current.Name);
            return string.Join($" {separator} ", names);
        }

        public Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false) =>
            _productCategoryRepository.GetAllAsync(q => q.Where(pc => pc.ProductId == productId));
    }

    public interface IPriceCalculationService
    {
        Task<decimal> RoundPriceAsync(decimal value);
    }

    public class PriceCalculationService : IPriceCalculationService
    {
        /// <summary>
        /// Always two decimal places, midpoints away from zero; nopCommerce rounds by the working
        /// currency's rounding type.
        /// </summary>
        public Task<decimal> RoundPriceAsync(decimal value) => Task.FromResult(Math.Round(value, 2, MidpointRounding.AwayFromZero));
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<string[]> ParseAppliedDiscountCouponCodesAsync(Customer customer);
        Task ApplyDiscountCouponCodeAsync(Customer customer, string couponCode);
    }

    public class CustomerService : ICustomerService
    {
        private readonly IRepository<Customer> _customerRepository;

        public CustomerService(IRepository<Customer> customerRepository) => _customerRepository = customerRepository;

        public Task<string[]> ParseAppliedDiscountCouponCodesAsync(Customer customer) =>
            Task.FromResult((customer.DiscountCouponCodes ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries));

        public async Task ApplyDiscountCouponCodeAsync(Customer customer, string couponCode)
        {
            var codes = await ParseAppliedDiscountCouponCodesAsync(customer);
            if (codes.Contains(couponCode, StringComparer.InvariantCultureIgnoreCase))
                return;
            customer.DiscountCouponCodes = string.Join(",", codes.Append(couponCode.Trim()));
            await _customerRepository.UpdateAsync(customer);
        }
    }
}

namespace Nop.Services.Discounts
{
    public interface IDiscountService
    {
        Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null, string couponCode = null, string discountName = null);
        Task InsertDiscountAsync(Discount discount);
        Task UpdateDiscountAsync(Discount discount);
    }

    public class DiscountService : IDiscountService
    {
        private readonly IRepository<Discount> _discountRepository;

        public DiscountService(IRepository<Discount> discountRepository) => _discountRepository = discountRepository;

        public async Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null, string couponCode = null, string discountName = null) =>
            (await _discountRepository.GetAllAsync(q => q.OrderBy(d => d.Id))).Where(d =>
                (discountType == null || d.DiscountType == discountType) &&
                (string.IsNullOrEmpty(couponCode) || string.Equals(d.CouponCode, couponCode, StringComparison.InvariantCultureIgnoreCase)) &&
                (string.IsNullOrEmpty(discountName) || d.Name == discountName)).ToList();

        public Task InsertDiscountAsync(Discount discount) => _discountRepository.InsertAsync(discount);
        public Task UpdateDiscountAsync(Discount discount) => _discountRepository.UpdateAsync(discount);
    }
}

namespace Nop.Services.Tax
{
    public interface ITaxService
    {
        Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer);
    }

    /// <summary>No tax rates: a price stays as it is</summary>
    public class TaxService : ITaxService
    {
        public Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer) =>
            Task.FromResult((price, decimal.Zero));
    }
}

namespace Nop.Services.Common
{
    // services the plug-in only hands to the order-total base class
    public interface IAddressService { }
    public interface IGenericAttributeService { }

    public interface IMiscPlugin : Nop.Services.Plugins.IPlugin
    {
    }
}

namespace Nop.Services.Payments
{
    public interface IPaymentService { }
}

namespace Nop.Services.Shipping
{
    public interface IShippingService { }
    public interface IShippingPluginManager { }
}

namespace Nop.Services.Orders
{
    public interface ICheckoutAttributeParser { }
    public interface IGiftCardService { }
    public interface IOrderService { }
    public interface IRewardPointService { }

    /// <summary>One object for the services that are only handed on and never called</summary>
    public class UncalledServices : IAddressService, IGenericAttributeService, IPaymentService, IShippingService, IShippingPluginManager,
        ICheckoutAttributeParser, IGiftCardService, IOrderService, IRewardPointService
    {
    }

    public interface IShoppingCartService
    {
        Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0);
        Task<(decimal unitPrice, decimal discountAmount, List<Discount> appliedDiscounts)> GetUnitPriceAsync(ShoppingCartItem shoppingCartItem, bool includeDiscounts);
    }

    public class ShoppingCartService : IShoppingCartService
    {
        private readonly IRepository<ShoppingCartItem> _cartRepository;
        private readonly IProductService _productService;

        public ShoppingCartService(IRepository<ShoppingCartItem> cartRepository, IProductService productService)
        {
            _cartRepository = cartRepository;
            _productService = productService;
        }

        public Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0) =>
            _cartRepository.GetAllAsync(q => q.Where(i => i.CustomerId == customer.Id && (shoppingCartType == null || i.ShoppingCartType == shoppingCartType) && (storeId == 0 || i.StoreId == storeId)).OrderBy(i => i.Id));

        /// <summary>
        /// The unit price is the product's Price alone, 0 for a missing product, with no discount
        /// whatever includeDiscounts says; nopCommerce's unit price also takes in attributes, tier
        /// prices and discounts.
        /// </summary>
        public async Task<(decimal unitPrice, decimal discountAmount, List<Discount> appliedDiscounts)> GetUnitPriceAsync(ShoppingCartItem shoppingCartItem, bool includeDiscounts) =>
            ((await _productService.GetProductByIdAsync(shoppingCartItem.ProductId))?.Price ?? decimal.Zero, decimal.Zero, new List<Discount>());
    }

    public interface IOrderTotalCalculationService
    {
        Task<(decimal discountAmount, List<Discount> appliedDiscounts, decimal subTotalWithoutDiscount, decimal subTotalWithDiscount)> GetShoppingCartSubTotalAsync(IList<ShoppingCartItem> cart, bool includingTax);
    }

    /// <summary>Cart subtotal: unit price x quantity, less the order subtotal discount</summary>
    public class OrderTotalCalculationService : IOrderTotalCalculationService
    {
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IProductService _productService;
        private readonly IShoppingCartService _shoppingCartService;
        private readonly ITaxService _taxService;
        private readonly IWorkContext _workContext;

        public OrderTotalCalculationService(CatalogSettings catalogSettings, IAddressService addressService, ICheckoutAttributeParser checkoutAttributeParser,
            ICustomerService customerService, IDiscountService discountService, IGenericAttributeService genericAttributeService, IGiftCardService giftCardService,
            IOrderService orderService, IPaymentService paymentService, IPriceCalculationService priceCalculationService, IProductService productService,
            IRewardPointService rewardPointService, IShippingPluginManager shippingPluginManager, IShippingService shippingService,
            IShoppingCartService shoppingCartService, IStoreContext storeContext, ITaxService taxService, IWorkContext workContext,
            RewardPointsSettings rewardPointsSettings, ShippingSettings shippingSettings, ShoppingCartSettings shoppingCartSettings, TaxSettings taxSettings)
        {
            _priceCalculationService = priceCalculationService;
            _productService = productService;
            _shoppingCartService = shoppingCartService;
            _taxService = taxService;
            _workContext = workContext;
        }

        /// <summary>The host grants no order subtotal discount of its own</summary>
        protected virtual Task<(decimal discountAmount, List<Discount> appliedDiscounts)> GetOrderSubtotalDiscountAsync(Customer customer, decimal orderSubTotal) =>
            Task.FromResult((decimal.Zero, new List<Discount>()));

        public async Task<(decimal discountAmount, List<Discount> appliedDiscounts, decimal subTotalWithoutDiscount, decimal subTotalWithDiscount)> GetShoppingCartSubTotalAsync(IList<ShoppingCartItem> cart, bool includingTax)
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            var subTotal = decimal.Zero;
            foreach (var item in cart)
            {
                var (unitPrice, _, _) = await _shoppingCartService.GetUnitPriceAsync(item, true);
                var (price, _) = await _taxService.GetProductPriceAsync(await _productService.GetProductByIdAsync(item.ProductId), unitPrice, includingTax, customer);
                subTotal += await _priceCalculationService.RoundPriceAsync(price * item.Quantity);
            }

            var (discountAmount, appliedDiscounts) = await GetOrderSubtotalDiscountAsync(customer, subTotal);
            discountAmount = Math.Min(await _priceCalculationService.RoundPriceAsync(discountAmount), subTotal);
            return (discountAmount, appliedDiscounts, subTotal, subTotal - discountAmount);
        }
    }
}

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        string GetConfigurationPageUrl();
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    /// <summary>Base of a plug-in: the host's own part of install, uninstall and update is done by the plug-in manager</summary>
    public abstract class BasePlugin : IPlugin
    {
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }
}
