/*
 * At application start, brings an installed plugin up to version 107. If the stored settings
 * version is lower, it saves 107 and then runs the version 107 update script through
 * DiscountOrderObjectContext. The while loop runs at most once, because every path through it ends
 * in break, so it acts as a guarded block.
 */
using MelveVo.Plugin.Misc.DiscountOrder.Data;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace MelveVo.Plugin.Misc.DiscountOrder
{
    public class UpdateStartUpTask : IStartupTask
    {
        public void Execute()
        {
            var pluginService = EngineContext.Current.Resolve<IPluginService>();

            var plugin = pluginService.GetPluginDescriptorBySystemName<IPlugin>(PluginLog.SystemName, LoadPluginsMode.InstalledOnly);
            while (plugin != null)
            {
                if (!plugin.Installed)
                    break;

                var settingService = EngineContext.Current.Resolve<ISettingService>();
                var context = EngineContext.Current.Resolve<DiscountOrderObjectContext>();
                var settings = EngineContext.Current.Resolve<DiscountOrderSettings>();
                if (settings.Version >= 107)
                    break;

                // UpdateInstallationScript picks its script by the version passed; for example,
                // 107 selects the 107 update followed by InsertScript.
                settings.Version = 107;

                settingService.SaveSetting(settings);
                context.UpdateInstallationScript(settings.Version);

                break;
            }
        }

        public int Order
        {
            // Order 100 sets where this task runs among the startup tasks.
            get { return 100; }
        }
    }
}
