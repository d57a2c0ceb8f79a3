// Stand-in of the host game: creatures and the player (Character, Humanoid, Player, MessageHud).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class MessageHud
{
    public enum MessageType
    {
        TopLeft,
        Center
    }
}

public class Character : MonoBehaviour
{
    public string m_name = "";
}

public class Humanoid : Character
{
    // The last message shown to this character, for tests.
    public string m_lastMessage = "";

    private Inventory m_inventory = new Inventory("Inventory", 8, 4);

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public void Message(MessageHud.MessageType type, string msg)
    {
        m_lastMessage = msg;
        Debug.Log("[Message " + type + "] " + msg);
    }

    // Moves the dropped item's data into the inventory and removes the item from the world.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
        if (drop == null)
        {
            return false;
        }
        ZNetView nview = go.GetComponent<ZNetView>();
        if (nview != null && !nview.IsValid())
        {
            // Already taken, or not a world object.
            return false;
        }
        if (!m_inventory.AddItem(drop.m_itemData))
        {
            Message(MessageHud.MessageType.TopLeft, "Inventory is full");
            return false;
        }
        if (nview != null)
        {
            nview.ClaimOwnership();
            nview.Destroy();
        }
        else
        {
            Object.Destroy(go);
        }
        return true;
    }
}

public class Player : Humanoid
{
    public enum RequirementMode
    {
        CanBuild,
        IsKnown,
        CanAlmostBuild
    }

    public enum PlacementStatus
    {
        Valid,
        Invalid
    }

    public static Player m_localPlayer;

    // Where the player aims a piece; the host sets these.
    public Vector3 m_aimPoint;
    public Quaternion m_aimRotation = Quaternion.identity;

    // Station name -> highest level seen.
    private Dictionary<string, int> m_knownStations = new Dictionary<string, int>();
    private Piece m_selectedPiece;
    private GameObject m_placementGhost;
    private PlacementStatus m_placementStatus = PlacementStatus.Invalid;

    public void AddKnownStation(CraftingStation station, int level)
    {
        int known;
        if (!m_knownStations.TryGetValue(station.m_name, out known) || known < level)
        {
            m_knownStations[station.m_name] = level;
        }
    }

    public void SetSelectedPiece(Piece piece)
    {
        if (piece != m_selectedPiece && m_placementGhost != null)
        {
            Object.Destroy(m_placementGhost);
            m_placementGhost = null;
        }
        m_selectedPiece = piece;
    }

    public PlacementStatus GetPlacementStatus()
    {
        return m_placementStatus;
    }

    private void Update()
    {
        UpdatePlacementGhost();
    }

    // Keeps the ghost of the selected piece at the aim point and decides whether it can be placed there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePlacementGhost()
    {
        if (m_selectedPiece == null)
        {
            if (m_placementGhost != null)
            {
                Object.Destroy(m_placementGhost);
                m_placementGhost = null;
            }
            m_placementStatus = PlacementStatus.Invalid;
            return;
        }
        if (m_placementGhost == null)
        {
            ZNetView.m_forceDisableInit = true;
            try
            {
                m_placementGhost = Instantiate(m_selectedPiece.gameObject, m_aimPoint, m_aimRotation);
            }
            finally
            {
                ZNetView.m_forceDisableInit = false;
            }
            foreach (Collider collider in m_placementGhost.GetComponentsInChildren<Collider>())
            {
                collider.enabled = false;
            }
        }
        m_placementGhost.transform.position = m_aimPoint;
        m_placementGhost.transform.rotation = m_aimRotation;
        m_placementStatus = HaveRequirements(m_selectedPiece, RequirementMode.CanBuild)
            ? PlacementStatus.Valid
            : PlacementStatus.Invalid;
    }

    // Builds the selected piece where its ghost is, only while the placement is Valid; null otherwise.
    public GameObject PlacePiece()
    {
        UpdatePlacementGhost();
        if (m_placementStatus != PlacementStatus.Valid)
        {
            return null;
        }
        Vector3 position = m_placementGhost.transform.position;
        Quaternion rotation = m_placementGhost.transform.rotation;
        GameObject built = Instantiate(m_selectedPiece.gameObject, position, rotation);
        if (m_selectedPiece.m_placeEffect != null)
        {
            m_selectedPiece.m_placeEffect.Create(position, rotation);
        }
        return built;
    }

    // CanBuild: the resources are in the inventory. Otherwise: the piece's station is known (any level).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (piece == null)
        {
            return false;
        }
        if (mode == RequirementMode.CanBuild)
        {
            foreach (Piece.Requirement requirement in piece.m_resources)
            {
                if (requirement == null || requirement.m_resItem == null)
                {
                    continue;
                }
                string name = requirement.m_resItem.m_itemData.m_shared.m_name;
                if (GetInventory().CountItems(name) < requirement.m_amount)
                {
                    return false;
                }
            }
            return true;
        }
        return piece.m_craftingStation == null || m_knownStations.ContainsKey(piece.m_craftingStation.m_name);
    }

    // Uses the Interactable on the object or one of its parents.
    public bool Interact(GameObject go, bool repeat, bool alt)
    {
        Interactable interactable = go != null ? go.GetComponentInParent<Interactable>() : null;
        return interactable != null && interactable.Interact(this, repeat, alt);
    }

    // The ship whose solid colliders, grown 2 m upwards, hold the player's position.
    public Ship GetStandingOnShip()
    {
        Vector3 p = transform.position;
        foreach (Ship ship in Ship.Instances)
        {
            if (ship == null)
            {
                continue;
            }
            foreach (Collider collider in ship.GetComponentsInChildren<Collider>())
            {
                if (!collider.enabled || collider.isTrigger)
                {
                    continue;
                }
                Bounds b = collider.bounds;
                if (p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z
                    && p.y >= b.min.y && p.y <= b.max.y + 2f)
                {
                    return ship;
                }
            }
        }
        return null;
    }
}
