// Stand-in for the game, which no registry serves: only the members that the plug-in, the example and
// the tests call. The host sets up what the game would hold: its objects, its language table, the
// local player and what that player aims at.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class TeleporterInteraction : MonoBehaviour
    {
        public static event Action<TeleporterInteraction> onTeleporterChargedGlobal;

        /// <summary>Called when the charge reaches its end; raises onTeleporterChargedGlobal.</summary>
        public void FinishCharging()
        {
            if (onTeleporterChargedGlobal != null) onTeleporterChargedGlobal(this);
        }
    }

    /// <summary>In InstanceTracker's list from when it is added until it is destroyed.</summary>
    public class PurchaseInteraction : MonoBehaviour
    {
        public string displayNameToken;
        /// <summary>True until the object is bought.</summary>
        public bool available = true;

        void Awake() { InstanceTracker.Add(this); }
        void OnDestroy() { InstanceTracker.Remove(this); }
    }

    public static class InstanceTracker
    {
        static class Instances<T> { public static readonly List<T> list = new List<T>(); }
        public static List<T> GetInstancesList<T>() { return Instances<T>.list; }
        public static void Add<T>(T instance) { Instances<T>.list.Add(instance); }
        public static void Remove<T>(T instance) { Instances<T>.list.Remove(instance); }
    }

    public static class Language
    {
        /// <summary>The game's text by token.</summary>
        public static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token)
        {
            string text;
            return strings.TryGetValue(token, out text) ? text : token;
        }
    }

    public class CharacterBody : MonoBehaviour { }

    public class LocalUser { public CharacterBody cachedBody; }

    public static class LocalUserManager
    {
        public static readonly List<LocalUser> localUsers = new List<LocalUser>();
        public static LocalUser GetFirstLocalUser() { return localUsers.FirstOrDefault(); }
    }

    public class InteractionDriver : MonoBehaviour
    {
        /// <summary>The object that the player aims at, set by the host.</summary>
        public GameObject aimedObject;
        public GameObject FindBestInteractableObject() { return aimedObject; }
    }
}

namespace RoR2.Networking
{
    // The plug-in imports this namespace and uses none of it; a namespace exists only through a type.
    class NetworkNamespace { }
}
