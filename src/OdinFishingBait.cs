/*
 * Makes Neck Tail usable as fishing bait. It registers an English name for a custom ammo type,
 * retypes the NeckTail item as non-equipable ammo of that type, and adds Neck Tail to the bait
 * list of each fish that wakes in the Meadows. The fishing pole built in Plugin is given the same
 * ammo type constant, which is what pairs the bait with the pole.
 */
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace CalreTo
{
    internal static class OdinFishingBait
    {
        /// <summary>
        /// The leading $ makes this a localization token; its key without the $ is the entry
        /// registered below.
        /// </summary>
        public const string NeckTailAmmoType = "$ammo_odin_necktail";

        // Display name for the Neck Tail ammo type.
        public static void RegisterLocalization()
        {
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();
            string language = "English";
            localization.AddTranslation(language, new Dictionary<string, string>
            {
                { "ammo_odin_necktail", "Neck Tail" }
            });
        }
    }

    // Turns Neck Tail into bait: non-equipable ammo of the mod's own ammo type,
    // which the fishing pole uses.
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class NeckTailBaitFlagPatch
    {
        /// <summary>
        /// Set once the NeckTail prefab's shared data has been changed, so later ObjectDB.Awake
        /// calls in the same session do nothing.
        /// </summary>
        private static bool _applied;

        private static void Postfix(ObjectDB __instance)
        {
            if (_applied)
            {
                return;
            }
            GameObject neckTail = __instance.GetItemPrefab("NeckTail");
            // With no NeckTail in this database, _applied stays false, so a later Awake can try
            // again.
            if (neckTail == null)
            {
                return;
            }

            ItemDrop.ItemData.SharedData shared = neckTail.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_itemType = ItemDrop.ItemData.ItemType.AmmoNonEquipable;
            shared.m_ammoType = OdinFishingBait.NeckTailAmmoType;
            _applied = true;
        }
    }

    // Lets every Meadows fish take Neck Tail as bait.
    [HarmonyPatch(typeof(Fish), "Awake")]
    internal static class MeadowsFishBaitPatch
    {
        private static void Postfix(Fish __instance)
        {
            // The biome is read at the fish's position when it wakes. A fish elsewhere, or one
            // that wakes before a world generator exists, keeps only its own baits.
            if ((WorldGenerator.instance == null) || (WorldGenerator.instance.GetBiome(__instance.transform.position) != Heightmap.Biome.Meadows))
            {
                return;
            }
            GameObject prefab = ZNetScene.instance.GetPrefab("NeckTail");
            if (prefab == null)
            {
                return;
            }
            ItemDrop neckTailItem = prefab.GetComponent<ItemDrop>();

            // The ItemDrop references are compared, so a fish that already lists Neck Tail gets no
            // duplicate entry.
            if (__instance.m_baits.Exists((Fish.BaitSetting bait) => bait.m_bait == neckTailItem))
            {
                return; // Base game already listed it
            }
            __instance.m_baits.Add(new Fish.BaitSetting
            {
                m_bait = neckTailItem, m_chance = 1f
            });
        }
    }
}
