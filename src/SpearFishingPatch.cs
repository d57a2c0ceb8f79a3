using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CalreTo;

// ============================================================
// Spear fishing: a thrown spear (Projectile.Setup with a Spears
// skill item) gets a catcher component that checks for fish near
// the projectile.
//
// Uses a point check (Physics.OverlapSphere at the projectile's
// position each physics frame), not full trajectory hit-testing - a
// spear passing within the small radius below of a fish catches it,
// and the live Fish object is despawned through its ZNetView.
// ============================================================
[HarmonyPatch(typeof(Projectile), "Setup")]
internal static class SpearFishingSetupPatch
{
    /// <summary>
    /// Only items using the Spears skill get the catcher; other projectiles are left unchanged.
    /// </summary>
    private static void Postfix(Projectile __instance, ItemDrop.ItemData item)
    {
        if (item == null || item.m_shared == null ||
            item.m_shared.m_skillType != Skills.SkillType.Spears)
        {
            return;
        }

        __instance.gameObject.AddComponent<SpearFishCatcher>();
    }
}

internal class SpearFishCatcher : MonoBehaviour
{
    /// <summary>
    /// Private Projectile fields are read through Harmony field refs; the field names must match
    /// the game's fields exactly.
    /// </summary>
    private static readonly AccessTools.FieldRef<Projectile, bool> DidHit =
        AccessTools.FieldRefAccess<Projectile, bool>("m_didHit");
    private static readonly AccessTools.FieldRef<Projectile, ItemDrop.ItemData> SpawnItem =
        AccessTools.FieldRefAccess<Projectile, ItemDrop.ItemData>("m_spawnItem");

    private const float CatchRadius = 0.3f;
    private Projectile m_projectile;
    private ZNetView m_nview;
    private bool m_doneScanning;

    private void Awake()
    {
        m_projectile = GetComponent<Projectile>();
        m_nview = GetComponent<ZNetView>();
    }

    private void FixedUpdate()
    {
        // Only the projectile's owner scans, so one throw cannot claim the same fish on several
        // clients.
        if (m_projectile == null || m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_doneScanning)
        {
            return;
        }

        // Read before the scan, so on the frame the spear hits, a fish within range is still
        // caught.
        bool didHit = DidHit(m_projectile);

        foreach (Collider c in Physics.OverlapSphere(transform.position, CatchRadius))
        {
            Fish fish = c.GetComponentInParent<Fish>();
            if (fish == null || !fish.enabled)
            {
                continue;
            }

            ZNetView fishView = fish.GetComponent<ZNetView>();
            if (fishView == null || !fishView.IsValid())
            {
                continue;
            }

            // The scene name with "(Clone)" stripped is used as the prefab name for spawning the
            // fish later.
            string species = fish.name.Replace("(Clone)", "").Trim();
            ItemDrop itemDrop = fish.GetComponent<ItemDrop>();
            // Falls back to quality 1 when the fish has no ItemDrop.
            int quality = itemDrop != null ? itemDrop.m_itemData.m_quality : 1;

            // Ownership is claimed before Destroy so the despawn is allowed to happen on this
            // client.
            fishView.ClaimOwnership();
            fishView.Destroy();

            // Register what was caught against this spear's thrown-item
            // data; the drop and pickup patches below hand it out later.
            ItemDrop.ItemData result = SpawnItem(m_projectile);
            if (result != null)
            {
                SpearFishRegistry.RegisterCatch(result, species, quality);
                Plugin.Log.LogInfo($"[SpearFish] caught {species} q{quality} at {transform.position}, registered against thrown weapon for later pickup");
            }
            else
            {
                Plugin.Log.LogWarning($"[SpearFish] caught a fish but this weapon's m_spawnItem was null - m_respawnItemOnHit may be off for this spear, so it may never become a real pickupable item at all");
            }

            // At most one fish per throw; scanning stops after the first valid catch.
            m_doneScanning = true;
            return;
        }

        // If the spear already hit something without a fish nearby,
        // stop scanning.
        if (didHit)
        {
            m_doneScanning = true;
        }
    }
}

// ============================================================
// Records what got caught against thrown-spear item instances
// (Projectile.m_spawnItem) until the spear is dropped as an item.
// ============================================================
internal static class SpearFishRegistry
{
    internal const string KeySpearedSpecies = "OdinSpearedFishSpecies";
    internal const string KeySpearedQuality = "OdinSpearedFishQuality";

    /// <summary>
    /// A static, in-memory map: entries that are never consumed stay for the rest of the session
    /// and are lost on restart. A second catch on the same item overwrites the first.
    /// </summary>
    private static readonly Dictionary<ItemDrop.ItemData, (string Species, int Quality)> PendingCatches =
        new Dictionary<ItemDrop.ItemData, (string, int)>();

    internal static void RegisterCatch(ItemDrop.ItemData weaponItem, string species, int quality)
    {
        PendingCatches[weaponItem] = (species, quality);
    }

    internal static bool TryConsumeCatch(ItemDrop.ItemData weaponItem, out string species, out int quality)
    {
        if (weaponItem != null && PendingCatches.TryGetValue(weaponItem, out (string Species, int Quality) entry))
        {
            // Consumed on read, so a catch is tagged onto at most one dropped item.
            PendingCatches.Remove(weaponItem);
            species = entry.Species;
            quality = entry.Quality;
            return true;
        }

        species = null;
        quality = 0;
        return false;
    }
}

// ============================================================
// When a spear with a registered catch is dropped as an item, tag the
// dropped item's ZDO with the caught species and quality and show the
// fish on it.
// ============================================================
[HarmonyPatch(typeof(ItemDrop), "DropItem",
    typeof(ItemDrop.ItemData), typeof(int), typeof(Vector3), typeof(Quaternion))]
internal static class SpearFishDropItemPatch
{
    private static void Postfix(ItemDrop.ItemData item, ItemDrop __result)
    {
        if (__result == null || !SpearFishRegistry.TryConsumeCatch(item, out string species, out int quality))
        {
            return;
        }

        ZNetView nview = __result.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid())
        {
            return;
        }

        // The awake and pickup patches read the same keys.
        nview.GetZDO().Set(SpearFishRegistry.KeySpearedSpecies, species);
        nview.GetZDO().Set(SpearFishRegistry.KeySpearedQuality, quality);

        SpearFishDecoration.EnsureAttached(__result.gameObject);
    }
}

[HarmonyPatch(typeof(ItemDrop), "Awake")]
internal static class SpearFishAwakePatch
{
    private static void Postfix(ItemDrop __instance)
    {
        ZNetView nview = __instance.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid())
        {
            return;
        }

        // Re-attach the decoration to items that were tagged before
        // (e.g. loaded from save or created on another client).
        string species = nview.GetZDO().GetString(SpearFishRegistry.KeySpearedSpecies, "");

        if (string.IsNullOrEmpty(species))
        {
            return;
        }

        SpearFishDecoration.EnsureAttached(__instance.gameObject);
    }
}

internal class SpearFishDecoration : MonoBehaviour
{
    private const float DecorationRadius = 0.1f;
    private ZNetView m_nview;

    internal static void EnsureAttached(GameObject go)
    {
        // Both the drop patch and the awake patch may call this; the check keeps the component
        // from being added twice.
        if (go.GetComponent<SpearFishDecoration>() == null)
        {
            go.AddComponent<SpearFishDecoration>();
        }
    }
    private GameObject m_decoration;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    private void FixedUpdate()
    {
        // Retried every physics frame until a decoration exists, so a ZDO that is not ready yet or
        // a failed spawn is tried again next frame.
        if (m_decoration != null || m_nview == null || !m_nview.IsValid())
        {
            return;
        }

        string species = m_nview.GetZDO().GetString(SpearFishRegistry.KeySpearedSpecies, "");

        if (string.IsNullOrEmpty(species))
        {
            return;
        }

        m_decoration = CaughtFishVisualFactory.Spawn(species, transform.position, transform, DecorationRadius);
        if (m_decoration == null)
        {
            Plugin.Log.LogWarning($"[SpearFish] CaughtFishVisualFactory.Spawn returned null for '{species}' - no decoration will show");
        }
    }
}

// ============================================================
// Grants the corresponding Fish item (with its original quality) on
// vanilla pickup of a speared-fish-tagged item.
// ============================================================
[HarmonyPatch(typeof(Humanoid), "Pickup", typeof(GameObject), typeof(bool), typeof(bool))]
internal static class SpearedFishPickupPatch
{
    // Reads the tag before pickup, while the picked-up object still exists.
    private static void Prefix(GameObject go, out (string Species, int Quality)? __state)
    {
        __state = null;
        if (go == null)
        {
            return;
        }

        ZNetView nview = go.GetComponent<ZNetView>();
        ZDO zdo = nview != null && nview.IsValid() ? nview.GetZDO() : null;
        if (zdo == null)
        {
            return;
        }

        string species = zdo.GetString(SpearFishRegistry.KeySpearedSpecies, "");
        if (string.IsNullOrEmpty(species))
        {
            return;
        }

        // Read in the Prefix because a successful pickup may destroy the object before the Postfix
        // runs; quality defaults to 1.
        __state = (species, zdo.GetInt(SpearFishRegistry.KeySpearedQuality, 1));
    }

    private static void Postfix(Humanoid __instance, bool __result, (string Species, int Quality)? __state)
    {
        // The fish is granted only when the pickup itself succeeded.
        if (!__result || __state == null)
        {
            return;
        }

        Plugin.Log.LogInfo($"[SpearFish] granting {__state.Value.Species} q{__state.Value.Quality} to {__instance.name} on spear pickup");
        GrantFishItem(__instance, __state.Value.Species, __state.Value.Quality);
    }

    private static void GrantFishItem(Humanoid character, string species, int quality)
    {
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(species) : null;
        ItemDrop itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (itemDrop == null)
        {
            return;
        }

        // A clone of the prefab's data, so the prefab's own shared ItemData is never changed.
        ItemDrop.ItemData itemData = itemDrop.m_itemData.Clone();
        itemData.m_dropPrefab = prefab;
        itemData.m_worldLevel = (byte)Game.m_worldLevel;
        itemData.m_quality = quality;
        itemData.m_stack = 1;

        if (!character.GetInventory().AddItem(itemData))
        {
            // No room - drop on the ground instead.
            GameObject spawned = UnityEngine.Object.Instantiate(prefab, character.transform.position, Quaternion.identity);
            ItemDrop spawnItemDrop = spawned.GetComponent<ItemDrop>();
            if (spawnItemDrop != null)
            {
                spawnItemDrop.SetQuality(quality);
            }
        }
    }
}
