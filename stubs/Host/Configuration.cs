// Stand-in for the mod loader's (BepInEx) config file: settings kept in memory by section and key.
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public abstract class ConfigEntryBase { }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }
    }

    public class ConfigFile : Dictionary<ConfigDefinition, ConfigEntryBase>
    {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            this[new ConfigDefinition(section, key)] = entry;
            return entry;
        }
    }
}
