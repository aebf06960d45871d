// Stand-in for the host platform's Nop.Web.Framework and admin-area libraries: controller base, filters,
// model bases, grid preparation, site map node, localized display names, admin model factories and mapping.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePluginController : Controller
    {
        protected virtual IActionResult AccessDeniedView() => StatusCode(403, "Access denied");

        protected virtual Task<IActionResult> AccessDeniedDataTablesJson() =>
            Task.FromResult<IActionResult>(new JsonResult(new { error = "Access denied" }) { StatusCode = 403 });
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class NullJsonResult : JsonResult
    {
        public NullJsonResult() : base(null)
        {
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Refuses a customer who may not use the admin area</summary>
    public class AuthorizeAdminAttribute : Attribute, IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var permissionService = context.HttpContext.RequestServices.GetRequiredService<IPermissionService>();
            if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel))
                context.Result = new ObjectResult("Access denied") { StatusCode = 403 };
        }
    }

    /// <summary>Selects the action only when the posted form holds one of the named values</summary>
    public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames) => _submitButtonNames = submitButtonNames;

        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && _submitButtonNames.Any(name => request.Form.ContainsKey(name));
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>Display name read from the locale resources</summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) => ResourceKey = resourceKey;

        public string ResourceKey { get; }

        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).Result;
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
        public Dictionary<string, string> CustomProperties { get; set; } = new();
    }

    public record BaseNopEntityModel : BaseNopModel
    {
        public int Id { get; set; }
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }

    public record BaseSearchModel : BaseNopModel
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;

        public void SetGridPageSize(int pageSize = 15)
        {
            Page = 1;
            PageSize = pageSize;
        }
    }

    public record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public int RecordsTotal { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListModelExtensions
    {
        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
            IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            // Unlike nopCommerce, whose PrepareToGridAsync also sets Draw and RecordsFiltered for
            // the data table, this stub fills only Data and RecordsTotal.
            listModel.Data = await dataFillFunction().ToListAsync();
            listModel.RecordsTotal = objectList.TotalCount;
            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>Whether there is nothing to choose: fewer than two items besides the "0" item</summary>
        public static bool SelectionIsNotPossible(this IList<SelectListItem> items, bool ignoreZeroValue = true) =>
            items.Count(item => !ignoreZeroValue || item.Value != "0") < 2;
    }
}

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public RouteValueDictionary RouteValues { get; set; }
        public string Url { get; set; }
        public IList<SiteMapNode> ChildNodes { get; set; } = new List<SiteMapNode>();
        public string IconClass { get; set; }
        public bool Visible { get; set; }
    }

    public interface IAdminMenuPlugin : IPlugin
    {
        Task ManageSiteMapAsync(SiteMapNode rootNode);
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public record AddProductToCategorySearchModel : BaseSearchModel
    {
        public IList<SelectListItem> AvailableProducts { get; set; } = new List<SelectListItem>();
        public IList<SelectListItem> AvailableStores { get; set; } = new List<SelectListItem>();
    }

    public record AddProductToCategoryModel : BaseNopModel
    {
        public int CategoryId { get; set; }
        public IList<int> SelectedProductIds { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    using Nop.Web.Areas.Admin.Models.Catalog;

    public interface IBaseAdminModelFactory
    {
        Task PrepareStoresAsync(IList<SelectListItem> items);
    }

    public class BaseAdminModelFactory : IBaseAdminModelFactory
    {
        private readonly ILocalizationService _localizationService;
        private readonly IStoreService _storeService;

        public BaseAdminModelFactory(ILocalizationService localizationService, IStoreService storeService)
        {
            _localizationService = localizationService;
            _storeService = storeService;
        }

        /// <summary>"All" (0), then each store</summary>
        public async Task PrepareStoresAsync(IList<SelectListItem> items)
        {
            items.Add(new SelectListItem { Value = "0", Text = await _localizationService.GetResourceAsync("Admin.Common.All") });
            foreach (var store in await _storeService.GetAllStoresAsync())
                items.Add(new SelectListItem { Value = store.Id.ToString(), Text = store.Name });
        }
    }

    public interface ICategoryModelFactory
    {
        Task<AddProductToCategorySearchModel> PrepareAddProductToCategorySearchModelAsync(AddProductToCategorySearchModel searchModel);
    }

    /// <summary>The product picker: every product and the stores</summary>
    public class CategoryModelFactory : ICategoryModelFactory
    {
        private readonly IBaseAdminModelFactory _baseAdminModelFactory;
        private readonly IRepository<Product> _productRepository;

        public CategoryModelFactory(IBaseAdminModelFactory baseAdminModelFactory, IRepository<Product> productRepository)
        {
            _baseAdminModelFactory = baseAdminModelFactory;
            _productRepository = productRepository;
        }

        public async Task<AddProductToCategorySearchModel> PrepareAddProductToCategorySearchModelAsync(AddProductToCategorySearchModel searchModel)
        {
            // Unlike nopCommerce, which loads the products through a paged grid search, this stub
            // puts every product, ordered by name, into AvailableProducts, and it fills no other
            // lists.
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores);
            foreach (var product in await _productRepository.GetAllAsync(q => q.OrderBy(p => p.Name)))
                searchModel.AvailableProducts.Add(new SelectListItem { Value = product.Id.ToString(), Text = product.Name });
            return searchModel;
        }
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToModel<TModel>(this BaseEntity entity) where TModel : BaseNopEntityModel =>
            AutoMapperConfiguration.Mapper.Map<TModel>(entity);

        public static TEntity ToEntity<TEntity>(this BaseNopEntityModel model) where TEntity : BaseEntity =>
            AutoMapperConfiguration.Mapper.Map<TEntity>(model);
    }
}
