// Stand-in of the host game: build pieces, stations, effects, ships and the hover/use interfaces.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc,
        Crafting,
        Building,
        Furniture
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category = PieceCategory.Misc;
    public CraftingStation m_craftingStation;
    public EffectList m_placeEffect = new EffectList();
    public Requirement[] m_resources = new Requirement[0];

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

// Effect prefabs made together at one place.
[Serializable]
public class EffectList
{
    public GameObject[] m_prefabs = new GameObject[0];

    /// <summary>
    /// Unlike the game, where each entry carries its own settings and variant selects which entries
    /// are made, this stub makes every non-null prefab, ignores variant and extra, always parents
    /// to baseParent when one is given and always applies scale.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, int extra = 0)
    {
        List<GameObject> created = new List<GameObject>();
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab == null)
            {
                continue;
            }
            GameObject go = baseParent != null
                ? UnityEngine.Object.Instantiate(prefab, basePos, baseRot, baseParent)
                : UnityEngine.Object.Instantiate(prefab, basePos, baseRot);
            if (scale != 1f)
            {
                go.transform.localScale = go.transform.localScale * scale;
            }
            created.Add(go);
        }
        return created.ToArray();
    }
}

// The beehive's own behaviour; nothing of it is needed here.
public class Beehive : MonoBehaviour
{
}

// Spawns something when the object is damaged; nothing of it is needed here.
public class SpawnOnDamaged : MonoBehaviour
{
}

public class ShipControlls : MonoBehaviour
{
}

public class Ship : MonoBehaviour
{
    // The ships in the world.
    public static readonly List<Ship> Instances = new List<Ship>();

    public ShipControlls m_shipControlls;
    public float m_sailForceFactor = 0.1f;
    public float m_backwardForce = 0.5f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        if (m_shipControlls == null)
        {
            m_shipControlls = GetComponentInChildren<ShipControlls>();
        }
        Instances.Add(this);
    }

    private void OnDestroy()
    {
        Instances.Remove(this);
    }
}
