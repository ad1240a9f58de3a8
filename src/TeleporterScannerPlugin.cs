/*
 * A BepInEx plugin for Risk of Rain 2 that counts the purchasable objects still available on the
 * map and shows them in an on-screen panel while the local player's best interactable is the
 * teleporter. Update drives everything on unscaled-time timers: it rebuilds the grouped counts
 * every half second, checks the look target every 0.2 seconds, fades the panel, and, when 3D
 * fallback icons are on, renders one model preview per frame into a shared icon cache. Rebuild
 * turns each group into an entry with a picture from the embedded PNGs, a cached 3D preview or a
 * tint color, and OnGUI draws those entries. Separately, a server-side handler spawns a
 * chest-scanner pulse at the teleporter when it finishes charging.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;
using BepInEx.Configuration;
using System.Reflection;

namespace TeleporterScanner
{
    [BepInPlugin("com.example.teleporterscanner", "TeleporterScanner", "2.5.0")]
    public class TeleporterScannerPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Read on every Update and every Rebuild, so toggling it in the config takes effect
        /// without a restart.
        /// </summary>
        ConfigEntry<bool> showIcons;
        ConfigEntry<bool> radarOnCharge;
        ConfigEntry<bool> use3dFallback;
        /// <summary>
        /// Every model preview is drawn centered on this point, and the warm-up cube is placed 1000
        /// units above it.
        /// </summary>
        static readonly Vector3 PreviewOrigin = new Vector3(0f, -5000f, 0f);

        /// <summary>
        /// One row of the panel: the localized display name, how many available objects share it,
        /// an optional icon (an embedded picture or a RenderTexture preview), and the tint used for
        /// the fallback square and the count text.
        /// </summary>
        class Entry
        {
            public string Name;
            public int Count;
            public Texture Icon;
            public Color Tint;
        }

        /// <summary>
        /// Embedded pictures keyed by resource name with prefix and extension removed, for example
        /// "shrine_blood"; filled once in Awake.
        /// </summary>
        readonly Dictionary<string, Texture2D> pictures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Keyed by localized display name; a stored null means no picture matched, so
        /// GetPictureKey is not rerun for that name.
        /// </summary>
        readonly Dictionary<string, string> pictureKeyCache = new Dictionary<string, string>();
        bool guiWarmedUp;
        /// <summary>
        /// Fade level of the panel from 0 to 1, moved toward panelVisible in Update and used by
        /// OnGUI as the draw alpha.
        /// </summary>
        float panelAlpha;
        bool previewWarmedUp;
        List<Entry> warmupEntries;
        readonly List<Entry> entries = new List<Entry>();
        readonly Dictionary<string, string> nameCache = new Dictionary<string, string>();
        /// <summary>
        /// 3D previews keyed by display name; a null value records a failed or empty render so
        /// PreloadOneIcon does not try that name again.
        /// </summary>
        readonly Dictionary<string, RenderTexture> iconCache = new Dictionary<string, RenderTexture>();
        GameObject scannerPrefab;
        int total;
        bool panelVisible;
        /// <summary>
        /// Unscaled-time deadlines for the three Update timers; they start at 0, so each task runs
        /// on the first frame.
        /// </summary>
        float nextLookCheck, nextRebuild, nextPreload;
        GUIStyle textStyle, headerStyle, shadowStyle, headerShadowStyle;
        Camera previewCamera;
        Light previewLight;

        /// <summary>
        /// Binds the three settings, loads the embedded pictures before any Rebuild can look them
        /// up, and hooks the global teleporter-charged event.
        /// </summary>
        void Awake()
        {
            showIcons = Config.Bind("General", "ShowIcons", true,
                "Show small pictures of the real in-game models next to each object type.");
            radarOnCharge = Config.Bind("General", "RadarWhenTeleporterCharged", true,
                "When the teleporter is fully charged, send out a Radar Scanner pulse that shows remaining objects for about 10 seconds.");
            use3dFallback = Config.Bind("General", "Use3DModelsWhenNoPicture", false,
                "If an object has no picture, draw a small image of its real 3D model instead of a colored square.");

            LoadAllPictures();
            TeleporterInteraction.onTeleporterChargedGlobal += OnTeleporterCharged;
            Logger.LogInfo("TeleporterScanner 2.5 loaded!");
        }

        void OnDestroy()
        {
            // The event is static, so without this the handler would stay registered after the
            // plugin object is destroyed.
            TeleporterInteraction.onTeleporterChargedGlobal -= OnTeleporterCharged;
        }

        void OnTeleporterCharged(TeleporterInteraction teleporter)
        {
            // Does nothing when the setting is off; the null check guards the teleporter position
            // read below.
            if (!radarOnCharge.Value || teleporter == null) return;
            // NetworkServer.Spawn only works on the server, so clients return here and rely on the
            // host's spawn reaching them.
            if (!NetworkServer.active) return;

            try
            {
                GameObject prefab = GetScannerPrefab();
                if (prefab == null)
                {
                    Logger.LogWarning("Radar Scanner effect was not found, pulse skipped.");
                    return;
                }
                // The pulse is placed one unit above the teleporter's position.
                GameObject effect = Instantiate(prefab, teleporter.transform.position + Vector3.up, Quaternion.identity);
                NetworkServer.Spawn(effect);
            }
            catch (Exception exc)
            {
                Logger.LogWarning("Could not create radar pulse: " + exc.Message);
            }
        }

        /// <summary>
        /// Returns the cached prefab once found; Addressables is tried first and waited on
        /// synchronously, then the Resources path. If both give null, nothing is cached and the
        /// next call tries again.
        /// </summary>
        GameObject GetScannerPrefab()
        {
            if (scannerPrefab != null) return scannerPrefab;
            try
            {
                scannerPrefab = UnityEngine.AddressableAssets.Addressables
                    .LoadAssetAsync<GameObject>("RoR2/Base/Scanner/ChestScanner.prefab")
                    .WaitForCompletion();
            }
            catch (Exception e) { Logger.LogWarning("Addressables load failed: " + e.Message); }
            if (scannerPrefab == null)
                scannerPrefab = Resources.Load<GameObject>("Prefabs/NetworkedObjects/ChestScanner");
            return scannerPrefab;
        }

        /// <summary>
        /// Renders a throwaway cube once so the preview camera and light get created and a first
        /// render runs before any real icon is made. The cube is destroyed at once and the returned
        /// texture is released and destroyed, since only the side effect is wanted.
        /// </summary>
        void WarmUpPreview()
        {
            try
            {
                GameObject dummy = GameObject.CreatePrimitive(PrimitiveType.Cube);
                dummy.hideFlags = HideFlags.HideAndDontSave;
                dummy.transform.position = PreviewOrigin + Vector3.up * 1000f;
                RenderTexture warm = RenderPreview(dummy);
                DestroyImmediate(dummy);
                if (warm != null) { warm.Release(); Destroy(warm); }
            }
            catch (Exception exc) { Logger.LogWarning("Preview warm-up failed: " + exc.Message); }
        }

        /// <summary>
        /// Produces entries for the first invisible GUI draw: one whose name holds every printable
        /// ASCII character from space (32) to tilde (126), 95 in all, and one with a white texture
        /// as icon so the icon path is also drawn.
        /// </summary>
        List<Entry> BuildWarmupEntries()
        {
            string all = "";
            for (char c = ' '; c <= '~'; c++) all += c;
            return new List<Entry>
            {
                new Entry { Name = all, Count = 1, Tint = Color.white },
                new Entry { Name = "Warm up", Count = 2, Tint = Color.red, Icon = Texture2D.whiteTexture }
            };
        }

        /// <summary>
        /// Order per frame: fade, one-time preview warm-up, icon preload, rebuild, look check. The
        /// panel therefore shows counts that are at most half a second old and reacts to gaze
        /// within 0.2 seconds.
        /// </summary>
        void Update()
        {
            float now = Time.unscaledTime;
            // At 6 units per second a full fade from 0 to 1, or back, takes about 1/6 of a second
            // regardless of time scale.
            panelAlpha = Mathf.MoveTowards(panelAlpha, panelVisible ? 1f : 0f,
                Time.unscaledDeltaTime * 6f);

            if (!previewWarmedUp && showIcons.Value && use3dFallback.Value)
            {
                // Set before the call so a warm-up that throws is not retried every frame.
                previewWarmedUp = true;
                WarmUpPreview();
            }

            if (showIcons.Value && use3dFallback.Value && now >= nextPreload)
            {
                // nextPreload is pushed back only when nothing was left to render, so while
                // uncached objects exist one preview is made on every frame; once all are done the
                // scan repeats every 0.25 seconds.
                if (!PreloadOneIcon()) nextPreload = now + 0.25f;
            }
            if (now >= nextRebuild)
            {
                nextRebuild = now + 0.5f;
                Rebuild();
            }
            if (now >= nextLookCheck)
            {
                nextLookCheck = now + 0.2f;
                panelVisible = IsLookingAtTeleporter();
            }
        }

        /// <summary>
        /// Looks each token up in the game's language table once and keeps the result for the
        /// plugin's lifetime.
        /// </summary>
        string GetName(string token)
        {
            string n;
            if (!nameCache.TryGetValue(token, out n))
            {
                n = Language.GetString(token);
                nameCache[token] = n;
            }
            return n;
        }

        /// <summary>
        /// Scans the tracked purchase interactions with the same filter as Rebuild and renders a
        /// preview for the first display name that has no cache entry. Returns true after rendering
        /// one, false when every current name is already cached, which limits rendering to one
        /// model per frame.
        /// </summary>
        bool PreloadOneIcon()
        {
            var all = InstanceTracker.GetInstancesList<PurchaseInteraction>();
            foreach (PurchaseInteraction p in all)
            {
                if (p == null || !p.isActiveAndEnabled || !p.available) continue;
                if (string.IsNullOrEmpty(p.displayNameToken)) continue;
                string name = GetName(p.displayNameToken);
                if (!iconCache.ContainsKey(name))
                {
                    // Stored even when MakeIcon returns null, so a model that cannot be rendered
                    // is skipped on later scans.
                    iconCache[name] = MakeIcon(name, p);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the first local user has a body whose InteractionDriver currently picks
        /// an object that is, or sits under, a TeleporterInteraction; GetComponentInParent lets a
        /// child object of the teleporter count too.
        /// </summary>
        bool IsLookingAtTeleporter()
        {
            LocalUser user = LocalUserManager.GetFirstLocalUser();
            if (user == null || user.cachedBody == null) return false;
            InteractionDriver driver = user.cachedBody.GetComponent<InteractionDriver>();
            if (driver == null) return false;
            GameObject obj = driver.FindBestInteractableObject();
            if (obj == null) return false;
            return obj.GetComponentInParent<TeleporterInteraction>() != null;
        }

        /// <summary>
        /// Recomputes entries and total from scratch. Available, enabled interactions with a name
        /// token are grouped by localized name, so different objects that share a display name
        /// become one row; groups are sorted by size, largest first, and LINQ's stable sort keeps
        /// ties in order of first appearance.
        /// </summary>
        void Rebuild()
        {
            entries.Clear();
            total = 0;

            var all = InstanceTracker.GetInstancesList<PurchaseInteraction>();
            var groups = all
                .Where(p => p != null && p.isActiveAndEnabled && p.available
                            && !string.IsNullOrEmpty(p.displayNameToken))
                .GroupBy(p => GetName(p.displayNameToken))
                .OrderByDescending(g => g.Count())
                .ToList();

            foreach (var g in groups)
            {
                // The group's first member decides tint, picture key and preview for the whole
                // row.
                PurchaseInteraction sample = g.First();
                Entry e = new Entry { Name = g.Key, Count = g.Count(), Tint = GetTint(sample) };

                if (showIcons.Value)
                {
                    string pk;
                    if (!pictureKeyCache.TryGetValue(g.Key, out pk))
                    {
                        pk = GetPictureKey(g.Key, sample);
                        pictureKeyCache[g.Key] = pk;
                    }
                    Texture2D pic;
                    // The embedded picture wins; a 3D preview is used only if no picture matched
                    // and the fallback setting is on.
                    if (pk != null && pictures.TryGetValue(pk, out pic)) e.Icon = pic;
                    // GetIcon only reads the cache, so Rebuild never renders; a row shows its
                    // preview once PreloadOneIcon has made it.
                    if (e.Icon == null && use3dFallback.Value) e.Icon = GetIcon(g.Key, sample);
                }

                entries.Add(e);
                total += e.Count;
            }
        }

        /// <summary>
        /// Reads every embedded resource under the TeleporterScanner.Images prefix ending in .png
        /// and decodes it into a texture. Any exception stops the loop and only logs, keeping
        /// whatever loaded before it.
        /// </summary>
        void LoadAllPictures()
        {
            try
            {
                Assembly asm = typeof(TeleporterScannerPlugin).Assembly;
                foreach (string res in asm.GetManifestResourceNames())
                {
                    if (!res.StartsWith("TeleporterScanner.Images.") || !res.EndsWith(".png")) continue;
                    // For "TeleporterScanner.Images.shrine_blood.png" this removes the prefix and
                    // the four characters of ".png", giving "shrine_blood".
                    string key = res.Substring("TeleporterScanner.Images.".Length,
                        res.Length - "TeleporterScanner.Images.".Length - 4);

                    using (System.IO.Stream s = asm.GetManifestResourceStream(res))
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        s.CopyTo(ms);
                        // The 2x2 size is a placeholder; LoadImage resizes the texture to the
                        // decoded PNG, and textures that fail to decode are destroyed rather than
                        // stored.
                        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        tex.hideFlags = HideFlags.HideAndDontSave;
                        tex.filterMode = FilterMode.Bilinear;
                        tex.wrapMode = TextureWrapMode.Clamp;
                        if (ImageConversion.LoadImage(tex, ms.ToArray())) pictures[key] = tex;
                        else Destroy(tex);
                    }
                }
                Logger.LogInfo("Loaded " + pictures.Count + " pictures.");
            }
            catch (Exception exc) { Logger.LogWarning("Could not load pictures: " + exc.Message); }
        }

        // One picture per kind of map object. null means no picture.
        static string GetPictureKey(string displayName, PurchaseInteraction p)
        {
            // Matches on the localized name, the raw token and the object name together,
            // upper-cased, so a keyword in any of the three counts. Order matters: an equipment
            // drone reaches the DRONE branch and gets "equipment_drone" before the later EQUIPMENT
            // checks, and a drone with no listed subtype falls through to the checks below.
            string u = (displayName + " " + p.displayNameToken + " " + p.gameObject.name).ToUpperInvariant();
            if (u.Contains("TC-280") || u.Contains("TC280") || u.Contains("MEGADRONE")) return "tc280";
            if (u.Contains("EMERGENCY")) return "emergency_drone";
            if (u.Contains("TURRET")) return "gunner_turret";
            if (u.Contains("DRONE"))
            {
                if (u.Contains("INCINERATOR") || u.Contains("FLAMETHROWER")) return "incinerator_drone";
                if (u.Contains("MISSILE")) return "missile_drone";
                if (u.Contains("HEALING")) return "healing_drone";
                if (u.Contains("EQUIPMENT")) return "equipment_drone";
                if (u.Contains("GUNNER")) return "gunner_drone";
            }
            if (u.Contains("NEWT")) return "newt_altar";
            if (u.Contains("ALTAR OF GOLD") || u.Contains("GOLDSHORES")) return "altar_gold";

            // Unlike the other groups, an unmatched shrine returns null here instead of falling
            // through to the printer and chest checks.
            if (u.Contains("SHRINE"))
            {
                if (u.Contains("BLOOD")) return "shrine_blood";
                if (u.Contains("CHANCE")) return "shrine_chance";
                if (u.Contains("COMBAT")) return "shrine_combat";
                if (u.Contains("RESTACK") || u.Contains("ORDER")) return "shrine_order";
                if (u.Contains("MOUNTAIN") || u.Contains("SHRINEBOSS")) return "shrine_mountain";
                if (u.Contains("WOODS") || u.Contains("HEALING")) return "shrine_woods";
                return null;
            }
            if (u.Contains("DUPLICATOR") || u.Contains("PRINTER"))
            {
                if (u.Contains("MILITARY") || u.Contains("MILI-TECH") || u.Contains("MILI TECH")) return "mili_printer";
                if (u.Contains("WILD") || u.Contains("OVERGROWN")) return "overgrown_printer";
                if (u.Contains("LARGE") || u.Contains("UNCOMMON")) return "printer_uncommon";
                return "printer";
            }
            if (u.Contains("SCRAPPER")) return "scrapper";

            if (u.Contains("RADIO") || u.Contains("SCANNER")) return "radio_scanner";

            // Tested before the plain multishop check, so a triple equipment shop gets its own
            // picture.
            if (u.Contains("EQUIPMENT") && (u.Contains("MULTISHOP") || u.Contains("TRIPLE"))) return "equipment_triple";
            if (u.Contains("MULTISHOP") || u.Contains("TRIPLE")) return "multishop";
            if (u.Contains("EQUIPMENT")) return "equipment_barrel";

            // ENCRUSTED and LOCKBOXVOID come before LOCKBOX, since "LOCKBOXVOID" also contains
            // "LOCKBOX".
            if (u.Contains("ENCRUSTED") || u.Contains("LOCKBOXVOID")) return "encrusted_cache";
            if (u.Contains("LOCKBOX")) return "rusty_lockbox";
            if (u.Contains("CRADLE") || u.Contains("VOIDCHEST")) return "void_cradle";
            if (u.Contains("LUNAR") && (u.Contains("POD") || u.Contains("CHEST"))) return "lunar_pod";
            if (u.Contains("LEGENDARY") || u.Contains("GOLDCHEST")) return "legendary_chest";
            if (u.Contains("ADAPTIVE") || u.Contains("CASINO")) return "adaptive_chest";
            if (u.Contains("CLOAKED") || u.Contains("STEALTH")) return "cloaked_chest";

            // Any remaining name with CHEST and none of the earlier keywords ends up as
            // small_chest.
            if (u.Contains("CHEST"))
            {
                if (u.Contains("DAMAGE")) return "chest_damage";
                if (u.Contains("HEALING")) return "chest_healing";
                if (u.Contains("UTILITY")) return "chest_utility";
                if (u.Contains("CHEST2") || u.Contains("LARGE")) return "large_chest";
                return "small_chest";
            }
            return null;
        }

        // Color for the entries that have no picture from the picture file.
        static Color GetTint(PurchaseInteraction p)
        {
            // Uses only the token and object name, not the localized text. First match wins: a
            // void lockbox contains VOID and becomes purple before the LOCKBOX copper check, and
            // any drone or turret is grey even when it also names equipment.
            string t = (p.displayNameToken + " " + p.gameObject.name).ToUpperInvariant();
            Color white = new Color(0.92f, 0.92f, 0.92f);
            Color green = new Color(0.30f, 0.80f, 0.30f);
            Color red = new Color(0.90f, 0.20f, 0.20f);
            Color gold = new Color(0.95f, 0.85f, 0.20f);
            Color orange = new Color(1.00f, 0.55f, 0.10f);
            Color blue = new Color(0.30f, 0.60f, 1.00f);
            Color purple = new Color(0.70f, 0.30f, 0.90f);
            Color grey = new Color(0.60f, 0.62f, 0.65f);
            Color copper = new Color(0.60f, 0.40f, 0.20f);

            if (t.Contains("DRONE") || t.Contains("TURRET") || t.Contains("GUNNER")) return grey;
            if (t.Contains("VOID")) return purple;
            if (t.Contains("LUNAR")) return blue;
            if (t.Contains("EQUIPMENT")) return orange;
            if (t.Contains("LOCKBOX")) return copper;
            if (t.Contains("NEWT") || t.Contains("BAZAAR") || t.Contains("GOLDSHORES")) return blue;

            if (t.Contains("SHRINE"))
            {
                if (t.Contains("BLOOD")) return red;
                if (t.Contains("COMBAT")) return orange;
                if (t.Contains("CHANCE")) return gold;
                if (t.Contains("MOUNTAIN")) return blue;
                if (t.Contains("WOODS") || t.Contains("HEALING")) return green;
                if (t.Contains("ORDER")) return grey;
                return gold;
            }
            // These three keywords pick the tint by their first tier word, so GREENTORED gives
            // red, WHITETOGREEN green and REDTOWHITE white.
            if (t.Contains("GREENTORED")) return red;
            if (t.Contains("WHITETOGREEN")) return green;
            if (t.Contains("REDTOWHITE")) return white;

            if (t.Contains("DUPLICATOR"))
            {
                if (t.Contains("MILITARY")) return red;
                if (t.Contains("WILD")) return gold;
                if (t.Contains("LARGE")) return green;
                return white;
            }
            if (t.Contains("DAMAGE")) return red;
            if (t.Contains("UTILITY")) return gold;
            if (t.Contains("GOLDCHEST") || t.Contains("LEGENDARY")) return red;
            if (t.Contains("CHEST2") || t.Contains("LARGE")) return green;
            if (t.Contains("CHEST1")) return white;
            return white;
        }

        /// <summary>
        /// Returns the preview cached under this display name, or null when none was made yet or
        /// rendering failed.
        /// </summary>
        Texture GetIcon(string key, PurchaseInteraction sample)
        {
            RenderTexture cached;
            return iconCache.TryGetValue(key, out cached) ? cached : null;
        }

        /// <summary>
        /// Turns any rendering exception into a logged warning and a null icon.
        /// </summary>
        RenderTexture MakeIcon(string key, PurchaseInteraction sample)
        {
            try { return RenderPreview(sample.gameObject); }
            catch (Exception exc) { Logger.LogWarning("Could not render icon for " + key + ": " + exc.Message); return null; }
        }

        /// <summary>
        /// Creates the preview camera and light once; both stay in the scene hidden and unsaved and
        /// are reused for every preview.
        /// </summary>
        void EnsurePreviewObjects()
        {
            if (previewCamera != null && previewLight != null) return;

            GameObject camGo = new GameObject("TeleporterScannerPreviewCamera");
            camGo.hideFlags = HideFlags.HideAndDontSave;
            previewCamera = camGo.AddComponent<Camera>();
            // Disabled so it draws only when RenderPreview calls Render on it.
            previewCamera.enabled = false;
            previewCamera.clearFlags = CameraClearFlags.SolidColor;
            previewCamera.backgroundColor = new Color(0.08f, 0.14f, 0.24f, 1f);
            previewCamera.fieldOfView = 30f;
            previewCamera.nearClipPlane = 0.05f;
            // Only layer 0 is culled in, matching the layer passed to Graphics.DrawMesh in
            // RenderPreview.
            previewCamera.cullingMask = 1; // layer Default
            previewCamera.allowHDR = false;
            previewCamera.allowMSAA = false;

            GameObject lightGo = new GameObject("TeleporterScannerPreviewLight");
            lightGo.hideFlags = HideFlags.HideAndDontSave;
            previewLight = lightGo.AddComponent<Light>();
            previewLight.type = LightType.Directional;
            previewLight.intensity = 1.3f;
            previewLight.shadows = LightShadows.None;
            lightGo.transform.rotation = Quaternion.Euler(40f, -35f, 0f);
            // Kept off except around the Render call in RenderPreview.
            previewLight.enabled = false;
        }

        /// <summary>
        /// Draws copies of the target's enabled mesh and skinned-mesh renderers into a new 96x96
        /// texture without moving the real object. Returns null when there is nothing to draw;
        /// otherwise the caller owns the returned RenderTexture.
        /// </summary>
        RenderTexture RenderPreview(GameObject target)
        {
            EnsurePreviewObjects();

            var renderers = target.GetComponentsInChildren<Renderer>(false)
                .Where(r => r.enabled && (r is MeshRenderer || r is SkinnedMeshRenderer))
                .ToList();
            if (renderers.Count == 0) return null;

            // Starts from the first renderer's bounds so empty space at the origin is not included
            // in the total.
            Bounds bounds = renderers[0].bounds;
            foreach (Renderer r in renderers) bounds.Encapsulate(r.bounds);
            // The 0.1 floor keeps the camera distance above zero for tiny or flat models.
            float radius = Mathf.Max(bounds.extents.magnitude, 0.1f);

            // Center the model on the render position without changing its rotation.
            Matrix4x4 toPreview = Matrix4x4.Translate(PreviewOrigin - bounds.center);

            foreach (Renderer r in renderers)
            {
                Mesh mesh = null;
                MeshRenderer mr = r as MeshRenderer;
                if (mr != null)
                {
                    MeshFilter mf = mr.GetComponent<MeshFilter>();
                    if (mf != null) mesh = mf.sharedMesh;
                }
                else
                {
                    SkinnedMeshRenderer smr = r as SkinnedMeshRenderer;
                    if (smr != null) mesh = smr.sharedMesh;
                }
                if (mesh == null) continue;

                // The translation is applied after the object's own transform, so each part keeps
                // its world rotation and scale and the combined bounds center lands on
                // PreviewOrigin.
                Matrix4x4 matrix = toPreview * r.localToWorldMatrix;
                Material[] mats = r.sharedMaterials;
                // Stops at whichever runs out first, submeshes or materials, and skips empty
                // material slots.
                for (int sub = 0; sub < mesh.subMeshCount && sub < mats.Length; sub++)
                {
                    // With the camera argument the mesh is queued for this camera only and is
                    // drawn on its next Render below.
                    if (mats[sub] != null)
                        Graphics.DrawMesh(mesh, matrix, mats[sub], 0, previewCamera, sub);
                }
            }

            // The camera sits above the model, toward +x and on the -z side, looking back at
            // PreviewOrigin.
            Vector3 dir = new Vector3(0.6f, 0.45f, -1f).normalized;
            // Places the camera so the bounding sphere fits the 30-degree view with a 10 percent
            // margin; for radius 1, sin(15°) is about 0.259, so distance is about 4.25 and the far
            // plane about 7.25.
            float distance = radius / Mathf.Sin(previewCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 1.1f;
            previewCamera.farClipPlane = distance + radius * 3f;
            previewCamera.transform.position = PreviewOrigin + dir * distance;
            previewCamera.transform.LookAt(PreviewOrigin);

            // 96x96 color with a 16-bit depth buffer; it is not released here because it stays in
            // iconCache as the row's icon.
            RenderTexture rt = new RenderTexture(96, 96, 16, RenderTextureFormat.ARGB32);
            rt.Create();
            previewCamera.targetTexture = rt;
            previewLight.enabled = true;
            previewCamera.Render();
            previewLight.enabled = false;
            previewCamera.targetTexture = null;
            return rt;
        }

        /// <summary>
        /// Built lazily on the first OnGUI call, because GUI.skin can only be read inside OnGUI;
        /// textStyle being non-null marks all four as ready.
        /// </summary>
        void EnsureStyles()
        {
            if (textStyle != null) return;
            textStyle = new GUIStyle(GUI.skin.label);
            textStyle.fontSize = 18;
            textStyle.alignment = TextAnchor.MiddleLeft;
            textStyle.wordWrap = false;
            textStyle.richText = true;
            textStyle.normal.textColor = Color.white;
            headerStyle = new GUIStyle(textStyle);
            headerStyle.fontSize = 20;
            headerStyle.fontStyle = FontStyle.Bold;
            shadowStyle = new GUIStyle(textStyle);
            // Shadow styles turn rich text off and are given the plain string, so tags never show
            // in the black copy.
            shadowStyle.richText = false;
            shadowStyle.normal.textColor = Color.black;
            headerShadowStyle = new GUIStyle(headerStyle);
            headerShadowStyle.richText = false;
            headerShadowStyle.normal.textColor = Color.black;
        }

        void OnGUI()
        {
            EnsureStyles();

            // First repaint: draw a nearly invisible panel once so the later first real draw is not slow.
            if (!guiWarmedUp)
            {
                // Only a Repaint event actually draws, so layout and input events wait until the
                // first repaint arrives.
                if (Event.current.type != EventType.Repaint) return;
                guiWarmedUp = true;
                if (warmupEntries == null) warmupEntries = BuildWarmupEntries();
                // The 0.02 alpha makes this draw almost invisible; the total of 3 is just a value
                // to print.
                DrawPanel(warmupEntries, 3, 0.02f);
                return;
            }

            // Skips drawing once the fade is nearly done, so a hidden panel costs nothing.
            if (panelAlpha <= 0.01f) return;
            DrawPanel(entries, total, panelAlpha);
        }

        /// <summary>
        /// Draws a solid rectangle by tinting the white texture, multiplying the color's own alpha
        /// by the panel fade, then restores GUI.color.
        /// </summary>
        static void FillRect(Rect r, Color col, float alpha)
        {
            Color old = GUI.color;
            GUI.color = new Color(col.r, col.g, col.b, col.a * alpha);
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = old;
        }

        /// <summary>
        /// Draws the plain text offset by 1.5 pixels in the shadow style at 80 percent of the
        /// current alpha, then the rich text on top.
        /// </summary>
        static void DrawShadowed(Rect r, string rich, string plain, GUIStyle main, GUIStyle shadow)
        {
            Color old = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, old.a * 0.8f);
            GUI.Label(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), plain, shadow);
            GUI.color = old;
            GUI.Label(r, rich, main);
        }

        /// <summary>
        /// Lays out and draws the panel for any entry list; everything is scaled from a
        /// 1080-pixel-high screen and all colors go through alpha so the panel fades as a whole.
        /// </summary>
        void DrawPanel(List<Entry> list, int totalCount, float alpha)
        {
            Color oldColor = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, alpha);

            // A 720-pixel screen gives 0.667, clamped up to 0.8; 1440 gives 1.333; 2160 gives 2,
            // clamped down to 1.6.
            float scale = Mathf.Clamp(Screen.height / 1080f, 0.8f, 1.6f);
            bool withIcons = showIcons.Value;
            float iconSize = 48f * scale;
            float rowH = (withIcons ? 54f : 28f) * scale;
            float panelW = 400f * scale;
            float pad = 12f * scale;
            float headerH = 34f * scale;
            float accentW = 4f * scale;

            // Quadratic ease-out: the panel slides in from the left and slows down at the end.
            float eased = 1f - (1f - alpha) * (1f - alpha);
            // At alpha 0 the panel starts at -20 scaled pixels, half a slide left of its rest
            // place; at alpha 0.5, eased is 0.75 and x is 10 scaled pixels; at alpha 1 it rests at
            // 20.
            float panelX = (20f - (1f - eased) * 40f) * scale;
            float panelY = Screen.height * 0.3f;

            // Font sizes are reset on every draw because the screen height, and therefore the
            // scale, can change.
            textStyle.fontSize = Mathf.RoundToInt(18f * scale);
            shadowStyle.fontSize = textStyle.fontSize;
            headerStyle.fontSize = Mathf.RoundToInt(20f * scale);
            headerShadowStyle.fontSize = headerStyle.fontSize;

            // At scale 1 with icons and three rows: 3 × 54 + 40 = 202 for content, plus 24 padding
            // and 34 header gives 260. An empty list reserves only 30 for the message line.
            float contentH = list.Count == 0 ? 30f * scale : list.Count * rowH + 40f * scale;
            float totalH = pad * 2 + headerH + contentH;

            // One shared background and a thin accent strip instead of a box for each icon and row.
            FillRect(new Rect(panelX, panelY, panelW, totalH), new Color(0.04f, 0.06f, 0.09f, 0.88f), alpha);
            FillRect(new Rect(panelX, panelY, accentW, totalH), new Color(0.30f, 0.75f, 1f, 1f), alpha);

            float x = panelX + accentW + pad;
            float innerW = panelW - accentW - pad * 2;
            float y = panelY + pad;
            DrawShadowed(new Rect(x, y, innerW, headerH - 4f * scale),
                "Remaining on the map", "Remaining on the map", headerStyle, headerShadowStyle);
            y += headerH;
            FillRect(new Rect(x, y - 3f * scale, innerW, 1f), new Color(1f, 1f, 1f, 0.18f), alpha);

            if (list.Count == 0)
            {
                string done = "Everything is activated!";
                DrawShadowed(new Rect(x, y + 2f * scale, innerW, 26f * scale), done, done, textStyle, shadowStyle);
                // The early return must still restore GUI.color, or the fade alpha would leak into
                // other GUI drawing.
                GUI.color = oldColor;
                return;
            }

            for (int i = 0; i < list.Count; i++)
            {
                Entry en = list[i];
                Rect row = new Rect(x, y, innerW, rowH);
                // Odd rows get a faint band so neighboring rows are easier to tell apart.
                if (i % 2 == 1) FillRect(row, new Color(1f, 1f, 1f, 0.05f), alpha);

                float textX = x + 4f * scale;
                if (withIcons)
                {
                    // Centers the icon vertically in the row; at scale 1 that is a 48-pixel box
                    // with 3 pixels above and below.
                    Rect icon = new Rect(textX, y + (rowH - iconSize) * 0.5f, iconSize, iconSize);
                    FillRect(icon, new Color(0f, 0f, 0f, 0.7f), alpha);
                    Rect inner = new Rect(icon.x + 2f * scale, icon.y + 2f * scale,
                        icon.width - 4f * scale, icon.height - 4f * scale);
                    if (en.Icon != null)
                    {
                        // 3D previews (RenderTexture) are drawn without alpha blending.
                        GUI.DrawTexture(inner, en.Icon, ScaleMode.ScaleToFit, !(en.Icon is RenderTexture));
                    }
                    else FillRect(inner, en.Tint, alpha);
                    // Text starts after the icon box plus a 12-pixel gap; without icons it starts
                    // 4 pixels from the inner edge.
                    textX += iconSize + 12f * scale;
                }

                // Mixing 25 percent white into the tint lightens the count text so dark tints stay
                // readable on the dark background.
                string hex = ColorUtility.ToHtmlStringRGB(Color.Lerp(en.Tint, Color.white, 0.25f));
                string rich = "<b><color=#" + hex + ">" + en.Count + "×</color></b>  " + en.Name;
                string plain = en.Count + "×  " + en.Name;
                DrawShadowed(new Rect(textX, y, innerW - (textX - x), rowH), rich, plain, textStyle, shadowStyle);
                y += rowH;
            }

            // The total is the sum passed in, which for real entries is the total Rebuild added up
            // from the row counts.
            FillRect(new Rect(x, y + 4f * scale, innerW, 1f), new Color(1f, 1f, 1f, 0.18f), alpha);
            string totalText = "Total: " + totalCount;
            DrawShadowed(new Rect(x, y + 8f * scale, innerW, 28f * scale), totalText, totalText, headerStyle, headerShadowStyle);

            GUI.color = oldColor;
        }
    }
}
