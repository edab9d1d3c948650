// Stand-in for BepInEx 6 (IL2CPP): the plug-in attribute and base class, a console log, an
// in-memory config and a loader that starts the plug-ins of an assembly. Only what the plug-in
// and the example's host part use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value) => Value = value;

        public T Value { get; set; }
    }

    /// <summary>The settings of one plug-in; binding a key again gives the same entry.</summary>
    public sealed class ConfigFile
    {
        private readonly Dictionary<(string, string), object> _entries = new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = "")
        {
            if (!_entries.TryGetValue((section, key), out object entry))
                _entries[(section, key)] = entry = new ConfigEntry<T>(defaultValue);
            return (ConfigEntry<T>)entry;
        }
    }
}

namespace BepInEx.Core.Logging.Interpolation
{
    /// <summary>BepInEx keeps its interpolated log-message handlers in this namespace; the stand-in
    /// log takes plain strings, so only the namespace is here.</summary>
    public static class InterpolatedLogMessages
    {
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; internal set; }
        public ConfigFile Config { get; internal set; }

        public abstract void Load();
    }

    /// <summary>Starts each [BepInPlugin] class of an assembly, as BepInEx does for its plug-in folder.</summary>
    public static class IL2CPPChainloader
    {
        public static List<BasePlugin> LoadPlugins(Assembly assembly)
        {
            List<BasePlugin> loaded = new();
            foreach (Type type in assembly.GetTypes().Where(t => typeof(BasePlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                if (info == null) continue;
                BasePlugin plugin = (BasePlugin)Activator.CreateInstance(type);
                plugin.Log = new ManualLogSource(info.Name);
                plugin.Config = new ConfigFile();
                plugin.Log.LogInfo($"Loading [{info.Name} {info.Version}]");
                plugin.Load();
                loaded.Add(plugin);
            }
            return loaded;
        }
    }
}
