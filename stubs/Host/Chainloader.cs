// Stand-in for the mod loader's (BepInEx) chain loader: it creates plug-ins, registers them by the
// GUID of their [BepInPlugin], and calls Awake and then Start on them by name, as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BepInEx.Bootstrap
{
    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; set; }
    }

    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        public static void Load(params Type[] pluginTypes)
        {
            var plugins = pluginTypes.Select(t => (BaseUnityPlugin)Activator.CreateInstance(t)).ToList();
            foreach (var plugin in plugins)
                PluginInfos[plugin.GetType().GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo { Instance = plugin };
            foreach (var step in new[] { "Awake", "Start" })
                foreach (var plugin in plugins)
                    plugin.GetType().GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
        }
    }
}
