/*
 * Checks that loading the plug-in patches the game and registers its content. It covers the fish
 * trap on the hammer, the net, pole and klippfisk items with their icons and three-ingredient
 * recipes, and workbench copies of some prep-table recipes, also for a database created later. It
 * also covers klippfisk's food values and its separate textured material, and a ship-control
 * offset that is logged once per ship type. Every test is in the "Game" collection, so each runs
 * in turn against the one loaded game.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace CalreTo.Tests
{
    [Collection("Game")]
    public class ContentTests
    {
        [Fact]
        public void LoadPatchesAndRegistersTrapNetPoleAndKlippfisk()
        {
            // Exactly one plug-in must have loaded, of type Plugin, and its Harmony id must own
            // patches.
            Assert.IsType<Plugin>(Assert.Single(GameFixture.Plugins));
            Assert.True(Harmony.HasAnyPatches(Plugin.PluginGuid));
            Assert.Equal("Neck Tail", Localization.instance.Localize("$ammo_odin_necktail"));

            GameObject trap = G.Prefab("OdinFishTrap");
            // The trap can only be placed if it is among the pieces the hammer offers.
            Assert.Contains(trap, G.Prefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces);
            Piece piece = trap.GetComponent<Piece>();
            Assert.Equal("Fish Trap", piece.m_name);
            Assert.NotNull(piece.m_icon);
            // Resource names are compared in order, so reordering the requirements fails this
            // check.
            Assert.Equal(new[] { "Wood", "Resin", "DeerHide" }, piece.m_resources.Select(r => r.m_resItem.name));
            Assert.NotNull(trap.transform.Find("SlatCrateVisual"));
            Assert.NotNull(trap.GetComponent<FishTrap>());
            // The folded net's end cap faces out of its tail, down the -z axis.
            Vector3[] normals = G.Prefab("OdinFishNet").transform.Find("FishNetVisual").GetComponent<MeshFilter>().sharedMesh.normals;
            Assert.True(normals[^1].z < -0.99f);

            // Klippfisk has no visual child to look for, so its look is null and the check at the
            // end of the loop passes for it.
            foreach ((string name, string look) in new[] { ("OdinFishNet", "FishNetVisual"), ("OdinFishPole", "FishPoleVisual"), ("OdinKlippfisk", null) })
            {
                ItemDrop item = ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>();
                Assert.NotNull(Assert.Single(item.m_itemData.m_shared.m_icons));
                // Assert.Single with a predicate fails on zero recipes for the item and also on
                // duplicates.
                Recipe recipe = Assert.Single(ObjectDB.instance.m_recipes, r => r.m_item == item);
                // Only entries with a resource item count, so the recipe needs exactly three real
                // ingredients.
                Assert.Equal(3, recipe.m_resources.Count(r => r.m_resItem != null));
                Assert.True(look == null || item.transform.Find(look) != null, name + " has no " + look);
            }
            foreach (string line in new[] { "fish trap piece registered", "fish net item registered", "fishing pole item registered", "Klippfisk soup registered" })
            {
                Assert.Contains(line, GameFixture.LoadLog);
            }
            // Any warning written while loading fails the test, even if all content was
            // registered.
            Assert.DoesNotContain("[Warning", GameFixture.LoadLog);
        }

        [Fact]
        public void FishPrepRecipesGetOneWorkbenchLevel2Copy()
        {
            CraftingStation bench = G.Prefab("piece_workbench").GetComponent<CraftingStation>();
            CraftingStation prep = G.Prefab("piece_preptable").GetComponent<CraftingStation>();
            foreach ((string item, bool copied) in new[] { ("FishRaw", true), ("FishSkewerUncooked", true), ("FishAndBreadUncooked", false), ("ThistleSalad", false) })
            {
                Recipe[] recipes = ObjectDB.instance.m_recipes.Where(r => r.m_item.name == item).ToArray();
                // Each item keeps exactly one level-1 prep-table recipe whether or not it was
                // copied.
                Assert.Single(recipes, r => r.m_craftingStation == prep && r.m_minStationLevel == 1);
                // Copied items must have one workbench recipe at level 2 and uncopied items none.
                // For example, FishRaw yields [2] and ThistleSalad yields an empty sequence.
                Assert.Equal(copied ? new[] { 2 } : new int[0], recipes.Where(r => r.m_craftingStation == bench).Select(r => r.m_minStationLevel));
            }

            // Another world in the same session: its new database gets the copies too.
            ObjectDB loaded = ObjectDB.instance;
            GameObject db = new GameObject("_ObjectDB");
            // Unity defers Awake on a component of an inactive object until activation, so the
            // recipes are already in the list when the fresh database starts.
            db.SetActive(false);
            ObjectDB fresh = db.AddComponent<ObjectDB>();
            fresh.m_recipes.AddRange(loaded.m_recipes.Where(r => r.m_craftingStation == prep));
            db.SetActive(true);
            // Activating the fresh database may take over the static instance, so it is reset to
            // keep later tests on the loaded one.
            ObjectDB.instance = loaded;
            // The fresh list holds only prep-table recipes, and of the four items checked, FishRaw
            // and FishSkewerUncooked are copied. So two workbench recipes are expected, provided
            // no other prep recipe is copied.
            Assert.Equal(2, fresh.m_recipes.Count(r => r.m_craftingStation == bench));
            Object.Destroy(db);
        }

        [Fact]
        public void KlippfiskIsFood29And29WithTheEmbeddedTextureOnANewMaterial()
        {
            ItemDrop klippfisk = G.Prefab("OdinKlippfisk").GetComponent<ItemDrop>();
            Assert.Equal(29f, klippfisk.m_itemData.m_shared.m_food);
            Assert.Equal(29f, klippfisk.m_itemData.m_shared.m_foodStamina);
            // Passing true includes inactive children, so the renderer is found even on a hidden
            // mesh.
            Material soup = G.Prefab("CarrotSoup").GetComponentInChildren<MeshRenderer>(true).sharedMaterials[0];
            Material bowl = klippfisk.GetComponentInChildren<MeshRenderer>(true).sharedMaterials[0];
            // The bowl's material must be a distinct object on the same shader, not the soup's
            // shared material edited in place.
            Assert.NotSame(soup, bowl);
            Assert.Same(soup.shader, bowl.shader);
            Assert.Null(soup.mainTexture);
            Texture2D texture = Assert.IsType<Texture2D>(bowl.mainTexture);
            // The 2x2 size is only a placeholder, because LoadImage resizes the texture to the
            // PNG's own dimensions.
            Texture2D embedded = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            using (MemoryStream png = new MemoryStream())
            {
                typeof(Plugin).Assembly.GetManifestResourceStream("BelmeLixFishing_klippfisk_texture.png").CopyTo(png);
                embedded.LoadImage(png.ToArray());
            }
            // Only the dimensions are compared, not the pixels.
            Assert.Equal((embedded.width, embedded.height), (texture.width, texture.height));
        }

        [Fact]
        public void StandingOnAShipLogsItsControlsOffsetOncePerShipType()
        {
            // Two ships of the same type are 100 apart, so the player can stand on each in turn.
            GameObject first = World.Spawn("VikingShip", new Vector3(-600f, 30f, 0f));
            GameObject second = World.Spawn("VikingShip", new Vector3(-600f, 30f, 100f));
            Player p = G.NewPlayer(first.transform.position + Vector3.up);
            string log = G.Capture(() =>
            {
                Engine.Run(2.5f);
                p.transform.position = second.transform.position + Vector3.up;
                Engine.Run(2.5f);
            });
            // Exactly one match means standing on the second ship of the same type logs nothing
            // new. The offset is printed with two decimals, and the regex escapes the parentheses
            // and dots.
            Assert.Single(Regex.Matches(log, @"Ship 'VikingShip' ShipControlls local offset: \(1\.20, 1\.40, -7\.60\)"));
            // The player is moved off both ships, midway between them, before the ships are
            // destroyed.
            p.transform.position = new Vector3(-600f, 30f, 50f);
            Object.Destroy(first);
            Object.Destroy(second);
        }
    }
}
