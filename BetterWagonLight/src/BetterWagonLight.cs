/*
 * Lightens a Valheim wagon while the local player pulls it. A Harmony transpiler rewrites
 * Vagon.UpdateMass so that one call named SetMass in it goes to this plugin's static SetMass
 * instead. That method spreads the wagon's base mass, rather than the passed mass, over its
 * bodies. Awake must run first, because it sets context and binds the setting that SetMass reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace BetterWagonLight
{
    [BepInPlugin(GUID, "Better Wagon-Lightweight Mod", Version)]
    [BepInProcess("valheim.exe")]
    public class BetterWagonLight : BaseUnityPlugin
    {
        private readonly Harmony harmony = new Harmony(GUID);
        public const String Version = "1.0.0";
        public static BetterWagonLight context = null;
        public const String GUID = "com.zennenia.betterwagonlight";

        private ConfigEntry<bool> modEnabled;
        public static ConfigEntry<int> nexusID;

        /// <summary>
        /// Reads the wagon's private body array, whose length SetMass uses as the number of bodies
        /// sharing the mass.
        /// </summary>
        private static AccessTools.FieldRef<Vagon, Rigidbody[]> m_bodies = AccessTools.FieldRefAccess<Vagon, Rigidbody[]>("m_bodies");
        private static AccessTools.FieldRef<Vagon, ConfigurableJoint> m_attachJoin = AccessTools.FieldRefAccess<Vagon, ConfigurableJoint>("m_attachJoin");

        /// <summary>
        /// Stands in for the matched call in UpdateMass and receives the wagon as its first
        /// parameter.
        /// </summary>
        public static void SetMass(Vagon __instance, float mass)
        {
            float useMass = mass;
            if (__instance.IsAttached(Player.m_localPlayer) && context.modEnabled.Value)
            {
                // Like mass, useMass is the whole wagon's; it is shared over the bodies below.
                useMass = __instance.m_baseMass;
            }

            // Each body gets an equal share, so a base mass of 20 over 2 bodies gives 10 each.
            // With no bodies the quotient is not finite, but the loop then sets nothing.
            float value = useMass / m_bodies(__instance).Length;

            foreach (Rigidbody rigidbody in m_bodies(__instance))
            {
                rigidbody.mass = value;
            }
        }

        private void Awake()
        {
            // Set first so that the static SetMass can reach modEnabled through context.
            context = this;

            modEnabled = Config.Bind("General", "Enabled", true, "Enable this mod");
            nexusID = Config.Bind("General", "NexusID", 570, "Nexus mod ID for updates");

            // Checked only at startup. If Enabled is turned off later, the patch stays, but
            // SetMass keeps the passed mass.
            if (modEnabled.Value)
                harmony.PatchAll();
        }

        /// <summary>
        /// Found by name among public static methods, and emitted by the transpiler in place of the
        /// matched call.
        /// </summary>
        private static MethodInfo setMassMethod = typeof(BetterWagonLight).GetMethod(nameof(SetMass));
        [HarmonyPatch(typeof(Vagon))]
        [HarmonyPatch(nameof(Vagon.UpdateMass))]
        public static class Vagon_Patch
        {
            static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                int insertIndex = -1;
                List<CodeInstruction> code = new List<CodeInstruction>(instructions);
                // Only calls between one ret and the next are searched, so calls before the first
                // ret are never examined. The first match wins, because the next ret then ends the
                // scan.
                for (int i = 0; i < code.Count; i++)
                {
                    if (code[i].opcode == OpCodes.Ret)
                    {
                        if (insertIndex > -1)
                            break;
   
                        for (int j = i + 1; j < code.Count; j++)
                        {
                            if (code[j].opcode == OpCodes.Ret)
                                break;

                            MethodInfo method = code[j].operand as MethodInfo;
                            if (method?.Name == "SetMass")
                            {
                                Debug.Log("Found UpdateMass method");
                                insertIndex = j;
                                break;
                            }
                        }
                    }
                }

                if (insertIndex > -1)
                {
                    Debug.Log("Patching UpdateMass method");
                    // Replaces only the call instruction and leaves the arguments pushed before it
                    // in place.
                    code[insertIndex] = new CodeInstruction(OpCodes.Call, setMassMethod);
                }
                else
                {
                    Debug.Log("couldn't find SetMass method inside of Update mass method :(");
                }

                // If nothing matched, the method is returned unchanged.
                return code.AsEnumerable();
            }
        }
    }
}
