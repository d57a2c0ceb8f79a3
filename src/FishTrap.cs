using UnityEngine;

namespace CalreTo
{
    /// <summary>
    /// Trap state lives in the ZDO (count, species, deploy time), so every client reads the same
    /// catch; only the owner advances it, and each client keeps its own visual.
    /// </summary>
    public class FishTrap : MonoBehaviour, Hoverable, Interactable
    {
        public string m_name = "Fish Trap";
        public int m_maxFish = 1;
        public string m_extractText = "Collect";
        public string m_checkText = "Check";
        public string m_emptyText = "(Empty)";
        public Transform m_spawnPoint;

        private ZNetView m_nview;

        // Fallback species for a trap that has no species stored.
        private const string DefaultFish = "Fish1";
        // Trapped catches are always quality 1.
        private const int TrappedFishQuality = 1;
        // How long after the trap is (re)deployed before it can catch a fish.
        private const float FishActivationDelaySec = 300f;
        // How often an empty trap re-checks for a nearby fish.
        private const float FishCheckIntervalSec = 2f;
        // How close a fish must be to be caught.
        private const float FishCatchRadius = 5f;

        // ZDO keys - saved worlds depend on them, so they never change.
        private const string KeyPlacedTimeSec = "OdinFishTrap_PlacedTimeSec"; // ZNet time when deployed or last emptied (-1 = not set yet)
        private const string KeyCount = "OdinFishTrap_Count"; // 0 or 1 - always empty or holding exactly one fish
        private const string KeySpecies = "OdinFishTrap_Species"; // the held fish's prefab name

        // Size of the caught-fish visual shown inside the trap.
        private const float CaughtFishRadius = 0.25f;

        /// <summary>
        /// Client-local only, never networked; SyncCaughtFishVisual rebuilds it from the ZDO count
        /// on every client.
        /// </summary>
        private GameObject m_caughtFishVisual;

        // The deploy time of the catch this client last took; until the owner's reset changes it,
        // the stale count offers that catch again, so it is not taken twice.
        private long m_extractedPlacedTimeSec = -1L;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            // A view with no ZDO (such as the prefab itself or a ghost) registers no RPC and
            // starts no polling.
            if (m_nview.GetZDO() == null)
            {
                return;
            }
            // Only the owner writes the start time, and only when unset, so reloading a saved trap
            // keeps its original timer rather than restarting it.
            if (m_nview.IsOwner() && m_nview.GetZDO().GetLong(KeyPlacedTimeSec, -1L) == -1L && ZNet.instance != null)
            {
                // First time this trap exists in the world - start the delay at once.
                m_nview.GetZDO().Set(KeyPlacedTimeSec, (long)ZNet.instance.GetTimeSeconds());
            }
            m_nview.Register("RPC_Extract", RPC_Extract);
            // Runs on every client, but UpdateFishTrap itself returns at once unless this instance
            // owns the ZDO.
            InvokeRepeating("UpdateFishTrap", 0f, FishCheckIntervalSec);
            // Cheap and ZDO-driven - polled so the visual follows the stored count
            // whatever changed it.
            InvokeRepeating("SyncCaughtFishVisual", 0.5f, 1f);
        }

        public string GetHoverText()
        {
            int fishCount = GetFishCount();
            // The count is 0 or 1, so with m_maxFish at 1 this shows "( 1 / 1 )" when full.
            if (fishCount > 0)
            {
                return Localization.instance.Localize(m_name + " ( " + fishCount + " / " + m_maxFish + " )\n[<color=yellow><b>$KEY_Use</b></color>] " + m_extractText);
            }
            return Localization.instance.Localize(m_name + " " + m_emptyText + "\n[<color=yellow><b>$KEY_Use</b></color>] " + m_checkText);
        }

        public string GetHoverName()
        {
            return m_name;
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public bool Interact(Humanoid character, bool repeat, bool alt)
        {
            // Holding the use key would otherwise extract again every frame.
            if (repeat)
            {
                return false;
            }
            if (GetFishCount() > 0)
            {
                Extract(character);
            }
            // Returns true even when empty, so the use on an empty trap still counts as handled.
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        private void UpdateFishTrap()
        {
            if (!m_nview.IsValid() || !m_nview.IsOwner())
            {
                return;
            }
            // Keeps the single-fish rule: the count never goes past m_maxFish.
            if (GetFishCount() >= m_maxFish)
            {
                return; // Already holding one - nothing more can come in until the player empties it.
            }
            if (!ZNet.instance)
            {
                return;
            }

            long placedTimeSec = m_nview.GetZDO().GetLong(KeyPlacedTimeSec, -1L);
            if (placedTimeSec < 0L)
            {
                return;
            }
            // Example: deployed at time 1000, the trap can first catch at 1300, five minutes on at
            // the default delay.
            if ((long)ZNet.instance.GetTimeSeconds() - placedTimeSec < FishActivationDelaySec)
            {
                return; // Still settling in.
            }

            TryCatchNearbyFish();
        }

        private void TryCatchNearbyFish()
        {
            // Takes the first qualifying fish in the overlap order and stops, so at most one fish
            // is caught per check.
            foreach (Collider collider in Physics.OverlapSphere(transform.position, FishCatchRadius))
            {
                // Match on the Fish component itself, not the name.
                Fish fish = collider.GetComponentInParent<Fish>();
                if (fish == null || !fish.enabled)
                {
                    continue;
                }
                ZNetView fishView = fish.GetComponent<ZNetView>();
                if (fishView == null || !fishView.IsValid())
                {
                    continue;
                }

                // Spawned instances carry "(Clone)"; stripping it leaves the prefab name that
                // Extract later resolves through ZNetScene.
                string speciesPrefabName = fish.gameObject.name.Replace("(Clone)", "").Trim();

                // Destroy on a ZNetView needs ownership, so the fish is claimed first or it would
                // survive the catch.
                fishView.ClaimOwnership();
                fishView.Destroy();
                // Written only after the fish is destroyed, so a caught fish is never both free in
                // the water and held in the trap.
                AddFish(speciesPrefabName);
                break;
            }
        }

        private void AddFish(string species)
        {
            m_nview.GetZDO().Set(KeySpecies, species);
            m_nview.GetZDO().Set(KeyCount, 1);
        }

        private int GetFishCount()
        {
            if (m_nview == null || !m_nview.IsValid())
            {
                return 0;
            }
            return m_nview.GetZDO().GetInt(KeyCount, 0);
        }

        private void Extract(Humanoid character)
        {
            long placedTimeSec = m_nview.GetZDO().GetLong(KeyPlacedTimeSec, -1L);
            if (GetFishCount() <= 0 || placedTimeSec == m_extractedPlacedTimeSec)
            {
                return;
            }

            // DefaultFish covers a ZDO that holds a count but no species.
            string species = m_nview.GetZDO().GetString(KeySpecies, DefaultFish);
            GameObject prefab = ZNetScene.instance.GetPrefab(species);
            ItemDrop catchItem = (prefab != null) ? prefab.GetComponent<ItemDrop>() : null;
            if (catchItem == null)
            {
                Debug.LogWarning("[BelmeLixFishing] Unknown fish prefab '" + species + "', skipping extract.");
                // The count is left as it is, so the trap stays full rather than losing the catch
                // without a trace.
                return;
            }

            // A clone, so changing quality and stack never touches the prefab's shared item data.
            ItemDrop.ItemData fishData = catchItem.m_itemData.Clone();
            fishData.m_dropPrefab = prefab;
            fishData.m_worldLevel = (byte)Game.m_worldLevel;
            fishData.m_quality = TrappedFishQuality;
            fishData.m_stack = 1;

            // When the inventory is full the fish still leaves the trap, dropped on the ground,
            // and the trap is reset either way.
            if (!character.GetInventory().AddItem(fishData))
            {
                // No room - drop it next to the trap instead.
                Vector2 offset = Random.insideUnitCircle * 0.5f;
                // Scatters the drop up to 0.5 units around the spawn point so repeated drops don't
                // stack exactly.
                Vector3 dropPos = m_spawnPoint.position + new Vector3(offset.x, 0f, offset.y);
                ItemDrop dropped = Instantiate(prefab, dropPos, Quaternion.identity).GetComponent<ItemDrop>();
                if (dropped != null)
                {
                    dropped.SetQuality(TrappedFishQuality);
                }
            }

            m_extractedPlacedTimeSec = placedTimeSec;
            // Sent as an RPC so the ZDO owner clears the count, since other clients cannot write
            // it.
            m_nview.InvokeRPC("RPC_Extract"); // RPC_Extract checks GetFishCount() itself.
        }

        private void RPC_Extract(long caller)
        {
            // Guards against a second RPC arriving for the same catch, which would restart the
            // delay a second time.
            if (GetFishCount() <= 0)
            {
                return;
            }

            DespawnCaughtFishVisual();
            ResetTrap();
        }

        private void ResetTrap()
        {
            m_nview.GetZDO().Set(KeyCount, 0);
            // Empty species; a later extract with a count set would look up "" and fail into the
            // unknown-prefab warning.
            m_nview.GetZDO().Set(KeySpecies, "");
            if (ZNet.instance != null)
            {
                // Start the delay over.
                m_nview.GetZDO().Set(KeyPlacedTimeSec, (long)ZNet.instance.GetTimeSeconds());
            }
        }

        // Keeps the little fish-in-a-crate visual in step with whatever the ZDO
        // count currently says.
        private void SyncCaughtFishVisual()
        {
            // Skips a trap whose view is no longer valid, such as one being destroyed.
            if (!m_nview.IsValid())
            {
                return;
            }

            bool hasFish = GetFishCount() > 0;
            if (hasFish && (m_caughtFishVisual == null))
            {
                SpawnCaughtFishVisual(m_nview.GetZDO().GetString(KeySpecies, DefaultFish));
            }
            else if (!hasFish && (m_caughtFishVisual != null))
            {
                DespawnCaughtFishVisual();
            }
        }

        private void SpawnCaughtFishVisual(string speciesPrefabName)
        {
            // Clears any earlier visual first so a trap never shows two fish.
            DespawnCaughtFishVisual();
            if (m_spawnPoint == null)
            {
                return;
            }

            m_caughtFishVisual = CaughtFishVisualFactory.Spawn(speciesPrefabName, m_spawnPoint.position, null, CaughtFishRadius);
            if (m_caughtFishVisual != null)
            {
                // Parented with world position kept so the fish moves with the trap.
                m_caughtFishVisual.transform.SetParent(m_spawnPoint, true);
            }
        }

        private void DespawnCaughtFishVisual()
        {
            if (m_caughtFishVisual != null)
            {
                Object.Destroy(m_caughtFishVisual);
                m_caughtFishVisual = null;
            }
        }
    }
}
