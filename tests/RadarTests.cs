/*
 * Checks the radar pulse on a full charge: it is spawned above the teleporter on the server and
 * skipped when switched off or on a client. When Addressables has nothing, it is looked up in
 * Resources, and a warning is logged if neither has it.
 */
using TeleporterScanner.Example;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Xunit;

namespace TeleporterScanner.Tests
{
    public class RadarTests : PluginTest
    {
        [Fact]
        public void ChargedTeleporterOnTheServerSpawnsTheScannerOneUnitAboveIt()
        {
            Stage stage = Host.SetUpStage();
            Load();
            stage.teleporter.FinishCharging();
            // The expected point is the teleporter's place raised by one unit on y, printed with
            // two decimals by Vector3.ToString.
            Assert.Contains("Spawned ChestScanner(Clone) at (10.00, 1.00, 20.00)", screen.ToString());
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void NoPulseWhenSwitchedOffOrOnAClient(bool radarSetting, bool server)
        {
            SaveSetting("RadarWhenTeleporterCharged", radarSetting);
            Stage stage = Host.SetUpStage();
            NetworkServer.active = server;
            Load();
            stage.teleporter.FinishCharging();
            Assert.DoesNotContain("Spawned", screen.ToString());
        }

        [Fact]
        public void ResourcesServeWhenTheAddressablesKeyGivesNothingAndAWarningWhenNeitherDoes()
        {
            Stage stage = Host.SetUpStage();
            Addressables.held.Clear();
            Load();
            stage.teleporter.FinishCharging();
            Assert.Contains("[Warning:TeleporterScanner] Radar Scanner effect was not found, pulse skipped.", screen.ToString());
            Assert.DoesNotContain("Spawned", screen.ToString());

            // Added without reloading the plug-in, so the lookup is made at each pulse and not
            // once at load.
            Resources.held["Prefabs/NetworkedObjects/ChestScanner"] = new GameObject("ResourcesScanner");
            stage.teleporter.FinishCharging();
            Assert.Contains("Spawned ResourcesScanner(Clone) at (10.00, 1.00, 20.00)", screen.ToString());
        }
    }
}
