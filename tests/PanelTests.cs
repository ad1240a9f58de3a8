/*
 * Checks the panel's count lines: used and switched-off objects drop out, aiming at anything but
 * the teleporter empties the panel, and with nothing left the panel says everything is activated.
 */
using System.Collections.Generic;
using RoR2;
using TeleporterScanner.Example;
using Xunit;

namespace TeleporterScanner.Tests
{
    public class PanelTests : PluginTest
    {
        [Fact]
        public void PanelListsWhatIsLeftWhileThePlayerAimsAtTheTeleporter()
        {
            Stage stage = Host.SetUpStage();
            Load();
            List<PurchaseInteraction> objects = InstanceTracker.GetInstancesList<PurchaseInteraction>();
            // One object is used and one is disabled; neither counts toward the total of 5.
            objects[0].available = false;
            objects[3].enabled = false;
            Assert.Equal(new[] { "Remaining on the map", "2×  Chest", "1×  Large Chest", "1×  Equipment Drone",
                "1×  Cleansing Pool", "Total: 5" }, Run(0.5f));

            stage.player.aimedObject = objects[1].gameObject;
            Assert.Empty(Run(0.5f));

            foreach (PurchaseInteraction p in objects) p.available = false;
            stage.player.aimedObject = stage.teleporter.gameObject;
            Assert.Equal(new[] { "Remaining on the map", "Everything is activated!" }, Run(0.5f));
        }
    }
}
