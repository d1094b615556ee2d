// Stand-in for the members of the BepInEx mod loader that src/ calls, and the one member that its
// Harmony build has and Lib.Harmony lacks: the loader can't be had here.
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    // The logger and config file come from the plug-in class's own attribute.
    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    // The loader's part: creates each plug-in class on one manager object, so its Awake runs, and
    // keeps it by GUID for the mods that depend on that GUID.
    public static class Chainloader
    {
        public static readonly Dictionary<string, BaseUnityPlugin> PluginInfos = new Dictionary<string, BaseUnityPlugin>();
        public static readonly GameObject ManagerObject = new GameObject("BepInEx_Manager");

        public static void LoadPlugins(Assembly assembly)
        {
            foreach (Type t in assembly.GetTypes())
            {
                BepInPlugin info = t.GetCustomAttribute<BepInPlugin>();
                if (info != null) PluginInfos[info.GUID] = (BaseUnityPlugin)ManagerObject.AddComponent(t);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string sourceName) { source = sourceName; }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine("[" + level + ": " + source + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    // Reads what a user wrote in the file once; each Bind takes that value, else the default, and
    // writes the file back with every bound entry under its section, its description above it.
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> written = new Dictionary<string, string>();
        private readonly List<string[]> bound = new List<string[]>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string l = line.Trim();
                int eq = l.IndexOf('=');
                if (l.StartsWith("[") && l.EndsWith("]")) section = l.Substring(1, l.Length - 2);
                // The value runs to the end of the line, so it may hold '=' itself.
                else if (!l.StartsWith("#") && eq > 0) written[section + "\n" + l.Substring(0, eq).Trim()] = l.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (written.TryGetValue(section + "\n" + key, out string text)) entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            bound.Add(new[] { section, "## " + description, key + " = " + Convert.ToString(entry.Value, CultureInfo.InvariantCulture), "" });
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, bound.GroupBy(b => b[0]).SelectMany(g => new[] { "[" + g.Key + "]", "" }.Concat(g.SelectMany(b => b.Skip(1)))));
            return entry;
        }
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        // Applies the patches of one annotated class only.
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
