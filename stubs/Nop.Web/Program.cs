// The stand-in host program: serves the shop and its admin area on 127.0.0.1, runs the plug-ins of Plugins/ after its
// own registrations, and offers the small JSON shop endpoints the README lists. Sign-in is a stand-in: the customer,
// store and store scope come with the request (query string, header or cookie "customerId", "storeId", "storeScope").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using FluentMigrator.Runner;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
var contentRoot = builder.Environment.ContentRootPath;

var connection = new SqliteConnectionStringBuilder(builder.Configuration.GetConnectionString("Nop"));
connection.DataSource = Path.Combine(contentRoot, connection.DataSource);
Directory.CreateDirectory(Path.GetDirectoryName(connection.DataSource));
var connectionString = connection.ToString();

var plugins = PluginDescriptor.LoadAll(Path.Combine(contentRoot, "Plugins"));
var typeFinder = new AppTypeFinder(new[] { typeof(BaseEntity).Assembly, typeof(PluginManager).Assembly }.Concat(plugins.Select(p => p.Assembly)));
NameCompatibilityManager.Compatibilities = typeFinder.FindClassesOfType(typeof(INameCompatibility)).Select(t => (INameCompatibility)Activator.CreateInstance(t)).ToList();
NopDataConnection.BuildMappingSchema(typeFinder.FindClassesOfType(typeof(BaseEntity)));

//the host's own services
services.AddHttpContextAccessor();
services.AddSingleton<ITypeFinder>(typeFinder);
services.AddSingleton(plugins);
services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
services.AddSingleton<INopFileProvider, NopFileProvider>();
services.AddScoped(_ => new NopDataConnection(connectionString));
services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
services.AddScoped<IMigrationManager, MigrationManager>();
services.AddScoped<PluginManager>();
services.AddScoped<IWebHelper, WebHelper>();
services.AddScoped<IWorkContext, WorkContext>();
services.AddScoped<IStoreContext, StoreContext>();
services.AddScoped<IEventPublisher, EventPublisher>();
services.AddScoped<ISettingService, SettingService>();
services.AddScoped<ILocalizationService, LocalizationService>();
services.AddScoped<INotificationService, NotificationService>();
services.AddScoped<IPermissionService, PermissionService>();
services.AddScoped<IStoreService, StoreService>();
services.AddScoped<IProductService, ProductService>();
services.AddScoped<ICategoryService, CategoryService>();
services.AddScoped<IPriceCalculationService, PriceCalculationService>();
services.AddScoped<ICustomerService, CustomerService>();
services.AddScoped<IDiscountService, DiscountService>();
services.AddScoped<ITaxService, TaxService>();
services.AddScoped<IShoppingCartService, ShoppingCartService>();
services.AddScoped<IOrderTotalCalculationService, OrderTotalCalculationService>();
services.AddScoped<IBaseAdminModelFactory, BaseAdminModelFactory>();
services.AddScoped<ICategoryModelFactory, CategoryModelFactory>();
foreach (var type in typeof(UncalledServices).GetInterfaces())
    services.AddScoped(type, _ => new UncalledServices());

//settings of the current store (read afresh each time), event consumers, then the plug-ins' registrars
foreach (var type in typeFinder.FindClassesOfType(typeof(ISettings)))
    services.AddTransient(type, sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync(type, sp.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().Result.Id).Result);
foreach (var type in typeFinder.FindClassesOfType(typeof(IConsumer<>)))
    foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddScoped(consumer, type);
foreach (var registrar in typeFinder.FindClassesOfType(typeof(IDependencyRegistrar)).Select(t => (IDependencyRegistrar)Activator.CreateInstance(t)).OrderBy(r => r.Order))
    registrar.Register(services, typeFinder, new AppSettings());

AutoMapperConfiguration.Init(new MapperConfiguration(config =>
{
    foreach (var profile in typeFinder.FindClassesOfType(typeof(IOrderedMapperProfile)).Select(Activator.CreateInstance).OrderBy(p => ((IOrderedMapperProfile)p).Order))
        config.AddProfile((Profile)profile);
}));

services.AddFluentMigratorCore().ConfigureRunner(runner => runner.AddSQLite().WithGlobalConnectionString(connectionString));
var mvc = services.AddControllersWithViews(options => options.Filters.Add<PluginInstalledFilter>());
foreach (var plugin in plugins)
    mvc.AddApplicationPart(plugin.Assembly);
mvc.AddRazorRuntimeCompilation();

var app = builder.Build();
EngineContext.Current.ServiceProvider = app.Services;
using (var scope = app.Services.CreateScope())
{
    EngineContext.Current.ServiceProvider = scope.ServiceProvider;
    await scope.ServiceProvider.GetRequiredService<PluginManager>().StartAsync();
    EngineContext.Current.ServiceProvider = app.Services;
}

app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.MapGet("/", () => Results.Redirect("/Admin"));

//licence server stand-in: it always refuses
app.MapPost("/licence/check", () => Results.Json(new { registered = false, expired = false }));

//shop part: catalog (administrators), cart and coupon (the current customer in the current store)
static async Task<bool> IsAdminAsync(HttpContext context) =>
    await context.RequestServices.GetRequiredService<IPermissionService>().AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel);

app.MapPost("/api/stores", async (HttpContext context, StoreRequest request, IRepository<Store> stores) =>
{
    if (!await IsAdminAsync(context))
        return Results.StatusCode(403);
    var store = new Store { Name = request.Name, Url = request.Url };
    await stores.InsertAsync(store);
    return Results.Json(new { store.Id });
});

app.MapPost("/api/categories", async (HttpContext context, CategoryRequest request, IRepository<Category> categories) =>
{
    if (!await IsAdminAsync(context))
        return Results.StatusCode(403);
    var category = new Category { Name = request.Name, ParentCategoryId = request.ParentCategoryId };
    await categories.InsertAsync(category);
    return Results.Json(new { category.Id });
});

app.MapPost("/api/products", async (HttpContext context, ProductRequest request, IRepository<Product> products, IRepository<ProductCategory> productCategories) =>
{
    if (!await IsAdminAsync(context))
        return Results.StatusCode(403);
    var product = new Product { Name = request.Name, Price = request.Price };
    await products.InsertAsync(product);
    foreach (var categoryId in request.CategoryIds ?? Array.Empty<int>())
        await productCategories.InsertAsync(new ProductCategory { ProductId = product.Id, CategoryId = categoryId });
    return Results.Json(new { product.Id });
});

app.MapGet("/api/discounts", async (HttpContext context, IDiscountService discountService) =>
    await IsAdminAsync(context) ? Results.Json(await discountService.GetAllDiscountsAsync()) : Results.StatusCode(403));

app.MapPost("/api/discounts/{id:int}", async (HttpContext context, int id, CouponRequest request, IRepository<Discount> discounts, IDiscountService discountService) =>
{
    if (!await IsAdminAsync(context))
        return Results.StatusCode(403);
    if (await discounts.GetByIdAsync(id) is not { } discount)
        return Results.NotFound();
    discount.CouponCode = request.CouponCode;
    await discountService.UpdateDiscountAsync(discount);
    return Results.Json(discount);
});

app.MapPost("/api/cart", async (CartRequest request, IWorkContext workContext, IStoreContext storeContext, IProductService productService, IRepository<ShoppingCartItem> cart) =>
{
    if (await productService.GetProductByIdAsync(request.ProductId) == null || request.Quantity <= 0)
        return Results.BadRequest(new { error = "Unknown product or quantity" });
    var customer = await workContext.GetCurrentCustomerAsync();
    var item = new ShoppingCartItem
    {
        CustomerId = customer.Id,
        StoreId = (await storeContext.GetCurrentStoreAsync()).Id,
        ShoppingCartType = ShoppingCartType.ShoppingCart,
        ProductId = request.ProductId,
        Quantity = request.Quantity,
        AttributesXml = request.AttributesXml
    };
    await cart.InsertAsync(item);
    return Results.Json(new { item.Id, CustomerId = customer.Id });
});

app.MapPost("/api/cart/coupon", async (CouponRequest request, IWorkContext workContext, ICustomerService customerService, IDiscountService discountService) =>
{
    if (string.IsNullOrWhiteSpace(request.CouponCode) || !(await discountService.GetAllDiscountsAsync(couponCode: request.CouponCode.Trim())).Any())
        return Results.BadRequest(new { error = "The coupon code is not valid" });
    await customerService.ApplyDiscountCouponCodeAsync(await workContext.GetCurrentCustomerAsync(), request.CouponCode.Trim());
    return Results.Json(new { applied = request.CouponCode.Trim() });
});

app.MapGet("/api/cart", async (IWorkContext workContext, IStoreContext storeContext, IShoppingCartService shoppingCartService, IOrderTotalCalculationService orderTotalCalculationService) =>
{
    var cart = await shoppingCartService.GetShoppingCartAsync(await workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart, (await storeContext.GetCurrentStoreAsync()).Id);
    var (discount, appliedDiscounts, subTotal, discountedSubTotal) = await orderTotalCalculationService.GetShoppingCartSubTotalAsync(cart, false);
    return Results.Json(new { subTotal, discount, appliedDiscounts = appliedDiscounts.Select(d => d.Name), discountedSubTotal });
});

app.Run();

record StoreRequest(string Name, string Url);
record CategoryRequest(string Name, int ParentCategoryId);
record ProductRequest(string Name, decimal Price, int[] CategoryIds);
record CartRequest(int ProductId, int Quantity, string AttributesXml);
record CouponRequest(string CouponCode);

namespace Nop.Web
{
    /// <summary>A plug-in's pages answer only while the plug-in is installed</summary>
    public class PluginInstalledFilter : IAsyncActionFilter
    {
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var manager = context.HttpContext.RequestServices.GetRequiredService<PluginManager>();
            var plugin = manager.Plugins.FirstOrDefault(p => p.Assembly == context.Controller.GetType().Assembly);
            if (plugin != null && await manager.GetInstalledAsync(plugin) == null)
                context.Result = new NotFoundResult();
            else
                await next();
        }
    }

    /// <summary>The admin home: the plug-ins, their state, install and uninstall</summary>
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class HomeController : Controller
    {
        private readonly PluginManager _pluginManager;

        public HomeController(PluginManager pluginManager) => _pluginManager = pluginManager;

        public IActionResult Index() => View(_pluginManager);

        [HttpPost]
        public async Task<IActionResult> Install(string systemName)
        {
            var plugin = _pluginManager.Plugins.FirstOrDefault(p => p.SystemName == systemName);
            if (plugin == null)
                return NotFound();
            if (await _pluginManager.GetInstalledAsync(plugin) == null)
                await _pluginManager.InstallAsync(plugin);
            return RedirectToAction(nameof(Index));
        }

        [HttpPost]
        public async Task<IActionResult> Uninstall(string systemName)
        {
            var plugin = _pluginManager.Plugins.FirstOrDefault(p => p.SystemName == systemName);
            if (plugin == null)
                return NotFound();
            if (await _pluginManager.GetInstalledAsync(plugin) != null)
                await _pluginManager.UninstallAsync(plugin);
            return RedirectToAction(nameof(Index));
        }
    }
}
