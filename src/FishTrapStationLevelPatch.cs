using System.Collections.Generic;
using HarmonyLib;

namespace CalreTo
{
    // Gates the fish trap on its crafting station: outside the CanBuild check,
    // the requirements only count as met once the player's known stations
    // (Player.m_knownStations) hold that station at level 3 or above.
    [HarmonyPatch(typeof(Player), "HaveRequirements", new System.Type[] { typeof(Piece), typeof(Player.RequirementMode) })]
    internal static class FishTrapStationLevelPatch
    {
        // m_knownStations is private, so it is read through a Harmony field ref.
        private static readonly AccessTools.FieldRef<Player, Dictionary<string, int>> KnownStations =
            AccessTools.FieldRefAccess<Player, Dictionary<string, int>>("m_knownStations");

        private const int RequiredLevel = 3;

        private static void Postfix(Player __instance, Piece piece, Player.RequirementMode mode, ref bool __result)
        {
            // Returns early when vanilla already refused, so the patch can only tighten the result
            // and never loosen it.
            if (!__result
                || piece == null
                || !piece.name.StartsWith("OdinFishTrap")
                || mode == Player.RequirementMode.CanBuild)
            {
                return;
            }

            if (piece.m_craftingStation == null)
            {
                return;
            }

            string stationName = piece.m_craftingStation.m_name;
            int level;
            // A station the player has never seen fails the check just as a level below 3 does.
            __result = KnownStations(__instance).TryGetValue(stationName, out level) && (level >= RequiredLevel);
        }
    }
}
