using System;
using System.IO;
using UnityEngine;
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

        /// <summary>Adds the plug-in to a GameObject, as the loader does.</summary>
        protected void Load()
        {
            plugin = new GameObject("BepInEx_Manager").AddComponent<TeleporterScannerPlugin>();
        }

        public virtual void Dispose()
        {
            // Destroying the plug-in removes its handler from the game's static charged event.
            if (plugin != null) UnityEngine.Object.Destroy(plugin.gameObject);
            Console.SetOut(oldConsole);
            Directory.SetCurrentDirectory(oldFolder);
            Directory.Delete(folder, true);
        }
    }
}
