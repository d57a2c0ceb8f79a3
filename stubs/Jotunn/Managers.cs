// Stand-in of the Jotunn modding library: the prefab, piece, item and localization managers.
using System;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        // Parent of every cloned prefab; inactive, so none of their components wake.
        private static GameObject _holder;

        // Called by the host (the start, the tests) once the game's prefabs exist.
        public static void RaiseVanillaPrefabsAvailable()
        {
            // A copy, since the handlers unsubscribe themselves while running.
            Action handlers = OnVanillaPrefabsAvailable;
            handlers?.Invoke();
        }

        // A copy of the game's prefab baseName named exactly name, or null when there is none.
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject original = ZNetScene.instance.GetPrefab(baseName);
            if (original == null)
            {
                return null;
            }
            if (_holder == null)
            {
                _holder = new GameObject("ClonedPrefabs");
                _holder.SetActive(false);
            }
            GameObject clone = UnityEngine.Object.Instantiate(original, _holder.transform);
            clone.name = name;
            return clone;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        // Registers the prefab in ZNetScene and adds it to the named tool item's piece table.
        public void AddPiece(CustomPiece customPiece)
        {
            GameObject prefab = customPiece.PiecePrefab;
            ZNetScene.instance.m_prefabs.Add(prefab);

            ItemDrop toolItem = GameLookup.Find<ItemDrop>(customPiece.Config.PieceTable);
            if (toolItem == null)
            {
                return;
            }
            PieceTable table = toolItem.m_itemData.m_shared.m_buildPieces;
            if (table != null && !table.m_pieces.Contains(prefab))
            {
                table.m_pieces.Add(prefab);
            }
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        // Registers the prefab in ZNetScene and ObjectDB, and its recipe in ObjectDB.
        public void AddItem(CustomItem customItem)
        {
            ZNetScene.instance.m_prefabs.Add(customItem.ItemPrefab);
            ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
            ObjectDB.instance.m_recipes.Add(customItem.Recipe);
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly CustomLocalization _localization = new CustomLocalization();

        public CustomLocalization GetLocalization()
        {
            return _localization;
        }
    }
}
