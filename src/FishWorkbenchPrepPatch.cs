using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CalreTo
{
    // Adds a Workbench copy of every Food Preparation Table recipe that uses a
    // fish as an ingredient. The original Prep Table recipes are left untouched.
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class FishWorkbenchPrepPatch
    {
        private static readonly HashSet<string> FishPrefabNames = new HashSet<string>
        {
            "Fish1", "Fish2", "Fish3", "Fish4_cave", "Fish5", "Fish6",
            "Fish7", "Fish8", "Fish9", "Fish10", "Fish11", "Fish12"
        };

        // Prep Table outputs that never get a Workbench copy.
        private static readonly HashSet<string> ExcludedRecipeItems = new HashSet<string>
        {
            "FishAndBreadUncooked"
        };

        /// <summary>
        /// ObjectDB.Awake runs more than once per session; each new database gets the clones once,
        /// and the one already done is not given them again.
        /// </summary>
        private static ObjectDB _appliedTo;

        private static void Postfix(ObjectDB __instance)
        {
            // Without ZNetScene the station prefabs cannot be found, so the patch waits for a
            // later Awake.
            if (_appliedTo == __instance || !ZNetScene.instance)
            {
                return;
            }

            GameObject prepTableGo = ZNetScene.instance.GetPrefab("piece_preptable");
            GameObject workbenchGo = ZNetScene.instance.GetPrefab("piece_workbench");
            CraftingStation prepTable = (prepTableGo != null) ? prepTableGo.GetComponent<CraftingStation>() : null;
            CraftingStation workbench = (workbenchGo != null) ? workbenchGo.GetComponent<CraftingStation>() : null;
            if (prepTable == null || workbench == null)
            {
                return;
            }

            List<Recipe> workbenchClones = new List<Recipe>();
            foreach (Recipe recipe in __instance.m_recipes)
            {
                // Compares against the prep table's CraftingStation component by reference.
                if (recipe.m_craftingStation != prepTable || !UsesFish(recipe))
                {
                    continue;
                }

                if (ExcludedRecipeItems.Contains(recipe.m_item.gameObject.name))
                {
                    continue;
                }

                // The clone is a copy of the recipe asset, so changing its station and level
                // leaves the prep-table recipe unchanged.
                Recipe clone = Object.Instantiate(recipe);
                clone.name = recipe.name + "_OdinWorkbench";
                clone.m_craftingStation = workbench;
                clone.m_minStationLevel = 2;
                workbenchClones.Add(clone);
                Plugin.Log.LogInfo("[BelmeLixFishing] Added level-2 Workbench recipe for '" + recipe.m_item.gameObject.name + "' (cloned from its Food Preparation Table recipe).");
            }

            // Appended after every existing recipe, so everything already in the
            // list keeps its position.
            __instance.m_recipes.AddRange(workbenchClones);
            _appliedTo = __instance;
        }

        private static bool UsesFish(Recipe recipe)
        {
            foreach (Piece.Requirement requirement in recipe.m_resources)
            {
                // Matches on the prefab's GameObject name, which has no "(Clone)" suffix.
                if (requirement.m_resItem != null && FishPrefabNames.Contains(requirement.m_resItem.gameObject.name))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
