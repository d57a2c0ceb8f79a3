/*
 * Tests for the fish trap piece, covering five things: whether its placement ghost is valid at
 * different heights, how workbench level affects each requirement mode, catching fish over
 * simulated time, and handing a catch to the player or dropping it when the inventory is full. The
 * last test covers an unknown species and a trap whose data is owned by another peer. The "Game"
 * collection keeps these tests from running in parallel with others that share the engine and
 * world. Each test deselects pieces and destroys what it spawns so later tests start clean.
 */
using UnityEngine;
using Xunit;

namespace CalreTo.Tests
{
    [Collection("Game")]
    public class TrapTests
    {
        private static readonly string[] TrapCost = { "Wood", "Wood", "Wood", "Wood", "Resin", "DeerHide" };

        /// <summary>
        /// Selects the piece and moves the aim point to height y. It then advances the engine by
        /// one short step so the placement ghost updates before its status is read.
        /// </summary>
        private static Player.PlacementStatus Status(Player p, string piece, float y)
        {
            p.SetSelectedPiece(G.Piece(piece));
            p.m_aimPoint = new Vector3(-200f, y, -200f);
            Engine.Run(0.02f);
            return p.GetPlacementStatus();
        }

        [Fact]
        public void TrapGhostIsValidOnlyWithinHalfAMetreOfTheWater()
        {
            // The six-item cost list is passed to the player factory. Six wood is also added so
            // the workbench check at the end has materials.
            Player p = G.NewPlayer(new Vector3(-200f, 31f, -210f), TrapCost);
            p.GetInventory().AddItem(G.Prefab("Wood"), 6);
            // Only the aim height changes. 30.4 passes, while 30.6 and 29.4 fail, so the valid
            // band is narrow and sits above 30.
            Assert.Equal(Player.PlacementStatus.Valid, Status(p, "OdinFishTrap", 30.4f));
            Assert.Equal(Player.PlacementStatus.Invalid, Status(p, "OdinFishTrap", 30.6f));
            Assert.Equal(Player.PlacementStatus.Invalid, Status(p, "OdinFishTrap", 29.4f));
            // The workbench at a height the trap rejects shows that the height rule belongs to the
            // trap.
            Assert.Equal(Player.PlacementStatus.Valid, Status(p, "piece_workbench", 35f));
            p.SetSelectedPiece(null);
        }

        [Fact]
        public void TrapRequirementsNeedWorkbenchLevel3ExceptForCanBuild()
        {
            Player p = G.NewPlayer(new Vector3(-250f, 31f, -250f), TrapCost);
            Piece trap = G.Piece("OdinFishTrap");
            CraftingStation bench = G.Prefab("piece_workbench").GetComponent<CraftingStation>();
            // At station level 2, the trap is not known, while the prep table is. CanBuild still
            // passes at this level.
            p.AddKnownStation(bench, 2);
            Assert.False(p.HaveRequirements(trap, Player.RequirementMode.IsKnown));
            Assert.True(p.HaveRequirements(G.Piece("piece_preptable"), Player.RequirementMode.IsKnown));
            Assert.True(p.HaveRequirements(trap, Player.RequirementMode.CanBuild));
            p.AddKnownStation(bench, 3);
            Assert.True(p.HaveRequirements(trap, Player.RequirementMode.CanAlmostBuild));
        }

        // The only 300 s run of the suite.
        [Fact]
        public void TrapCatchesAFishAfter300sAndGivesOrDropsIt()
        {
            Player p = G.NewPlayer(new Vector3(210f, 31f, -20f), TrapCost);
            p.SetSelectedPiece(G.Piece("OdinFishTrap"));
            p.m_aimPoint = new Vector3(200f, 30f, 0f);
            // Two traps are placed 20 m apart, so each only sees fish spawned about 3 m from it.
            FishTrap a = p.PlacePiece().GetComponent<FishTrap>();
            p.m_aimPoint = new Vector3(220f, 30f, 0f);
            FishTrap b = p.PlacePiece().GetComponent<FishTrap>();
            p.SetSelectedPiece(null);
            Assert.Matches(@"\(Empty\)[\s\S]*Check", a.GetHoverText());

            GameObject fishA = World.Spawn("Fish1", new Vector3(203f, 29f, 0f));
            fishA.GetComponent<ItemDrop>().SetQuality(3);
            GameObject fishB = World.Spawn("Fish2", new Vector3(220f, 29f, 3f));
            // A second Fish1 also sits about 3 m from trap a. After the catch it must survive
            // because a holds at most one fish.
            GameObject second = World.Spawn("Fish1", new Vector3(200f, 29f, 3f));
            Engine.Run(295f);
            // Unity's overloaded == reports destroyed objects as null. At 295 s, neither fish has
            // been caught yet.
            Assert.True(fishA != null && fishB != null);
            Engine.Run(8f);
            // At 303 s, both fish are gone and the extra one is not.
            Assert.True(fishA == null && fishB == null && second != null);
            Assert.Contains("( 1 / 1 )", a.GetHoverText());
            Assert.NotNull(a.m_spawnPoint.Find("Fish1_CaughtVisual"));

            Assert.True(p.Interact(a.gameObject, false, false));
            Assert.Equal(1, p.GetInventory().CountItems("$animal_fish1", 1));
            Assert.Matches(@"\(Empty\)[\s\S]*Check", a.GetHoverText());
            // Taking the fish restarts the catch timer at the current whole second.
            Assert.Equal((long)Time.time, G.Zdo(a).GetLong("OdinFishTrap_PlacedTimeSec"));

            // With the inventory full, interacting with b drops Fish2 near its spawn point instead
            // of giving it.
            G.Fill(p);
            Assert.True(p.Interact(b.gameObject, false, false));
            ItemDrop dropped = G.Near<ItemDrop>(b.m_spawnPoint.position, 1f, d => d.name.StartsWith("Fish2"));
            Assert.NotNull(dropped);
            // Fish2 drops at quality 1 and the trap's count returns to 0.
            Assert.Equal(1, dropped.m_itemData.m_quality);
            Assert.Equal(0, G.Zdo(b).GetInt("OdinFishTrap_Count"));
            Object.Destroy(dropped.gameObject);
            Object.Destroy(second);
        }

        [Fact]
        public void ExtractOfAnUnknownSpeciesLeavesTheTrapFullAndAStaleCountGivesOnce()
        {
            Player p = G.NewPlayer(new Vector3(300f, 31f, -310f));
            FishTrap trap = World.Spawn("OdinFishTrap", new Vector3(300f, 30f, -300f)).GetComponent<FishTrap>();
            G.Zdo(trap).Set("OdinFishTrap_Species", "NoSuchFish");
            G.Zdo(trap).Set("OdinFishTrap_Count", 1);
            Assert.True(p.Interact(trap.gameObject, false, false));
            // The interaction reports success, but the count stays at 1 and nothing is given.
            Assert.Equal(1, G.Zdo(trap).GetInt("OdinFishTrap_Count"));
            Assert.Contains("( 1 / 1 )", trap.GetHoverText());
            Assert.Empty(p.GetInventory().GetAllItems());

            // Owned elsewhere: the reset hasn't come back, yet a second use takes nothing.
            G.Zdo(trap).Set("OdinFishTrap_Species", "Fish1");
            G.Zdo(trap).SetOwner(2L);
            p.Interact(trap.gameObject, false, false);
            p.Interact(trap.gameObject, false, false);
            Assert.Equal(1, p.GetInventory().CountItems("$animal_fish1", 1));
            Object.Destroy(trap.gameObject);
        }
    }
}
