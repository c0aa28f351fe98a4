/*
 * Binds an enable flag and a numeric ID setting when the plugin loads, and applies a Harmony
 * prefix to Vagon.SetMass if the flag is on. The prefix lowers the mass argument before SetMass
 * uses it, but only while the local player is attached to the wagon.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using UnityEngine;

////////////////////////////
///   LightWagon V 1.1   ///
//////////////////////////
///

namespace LightWagon
{
    [BepInPlugin(GUID, "Better Wagon Mod", Version)]
    [BepInProcess("valheim.exe")]
    public class BetterWagon : BaseUnityPlugin
    {
        //BepInEx info
        public const string Version  = "1.1.0";
        public const string GUID = "com.zennenia.betterwagon";

        // Accessible Plugin Instance
        public static BetterWagon context;

        // Configuration Values
        public static ConfigEntry<bool> modEnabled;
        public static ConfigEntry<int> nexusID;

        private readonly Harmony harmony = new Harmony(GUID);

        private void Awake()
        {
            context = this;

            // Config values
            modEnabled = Config.Bind<bool>("General", "Enabled",  true, "Enable this mod");
            
            nexusID = Config.Bind<int>("General", "NexusID", 570, "Nexus mod ID for updates");            
            
            // The flag is read once at load, so if it starts false the patch is never applied,
            // even if it is enabled later.
            if (modEnabled.Value)
                harmony.CreateClassProcessor(typeof(VagonSetMass_patcher)).Patch();
        }

        [HarmonyPatch(typeof(Vagon), "SetMass")]
        private class VagonSetMass_patcher
        {
            static void Prefix(Vagon __instance, ref float mass)
            {
                // Checked on every call, so disabling the flag at runtime leaves the mass
                // unchanged.
                if (!modEnabled.Value)
                    return;
                //if the local player is attached to the wagon
                if(__instance.IsAttached(Player.m_localPlayer))
                {
                    Skills skills = Player.m_localPlayer.GetSkills();
                    //lerp towards base mass based on run skill
                    mass = Mathf.Lerp(mass, __instance.m_baseMass, skills.GetSkillFactor(Skills.SkillType.Run));
                    Debug.Log(string.Format("set mass to {0}", mass));
                }
            }
        }
    }
}
