/*
 * After the local player is set, adds the three sapling piece names to the player's private
 * known-recipes set, which Harmony supplies through the triple-underscore parameter. Nothing is
 * added until Update has built all three pieces, and the set ignores repeats.
 */
using HarmonyLib;
using System.Collections.Generic;

namespace Plant_all_trees
{
    [HarmonyPatch(typeof(Player), "SetLocalPlayer")]
    public static class Player_SetLocalPlayer_Hook
    {
      [HarmonyPostfix]
      public static void Postfix(HashSet<string> ___m_knownRecipes)
      {
        if (Plant_all_trees.birchSaplingPiece != null && Plant_all_trees.oakSaplingPiece != null && Plant_all_trees.swampSaplingPiece != null)
        {
            ___m_knownRecipes.Add(Plant_all_trees.birchSaplingPiece.m_name);
            ___m_knownRecipes.Add(Plant_all_trees.oakSaplingPiece.m_name);
            ___m_knownRecipes.Add(Plant_all_trees.swampSaplingPiece.m_name);
        }
        }
    }
}
