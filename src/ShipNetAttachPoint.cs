using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CalreTo;

// ============================================================
// Per-ship virtual attach point. One instance per supported hull,
// placed toward the stern.
//
// Stern placement differs per hull (Karve's stern is narrower and
// lower than the wide Longship/Longship_Ashlands stern), so each
// ship prefab has its own local offset below.
// ============================================================
[HarmonyPatch(typeof(Ship), "Awake")]
internal static class ShipAttachPointPatch
{
    public const string AnchorName = "OdinFishNetAnchor";

    /// <summary>
    /// Keys are ship prefab names with "(Clone)" stripped; a hull missing here gets no anchor, no
    /// cleat and no net support at all.
    /// </summary>
    private static readonly Dictionary<string, Vector3> SternAnchorOffsets = new()
    {
        { "Karve", new Vector3(-0.75f, 1.00f, -3.24f) },

        { "VikingShip", new Vector3(-1.32f, 1.51f, -7.24f) },

        { "VikingShip_Ashlands", new Vector3(-2.80f, 3.86f, -10.44f) },
    };

    private static void Postfix(Ship __instance)
    {
        // Spawned instances carry Unity's "(Clone)" suffix, so it is removed before the lookup to
        // match the prefab keys.
        string shipPrefabName = __instance.name.Replace("(Clone)", "").Trim();
        if (!SternAnchorOffsets.TryGetValue(shipPrefabName, out Vector3 localOffset))
        {
            return; // not one of our three ships
        }

        // Awake can run again on an object whose hierarchy already holds the anchor; this check
        // keeps a second anchor and cleat from being created.
        if (__instance.transform.Find(AnchorName) != null)
        {
            return; // already initialized (e.g. ship loaded from save)
        }

        GameObject anchor = new(AnchorName);
        // worldPositionStays is false so localOffset is interpreted in the ship's own space,
        // independent of where the ship is in the world.
        anchor.transform.SetParent(__instance.transform, false);
        anchor.transform.localPosition = localOffset;
        anchor.transform.localRotation = Quaternion.identity;

        AddCleatVisual(anchor.transform, __instance);
    }

    private static void AddCleatVisual(Transform anchor, Ship ship)
    {
        // Recomputed here instead of passed in; both calls have to strip the name the same way.
        string shipPrefabName = ship.name.Replace("(Clone)", "").Trim();

        // Match the hull's own render material (see PickHullMaterials).
        Material[] hullMaterials = PickHullMaterials(ship, shipPrefabName);

        GameObject cleat = new("CleatVisual");

        // Small offset from the anchor, rotated 75 degrees around Y so the
        // cleat sits across the hull's beam axis. Applied uniformly to every ship.
        Transform cleatTransform = cleat.transform;
        cleatTransform.SetParent(anchor, false);
        cleatTransform.localPosition = new Vector3(0.05f, 0f, 0f);
        cleatTransform.localRotation = Quaternion.Euler(0f, 75f, 0f);
        // If no layer named "piece" exists, NameToLayer returns -1, which is not a valid layer to
        // assign.
        cleat.layer = LayerMask.NameToLayer("piece");

        // A T-bar shape: a horizontal crossbar plus two short vertical posts,
        // assembled at runtime from Unity's primitive meshes.
        AddCleatPart(cleatTransform, PrimitiveType.Cube, new Vector3(0f, 0.08f, 0f), new Vector3(0.16f, 0.03f, 0.03f), hullMaterials);     // crossbar
        // 0.16 / 6 is about 0.027, so the posts sit at x = ±0.027 inside the 0.16-wide crossbar.
        const float postSpacing = 0.16f / 6f; // narrower span than the full crossbar
        foreach (float side in new[] { -postSpacing, postSpacing })
        {
            AddCleatPart(cleatTransform, PrimitiveType.Cylinder, new Vector3(side, 0.04f, 0f), new Vector3(0.03f, 0.04f, 0.03f), hullMaterials); // posts
        }

        // A single collider on the cleat object itself, so it follows the
        // cleat's transform.
        BoxCollider collider = cleat.AddComponent<BoxCollider>();
        // 0.16 x 0.08 x 0.06 doubled gives a 0.32 x 0.16 x 0.12 box.
        collider.size = new Vector3(0.16f, 0.08f, 0.06f) * 2f; // ~double, for a more reliable reach
        collider.center = new Vector3(0f, 0.04f, 0f);

        // The attach point is added last, so its Awake runs once the cleat is already parented
        // under the ship and can find the ship's components.
        ShipNetAttachPoint attachPoint = cleat.AddComponent<ShipNetAttachPoint>();
        // Set after AddComponent, so Awake cannot read it; it is only read later, when the net
        // visual is built.
        attachPoint.m_netMaterials = hullMaterials;
    }

    // Shaders whose renderers are never the hull (water masks, shadow blobs).
    private static readonly string[] ExcludedShaderNames = new[] { "watermask", "shadowblob" };

    /// <summary>
    /// Picks the materials of the largest visible hull renderer on the
    /// ship instance, skipping renderers that use an excluded shader.
    /// </summary>
    private static Material[] PickHullMaterials(Ship ship, string shipType)
    {
        // Water-plane and shadow-blob renderers can have a larger bounds
        // volume than the hull itself, so they are skipped.
        MeshRenderer hullRenderer = null;
        // Starts below zero so even a zero-volume renderer can be chosen when it is the only
        // candidate.
        float bestVolume = -1f;

        foreach (MeshRenderer renderer in ship.GetComponentsInChildren<MeshRenderer>())
        {
            // Disabled or inactive renderers are skipped so a hidden part can never supply the
            // cleat's material.
            if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy ||
                renderer.sharedMaterials.Length == 0)
            {
                continue;
            }

            bool isExcluded = false;
            foreach (Material m in renderer.sharedMaterials)
            {
                if (m == null || m.shader == null)
                {
                    continue;
                }

                string shaderName = m.shader.name.ToLowerInvariant();
                foreach (string excluded in ExcludedShaderNames)
                {
                    if (shaderName.Contains(excluded))
                    {
                        isExcluded = true;
                        break;
                    }
                }

                // One excluded shader is enough to reject the whole renderer, so the remaining
                // materials are not checked.
                if (isExcluded)
                {
                    break;
                }
            }

            if (isExcluded)
            {
                continue;
            }

            Vector3 size = renderer.bounds.size;
            // Uses world-space bounds, so the result depends on the ship's current rotation and
            // scale.
            float volume = size.x * size.y * size.z;
            if (volume > bestVolume)
            {
                bestVolume = volume;
                hullRenderer = renderer;
            }
        }

        if (hullRenderer == null)
        {
            Plugin.Log.LogWarning($"[Cleat] {shipType}: no suitable MeshRenderer found; falling back to the first renderer's materials");
            MeshRenderer anyRenderer = ship.GetComponentInChildren<MeshRenderer>();
            // May return null; AddCleatPart then keeps the primitive's default material.
            return anyRenderer != null ? anyRenderer.sharedMaterials : null;
        }

        Material[] mats = hullRenderer.sharedMaterials;
        Plugin.Log.LogInfo(
            $"[Cleat] {shipType}: cleat material from renderer '{hullRenderer.name}' ({string.Join(", ", Array.ConvertAll(mats, m => m.name + " / " + m.shader.name))})");
        return mats;
    }

    private static void AddCleatPart(Transform parent, PrimitiveType type, Vector3 localPosition, Vector3 size,
        Material[] materials)
    {
        GameObject part = GameObject.CreatePrimitive(type);
        // Destroy is deferred to the end of the frame, so the primitive's collider still exists
        // during this frame.
        UnityEngine.Object.Destroy(part.GetComponent<Collider>()); // only the parent's single BoxCollider matters
        if (materials != null && materials.Length > 0)
        {
            part.GetComponent<MeshRenderer>().sharedMaterials = materials;
        }

        part.transform.SetParent(parent, false);
        part.transform.localPosition = localPosition;
        part.transform.localScale = size;
    }

    /// <summary>
    /// Resolves a ship's stern anchor transform, the child of the ship's
    /// root named AnchorName.
    /// </summary>
    public static Transform GetSternAnchor(Ship ship) =>
        ship == null ? null : ship.transform.Find(AnchorName);
}

// ============================================================
// Attachable net state lives on a Hoverable/Interactable
// MonoBehaviour hosted on the virtual attach point, synced through
// the ship's ZNetView RPCs and ZDO.
// ============================================================
public class ShipNetAttachPoint : MonoBehaviour, Hoverable, Interactable
{
    /// <summary>
    /// Net state lives in the ship's ZDO, so every client and later sessions see the same value.
    /// </summary>
    private const string KeyNetAttached = "OdinFishNetAttached";
    /// <summary>
    /// Stored as "species:quality" entries joined by ';', for example "Fish1:2;Fish2:1".
    /// </summary>
    public const string KeyCaughtFish = "OdinNetCaughtFish";
    private const string NetPrefabName = "OdinFishNet";

    // Maximum speed, in m/s, at which the cleat can still be
    // interacted with
    private const float MaxInteractionSpeed = 1.5f;
    private const float FishSpawnScatterRadius = 0.5f;

    // Multiplies the ship's m_sailForceFactor and m_backwardForce while a
    // net is attached; the original values are restored when it detaches.
    private const float NetSpeedForceFactor = 0.7f;

    public Material[] m_netMaterials;
    private ZNetView m_shipView;
    private Rigidbody m_shipBody;
    private Ship m_ship;
    /// <summary>
    /// Captured in Awake, before any penalty is applied, so restoring always goes back to the
    /// unscaled values.
    /// </summary>
    private float m_originalSailForceFactor;
    private float m_originalBackwardForce;
    private bool m_speedPenaltyApplied;
    private GameObject m_attachedNet;

    private void Awake()
    {
        // This component lives on a child object (the cleat), not on the
        // ship root itself, so walk up to the owning network object.
        m_shipView = GetComponentInParent<ZNetView>();
        m_shipBody = GetComponentInParent<Rigidbody>();
        m_ship = GetComponentInParent<Ship>();
        if (m_ship != null)
        {
            m_originalSailForceFactor = m_ship.m_sailForceFactor;
            m_originalBackwardForce = m_ship.m_backwardForce;
        }

        if (m_shipView != null)
        {
            // RPCs are registered on the ship's ZNetView, so the names have to be unique among
            // everything registered on that ship.
            m_shipView.Register("RPC_OdinNetAttach", RPC_OdinNetAttach);
            m_shipView.Register("RPC_OdinNetDetach", RPC_OdinNetDetach);
            m_shipView.Register<string, int>("RPC_OdinNetFishCaught", RPC_OdinNetFishCaught);
        }

        // Polling every second picks up ZDO changes made on other clients, where this client's RPC
        // handler never ran.
        InvokeRepeating(nameof(SyncAttachedVisual), 0.5f, 1f);
    }

    public string GetHoverName() => "Fish Net Cleat";

    public string GetHoverText()
    {
        return Localization.instance.Localize(
            IsNetAttached()
                ? "Fish Net Cleat (net attached)\n[<color=yellow><b>$KEY_Use</b></color>] Detach"
                : "Fish Net Cleat\n[<color=yellow><b>$KEY_Use</b></color>] Attach Fish Net");
    }

    public float GetHoverOffset() => 0f;

    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        // Only fires on initial key-press, not held.
        if (repeat || m_shipView == null || !m_shipView.IsValid())
        {
            return false;
        }

        if (IsNetAttached())
        {
            // The speed limit applies to both attaching and retrieving, using the ship rigidbody's
            // current speed.
            if (m_shipBody != null && m_shipBody.linearVelocity.magnitude > MaxInteractionSpeed)
            {
                character.Message(MessageHud.MessageType.Center,
                    "The boat needs to slow down before the net can be retrieved.");
                return true;
            }

            // Detach, return net to player inventory.
            GameObject itemObject = ZNetScene.instance.GetPrefab(NetPrefabName);
            // The net is put into the inventory before the fish spawn and the detach RPC, so a
            // full inventory cancels retrieval and the catch stays stored.
            if (itemObject == null || !character.GetInventory().AddItem(itemObject, 1))
            {
                character.Message(MessageHud.MessageType.Center, "No room in inventory for the Fish Net.");
                return true;
            }

            // The catch has to be read before the detach RPC, because the detach handler clears
            // KeyCaughtFish.
            SpawnCaughtFish(character);
            m_shipView.InvokeRPC("RPC_OdinNetDetach");
        }
        else
        {
            // Take the net out of the player's inventory and store it
            // "in" this attach point (ZDO-synced so it survives relogging).
            if (m_shipBody != null && m_shipBody.linearVelocity.magnitude > MaxInteractionSpeed)
            {
                character.Message(MessageHud.MessageType.Center,
                    "The boat needs to slow down before the net can be attached.");
                return true;
            }

            ItemDrop.ItemData netItem = character.GetInventory().GetItem(NetPrefabName, -1, true);
            if (netItem == null)
            {
                character.Message(MessageHud.MessageType.Center, "Need a Fish Net to attach here.");
                return true;
            }

            // The item is removed locally before the attach is broadcast.
            character.GetInventory().RemoveItem(netItem, 1);
            VanillaEffects.GetPlaceEffect().Create(transform.position, Quaternion.identity, null, 1f, -1, default);
            m_shipView.InvokeRPC("RPC_OdinNetAttach");
        }

        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    private bool IsNetAttached() => m_shipView != null && m_shipView.IsValid() &&
                                    m_shipView.GetZDO().GetBool(KeyNetAttached, false);

    private void RPC_OdinNetAttach(long sender)
    {
        // Whichever instance handles this writes the ZDO directly.
        m_shipView.GetZDO().Set(KeyNetAttached, true);
        SyncAttachedVisual();
    }

    private void RPC_OdinNetDetach(long sender)
    {
        m_shipView.GetZDO().Set(KeyNetAttached, false);
        // Clear the catch so leftovers don't spawn on a later retrieval.
        m_shipView.GetZDO().Set(KeyCaughtFish, "");
        SyncAttachedVisual();
    }

    private void RPC_OdinNetFishCaught(long sender, string species, int quality)
    {
        string current = m_shipView.GetZDO().GetString(KeyCaughtFish, "");
        string entry = species + ":" + quality;
        // The first entry gets no leading ';', so the string never starts with an empty entry.
        string updated = string.IsNullOrEmpty(current) ? entry : current + ";" + entry;
        m_shipView.GetZDO().Set(KeyCaughtFish, updated);
    }

    private void SyncAttachedVisual()
    {
        bool attached = IsNetAttached();
        if (attached && m_attachedNet == null)
        {
            // Built only once; m_attachedNet stops a second net from being built on later polls.
            m_attachedNet = RopeNetBuilder.Build(transform, m_shipBody, m_shipView, m_netMaterials);
            NetCatchZone catchZone = m_attachedNet.GetComponentInChildren<NetCatchZone>();
            if (catchZone != null)
            {
                // The handler is never unsubscribed; it is dropped together with the net when the
                // net is destroyed.
                catchZone.OnNetLost += HandleNetLost;
            }
        }
        else if (!attached && m_attachedNet != null)
        {
            UnityEngine.Object.Destroy(m_attachedNet);
            m_attachedNet = null;
        }

        ApplySpeedPenalty(attached);
    }

    // Slows the ship's propulsion by scaling m_sailForceFactor and
    // m_backwardForce while the net is attached.
    private void ApplySpeedPenalty(bool attached)
    {
        // Makes the penalty idempotent, so repeated polls never compound the 0.7 factor. For
        // example, a sail factor of 1.0 stays at 0.7 instead of dropping to 0.49.
        if (m_ship == null || attached == m_speedPenaltyApplied)
        {
            return;
        }

        m_ship.m_sailForceFactor = attached
            ? m_originalSailForceFactor * NetSpeedForceFactor
            : m_originalSailForceFactor;
        m_ship.m_backwardForce = attached
            ? m_originalBackwardForce * NetSpeedForceFactor
            : m_originalBackwardForce;
        m_speedPenaltyApplied = attached;
    }

    private void HandleNetLost()
    {
        if (m_shipView != null && m_shipView.IsValid())
        {
            m_shipView.InvokeRPC("RPC_OdinNetDetach");
        }
    }

    private void SpawnCaughtFish(Humanoid character)
    {
        var entries =
            NetFishCollector.ParseCaughtFish(m_shipView.GetZDO().GetString(KeyCaughtFish, ""));

        // Species with no prefab are skipped silently, and each fish scatters up to 0.5 m from the
        // player, 0.5 m above them.
        foreach ((string species, int quality) in entries)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(species);
            if (prefab == null)
            {
                continue;
            }

            Vector2 offset = UnityEngine.Random.insideUnitCircle * FishSpawnScatterRadius;
            Vector3 spawnPos = character.transform.position + new Vector3(offset.x, 0.5f, offset.y);
            GameObject spawned = UnityEngine.Object.Instantiate(prefab, spawnPos, Quaternion.identity);
            Plugin.Log.LogInfo($"[Net] retrieval spawned {species} q{quality} at {spawnPos}");

            ItemDrop itemDrop = spawned.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                itemDrop.SetQuality(quality);
            }
        }
    }
}
