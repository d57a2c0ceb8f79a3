// Stand-in of the Jotunn modding library: custom piece, custom item and custom localization, applied to the game's types.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public PieceConfig Config { get; }

        // fixReference (here and in CustomItem) is ignored: there are no mock references to fix.
        public CustomPiece(GameObject gameObject, bool fixReference, PieceConfig config)
        {
            PiecePrefab = gameObject;
            Piece = gameObject.GetComponent<Piece>();
            Config = config;
            Piece.m_name = config.Name;
            Piece.m_description = config.Description;
            Piece.m_icon = config.Icon;
            if (Enum.TryParse(config.Category, true, out Piece.PieceCategory category))
            {
                Piece.m_category = category;
            }
            Piece.m_craftingStation = GameLookup.Find<CraftingStation>(config.CraftingStation);
            Piece.m_resources = GameLookup.Requirements(config.Requirements);
        }
    }

    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public Recipe Recipe { get; }

        public CustomItem(GameObject gameObject, bool fixReference, ItemConfig config)
        {
            ItemPrefab = gameObject;
            ItemDrop = gameObject.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = ItemDrop.m_itemData.m_shared;
            shared.m_name = config.Name;
            shared.m_description = config.Description;
            // Without icons the cloned item keeps its own.
            if (config.Icons != null)
            {
                shared.m_icons = config.Icons;
            }

            Recipe = ScriptableObject.CreateInstance<Recipe>();
            Recipe.name = "Recipe_" + gameObject.name;
            Recipe.m_item = ItemDrop;
            Recipe.m_craftingStation = GameLookup.Find<CraftingStation>(config.CraftingStation);
            Recipe.m_minStationLevel = config.MinStationLevel;
            Recipe.m_resources = GameLookup.Requirements(config.Requirements);
        }
    }

    public class CustomLocalization
    {
        // English words reach the game's Localization at once; the game stand-in speaks no other language.
        public void AddTranslation(string language, Dictionary<string, string> words)
        {
            foreach (KeyValuePair<string, string> word in words)
            {
                if (language == "English")
                {
                    Localization.instance.AddWord(word.Key, word.Value);
                }
            }
        }
    }

    // Finds a component of the game's prefab (ZNetScene first, then ObjectDB) by prefab name.
    internal static class GameLookup
    {
        public static T Find<T>(string name) where T : Component
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(name);
            if (prefab == null && ObjectDB.instance != null)
            {
                prefab = ObjectDB.instance.GetItemPrefab(name);
            }
            return (prefab != null) ? prefab.GetComponent<T>() : null;
        }

        public static Piece.Requirement[] Requirements(RequirementConfig[] configs)
        {
            return Array.ConvertAll(configs ?? new RequirementConfig[0], config => new Piece.Requirement
            {
                m_resItem = Find<ItemDrop>(config.Item),
                m_amount = config.Amount,
                m_amountPerLevel = config.AmountPerLevel,
                m_recover = config.Recover,
            });
        }
    }
}
