// Stand-in for the mod loader's (BepInEx) plug-in base class, its two plug-in attributes and its
// log source, which writes to standard output.
using BepInEx.Configuration;
using System;
using System.Reflection;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; } = new ConfigFile();
    }

    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// This stub ignores the version argument, unlike BepInEx, which keeps it as a Version
        /// property.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => (GUID, Name) = (guid, name);

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency }

        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string name) => _name = name;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_name}] {data}");
    }
}
