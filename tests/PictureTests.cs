/*
 * Checks how each row gets its picture: a loaded picture found by key, a tinted square when there
 * is none, and a rendered model icon when that setting is on. It also checks which rule sets the
 * key and the tint when several rules would match.
 */
using System.Collections.Generic;
using System.Reflection;
using TeleporterScanner.Example;
using UnityEngine;
using Xunit;

namespace TeleporterScanner.Tests
{
    public class PictureTests : PluginTest
    {
        [Fact]
        public void RowShowsThePictureOfItsKindOrElseASquareInItsTint()
        {
            Host.SetUpStage();
            Load();
            Run(0.5f);

            var pictures = (Dictionary<string, Texture2D>)Field(plugin, "pictures");
            // The same instance, not an equal copy: the row uses the loaded texture itself.
            Assert.Same(pictures["equipment_drone"], RowIcon("Equipment Drone"));
            // The unknown shrine has no picture, so its square and its count take the gold tint
            // (0.95, 0.85, 0.20), moved a quarter of the way to white.
            Assert.Null(RowIcon("Cleansing Pool"));
            // Per channel the tint is 0.95+0.05×0.25=0.9625, 0.85+0.15×0.25=0.8875 and
            // 0.20+0.80×0.25=0.40, which times 255 round to 245, 226 and 102, so the hex is
            // F5E266.
            Assert.Contains("<b><color=#F5E266>1×</color></b>  Cleansing Pool", screen.ToString());
        }

        [Fact]
        public void RowWithNoPictureGetsARendered96x96IconWith3DModelsOn()
        {
            // Saved before Load, because the plug-in reads its settings when it is loaded.
            SaveSetting("Use3DModelsWhenNoPicture", true);
            Host.SetUpStage();
            Load();
            Run(1f);

            Texture icon = RowIcon("Cleansing Pool");
            Assert.IsType<RenderTexture>(icon);
            Assert.Equal(96, icon.width);
            Assert.Equal(96, icon.height);
        }

        // Each case is decided by the order of the rules: a later rule would match it too.
        [Theory]
        [InlineData("EquipmentDrone", "DRONE_EQUIPMENT_NAME", "Equipment Drone", "equipment_drone", "999EA6")]
        [InlineData("MultiShopEquipmentTerminal", "MULTISHOP_EQUIPMENT_NAME", "Equipment Multishop", "equipment_triple", "FF8C1A")]
        [InlineData("LockboxVoid", "LOCKBOXVOID_NAME", "Cache", "encrusted_cache", "B24CE6")]
        [InlineData("ShrineHealing", "SHRINE_HEALING_NAME", "Healing Shrine", "shrine_woods", "4CCC4C")]
        [InlineData("CategoryChestHealing", "CATEGORYCHEST_HEALING_NAME", "Chest - Healing", "chest_healing", "EBEBEB")]
        [InlineData("LunarChest", "LUNAR_CHEST_NAME", "Lunar Pod", "lunar_pod", "4C99FF")]
        public void PictureKeyAndTintFollowTheOrderOfTheirRules(string objectName, string token, string name, string key, string tint)
        {
            var p = Host.AddObject(objectName, token, name);
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            // Both helpers are private and static, so reflection reaches them; GetPictureKey takes
            // the display name and the object, and GetTint takes the object.
            Assert.Equal(key, typeof(TeleporterScannerPlugin).GetMethod("GetPictureKey", flags).Invoke(null, new object[] { name, p }));
            var color = (Color)typeof(TeleporterScannerPlugin).GetMethod("GetTint", flags).Invoke(null, new object[] { p });
            Assert.Equal(tint, ColorUtility.ToHtmlStringRGB(color));
        }
    }
}
