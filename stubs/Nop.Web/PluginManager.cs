// Stand-in host: loads the plug-ins of Plugins/ (plugin.json, assembly), installs them on first start, updates them
// when plugin.json's version is newer than the installed one, uninstalls them on request, and builds the admin menu.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using FluentMigrator;
using FluentMigrator.Runner;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Plugins;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;

namespace Nop.Web
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string Version { get; set; }
        public string FileName { get; set; }
        public Assembly Assembly { get; set; }
        public Type PluginType { get; private set; }

        public static IList<PluginDescriptor> LoadAll(string pluginsPath)
        {
            var descriptors = new List<PluginDescriptor>();
            foreach (var file in Directory.Exists(pluginsPath) ? Directory.GetFiles(pluginsPath, "plugin.json", SearchOption.AllDirectories) : Array.Empty<string>())
            {
                var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file));
                var assemblyName = Path.GetFileNameWithoutExtension(descriptor.FileName);
                descriptor.Assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                    ?? LoadOrNull(assemblyName) ?? Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(file), descriptor.FileName));
                descriptor.PluginType = descriptor.Assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
                descriptors.Add(descriptor);
            }
            return descriptors;
        }

        private static Assembly LoadOrNull(string assemblyName)
        {
            try { return Assembly.Load(assemblyName); }
            catch (FileNotFoundException) { return null; }
        }
    }

    /// <summary>The host's own tables, made from its entities</summary>
    public class HostSchemaMigration : Migration
    {
        private readonly MigrationManager _migrationManager;

        public HostSchemaMigration(IMigrationManager migrationManager) => _migrationManager = (MigrationManager)migrationManager;

        public override void Up()
        {
            foreach (var type in typeof(BaseEntity).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseEntity))))
                if (!Schema.Table(NameCompatibilityManager.GetTableName(type)).Exists())
                    _migrationManager.BuildTable(type, Create);
        }

        public override void Down() => throw new NotSupportedException("The host's tables stay");
    }

    public class PluginManager
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IList<PluginDescriptor> _plugins;
        private readonly IMigrationRunner _migrationRunner;
        private readonly IRepository<InstalledPlugin> _installedRepository;

        public PluginManager(IServiceProvider serviceProvider, IList<PluginDescriptor> plugins, IMigrationRunner migrationRunner, IRepository<InstalledPlugin> installedRepository)
        {
            _serviceProvider = serviceProvider;
            _plugins = plugins;
            _migrationRunner = migrationRunner;
            _installedRepository = installedRepository;
        }

        public IList<PluginDescriptor> Plugins => _plugins;

        public IPlugin GetInstance(PluginDescriptor descriptor) => (IPlugin)ActivatorUtilities.CreateInstance(_serviceProvider, descriptor.PluginType);

        public async Task<InstalledPlugin> GetInstalledAsync(PluginDescriptor descriptor) =>
            (await _installedRepository.GetAllAsync(q => q.Where(p => p.SystemName == descriptor.SystemName))).FirstOrDefault();

        private IEnumerable<IMigration> GetMigrations(PluginDescriptor descriptor) =>
            descriptor.Assembly.GetTypes().Where(t => typeof(IMigration).IsAssignableFrom(t) && !t.IsAbstract)
                .OrderBy(t => t.GetCustomAttribute<MigrationAttribute>()?.Version)
                .Select(t => (IMigration)ActivatorUtilities.CreateInstance(_serviceProvider, t));

        public async Task InstallAsync(PluginDescriptor descriptor)
        {
            foreach (var migration in GetMigrations(descriptor))
                _migrationRunner.Up(migration);
            await GetInstance(descriptor).InstallAsync();
            await _installedRepository.InsertAsync(new InstalledPlugin { SystemName = descriptor.SystemName, Version = descriptor.Version });
        }

        public async Task UninstallAsync(PluginDescriptor descriptor)
        {
            await GetInstance(descriptor).UninstallAsync();
            foreach (var migration in GetMigrations(descriptor).Reverse())
                _migrationRunner.Down(migration);
            if (await GetInstalledAsync(descriptor) is { } installed)
                await _installedRepository.DeleteAsync(installed);
            //what was cached from the dropped tables goes with them
            await _serviceProvider.GetRequiredService<IStaticCacheManager>().RemoveByPrefixAsync(string.Empty);
        }

        /// <summary>The host's tables and first data, then each plug-in installed or updated</summary>
        public async Task StartAsync()
        {
            _migrationRunner.Up(ActivatorUtilities.CreateInstance<HostSchemaMigration>(_serviceProvider));
            var stores = _serviceProvider.GetRequiredService<IRepository<Store>>();
            if (!(await stores.GetAllAsync()).Any())
            {
                await stores.InsertAsync(new Store { Name = "Your store name", Url = "http://127.0.0.1:5000/" });
                await _serviceProvider.GetRequiredService<IRepository<Customer>>().InsertAsync(new Customer { Username = "admin", IsAdministrator = true });
                await _serviceProvider.GetRequiredService<ILocalizationService>().AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
                {
                    ["Admin.Common.All"] = "All",
                    ["Admin.Configuration.Settings.StoreScope.AllStores"] = "All stores",
                    ["Admin.Plugins.Saved"] = "The plugin has been saved successfully."
                });
            }

            foreach (var descriptor in _plugins)
            {
                var installed = await GetInstalledAsync(descriptor);
                if (installed == null)
                    await InstallAsync(descriptor);
                else if (Version.Parse(descriptor.Version) > Version.Parse(installed.Version))
                {
                    foreach (var migration in GetMigrations(descriptor).Where(m => m.GetType().GetCustomAttribute<SkipMigrationOnUpdateAttribute>() == null))
                        _migrationRunner.Up(migration);
                    await GetInstance(descriptor).UpdateAsync(installed.Version, descriptor.Version);
                    installed.Version = descriptor.Version;
                    await _installedRepository.UpdateAsync(installed);
                }
            }
        }

        /// <summary>The root node after every installed admin menu plug-in</summary>
        public async Task<SiteMapNode> BuildAdminMenuAsync()
        {
            // The root here is fixed and starts with no child nodes, so the menu holds only what
            // installed plug-ins add. nopCommerce's admin menu already has its own nodes before
            // plug-ins add theirs.
            var root = new SiteMapNode { SystemName = "Home", Title = "Admin", Url = "/Admin", Visible = true };
            foreach (var descriptor in _plugins.Where(d => typeof(IAdminMenuPlugin).IsAssignableFrom(d.PluginType)))
                if (await GetInstalledAsync(descriptor) != null)
                    await ((IAdminMenuPlugin)GetInstance(descriptor)).ManageSiteMapAsync(root);
            return root;
        }
    }
}
