using UnityEngine;

namespace CalreTo;

public static class VanillaEffects
{
    // Lazily resolved from vanilla prefabs and cached.
    // sapling_carrot's Piece.m_placeEffect is the game's own sapling
    // planting effect.
    private static EffectList s_placeEffect;
    private static EffectList s_fallbackSplashEffect;

    public static EffectList GetPlaceEffect()
    {
        if (s_placeEffect == null)
        {
            GameObject carrotPrefab = ZNetScene.instance.GetPrefab("sapling_carrot");
            Piece carrotPiece = carrotPrefab != null ? carrotPrefab.GetComponent<Piece>() : null;
            // An empty list is cached on failure, so lookup is never retried and the effect simply
            // does nothing.
            s_placeEffect = carrotPiece != null ? carrotPiece.m_placeEffect : new EffectList();
        }

        return s_placeEffect;
    }

    // Fish.m_jumpEffects (the fish's own jump splash) on Fish1, resolved
    // once at first use and cached.
    public static EffectList GetFallbackSplashEffect()
    {
        if (s_fallbackSplashEffect == null)
        {
            GameObject fishPrefab = ZNetScene.instance.GetPrefab("Fish1");
            Fish fish = fishPrefab != null ? fishPrefab.GetComponent<Fish>() : null;
            // Cached on first use, so a missing Fish1 prefab gives a silent, empty effect for the
            // rest of the session.
            s_fallbackSplashEffect = fish != null ? fish.m_jumpEffects : new EffectList();
        }

        return s_fallbackSplashEffect;
    }

    /// <summary>
    /// Spawns every effect in the list, then destroys every AudioSource in
    /// the spawned hierarchies so the effect plays without sound.
    /// </summary>
    public static void CreateSilently(this EffectList effects, Vector3 position, Quaternion rotation)
    {
        // Sound is removed only after the effect objects are spawned, so anything played during
        // instantiation is not suppressed.
        GameObject[] createdObjects = effects.Create(position, rotation, null, 1f, -1, default);
        foreach (GameObject obj in createdObjects)
        {
            foreach (AudioSource audio in obj.GetComponentsInChildren<AudioSource>())
            {
                UnityEngine.Object.Destroy(audio);
            }
        }
    }
}
