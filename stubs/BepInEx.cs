// Stand-in for the BepInEx mod loader, which no registry serves: only the members that the plug-in,
// the example and the tests call. The config file and the log work for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Version is dropped here, whereas BepInEx keeps it on the attribute as a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>The plug-in's file BepInEx/config/&lt;GUID&gt;.cfg under the working folder.</summary>
        public ConfigFile Config { get; private set; }
        protected ManualLogSource Logger { get; private set; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string sourceName;
        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }
        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        /// <summary>
        /// Writes straight to the console, while BepInEx hands each entry to its registered log
        /// listeners.
        /// </summary>
        void Log(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + sourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A value saved in the file is the one read; an entry missing from it is written there with its
    /// description and default, so that a user switches a setting by editing the file.
    /// </summary>
    public class ConfigFile
    {
        class Setting
        {
            public string Section, Key, Value;
            public List<string> Comments;
        }

        readonly string path;
        readonly List<Setting> settings = new List<Setting>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            List<string> comments = new List<string>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.StartsWith("#")) comments.Add(line);
                else if (eq > 0)
                {
                    settings.Add(new Setting { Section = section, Key = line.Substring(0, eq).Trim(), Value = line.Substring(eq + 1).Trim(), Comments = comments });
                    comments = new List<string>();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            Setting s = settings.FirstOrDefault(x => x.Section == section && x.Key == key);
            if (s == null)
            {
                string text = Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
                s = new Setting { Section = section, Key = key, Value = text, Comments = new List<string>
                    { "## " + description, "# Setting type: " + typeof(T).Name, "# Default value: " + text } };
                settings.Add(s);
                Save();
            }
            return new ConfigEntry<T>((T)Convert.ChangeType(s.Value, typeof(T), CultureInfo.InvariantCulture));
        }

        void Save()
        {
            List<string> lines = new List<string>();
            foreach (var group in settings.GroupBy(x => x.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (Setting s in group)
                {
                    lines.Add("");
                    lines.AddRange(s.Comments);
                    lines.Add(s.Key + " = " + s.Value);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// The value is read-only here; in BepInEx, setting ConfigEntry.Value raises SettingChanged
        /// and can save the file.
        /// </summary>
        public T Value { get; private set; }
        public ConfigEntry(T value) { Value = value; }
    }
}
