/*
 * Registers the discount-order plugin with the store, seeds and removes its settings and locale
 * resources, and adds its pages to the admin menu. Install saves default settings, then locale
 * strings, then runs the base install. Uninstall removes them in the same order before the base
 * uninstall. Update only raises the stored settings version. Menu building places a plugin node
 * under the existing discounts node, or under a new one, and hangs three fixed-URL pages beneath
 * it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.DiscountOrder
{
    public class DiscountOrderPlugin : BasePlugin, IMiscPlugin,IAdminMenuPlugin
    {
        /// <summary>
        /// Used only to build the absolute configuration URL.
        /// </summary>
        private readonly IWebHelper _webHelper;
        public DiscountOrderPlugin(IWebHelper webHelper)
        {
            _webHelper = webHelper;
        }


        public override string GetConfigurationPageUrl()
        {
            // The relative path is appended directly, so the store location must end in a slash
            // for the two parts to join into a valid URL.
            return _webHelper.GetStoreLocation() + "Admin/DiscountOrderSettings/Configure";
        }

        /// <summary>
        /// Settings are saved before the locales and the base install run, so the defaults exist
        /// once the plugin is marked installed.
        /// </summary>
        public override async Task InstallAsync()
        {
            //settings
            await EngineContext.Current.Resolve<ISettingService>().SaveSettingAsync(new DiscountOrderSettings()
            {
                DiscountOrderType=DiscountOrderType.ForEachXXXProduct,
                DiscountPercentage=10,
                MinimumOrderAmount=0,
                MinimumCartQuantity=0,
                ProductNumber=2,
                SerialNumber="",
                showDebugInfo=false,
                Version=107
            }) ;

            //locales
            await InstallLocaleResources.InstallAsync();

            //install plugin
            await base.InstallAsync();
        }


        public override async Task UninstallAsync()
        {
            //locales
            await InstallLocaleResources.UnInstallAsync(DiscountOrderDefaults.ResourcesPrefix);

            //settings
            await EngineContext.Current.Resolve<ISettingService>().DeleteSettingAsync<DiscountOrderSettings>();

            //uninstall plugin
            await base.UninstallAsync();
        }
        /// <summary>
        /// The version arguments are ignored; the decision rests only on the Version value stored
        /// in settings.
        /// </summary>
        public async override Task UpdateAsync(string currentVersion, string targetVersion)
        {
            ISettingService settingService = EngineContext.Current.Resolve<ISettingService>();
            DiscountOrderSettings discountOrderSettings = EngineContext.Current.Resolve<DiscountOrderSettings>();
            // For example, a stored Version of 105 is raised to 107 and saved, while a stored 107
            // writes nothing.
            if (discountOrderSettings.Version < 107)
            {
                discountOrderSettings.Version = 107;
                await settingService.SaveSettingAsync(discountOrderSettings);
            }
        }
        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            // Without the discount-management permission the method returns before touching the
            // tree, so none of the plugin's menu entries appear.
            if (!await EngineContext.Current.Resolve<IPermissionService>().AuthorizeAsync(StandardPermissionProvider.ManageDiscounts))
                return;

            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

            // The plugin node is attached to the first top-level node whose system name is
            // "Discounts".
            var menu = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "Discounts");
            if (menu == null)
            {
                // This fallback node gets its own system name, so it is not the node the lookup
                // above searches for.
                menu = new SiteMapNode()
                {
                    Title = "優惠",
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "plugin_discount",
                    IconClass = "far fa-dot-circle"
                };
                // The fallback node has no URL or action and only serves as a container for the
                // plugin node.
                rootNode.ChildNodes.Add(menu);
            }
            var sitemapnode = new SiteMapNode()
            {
                Title = await localizationService.GetResourceAsync("Admin.DiscountOrder"),
                ControllerName = "",
                ActionName = "",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "DiscountOrder",
                IconClass = "far fa-dot-circle"
            };
            menu.ChildNodes.Add(sitemapnode);
            // Sibling order is alphabetical by localized title, so the plugin node's position
            // depends on the current language.
            menu.ChildNodes = menu.ChildNodes.OrderBy(p => p.Title).ToList();

            {
                // The three child pages below are added in a fixed order and are not re-sorted, so
                // they appear as configuration, product list, then category list.
                var item = new SiteMapNode()
                {
                    Title = await localizationService.GetResourceAsync("Admin.DiscountOrder.Configuration"),
                    ControllerName = "",
                    ActionName = "",
                    Url = "/Admin/DiscountOrderSettings/Configure",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "DiscountOrder",
                    IconClass = "far fa-dot-circle"
                };
                sitemapnode.ChildNodes.Add(item);
            }
            {
                var item = new SiteMapNode()
                {
                    Title = await localizationService.GetResourceAsync("Admin.DiscountOrder.DiscountOrderDetail"),
                    ControllerName = "",
                    ActionName = "",
                    Url = "/Admin/DiscountOrderAdmin/ProductList",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "DiscountOrderDetail",
                    IconClass = "far fa-dot-circle"
                };
                sitemapnode.ChildNodes.Add(item);
            }
            {
                var item = new SiteMapNode()
                {
                    Title = await localizationService.GetResourceAsync("Admin.DiscountOrder.DiscountLevelDetail"),
                    ControllerName = "",
                    ActionName = "",
                    Url = "/Admin/DiscountOrderAdmin/CategoryList",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "DiscountLevelDetail",
                    IconClass = "far fa-dot-circle"
                };
                sitemapnode.ChildNodes.Add(item);
            }

        }
    }
}
