using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace TeleporterScanner.Example
{
    /// <summary>What a stage holds that the host later changes: the teleporter and the player's aim.</summary>
    public class Stage
    {
        public TeleporterInteraction teleporter;
        public InteractionDriver player;
    }

    /// <summary>The host's part, which the mod loader and the game play around the plug-in.</summary>
    public static class Host
    {
        const float FrameTime = 0.05f;

        /// <summary>Finds the class marked [BepInPlugin] in the plug-in's assembly and adds it to a new GameObject.</summary>
        public static BaseUnityPlugin LoadPlugin()
        {
            Type type = Assembly.Load("TeleporterScanner").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            return (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(type);
        }

        /// <summary>One frame: the time moves on, then Update, then OnGUI for a Layout and a Repaint event.</summary>
        public static void Frame(GameObject plugin)
        {
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            plugin.SendMessage("Update");
            foreach (EventType type in new[] { EventType.Layout, EventType.Repaint })
            {
                Event.current.type = type;
                plugin.SendMessage("OnGUI");
            }
        }

        /// <summary>Runs frames for the given time; only the last one is drawn on the console.</summary>
        public static void Run(GameObject plugin, float seconds)
        {
            TextWriter screen = Console.Out;
            Console.SetOut(TextWriter.Null);
            try { for (float t = FrameTime; t < seconds; t += FrameTime) Frame(plugin); }
            finally { Console.SetOut(screen); }
            Frame(plugin);
        }

        public static PurchaseInteraction AddObject(string objectName, string token, string englishName)
        {
            Language.strings[token] = englishName;
            PurchaseInteraction p = new GameObject(objectName).AddComponent<PurchaseInteraction>();
            p.displayNameToken = token;
            return p;
        }

        /// <summary>
        /// A teleporter with a part that the player aims at, seven purchasable objects of four names,
        /// the radar scanner effect, and the game acting as server.
        /// </summary>
        public static Stage SetUpStage()
        {
            Stage stage = new Stage();
            stage.teleporter = new GameObject("Teleporter1").AddComponent<TeleporterInteraction>();
            stage.teleporter.transform.position = new Vector3(10f, 0f, 20f);
            GameObject part = new GameObject("TeleporterBaseMesh");
            part.transform.parent = stage.teleporter.transform;

            GameObject body = new GameObject("PlayerBody");
            LocalUserManager.localUsers.Add(new LocalUser { cachedBody = body.AddComponent<CharacterBody>() });
            stage.player = body.AddComponent<InteractionDriver>();
            stage.player.aimedObject = part;

            for (int i = 0; i < 3; i++) AddObject("Chest1", "CHEST1_NAME", "Chest");
            for (int i = 0; i < 2; i++) AddObject("Chest2", "CHEST2_NAME", "Large Chest");
            AddObject("EquipmentDrone", "DRONE_EQUIPMENT_NAME", "Equipment Drone");
            // No picture matches an unknown shrine, so its row gets a square, or with
            // Use3DModelsWhenNoPicture a rendering of this model.
            GameObject pool = AddObject("ShrineCleanse", "SHRINE_CLEANSE_NAME", "Cleansing Pool").gameObject;
            pool.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            pool.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material() };

            Addressables.held["RoR2/Base/Scanner/ChestScanner.prefab"] = new GameObject("ChestScanner");
            NetworkServer.active = true;
            return stage;
        }
    }
}
