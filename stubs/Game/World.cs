// Stand-in of the host game: water, biomes, localization, and the world start with the vanilla content.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

public class WaterVolume : MonoBehaviour
{
}

public class Floating : MonoBehaviour
{
    // The water is flat everywhere.
    public static float GetWaterLevel(Vector3 point, ref WaterVolume previousAndOut)
    {
        // Returns the fixed WaterLevel for any point and never writes previousAndOut; the game's
        // version takes the level, waves included, from the water volume found at the point and
        // hands that volume back through the ref.
        return WorldGenerator.WaterLevel;
    }
}

public class Heightmap : MonoBehaviour
{
    /// <summary>
    /// These members have the consecutive values 0 to 3, whereas the game's Biome is a set of bit
    /// flags (Meadows 1, BlackForest 8, Ocean 256), so numeric casts and flag tests give different
    /// results in this stub.
    /// </summary>
    public enum Biome
    {
        None,
        Meadows,
        BlackForest,
        Ocean
    }
}

// A sea with a flat bed; the Meadows lie around the world's centre.
public class WorldGenerator
{
    public const float WaterLevel = 30f;
    public const float GroundHeight = 26f;

    public static WorldGenerator instance;

    public float m_meadowsRadius = 1000f;

    public Heightmap.Biome GetBiome(Vector3 point)
    {
        float distance = new Vector2(point.x, point.z).magnitude;
        // A disc test on x and z only: a point within m_meadowsRadius of the centre is Meadows and
        // anything else Ocean, so None and BlackForest are never returned; e.g. with the default
        // 1000, (600, y, 800) lies at distance 1000 and is Meadows, while (600, y, 801) is Ocean.
        // The game's biomes come from noise over the map instead.
        return distance <= m_meadowsRadius ? Heightmap.Biome.Meadows : Heightmap.Biome.Ocean;
    }
}

public class Game : MonoBehaviour
{
    public static int m_worldLevel;
}

public class Localization
{
    private static Localization s_instance;

    /// <summary>
    /// KEY_Use is fixed to E here; the game resolves KEY_ tokens from the current input bindings
    /// rather than from a word list.
    /// </summary>
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string> { { "KEY_Use", "E" } };

    public static Localization instance
    {
        get { return s_instance ?? (s_instance = new Localization()); }
    }

    // The key is given without "$".
    public void AddWord(string key, string word)
    {
        m_words[key.TrimStart('$')] = word;
    }

    // Replaces each $token by its word; unknown tokens stay as they are.
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        return Regex.Replace(text, @"\$(\w+)", match =>
        {
            string word;
            // A token with no word comes back unchanged, $ included, e.g. "$item_wood" stays
            // "$item_wood" until AddWord("item_wood", ...) is called; the game shows a missing
            // word in square brackets instead.
            return m_words.TryGetValue(match.Groups[1].Value, out word) ? word : match.Value;
        });
    }
}

// Starts a world: the network, the vanilla prefabs, ObjectDB and the world generator; spawns the player.
public static class World
{
    private static GameObject s_holder;
    private static List<GameObject> s_items;
    private static List<Recipe> s_recipes;
    private static Material s_shipMaterial;

    public static void Start()
    {
        if (ZNet.instance != null)
        {
            return;
        }
        GameObject net = new GameObject("_NetScene");
        net.AddComponent<ZNet>();
        net.AddComponent<ZNetScene>();
        WorldGenerator.instance = new WorldGenerator();

        s_holder = new GameObject("_VanillaPrefabs");
        s_holder.SetActive(false);
        s_items = new List<GameObject>();
        s_recipes = new List<Recipe>();
        MakeContent();

        GameObject db = new GameObject("_ObjectDB");
        db.SetActive(false);
        ObjectDB objectDB = db.AddComponent<ObjectDB>();
        objectDB.m_items.AddRange(s_items);
        objectDB.m_recipes.AddRange(s_recipes);
        db.SetActive(true);
    }

    public static Player SpawnPlayer(Vector3 position)
    {
        GameObject go = new GameObject("Player");
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        Player player = go.AddComponent<Player>();
        player.m_name = "Player";
        Player.m_localPlayer = player;
        return player;
    }

    // A copy of a registered prefab in the world; null when there is no such prefab.
    public static GameObject Spawn(string prefabName, Vector3 position)
    {
        return Spawn(prefabName, position, Quaternion.identity);
    }

    public static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation)
    {
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
        return prefab != null ? Object.Instantiate(prefab, position, rotation) : null;
    }

    private static void MakeContent()
    {
        ItemDrop wood = MakeItem("Wood", "wood", ItemDrop.ItemData.ItemType.Material, 50);
        ItemDrop resin = MakeItem("Resin", "resin", ItemDrop.ItemData.ItemType.Material, 50);
        MakeItem("DeerHide", "deerhide", ItemDrop.ItemData.ItemType.Material, 50);
        ItemDrop stone = MakeItem("Stone", "stone", ItemDrop.ItemData.ItemType.Material, 50);
        MakeItem("BronzeNails", "bronzenails", ItemDrop.ItemData.ItemType.Material, 100);
        MakeItem("LeatherScraps", "leatherscraps", ItemDrop.ItemData.ItemType.Material, 50);
        ItemDrop carrot = MakeItem("Carrot", "carrot", ItemDrop.ItemData.ItemType.Material, 50);
        ItemDrop thistle = MakeItem("Thistle", "thistle", ItemDrop.ItemData.ItemType.Material, 50);
        MakeItem("NeckTail", "necktail", ItemDrop.ItemData.ItemType.Material, 20);
        ItemDrop fishCooked = MakeItem("FishCooked", "fish_cooked", ItemDrop.ItemData.ItemType.Consumable, 20);
        fishCooked.m_itemData.m_shared.m_food = 45f;
        fishCooked.m_itemData.m_shared.m_foodStamina = 15f;
        ItemDrop carrotSoup = MakeItem("CarrotSoup", "carrotsoup", ItemDrop.ItemData.ItemType.Consumable, 10);
        carrotSoup.m_itemData.m_shared.m_food = 15f;
        carrotSoup.m_itemData.m_shared.m_foodStamina = 40f;
        ItemDrop bait = MakeItem("FishingBait", "fishingbait", ItemDrop.ItemData.ItemType.AmmoNonEquipable, 100);
        bait.m_itemData.m_shared.m_ammoType = "$item_fishingbait";

        // The fishing rod casts a float and draws fishing bait.
        GameObject floatPrefab = NewPrefab("FishingFloat");
        floatPrefab.AddComponent<ZNetView>();
        floatPrefab.AddComponent<FishingFloat>();
        AddModel(floatPrefab.transform, "model", PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, NewMaterial("fishingfloat_mat", "Custom/Item"));
        ItemDrop rod = MakeItem("FishingRod", "fishingrod", ItemDrop.ItemData.ItemType.Tool, 1);
        rod.m_itemData.m_shared.m_skillType = Skills.SkillType.Fishing;
        rod.m_itemData.m_shared.m_ammoType = "$item_fishingbait";
        rod.m_itemData.m_shared.m_attack.m_attackProjectile = floatPrefab;
        rod.m_itemData.m_shared.m_attack.m_projectileVel = 20f;
        rod.m_itemData.m_shared.m_attack.m_projectileVelMin = 2f;
        AddModel(rod.transform, "reel", PrimitiveType.Sphere, new Vector3(0f, 0.3f, 0f), Vector3.one * 0.08f, NewMaterial("fishingrod_reel_mat", "Custom/Item"));

        // The spear is thrown as a projectile that drops the spear where it lands.
        GameObject spearProjectile = NewPrefab("SpearFlint_projectile");
        spearProjectile.AddComponent<ZNetView>();
        spearProjectile.AddComponent<Projectile>();
        AddModel(spearProjectile.transform, "model", PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.05f, 0.75f, 0.05f), NewMaterial("spear_mat", "Custom/Item"))
            .transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        ItemDrop spear = MakeItem("SpearFlint", "spear_flint", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1);
        spear.m_itemData.m_shared.m_skillType = Skills.SkillType.Spears;
        spear.m_itemData.m_shared.m_attack.m_attackProjectile = spearProjectile;
        spear.m_itemData.m_shared.m_attack.m_projectileVel = 25f;

        // Effects.
        GameObject splash = NewPrefab("fx_fish_jump");
        splash.AddComponent<AudioSource>();
        splash.AddComponent<ParticleSystem>();
        GameObject saplingPlace = NewPrefab("vfx_sapling_place");
        saplingPlace.AddComponent<AudioSource>();
        saplingPlace.AddComponent<ParticleSystem>();

        ItemDrop fish1 = MakeFish("Fish1", "fish1", splash);
        ItemDrop fish2 = MakeFish("Fish2", "fish2", splash);

        foreach (string creature in new[] { "Serpent", "Troll", "Bear", "Lox", "Abomination", "Leech", "Neck", "Greyling", "Boar", "Deer" })
        {
            GameObject go = NewPrefab(creature);
            go.AddComponent<ZNetView>();
            go.AddComponent<Character>().m_name = "$enemy_" + creature.ToLowerInvariant();
            CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 2f;
            capsule.center = new Vector3(0f, 1f, 0f);
        }

        // Stations and pieces.
        Piece workbench = MakePiece("piece_workbench", "workbench", Piece.PieceCategory.Crafting, null, Req(wood, 10));
        CraftingStation workbenchStation = AddStation(workbench, "$piece_workbench");
        Piece prepTable = MakePiece("piece_preptable", "preptable", Piece.PieceCategory.Crafting, workbenchStation, Req(wood, 8), Req(stone, 4));
        CraftingStation prepStation = AddStation(prepTable, "$piece_preptable");
        Piece cauldron = MakePiece("piece_cauldron", "cauldron", Piece.PieceCategory.Crafting, workbenchStation, Req(stone, 10));
        CraftingStation cauldronStation = AddStation(cauldron, "$piece_cauldron");

        Piece beehive = MakePiece("piece_beehive", "beehive", Piece.PieceCategory.Misc, workbenchStation, Req(wood, 10), Req(resin, 2));
        beehive.gameObject.AddComponent<Beehive>();
        beehive.gameObject.AddComponent<SpawnOnDamaged>();
        beehive.gameObject.AddComponent<AudioSource>();
        AddModel(beehive.transform, "model", PrimitiveType.Cube, new Vector3(0f, 0.5f, 0f), new Vector3(0.8f, 1f, 0.8f), NewMaterial("beehive_mat", "Custom/Piece"));
        GameObject bees = new GameObject("bees");
        bees.transform.SetParent(beehive.transform, false);
        bees.transform.localPosition = new Vector3(0f, 1.2f, 0f);
        bees.AddComponent<ParticleSystem>();

        Piece sapling = MakePiece("sapling_carrot", "sapling_carrot", Piece.PieceCategory.Misc, null, Req(carrot, 1));
        sapling.m_placeEffect.m_prefabs = new[] { saplingPlace };

        GameObject hammer = MakeItem("Hammer", "hammer", ItemDrop.ItemData.ItemType.Tool, 1).gameObject;
        PieceTable table = new PieceTable();
        table.m_name = "Hammer";
        table.m_pieces.AddRange(new[] { workbench.gameObject, prepTable.gameObject, cauldron.gameObject, beehive.gameObject });
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;

        // Ships.
        s_shipMaterial = NewMaterial("ship_wood_mat", "Custom/Piece");
        MakeShip("Karve", new Vector3(3f, 1.5f, 9f), new Vector3(0.7f, 0.9f, -3.9f));
        MakeShip("VikingShip", new Vector3(5f, 2f, 17f), new Vector3(1.2f, 1.4f, -7.6f));
        MakeShip("VikingShip_Ashlands", new Vector3(8f, 4.5f, 24f), new Vector3(2.5f, 3.9f, -10.9f));
        MakeShip("Raft", new Vector3(2.5f, 0.6f, 3.5f), new Vector3(0f, 0.5f, -1.2f));

        // Recipes: prep-table food from fish, one prep-table food without fish, and a few others.
        ItemDrop fishRaw = MakeItem("FishRaw", "fish_raw", ItemDrop.ItemData.ItemType.Material, 20);
        ItemDrop fishSkewer = MakeItem("FishSkewerUncooked", "fishskewer_uncooked", ItemDrop.ItemData.ItemType.Material, 20);
        ItemDrop fishBread = MakeItem("FishAndBreadUncooked", "fishandbread_uncooked", ItemDrop.ItemData.ItemType.Material, 20);
        ItemDrop salad = MakeItem("ThistleSalad", "thistlesalad", ItemDrop.ItemData.ItemType.Consumable, 10);
        MakeRecipe(fishRaw, 2, prepStation, 1, Req(fish1, 1));
        MakeRecipe(fishSkewer, 1, prepStation, 1, Req(fish2, 1), Req(carrot, 1));
        MakeRecipe(fishBread, 1, prepStation, 1, Req(fish1, 1), Req(thistle, 2));
        MakeRecipe(salad, 1, prepStation, 1, Req(thistle, 2), Req(carrot, 1));
        MakeRecipe(carrotSoup, 1, cauldronStation, 1, Req(carrot, 3), Req(thistle, 1));
    }

    // A prefab under the inactive holder, registered in ZNetScene. Add ZNetView to it first.
    private static GameObject NewPrefab(string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(s_holder.transform, false);
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static Material NewMaterial(string name, string shader)
    {
        Material material = new Material(Shader.Find(shader));
        material.name = name;
        return material;
    }

    // A child with the mesh of a primitive and a renderer, without a collider.
    private static GameObject AddModel(Transform parent, string name, PrimitiveType shape, Vector3 localPosition, Vector3 localScale, Material material)
    {
        GameObject temp = GameObject.CreatePrimitive(shape);
        temp.transform.SetParent(s_holder.transform, false);
        Mesh mesh = temp.GetComponent<MeshFilter>().sharedMesh;
        Object.Destroy(temp);

        GameObject model = new GameObject(name);
        model.transform.SetParent(parent, false);
        model.transform.localPosition = localPosition;
        model.transform.localScale = localScale;
        model.AddComponent<MeshFilter>().sharedMesh = mesh;
        model.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
        return model;
    }

    // An item prefab: ZNetView, ItemDrop (dropping as itself), a small collider and a model.
    private static ItemDrop MakeItem(string name, string token, ItemDrop.ItemData.ItemType type, int maxStack)
    {
        GameObject go = NewPrefab(name);
        go.AddComponent<ZNetView>();
        ItemDrop drop = go.AddComponent<ItemDrop>();
        drop.m_itemData.m_dropPrefab = go;
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = "$item_" + token;
        shared.m_description = "$item_" + token + "_description";
        shared.m_itemType = type;
        shared.m_maxStackSize = maxStack;
        go.AddComponent<SphereCollider>().radius = 0.2f;
        AddModel(go.transform, "model", PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.3f, 0.15f, 0.3f), NewMaterial(name.ToLowerInvariant() + "_mat", "Custom/Item"));
        s_items.Add(go);
        return drop;
    }

    private static ItemDrop MakeFish(string name, string token, GameObject jumpEffect)
    {
        GameObject go = NewPrefab(name);
        go.AddComponent<ZNetView>();
        go.AddComponent<Fish>().m_jumpEffects.m_prefabs = new[] { jumpEffect };
        ItemDrop drop = go.AddComponent<ItemDrop>();
        drop.m_itemData.m_dropPrefab = go;
        drop.m_itemData.m_shared.m_name = "$animal_" + token;
        drop.m_itemData.m_shared.m_description = "$animal_" + token + "_description";
        drop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Fish;
        drop.m_itemData.m_shared.m_maxStackSize = 20;
        go.AddComponent<SphereCollider>().radius = 0.25f;
        AddModel(go.transform, "model", PrimitiveType.Sphere, Vector3.zero, new Vector3(0.2f, 0.25f, 0.6f), NewMaterial(name.ToLowerInvariant() + "_mat", "Custom/Creature"));
        s_items.Add(go);
        return drop;
    }

    private static Piece MakePiece(string name, string token, Piece.PieceCategory category, CraftingStation station, params Piece.Requirement[] resources)
    {
        GameObject go = NewPrefab(name);
        go.AddComponent<ZNetView>();
        Piece piece = go.AddComponent<Piece>();
        piece.m_name = "$piece_" + token;
        piece.m_description = "$piece_" + token + "_description";
        piece.m_category = category;
        piece.m_craftingStation = station;
        piece.m_resources = resources;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.5f, 0f);
        return piece;
    }

    private static CraftingStation AddStation(Piece piece, string name)
    {
        CraftingStation station = piece.gameObject.AddComponent<CraftingStation>();
        station.m_name = name;
        return station;
    }

    private static Piece.Requirement Req(ItemDrop item, int amount)
    {
        Piece.Requirement requirement = new Piece.Requirement();
        requirement.m_resItem = item;
        requirement.m_amount = amount;
        return requirement;
    }

    private static void MakeRecipe(ItemDrop item, int amount, CraftingStation station, int level, params Piece.Requirement[] resources)
    {
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = "Recipe_" + item.gameObject.name;
        recipe.m_item = item;
        recipe.m_amount = amount;
        recipe.m_craftingStation = station;
        recipe.m_minStationLevel = level;
        recipe.m_resources = resources;
        s_recipes.Add(recipe);
    }

    // A floating ship: its origin at the waterline, a hull box, a water mask, and the controls at an offset.
    private static void MakeShip(string name, Vector3 hullSize, Vector3 controlsOffset)
    {
        GameObject go = NewPrefab(name);
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.mass = 500f;
        go.AddComponent<ZNetView>();

        GameObject hull = AddModel(go.transform, "hull", PrimitiveType.Cube, new Vector3(0f, hullSize.y / 2f - 0.5f, 0f), hullSize, s_shipMaterial);
        hull.AddComponent<BoxCollider>();
        AddModel(go.transform, "watermask", PrimitiveType.Cube, Vector3.zero, new Vector3(hullSize.x * 0.9f, 0.01f, hullSize.z * 0.9f), NewMaterial("watermask_mat", "Custom/WaterMask"));

        GameObject controls = new GameObject("ShipControlls");
        controls.transform.SetParent(go.transform, false);
        controls.transform.localPosition = controlsOffset;
        ShipControlls shipControlls = controls.AddComponent<ShipControlls>();

        // Added last, so its Awake sees the children.
        Ship ship = go.AddComponent<Ship>();
        ship.m_shipControlls = shipControlls;
    }
}
