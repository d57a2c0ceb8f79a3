/*
 * NetCatchZone reserves capacity through TryReserve before it destroys and reports a catch. The
 * caught list comes back through a string on the ship's ZDO, which FixedUpdate reads and parses
 * every physics step. Decoration is incremental by count: entries past m_decoratedCount are
 * spawned, and a list shorter than before despawns everything and respawns it from the start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalreTo
{
    // Tracks the net's capacity and spawns local decoration objects for every caught fish recorded on the ship's ZDO.
    public class NetFishCollector : MonoBehaviour
    {
        private const float WanderFractionOfRingRadius = 0.6f;
        public const int MaxTotalQuality = 15;

        public Transform FishAnchor;
        public float FishAnchorRadius;
        public Transform CreatureAnchor;
        public float CreatureAnchorRadius;
        public ZNetView ShipView;

        private readonly List<GameObject> m_decorations = new List<GameObject>();
        /// <summary>
        /// Number of ZDO entries already handled; a spawn skipped because its anchor is missing
        /// still counts.
        /// </summary>
        private int m_decoratedCount;

        public int TotalQuality { get; private set; }

        // Leech and Neck are shown at the creature anchor, everything else at the fish anchor.
        private static bool IsCreature(string species) => species == "Leech" || species == "Neck";

        public bool TryReserve(int quality)
        {
            // The sum of reserved qualities is capped at 15: with 12 reserved, a quality 3 catch
            // fits exactly and a quality 4 catch is refused, leaving the total unchanged.
            if (TotalQuality + quality > MaxTotalQuality) return false;
            TotalQuality += quality;
            return true;
        }

        private void FixedUpdate()
        {
            if (ShipView == null || !ShipView.IsValid()) return;

            string raw = ShipView.GetZDO().GetString(ShipNetAttachPoint.KeyCaughtFish, "");
            (string Species, int Quality)[] caught = ParseCaughtFish(raw);

            if (caught.Length < m_decoratedCount)
            {
                // Reset: the record shrank — wipe all decoration and start over.
                DespawnAll();
            }

            for (int i = m_decoratedCount; i < caught.Length; i++)
                SpawnDecoration(caught[i].Species);
            m_decoratedCount = caught.Length;
        }

        private void SpawnDecoration(string species)
        {
            bool isCreature = IsCreature(species);
            Transform anchor = isCreature ? CreatureAnchor : FishAnchor;
            float radius = isCreature ? CreatureAnchorRadius : FishAnchorRadius;
            if (anchor == null) return;

            // The wander range is 60% of the anchor ring's radius; with RopeNetBuilder's rings
            // that is about 0.26 for fish and 0.51 for creatures.
            GameObject deco = CaughtFishVisualFactory.Spawn(species, anchor.position, anchor, radius * WanderFractionOfRingRadius);
            m_decorations.Add(deco);
        }

        private void DespawnAll()
        {
            foreach (GameObject deco in m_decorations)
            {
                if (deco != null)
                    Destroy(deco);
            }
            m_decorations.Clear();
            m_decoratedCount = 0;
        }

        private void OnDestroy() => DespawnAll();

        /// <summary>
        /// Entries are "species:quality" joined by ";", and null or empty input gives no entries; a
        /// missing or non-numeric quality becomes 1, so "A:3;B" gives (A, 3) and (B, 1).
        /// </summary>
        public static (string Species, int Quality)[] ParseCaughtFish(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return System.Array.Empty<(string, int)>();
            string[] parts = raw.Split(';');
            var result = new (string, int)[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                string[] pair = parts[i].Split(':');
                int q = pair.Length > 1 && int.TryParse(pair[1], out int parsed) ? parsed : 1;
                result[i] = (pair[0], q);
            }
            return result;
        }
    }
}
