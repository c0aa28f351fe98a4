/*
 * Skips ZNetView's Awake while a sapling clone is being instantiated; returning false cancels the
 * original method.
 */
using HarmonyLib;

namespace Plant_all_trees
{
    [HarmonyPatch(typeof(ZNetView), "Awake")]
    public static class ZNetView_Awake_Hook
    {
        [HarmonyPrefix]
        public static bool Prefix()
        {
            return !Plant_all_trees.isCloningPrefab;
        }
    }
}
