// Stand-in for the BepInEx plug-in loader: the plug-in attributes, BaseUnityPlugin with its Info,
// Config and Logger, a config file that is written with its defaults and descriptions and read back
// when a person edits it, and the loader's part (Chainloader.LoadPlugins).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>The stand-in loads one DLL, so dependencies are only declared.</summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        /// <summary>Takes what the loader set up for the plug-in it is adding.</summary>
        protected BaseUnityPlugin()
        {
            (Info, Config) = Bootstrap.Chainloader.loading;
            Logger = new ManualLogSource(Info.Metadata.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        internal static (PluginInfo, ConfigFile) loading;

        /// <summary>
        /// Loads the DLL and adds each class marked [BepInPlugin] to a new manager GameObject, with its
        /// Info, its config file (GUID.cfg in configDir) and its Logger.
        /// </summary>
        public static List<BaseUnityPlugin> LoadPlugins(string dllPath, string configDir)
        {
            Assembly assembly = Assembly.LoadFrom(dllPath);
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            var plugins = new List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes())
            {
                var meta = type.GetCustomAttribute<BepInPlugin>();
                if (meta == null || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                loading = (new PluginInfo { Metadata = meta, Location = dllPath }, new ConfigFile(Path.Combine(configDir, meta.GUID + ".cfg")));
                plugins.Add((BaseUnityPlugin)manager.AddComponent(type));
            }
            return plugins;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => Console.WriteLine($"[{"Info",-7}:{SourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[{"Warning",-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; internal set; }
    }

    /// <summary>
    /// Sections of "key = value" lines, each after its "## description" and "# Default value:"
    /// comments. Values written by a person are read with the invariant culture.
    /// </summary>
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> written = new Dictionary<(string, string), string>();
        readonly List<(string section, string key, string description, string value, string def)> bound = new List<(string, string, string, string, string)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains("="))
                    written[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = written.TryGetValue((section, key), out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            bound.Add((section, key, description, Text(value), Text(defaultValue)));
            Save();
            return new ConfigEntry<T> { Value = value };
        }

        static string Text(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        void Save()
        {
            var text = new StringBuilder();
            string section = null;
            foreach (var e in bound)
            {
                if (e.section != section) { section = e.section; text.Append('[').Append(section).Append("]\n\n"); }
                text.Append("## ").Append(e.description).Append("\n# Default value: ").Append(e.def).Append('\n').Append(e.key).Append(" = ").Append(e.value).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text.ToString());
        }
    }
}
