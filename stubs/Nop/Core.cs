// Stand-in for the host platform's Nop.Core library: entity base, paging, work and store context,
// cache, settings marker, entity events, engine context, file provider, type finder and AutoMapper set-up.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Data;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IPagedList<T> : IList<T>
    {
        int TotalCount { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        /// <summary>
        /// Only the total count is kept here; nopCommerce's PagedList also takes the page index and
        /// size and exposes PageIndex, PageSize, TotalPages and the previous/next page flags.
        /// </summary>
        public PagedList(IEnumerable<T> items, int totalCount) : base(items) => TotalCount = totalCount;

        public int TotalCount { get; }
    }

    public static class CommonHelper
    {
        /// <summary>Inserts spaces before the capitals of an enum name ("PriceLowToHigh" -> "Price Low To High")</summary>
        public static string ConvertEnum(string str) => Regex.Replace(str, "(?<=[a-z0-9])([A-Z])", " $1");

        /// <summary>A value of the request: query string (kept in a cookie from then on), header, or cookie</summary>
        public static string GetRequestValue(HttpContext context, string name)
        {
            if (context == null)
                return null;
            string value = context.Request.Query[name];
            if (!string.IsNullOrEmpty(value))
            {
                context.Response.Cookies.Append(name, value);
                return value;
            }
            value = context.Request.Headers[name];
            return string.IsNullOrEmpty(value) ? context.Request.Cookies[name] : value;
        }
    }

    public static class MimeTypes
    {
        public const string TextPlain = "text/plain";
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor) => _httpContextAccessor = httpContextAccessor;

        public string GetStoreLocation()
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            return request == null ? "/" : $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
        Task<TaxDisplayType> GetTaxDisplayTypeAsync();
    }

    /// <summary>The current customer comes with the request ("customerId"); an unknown one becomes a new guest</summary>
    public class WorkContext : IWorkContext
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Customer> _customerRepository;
        private Customer _cachedCustomer;

        public WorkContext(IHttpContextAccessor httpContextAccessor, IRepository<Customer> customerRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _customerRepository = customerRepository;
        }

        /// <summary>
        /// The customer is picked by a "customerId" request value, and a new guest gets only a
        /// username; nopCommerce finds the customer through authentication or a guest cookie
        /// holding the customer GUID, and gives a new guest the Guests role.
        /// </summary>
        public async Task<Customer> GetCurrentCustomerAsync()
        {
            if (_cachedCustomer != null)
                return _cachedCustomer;
            var context = _httpContextAccessor.HttpContext;
            int.TryParse(CommonHelper.GetRequestValue(context, "customerId"), out var id);
            var customer = await _customerRepository.GetByIdAsync(id);
            if (customer == null)
            {
                customer = new Customer { Username = "guest" };
                await _customerRepository.InsertAsync(customer);
                context?.Response.Cookies.Append("customerId", customer.Id.ToString());
            }
            return _cachedCustomer = customer;
        }

        /// <summary>
        /// Always excluding tax here, whatever the settings or the customer; nopCommerce derives
        /// this from the tax settings and, where customers may choose, the customer's choice.
        /// </summary>
        public Task<TaxDisplayType> GetTaxDisplayTypeAsync() => Task.FromResult(TaxDisplayType.ExcludingTax);
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    /// <summary>The current store ("storeId") and the administrator's store scope ("storeScope") come with the request</summary>
    public class StoreContext : IStoreContext
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IRepository<Store> _storeRepository;

        public StoreContext(IHttpContextAccessor httpContextAccessor, IRepository<Store> storeRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _storeRepository = storeRepository;
        }

        public async Task<Store> GetCurrentStoreAsync()
        {
            var stores = await _storeRepository.GetAllAsync(query => query.OrderBy(s => s.Id));
            int.TryParse(CommonHelper.GetRequestValue(_httpContextAccessor.HttpContext, "storeId"), out var id);
            // The store is chosen by a "storeId" request value, else the store with the lowest Id;
            // nopCommerce matches the request host against each store's hosts instead.
            return stores.FirstOrDefault(s => s.Id == id) ?? stores.First();
        }

        public async Task<int> GetActiveStoreScopeConfigurationAsync()
        {
            var stores = await _storeRepository.GetAllAsync();
            if (stores.Count < 2)
                return 0;
            // The scope comes from a "storeScope" request value; nopCommerce reads it from an
            // attribute saved for the current customer.
            int.TryParse(CommonHelper.GetRequestValue(_httpContextAccessor.HttpContext, "storeScope"), out var id);
            return stores.Any(s => s.Id == id) ? id : 0;
        }
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key, params string[] prefixes)
        {
            Key = key;
            Prefixes = prefixes;
        }

        public string Key { get; }
        public string[] Prefixes { get; }
    }

    public interface IStaticCacheManager
    {
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
    }

    /// <summary>In-memory cache; a key's placeholders are filled from the parameters</summary>
    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, object> _items = new();

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(string.Format(cacheKey.Key, cacheKeyParameters), cacheKey.Prefixes);

        /// <summary>
        /// Entries here never expire and are never evicted; nopCommerce's cache keys carry a cache
        /// time after which the entry is dropped.
        /// </summary>
        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_items.TryGetValue(key.Key, out var value))
                return (T)value;
            var result = await acquire();
            _items[key.Key] = result;
            return result;
        }

        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            prefix = string.Format(prefix, prefixParameters);
            foreach (var key in _items.Keys.Where(k => k.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase)))
                _items.TryRemove(key, out _);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }

    /// <summary>Application settings handed to dependency registrars (none are read here)</summary>
    public class AppSettings
    {
    }
}

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityUpdatedEvent<T> where T : BaseEntity
    {
        public EntityUpdatedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityDeletedEvent<T> where T : BaseEntity
    {
        public EntityDeletedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }
}

namespace Nop.Core.Infrastructure
{
    /// <summary>Resolves services in the current request's scope, else in the engine's own provider</summary>
    public class NopEngine
    {
        public IServiceProvider ServiceProvider { get; set; }

        public T Resolve<T>() where T : class =>
            (T)(ServiceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? ServiceProvider).GetRequiredService(typeof(T));
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; } = new();
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        long FileLength(string path);
        void DeleteFile(string filePath);
        Task<byte[]> ReadAllBytesAsync(string filePath);
    }

    /// <summary>Files under the content root</summary>
    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;

        public NopFileProvider(IWebHostEnvironment environment) => _root = environment.ContentRootPath;

        public string MapPath(string path) => Path.Combine(_root, path.TrimStart('~', '/'));
        public bool FileExists(string filePath) => File.Exists(filePath);
        public long FileLength(string path) => new FileInfo(path).Length;
        public void DeleteFile(string filePath) => File.Delete(filePath);
        public Task<byte[]> ReadAllBytesAsync(string filePath) => File.ReadAllBytesAsync(filePath);
    }

    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType(Type assignTypeFrom);
    }

    /// <summary>Finds concrete classes in the host's and the loaded plug-ins' assemblies</summary>
    public class AppTypeFinder : ITypeFinder
    {
        public AppTypeFinder(IEnumerable<Assembly> assemblies) => Assemblies = assemblies.Distinct().ToList();

        public IList<Assembly> Assemblies { get; }

        public IEnumerable<Type> FindClassesOfType(Type assignTypeFrom) =>
            Assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition &&
                (assignTypeFrom.IsAssignableFrom(t) || (assignTypeFrom.IsGenericTypeDefinition &&
                t.GetInterfaces().Concat(new[] { t.BaseType }).Any(i => i is { IsGenericType: true } && i.GetGenericTypeDefinition() == assignTypeFrom))));
    }
}

namespace Nop.Core.Infrastructure.DependencyManagement
{
    using Microsoft.Extensions.DependencyInjection;

    public interface IDependencyRegistrar
    {
        void Register(IServiceCollection services, ITypeFinder typeFinder, AppSettings appSettings);
        int Order { get; }
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }

    public static class AutoMapperConfiguration
    {
        public static IMapper Mapper { get; private set; }

        public static void Init(MapperConfiguration config) => Mapper = config.CreateMapper();
    }
}

namespace System.Linq
{
    public static class AsyncIEnumerableExtensions
    {
        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Threading.Tasks.Task<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }
    }
}
