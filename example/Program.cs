using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace TeleporterScanner.Example
{
    /// <summary>
    /// Loads the plug-in as the loader does, sets up a small stage and runs frames, printing the
    /// panel as it is drawn; then charges the teleporter and destroys the plug-in.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            Stage stage = Host.SetUpStage();
            GameObject plugin = Host.LoadPlugin().gameObject;
            List<PurchaseInteraction> objects = InstanceTracker.GetInstancesList<PurchaseInteraction>();

            Console.WriteLine("--- The player aims at the teleporter:");
            Host.Run(plugin, 1f);

            Console.WriteLine("--- A chest and the drone are bought:");
            objects[0].available = false;
            objects[5].available = false;
            Host.Run(plugin, 1f);

            Console.WriteLine("--- The rest is bought:");
            foreach (PurchaseInteraction p in objects) p.available = false;
            Host.Run(plugin, 1f);

            Console.WriteLine("--- The teleporter is charged:");
            stage.teleporter.FinishCharging();
            UnityEngine.Object.Destroy(plugin);
        }
    }
}
