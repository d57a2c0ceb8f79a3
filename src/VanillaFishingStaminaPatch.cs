using HarmonyLib;

namespace CalreTo;

// ============================================================
// Makes vanilla rod fishing 25% lighter on stamina. Floats cast
// with this mod's own pole are left unchanged.
// ============================================================
[HarmonyPatch(typeof(FishingFloat), "Setup")]
internal static class VanillaFishingStaminaPatch
{
    private const float StaminaScale = 0.75f; // 25% lighter

    private static void Postfix(FishingFloat __instance, ItemDrop.ItemData item)
    {
        // Compares the drop prefab's name to the mod's own pole, so only that pole keeps the
        // original stamina costs.
        if (item != null && item.m_dropPrefab != null && item.m_dropPrefab.name == "OdinFishPole")
        {
            return;
        }

        // All three stamina costs are scaled by 0.75, for example 10 per second becomes 7.5.
        __instance.m_hookedStaminaPerSec *= StaminaScale;
        __instance.m_hookedStaminaPerSecMaxSkill *= StaminaScale;
        __instance.m_pullStaminaUse *= StaminaScale;
    }
}

// ============================================================
// Fishing pole range and throw tuning values.
// ============================================================
internal static class FishingPoleTuning
{
    public const float RangeMeters = 10.0f;

    // Scale applied to the lure's throw speed.
    public const float ThrowSpeedScale = 0.6f;
}
