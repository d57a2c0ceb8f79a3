// Stand-in of the Jotunn modding library: its guid and the piece, item and requirement configs.
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "Jotunn";
    }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; } // the tool item holding the table, e.g. "Hammer"
        public string Category { get; set; } // a Piece.PieceCategory name, e.g. "Crafting"
        public Sprite Icon { get; set; }
        public string CraftingStation { get; set; } // station prefab name, e.g. "piece_workbench"
        public RequirementConfig[] Requirements { get; set; }
    }

    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Sprite[] Icons { get; set; }
        public string CraftingStation { get; set; }
        public int MinStationLevel { get; set; } = 1;
        public RequirementConfig[] Requirements { get; set; }
    }

    public class RequirementConfig
    {
        public string Item { get; set; } // item prefab name
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }

        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }
}
