using HarmonyLib;
using UnityEngine;

namespace CalreTo
{
    // Keeps the fish trap on the water's surface: a placement ghost that vanilla
    // considers buildable is flipped to Invalid when its height differs from the
    // water level there (Floating.GetWaterLevel) by more than HeightTolerance.
    [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
    internal static class FishTrapPlacementPatch
    {
        /// <summary>
        /// Must match the name passed to CreateClonedPrefab in Plugin.
        /// </summary>
        private const string FishTrapPrefabName = "OdinFishTrap";
        private const float HeightTolerance = 0.5f;

        /// <summary>
        /// Passed by ref, so GetWaterLevel can reuse the volume found on the previous frame.
        /// </summary>
        private static WaterVolume s_previousVolume;

        private static void Postfix(GameObject ___m_placementGhost, ref Player.PlacementStatus ___m_placementStatus)
        {
            // The ghost is an instance of the prefab, so its name carries "(Clone)" and is trimmed
            // before the compare.
            if ((___m_placementGhost == null)
                || (___m_placementGhost.name.Replace("(Clone)", "").Trim() != FishTrapPrefabName))
            {
                return;
            }

            Vector3 ghostPosition = ___m_placementGhost.transform.position;
            float waterLevel = Floating.GetWaterLevel(ghostPosition, ref s_previousVolume);
            // Example: water at 30.0 allows a ghost height from 29.5 to 30.5.
            if (Mathf.Abs(ghostPosition.y - waterLevel) > HeightTolerance)
            {
                // Only ever downgrades the status; a ghost that vanilla already rejected is left
                // as it was.
                ___m_placementStatus = Player.PlacementStatus.Invalid;
            }
        }
    }
}
