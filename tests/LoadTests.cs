/*
 * Runs a first load against a config file that does not exist yet, and checks that each setting is
 * written with its description and default and that the picture count and version are logged. It
 * then loads again after an edit, to check that the value in the file wins over the default.
 */
using System.IO;
using BepInEx.Configuration;
using Xunit;

namespace TeleporterScanner.Tests
{
    public class LoadTests : PluginTest
    {
        bool Setting(string field)
        {
            return ((ConfigEntry<bool>)Field(plugin, field)).Value;
        }

        [Fact]
        public void LoadWritesTheSettingsWithTheirDefaultsAndReadsTheEditedFileNextTime()
        {
            Load();
            string config = File.ReadAllText(ConfigPath);
            Assert.Contains("## Show small pictures of the real in-game models", config);
            Assert.Contains("# Default value: True\nShowIcons = True", config);
            Assert.Contains("## When the teleporter is fully charged, send out a Radar Scanner pulse", config);
            Assert.Contains("# Default value: True\nRadarWhenTeleporterCharged = True", config);
            Assert.Contains("## If an object has no picture, draw a small image of its real 3D model", config);
            Assert.Contains("# Default value: False\nUse3DModelsWhenNoPicture = False", config);
            Assert.Contains("[Info   :TeleporterScanner] Loaded 37 pictures.", screen.ToString());
            Assert.Contains("[Info   :TeleporterScanner] TeleporterScanner 2.5 loaded!", screen.ToString());

            // Lowercase false still reads as false, because Convert.ChangeType to bool parses
            // without regard to case.
            File.WriteAllText(ConfigPath, config.Replace("ShowIcons = True", "ShowIcons = false"));
            // The second plug-in's ConfigFile reads the edited file when it is constructed.
            UnityEngine.Object.Destroy(plugin.gameObject);
            Load();
            Assert.False(Setting("showIcons"));
            Assert.True(Setting("radarOnCharge"));
        }
    }
}
