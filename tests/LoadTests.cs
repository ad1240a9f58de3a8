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
        public void LoadWritesMissingSettingsWithDefaultsAndUsesSavedOnes()
        {
            SaveSetting("ShowIcons", false);
            Load();

            string config = File.ReadAllText(ConfigPath);
            Assert.Contains("ShowIcons = False", config);
            Assert.Contains("## When the teleporter is fully charged, send out a Radar Scanner pulse", config);
            Assert.Contains("# Default value: True\nRadarWhenTeleporterCharged = True", config);
            Assert.Contains("## If an object has no picture, draw a small image of its real 3D model", config);
            Assert.Contains("# Default value: False\nUse3DModelsWhenNoPicture = False", config);
            Assert.False(Setting("showIcons"));
            Assert.True(Setting("radarOnCharge"));
            Assert.Contains("[Info   :TeleporterScanner] Loaded 37 pictures.", screen.ToString());
            Assert.Contains("[Info   :TeleporterScanner] TeleporterScanner 2.5 loaded!", screen.ToString());
        }
    }
}
