using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CalreTo
{
    /// <summary>
    /// Trigger zone on ring 0 that claims fish and small creatures into the net and starts the net
    /// break when a large creature touches it.
    /// </summary>
    public class NetCatchZone : MonoBehaviour
    {
        private static readonly HashSet<string> NetBreakingCreatures = new HashSet<string> { "Serpent", "Troll", "Bear", "Lox", "Abomination" };
        private static readonly Dictionary<string, int> FixedQualityCreatures = new Dictionary<string, int>
        {
            { "Leech", 5 },
            { "Neck", 5 },
            { "Greyling", 5 },
            { "Boar", 5 },
            { "Deer", 5 },
        };

        private const float NetBreakDelaySeconds = 1.5f;
        private const string NetPrefabName = "OdinFishNet";

        public System.Action OnNetLost;
        public Transform CleatAnchor;
        public NetDeployState DeployState;
        public ZNetView ShipView;

        private bool m_netBreaking;

        public NetFishCollector Collector;

        private void OnTriggerEnter(Collider other) => TryCatch(other);
        private void OnTriggerStay(Collider other) => TryCatch(other);


        private void TryCatch(Collider other)
        {
            // With no deploy state wired the zone counts as always armed.
            bool armed = DeployState == null || DeployState.IsDeployed;

            // Creature check first — creatures are Characters, not Fish, and need a distinct treatment.
            Character creature = other.GetComponentInParent<Character>();
            if (creature != null)
            {
                // Spawned objects carry a "(Clone)" suffix, so it is stripped before the name is
                // looked up in the creature tables.
                string creatureName = creature.gameObject.name.Replace("(Clone)", "").Trim();

                if (NetBreakingCreatures.Contains(creatureName))
                {
                    // Large creatures break the net, even when it is not deployed; only the first contact triggers it.
                    if (!m_netBreaking)
                    {
                        m_netBreaking = true;
                        HandleNetBreakingCreature();
                    }
                    return;
                }
                if (armed && FixedQualityCreatures.TryGetValue(creatureName, out int fixedQ))
                {
                    // Small creatures are caught with the quality given in FixedQualityCreatures.
                    HandleFixedQualityCatch(creature, creatureName, fixedQ);
                    return;
                }
                // Any other character falls through to the fish handling below.
            }

            // Fish are only caught while the net is deployed.
            Fish fish = other.GetComponentInParent<Fish>();
            // Characters not in either table also reach here, and they are caught only if they
            // carry a Fish component too.
            if (!armed || fish == null) return;

            ZNetView fishView = fish.GetComponent<ZNetView>();
            if (fishView == null || !fishView.IsValid()) return;

            ItemDrop itemDrop = fish.GetComponent<ItemDrop>();
            string fishName = fish.gameObject.name.Replace("(Clone)", "").Trim();
            int quality = itemDrop != null ? itemDrop.m_itemData.m_quality : 1;

            // A reservation that succeeds adds to the collector's total at once, so a later early
            // return still leaves that quality counted.
            if (Collector != null && !Collector.TryReserve(quality))
            {
                // Net is full — fish escapes rather than being claimed.
                return;
            }

            // Position and effect list are read before Destroy, since the fish object is not used
            // after it is destroyed.
            Vector3 splashPos = fish.transform.position;
            EffectList jumpEffects = fish.m_jumpEffects;

            // Ownership is claimed first so that this client is the one allowed to destroy the
            // networked object.
            fishView.ClaimOwnership();
            fishView.Destroy();
            VanillaEffects.CreateSilently(jumpEffects, splashPos, Quaternion.identity);

            Plugin.Log.LogInfo($"[Net] caught {fishName} q{quality} at {splashPos}");

            // The RPC goes to the ship's view so the catch record lives on the ship's ZDO, which
            // the collector reads.
            ReportCaught(fishName, quality);
        }

        private void ReportCaught(string species, int quality)
        {
            if (ShipView != null && ShipView.IsValid())
                ShipView.InvokeRPC("RPC_OdinNetFishCaught", species, quality);
        }

        // Fixed-quality creature catch: no roll needed — the quality comes straight from FixedQualityCreatures.
        private void HandleFixedQualityCatch(Character character, string species, int quality)
        {
            ZNetView charView = character.GetComponent<ZNetView>();
            if (charView == null || !charView.IsValid()) return;

            if (Collector != null && !Collector.TryReserve(quality))
            {
                // Net is full — creature escapes rather than being claimed.
                return;
            }

            Vector3 splashPos = character.transform.position;

            charView.ClaimOwnership();
            charView.Destroy();
            VanillaEffects.CreateSilently(VanillaEffects.GetFallbackSplashEffect(), splashPos, Quaternion.identity);

            ReportCaught(species, quality);
        }


        // Big creatures smash the net on contact — play a crunch, wait, drop the net item where the net is, and signal OnNetLost.
        private void HandleNetBreakingCreature()
        {
            CustomAudio.PlayNetBreakSound(transform.position);
            StartCoroutine(DelayedNetBreak());
        }

        /// <summary>
        /// The delay lets the break sound play before the net item appears; m_netBreaking is never
        /// reset, so this runs at most once per zone.
        /// </summary>
        private IEnumerator DelayedNetBreak()
        {
            yield return new WaitForSeconds(NetBreakDelaySeconds);

            // Play the place effect at the cleat anchor where the net lets go.
            if (CleatAnchor != null)
                VanillaEffects.GetPlaceEffect().Create(CleatAnchor.position, Quaternion.identity);

            DropNetItem();
            OnNetLost?.Invoke();
        }

        private void DropNetItem()
        {
            // If the scene or prefab is missing, no item drops, but OnNetLost still fires after
            // this returns.
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(NetPrefabName) : null;
            if (prefab == null)
            {
                return;
            }
            // Lifted 0.25 m so the dropped item does not spawn inside the ring's position.
            Vector3 pos = transform.position + Vector3.up * 0.25f;
            Instantiate(prefab, pos, Quaternion.identity);
        }
    }
}
