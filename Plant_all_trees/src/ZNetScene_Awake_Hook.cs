/*
 * Before ZNetScene's own Awake runs, appends the three sapling clones to its prefab list, so that
 * Awake starts with them already in the list.
 */
using HarmonyLib;
using UnityEngine;

namespace Plant_all_trees
{
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    public static class ZNetScene_Awake_Hook
    {
        [HarmonyPrefix]
        public static void HarmonyPrefix(ZNetScene __instance)
        {
            // Nothing is added if the instance is null or any clone does not exist yet.
            if (__instance != null && Plant_all_trees.birchSaplingObject != null && Plant_all_trees.oakSaplingObject != null && Plant_all_trees.swampSaplingObject != null)
            {
                __instance.m_prefabs.Add(Plant_all_trees.birchSaplingObject);
                __instance.m_prefabs.Add(Plant_all_trees.oakSaplingObject);
                __instance.m_prefabs.Add(Plant_all_trees.swampSaplingObject);
            }
            
        }
    }
}
