/*
 * Plugin entry point. It applies the Harmony patches in this assembly, registers the bait name,
 * and attaches four builders to Jotunn's OnVanillaPrefabsAvailable event. The builders clone
 * vanilla prefabs into the fish trap piece, fish net, fishing pole and Klippfisk soup. Each
 * builder unsubscribes itself on entry, so it runs at most once per session. The trap builder
 * strips the beehive clone's behaviour, hides its model and adds a crate of primitive cubes plus a
 * FishTrap component. The plugin also polls the ship the local player stands on, logging each ship
 * type's control offset once, and starts loading a net sound.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace CalreTo
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.belmelix.fishingmod";
        public const string PluginName = "BelmeLixFishing";
        public const string PluginVersion = "0.88.9";

        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            // One Harmony instance, keyed by the plugin GUID, applies every [HarmonyPatch] class
            // in this assembly.
            new Harmony(PluginGuid).PatchAll();

            // Uncooked Neck Tail bait (see OdinFishingBait.cs).
            OdinFishingBait.RegisterLocalization();
            // All four builders share this event. Each removes itself first thing, so a repeated
            // event does not build a prefab twice.
            PrefabManager.OnVanillaPrefabsAvailable += CreateFishTrapPiece;
            PrefabManager.OnVanillaPrefabsAvailable += CreateFishNetItem;
            PrefabManager.OnVanillaPrefabsAvailable += CreateFishingPoleItem;
            PrefabManager.OnVanillaPrefabsAvailable += CreateKlippfiskSoupItem;

            // Diagnostic: logs each ship type's ShipControlls local offset once per
            // client session, whenever the local player stands on a ship.
            InvokeRepeating(nameof(LogShipControlsOffset), 2f, 2f);

            StartCoroutine(CustomAudio.LoadNetBreakSound());
        }

        /// <summary>
        /// Ship type names already logged. HashSet.Add returns false for a name that is already
        /// present, and that check limits logging to once per type.
        /// </summary>
        private readonly HashSet<string> _loggedShipTypes = new HashSet<string>();

        private void LogShipControlsOffset()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            Ship ship = player.GetStandingOnShip();
            if (ship == null || ship.m_shipControlls == null)
            {
                return;
            }
            // Spawned ships carry a (Clone) suffix. Stripping it gives every instance of one ship
            // prefab the same key.
            string shipName = ship.name.Replace("(Clone)", "").Trim();
            if (!_loggedShipTypes.Add(shipName))
            {
                return; // Each ship type only logged once per client session
            }
            // The offset is in the ship's local space, so it does not depend on where the ship is
            // or how it is turned.
            Vector3 controlsLocalOffset = ship.transform.InverseTransformPoint(ship.m_shipControlls.transform.position);
            Plugin.Log.LogInfo($"[BelmeLixFishing] Ship '{shipName}' ShipControlls local offset: {controlsLocalOffset}");
        }

        private const float KlippfiskHealth = 29f;
        private const float KlippfiskStamina = 29f;

        /// <summary>
        /// A failed icon load yields null rather than an array holding a null sprite.
        /// </summary>
        private static Sprite[] IconArray(Sprite icon)
        {
            return (icon != null) ? new Sprite[] { icon } : null;
        }

        private void CreateFishTrapPiece()
        {
            // Unsubscribing before anything else means the handler stays detached even when it
            // returns early after a failed clone.
            PrefabManager.OnVanillaPrefabsAvailable -= CreateFishTrapPiece;

            // FishTrap reads a ZNetView from this same object without a null check, so the cloned
            // base must carry one.
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab("OdinFishTrap", "piece_beehive");
            if (prefab == null)
            {
                Log.LogError("Failed to clone piece_beehive for the fish trap - is Jotunn loaded correctly?");
                return;
            }

            // The beehive's own behaviour has no place on a fish trap.
            Beehive beehive = prefab.GetComponent<Beehive>();
            if (beehive != null)
            {
                Object.Destroy(beehive);
            }
            SpawnOnDamaged spawnOnDamaged = prefab.GetComponent<SpawnOnDamaged>();
            if (spawnOnDamaged != null)
            {
                Object.Destroy(spawnOnDamaged);
            }

            // A local y of 0.5 puts this point inside the crate, which spans prefab y 0 to 0.8.
            // FishTrap shows the caught fish here and drops catches around it when the inventory
            // is full.
            Transform spawnPoint = new GameObject("FishSpawnPoint").transform;
            spawnPoint.SetParent(prefab.transform, false);
            spawnPoint.localPosition = new Vector3(0f, 0.5f, 0f);

            BuildSlatCrate(prefab.transform);
            // FishTrap needs this reference: it drops extracted fish at the spawn point and skips
            // the fish visual when the point is null.
            prefab.AddComponent<FishTrap>().m_spawnPoint = spawnPoint;

            PieceConfig config = new PieceConfig
            {
                PieceTable = "Hammer",
                Category = "Crafting",
                Name = "Fish Trap",
                Icon = CustomIcons.Load("BelmeLixFishing-trap-icon.png"),
                CraftingStation = "piece_workbench",
                Description = "A slatted crate that traps a fish of the local waters. Build it at the water's surface, somewhere fish actually swim by.",
                Requirements = new[]
                {
                    new RequirementConfig("Wood", 4, 0, true),
                    new RequirementConfig("Resin", 1, 0, true),
                    new RequirementConfig("DeerHide", 1, 0, true),
                }
            };
            CustomPiece customPiece = new CustomPiece(prefab, true, config);
            PieceManager.Instance.AddPiece(customPiece);

            Log.LogInfo($"{PluginName} {PluginVersion}: fish trap piece registered");
        }

        // Hides the cloned model, keeping its materials, and builds an open crate
        // of slats (corner posts, three rows of side slats, a floor and a slatted lid).
        private static void BuildSlatCrate(Transform parent)
        {
            // Only the first renderer's materials are reused, for every slat. With no renderers,
            // materials stays null and the cubes keep the primitive's default material.
            MeshRenderer[] renderers = parent.GetComponentsInChildren<MeshRenderer>();
            Material[] materials = (renderers.Length != 0) ? renderers[0].sharedMaterials : null;

            // The renderers are disabled rather than destroyed, so the cloned model remains in the
            // hierarchy but is not drawn.
            foreach (MeshRenderer renderer in renderers)
            {
                renderer.enabled = false;
            }
            // The beehive's colliders are removed. Each cube added below comes with the
            // BoxCollider that CreatePrimitive attaches, and those colliders become the trap's
            // collision.
            foreach (Collider collider in parent.GetComponentsInChildren<Collider>())
            {
                Object.Destroy(collider);
            }
            // Passing true includes inactive children, so effects that are not yet active are
            // disabled as well.
            foreach (ParticleSystem particles in parent.GetComponentsInChildren<ParticleSystem>(true))
            {
                particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                particles.gameObject.SetActive(false);
            }
            foreach (AudioSource audioSource in parent.GetComponentsInChildren<AudioSource>(true))
            {
                audioSource.Stop();
                audioSource.enabled = false;
            }

            Transform crate = new GameObject("SlatCrateVisual").transform;
            crate.SetParent(parent, false);
            // The crate's local frame is centred 0.4 up. Its 0.8-high posts therefore run from the
            // prefab origin to 0.8.
            crate.localPosition = new Vector3(0f, 0.4f, 0f);

            Vector3[] cornerPosts =
            {
                new Vector3(0.4f, 0f, 0.4f),
                new Vector3(0.4f, 0f, -0.4f),
                new Vector3(-0.4f, 0f, 0.4f),
                new Vector3(-0.4f, 0f, -0.4f),
            };
            foreach (Vector3 post in cornerPosts)
            {
                AddSlatCube(crate, post, new Vector3(0.05f, 0.8f, 0.05f), materials);
            }

            // Each row is centred in one of three equal bands of the 0.8-high side. Row 0: -0.4 +
            // 0.8 * 0.5 / 3 ≈ -0.267. Row 1 gives 0. Row 2 gives ≈ 0.267.
            for (int row = 0; row < 3; row++)
            {
                float y = -0.4f + 0.8f * (row + 0.5f) / 3f;
                AddSlatCube(crate, new Vector3(0f, y, 0.4f), new Vector3(0.8f, 0.04f, 0.05f), materials);
                AddSlatCube(crate, new Vector3(0f, y, -0.4f), new Vector3(0.8f, 0.04f, 0.05f), materials);
                AddSlatCube(crate, new Vector3(0.4f, y, 0f), new Vector3(0.05f, 0.04f, 0.8f), materials);
                AddSlatCube(crate, new Vector3(-0.4f, y, 0f), new Vector3(0.05f, 0.04f, 0.8f), materials);
            }

            // The floor is a single thin board covering the whole bottom, at the crate's lowest
            // point.
            AddSlatCube(crate, new Vector3(0f, -0.4f, 0f), new Vector3(0.8f, 0.04f, 0.8f), materials);

            // This equals the top side row's y (-0.4 + 0.8 * 2.5 / 3), so the lid slats lie level
            // with that row rather than at the post tops (0.4).
            float lidHeight = 0.26666668f;
            for (int slat = 0; slat < 3; slat++)
            {
                // The lid slats are spaced along z with the same three-band formula the side rows
                // use along y.
                float z = -0.4f + 0.8f * (slat + 0.5f) / 3f;
                AddSlatCube(crate, new Vector3(0f, lidHeight, z), new Vector3(0.8f, 0.04f, 0.05f), materials);
            }
        }

        /// <summary>
        /// A primitive cube is one unit on each side, so the scale given here is the slat's full
        /// size in crate units.
        /// </summary>
        private static void AddSlatCube(Transform parent, Vector3 localPosition, Vector3 size, Material[] materials)
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            if (materials != null && materials.Length != 0)
            {
                // Assigning sharedMaterials points every slat at the same material instances
                // instead of per-cube copies.
                cube.GetComponent<MeshRenderer>().sharedMaterials = materials;
            }
            // Passing false makes the position and scale below relative to the crate, instead of
            // keeping the cube's world placement.
            cube.transform.SetParent(parent, false);
            cube.transform.localPosition = localPosition;
            cube.transform.localScale = size;
        }

        private void CreateKlippfiskSoupItem()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= CreateKlippfiskSoupItem;

            // The CarrotSoup clone supplies a working food item. Only the name, icon, recipe, food
            // values and texture are changed here.
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab("OdinKlippfisk", "CarrotSoup");
            if (prefab == null)
            {
                Log.LogError("Failed to clone CarrotSoup for Klippfisk - is Jotunn loaded correctly?");
                return;
            }

            ItemConfig config = new ItemConfig
            {
                Name = "Klippfisk",
                Icons = IconArray(CustomIcons.Load("klippfisk-icon.png")),
                Description = "A hearty soup of cooked fish, carrot and thistle.",
                CraftingStation = "piece_cauldron",
                MinStationLevel = 1,
                Requirements = new[]
                {
                    new RequirementConfig("FishCooked", 1, 0, true),
                    new RequirementConfig("Carrot", 2, 0, true),
                    new RequirementConfig("Thistle", 1, 0, true),
                }
            };
            CustomItem customItem = new CustomItem(prefab, true, config);
            ItemManager.Instance.AddItem(customItem);

            // Fixed food values.
            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // These values are written to the clone's shared item data after it is registered, and
            // they replace whatever CarrotSoup carried.
            shared.m_food = KlippfiskHealth;
            shared.m_foodStamina = KlippfiskStamina;

            ApplyKlippfiskTexture(prefab);

            Log.LogInfo($"{PluginName} {PluginVersion}: Klippfisk soup registered");
        }

        // Reuses CarrotSoup's own mesh, only swapping the first material's main
        // texture for the embedded klippfisk texture.
        private const string KlippfiskTextureResource = "BelmeLixFishing_klippfisk_texture.png";

        private void ApplyKlippfiskTexture(GameObject prefab)
        {
            // Only the first MeshRenderer in the hierarchy is re-textured.
            MeshRenderer renderer = prefab.GetComponentInChildren<MeshRenderer>();
            if (renderer == null || renderer.sharedMaterials.Length == 0 || renderer.sharedMaterials[0] == null)
            {
                Log.LogWarning("[Klippfisk] no material found to re-texture");
                return;
            }

            Texture2D texture = LoadKlippfiskTexture();
            if (texture == null)
            {
                return;
            }

            Material[] materials = renderer.sharedMaterials;
            Material sharedMaterial = materials[0];
            // new Material copies the shared material. The texture swap therefore stays on this
            // clone and does not touch the material CarrotSoup uses.
            Material material = new Material(sharedMaterial)
            {
                mainTexture = texture,
            };
            materials[0] = material;

            // The sharedMaterials getter returns a copy of the array, so the edited array must be
            // assigned back for the renderer to use it.
            renderer.sharedMaterials = materials;
        }

        // A plain PNG embedded in the DLL.
        private Texture2D LoadKlippfiskTexture()
        {
            byte[] bytes = CustomIcons.ReadResource(KlippfiskTextureResource);
            if (bytes == null)
            {
                Log.LogWarning("[Klippfisk] embedded resource not found: " + KlippfiskTextureResource);
                return null;
            }
            // LoadImage replaces the initial 2x2 size with the image's own dimensions. The false
            // argument means no mipmaps are created.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            // If the bytes cannot be decoded, the method returns null and the soup keeps
            // CarrotSoup's original texture.
            if (!texture.LoadImage(bytes))
            {
                Log.LogWarning("[Klippfisk] could not decode " + KlippfiskTextureResource);
                return null;
            }
            return texture;
        }

        private void CreateFishNetItem()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= CreateFishNetItem;

            // The net is a FishingRod clone, and FishNetItemVisualBuilder replaces its look before
            // the item is registered.
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab("OdinFishNet", "FishingRod");
            if (prefab == null)
            {
                Log.LogError("Failed to clone FishingRod for the fish net item - is Jotunn loaded correctly?");
                return;
            }

            FishNetItemVisualBuilder.Build(prefab);

            ItemConfig config = new ItemConfig
            {
                Name = "Fish Net",
                Icons = IconArray(CustomIcons.Load("BelmeLixFishing-net-icon.png")),
                Description = "A net for catching fish from a boat. Attach it to the fish net cleat at a ship's stern and tow it behind you.",
                CraftingStation = "piece_workbench",
                Requirements = new[]
                {
                    new RequirementConfig("DeerHide", 4, 0, true),
                    new RequirementConfig("Stone", 2, 0, true),
                    new RequirementConfig("BronzeNails", 5, 0, true),
                }
            };
            CustomItem customItem = new CustomItem(prefab, true, config);
            ItemManager.Instance.AddItem(customItem);

            Log.LogInfo($"{PluginName} {PluginVersion}: fish net item registered");
        }

        private void CreateFishingPoleItem()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= CreateFishingPoleItem;

            // The pole also starts from FishingRod. Its visuals, ammo type and cast speed are
            // changed below.
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab("OdinFishPole", "FishingRod");
            if (prefab == null)
            {
                Log.LogError("Failed to clone FishingRod for the fishing pole item - is Jotunn loaded correctly?");
                return;
            }

            FishPoleVisualBuilder.Build(prefab);

            ItemConfig config = new ItemConfig
            {
                Name = "Fishing Pole",
                Icons = IconArray(CustomIcons.Load("BelmeLixFishing-pole-icon.png")),
                Description = "A simple fishing pole. Baited with uncooked Neck Tail, it catches Meadows fish.",
                CraftingStation = "piece_workbench",
                MinStationLevel = 1,
                Requirements = new[]
                {
                    new RequirementConfig("Wood", 1, 0, true),
                    new RequirementConfig("Resin", 1, 0, true),
                    new RequirementConfig("LeatherScraps", 1, 0, true),
                }
            };
            CustomItem customItem = new CustomItem(prefab, true, config);
            ItemManager.Instance.AddItem(customItem);

            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // This matches the ammo type NeckTailBaitFlagPatch gives Neck Tail, so Neck Tail is
            // the ammo this pole draws.
            shared.m_ammoType = OdinFishingBait.NeckTailAmmoType;
            // A shorter cast than the vanilla rod.
            shared.m_attack.m_projectileVel *= FishingPoleTuning.ThrowSpeedScale;
            // The minimum speed is scaled by the same factor as the maximum, so their ratio is
            // unchanged.
            shared.m_attack.m_projectileVelMin *= FishingPoleTuning.ThrowSpeedScale;

            Log.LogInfo($"{PluginName} {PluginVersion}: fishing pole item registered");
        }
    }
}
