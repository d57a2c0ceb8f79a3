// Stand-in of the host game: items and their data (ObjectDB, ItemDrop, Inventory, Recipe, PieceTable, Attack).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }

    // Exact name; the last match wins.
    public GameObject GetItemPrefab(string name)
    {
        for (int i = m_items.Count - 1; i >= 0; i--)
        {
            if (m_items[i] != null && m_items[i].name == name)
            {
                return m_items[i];
            }
        }
        return null;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

[Serializable]
public class PieceTable
{
    public string m_name = "";
    public List<GameObject> m_pieces = new List<GameObject>();
}

// What a weapon or tool throws when used.
[Serializable]
public class Attack
{
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public float m_projectileVelMin = 2f;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        // A copy refers to itself as its drop prefab; point it back to the registered prefab.
        if (ZNetScene.instance != null)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(gameObject.name.Replace("(Clone)", "").Trim());
            if (prefab != null)
            {
                m_itemData.m_dropPrefab = prefab;
            }
        }
    }

    public void SetQuality(int quality)
    {
        m_itemData.m_quality = quality;
    }

    // Makes a copy of the item's drop prefab in the world, holding a copy of the item data with the given stack.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null)
        {
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(item.m_dropPrefab, position, rotation);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null)
        {
            return null;
        }
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        return drop;
    }

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_worldLevel;
        public GameObject m_dropPrefab;
        public SharedData m_shared = new SharedData();

        // A copy of this item that shares its shared data.
        public ItemData Clone()
        {
            return (ItemData)MemberwiseClone();
        }

        public enum ItemType
        {
            None,
            Material,
            Consumable,
            OneHandedWeapon,
            Tool,
            Ammo,
            AmmoNonEquipable,
            Fish
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public string m_ammoType = "";
            public float m_food;
            public float m_foodStamina;
            public Attack m_attack = new Attack();
            public Skills.SkillType m_skillType = Skills.SkillType.None;
            public PieceTable m_buildPieces;
        }
    }
}

// A fixed number of slots; items of the same name and quality stack up to their max stack size.
public class Inventory
{
    public string m_name;
    public int m_width;
    public int m_height;

    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, int width, int height)
    {
        m_name = name;
        m_width = width;
        m_height = height;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    // False, and nothing added, when the whole stack does not fit.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || item.m_stack <= 0)
        {
            return false;
        }
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        // Unlike the game's inventory, items here have no grid position. Capacity is the number of
        // free entries times the max stack, plus the room left in matching stacks. For example, an
        // 8 by 4 inventory holding 30 items of max stack 50 has 2 free entries, giving 100, plus
        // whatever the partial stacks can still take.
        int room = (m_width * m_height - m_inventory.Count) * max;
        foreach (ItemDrop.ItemData other in m_inventory)
        {
            if (SameStack(other, item))
            {
                room += Math.Max(0, max - other.m_stack);
            }
        }
        if (room < item.m_stack)
        {
            return false;
        }

        int left = item.m_stack;
        foreach (ItemDrop.ItemData other in m_inventory)
        {
            if (left > 0 && SameStack(other, item) && other.m_stack < max)
            {
                int add = Math.Min(left, max - other.m_stack);
                other.m_stack += add;
                left -= add;
            }
        }
        bool first = true;
        while (left > 0)
        {
            ItemDrop.ItemData slot = first ? item : item.Clone();
            first = false;
            slot.m_stack = Math.Min(left, max);
            left -= slot.m_stack;
            m_inventory.Add(slot);
        }
        return true;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null)
        {
            return false;
        }
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        item.m_worldLevel = Game.m_worldLevel;
        return AddItem(item);
    }

    // By shared name (e.g. "$item_wood"), or by drop prefab name when isPrefabName.
    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            bool nameMatches = isPrefabName
                ? item.m_dropPrefab != null && item.m_dropPrefab.name == name
                : item.m_shared.m_name == name;
            if (nameMatches && (quality < 0 || item.m_quality == quality))
            {
                return item;
            }
        }
        return null;
    }

    // The first item that is ammo of the given ammo type.
    public ItemDrop.ItemData GetAmmoItem(string ammoType)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
            if ((type == ItemDrop.ItemData.ItemType.Ammo || type == ItemDrop.ItemData.ItemType.AmmoNonEquipable)
                && item.m_shared.m_ammoType == ammoType)
            {
                return item;
            }
        }
        return null;
    }

    public int CountItems(string name, int quality = -1)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality))
            {
                count += item.m_stack;
            }
        }
        return count;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
        {
            return false;
        }
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
        return true;
    }

    private static bool SameStack(ItemDrop.ItemData a, ItemDrop.ItemData b)
    {
        return a != b && a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality;
    }
}
