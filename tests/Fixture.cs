/*
 * Builds one shared game for the tests. GameFixture loads the plug-in, starts the world, raises
 * the vanilla-prefabs event and runs briefly, keeping the console output as LoadLog. It then
 * patches AudioSource.PlayClipAtPoint so that G.Sounds records where sounds play. GameCollection
 * ties the fixture to the "Game" collection, and parallel runs are turned off so tests share this
 * static state one after another. G gathers helpers for prefabs, network data, players with items,
 * filling inventories, finding components by overlap and capturing console output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalreTo.Tests
{
    // One game for the whole run: the plug-in is loaded before the world starts, as the start does.
    public class GameFixture
    {
        public static List<BaseUnityPlugin> Plugins;
        public static string LoadLog;

        public GameFixture()
        {
            // The static fields hold the game, so a second construction returns at once instead of
            // loading the plug-in twice.
            if (Plugins != null)
            {
                return;
            }
            LoadLog = G.Capture(() =>
            {
                // The plug-in loads before World.Start, and the vanilla-prefabs event is raised
                // only after the world exists, so registration sees the game's prefabs.
                Plugins = Chainloader.LoadPlugins(typeof(Plugin).Assembly);
                World.Start();
                PrefabManager.RaiseVanillaPrefabsAvailable();
                Engine.Run(0.1f);
            });
            // Harmony fills OnSound's position argument by name from PlayClipAtPoint's position
            // parameter. As a void prefix, it lets the original sound still play.
            new Harmony("tests").Patch(AccessTools.Method(typeof(AudioSource), nameof(AudioSource.PlayClipAtPoint)),
                new HarmonyMethod(typeof(G), nameof(G.OnSound)));
        }
    }

    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    public static class G
    {
        // Where sounds were played.
        public static readonly List<Vector3> Sounds = new List<Vector3>();

        public static void OnSound(Vector3 position) => Sounds.Add(position);

        public static GameObject Prefab(string name) => ZNetScene.instance.GetPrefab(name);

        public static Piece Piece(string name) => Prefab(name).GetComponent<Piece>();

        public static ZDO Zdo(Component c) => c.GetComponent<ZNetView>().GetZDO();

        public static Player NewPlayer(Vector3 at, params string[] items)
        {
            Player p = World.SpawnPlayer(at);
            foreach (string item in items)
            {
                p.GetInventory().AddItem(Prefab(item), 1);
            }
            return p;
        }

        // Every slot taken.
        public static void Fill(Player p)
        {
            // Stacks of 50 stones are added until AddItem reports failure, which leaves no free
            // slot.
            while (p.GetInventory().AddItem(Prefab("Stone"), 50))
            {
            }
        }

        public static T Near<T>(Vector3 at, float radius, Func<T, bool> ok = null) where T : Component
        {
            // The first matching component in the order OverlapSphere returns is chosen, not the
            // nearest one. Colliders without T in their parents are skipped, and the result is
            // null if nothing matches.
            return Physics.OverlapSphere(at, radius).Select(c => c.GetComponentInParent<T>())
                .FirstOrDefault(t => t != null && (ok == null || ok(t)));
        }

        public static string Capture(Action action)
        {
            TextWriter old = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                // Restoring the console in finally keeps output going to the real console even
                // when the action throws. In that case the exception propagates and the captured
                // text is lost.
                Console.SetOut(old);
            }
            return log.ToString();
        }
    }
}
