// The start: does the host's part of starting the plug-in (the loader, the game and the modding library), and no more.
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;

namespace CalreTo.Example
{
    internal static class Program
    {
        private static int Main()
        {
            // The loader creates the plug-in first, so its Harmony patches see the world start.
            Chainloader.LoadPlugins(typeof(Plugin).Assembly);
            World.Start();
            PrefabManager.RaiseVanillaPrefabsAvailable();
            Engine.Run(0.1f);

            // A Karve on the water, with the local player standing on its deck.
            GameObject karve = World.Spawn("Karve", new Vector3(10f, WorldGenerator.WaterLevel, 10f));
            World.SpawnPlayer(karve.transform.position + Vector3.up * 0.5f);
            Engine.Run(5f);
            return 0;
        }
    }
}
