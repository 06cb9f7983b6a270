// Stand-in for the mod loader: a plain object model with only the members that the plugins call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            // Version is taken but not kept in this stub. BepInEx keeps it as the plugin's
            // version.
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    // Set by the host before the plugins are loaded
    public static class Paths
    {
        public static string BepInExRootPath { get; set; }
        public static string ConfigPath { get; set; }
        public static string PluginPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        public void LogDebug(object data) => Log("Debug", data);

        // Every level goes to standard output, as the loader's console shows it
        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;

        public ConfigFile(string configPath)
        {
            path = configPath;
        }

        // Reads "key = value" under [section]; a missing key is written there with its
        // description as comment lines and its default value.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            int start = lines.IndexOf($"[{section}]");
            int end = start < 0 ? -1 : lines.FindIndex(start + 1, l => l.StartsWith("["));
            if (end < 0) end = lines.Count;
            for (int i = start + 1; start >= 0 && i < end; i++)
            {
                var pair = lines[i].Split('=', 2);
                if (pair.Length == 2 && pair[0].Trim() == key)
                    return new ConfigEntry<T>((T)Convert.ChangeType(pair[1].Trim(), typeof(T), CultureInfo.InvariantCulture));
            }

            var added = description.Split('\n').Select(l => "## " + l).ToList();
            // Only "##" description lines and the value line are written, and the file is reread
            // on every Bind. BepInEx also writes type and default-value comment lines.
            added.Add($"{key} = {Convert.ToString(defaultValue, CultureInfo.InvariantCulture)}");
            if (start < 0) added.Insert(0, $"[{section}]");
            lines.InsertRange(end, added);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return new ConfigEntry<T>(defaultValue);
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Value has no setter in this stub. In BepInEx, Value can be set, and setting it saves the
        /// file.
        /// </summary>
        public T Value { get; }
    }
}
