using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using TeleporterScanner.Example;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Xunit;

// The stand-ins keep the engine's and the game's state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeleporterScanner.Tests
{
    /// <summary>
    /// Runs each test in a new working folder, so the plug-in's config file starts empty, and reads
    /// the console, which is the stand-in engine's screen.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string oldFolder = Directory.GetCurrentDirectory();
        readonly TextWriter oldConsole = Console.Out;
        protected readonly StringWriter screen = new StringWriter();
        protected TeleporterScannerPlugin plugin;

        protected PluginTest()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            Console.SetOut(screen);
        }

        protected static string ConfigPath
        {
            get { return Path.Combine("BepInEx", "config", "com.example.teleporterscanner.cfg"); }
        }

        /// <summary>Saves a setting in the config file before the plug-in loads.</summary>
        protected static void SaveSetting(string key, bool value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.AppendAllText(ConfigPath, "[General]\n" + key + " = " + value + "\n");
        }

        protected void Load()
        {
            plugin = (TeleporterScannerPlugin)Host.LoadPlugin();
        }

        /// <summary>
        /// Runs frames and gives the text of each label that the last one drew. Each label is drawn
        /// twice, its shadow first, so every second line is kept.
        /// </summary>
        protected string[] Run(float seconds)
        {
            screen.GetStringBuilder().Clear();
            Host.Run(plugin.gameObject, seconds);
            return screen.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Where((line, i) => i % 2 == 0).ToArray();
        }

        /// <summary>Reads a private field of the plug-in or of one of its rows.</summary>
        protected static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>The icon of the panel's row with that name, as the last rebuild left it.</summary>
        protected Texture RowIcon(string name)
        {
            var rows = ((System.Collections.IEnumerable)Field(plugin, "entries")).Cast<object>();
            return (Texture)Field(rows.Single(r => (string)Field(r, "Name") == name), "Icon");
        }

        public void Dispose()
        {
            // Destroying the plug-in removes its handler from the game's static charged event.
            if (plugin != null) UnityEngine.Object.Destroy(plugin.gameObject);
            foreach (PurchaseInteraction p in InstanceTracker.GetInstancesList<PurchaseInteraction>().ToList())
                UnityEngine.Object.Destroy(p.gameObject);
            Language.strings.Clear();
            LocalUserManager.localUsers.Clear();
            Addressables.held.Clear();
            Resources.held.Clear();
            NetworkServer.active = false;
            Console.SetOut(oldConsole);
            Directory.SetCurrentDirectory(oldFolder);
            Directory.Delete(folder, true);
        }
    }
}
