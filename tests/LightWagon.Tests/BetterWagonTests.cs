/*
 * Checks the LightWagon plug-in's BetterWagon through WagonRun.Weigh, loaded once from default
 * settings, with its static modEnabled switched off for one test and restored in finally.
 */
using System.IO;
using LightWagon;
using UnityEngine;
using Xunit;

public class BetterWagonTests
{
    // Loaded once, as the loader loads it, from the default settings.
    static BetterWagonTests()
    {
        // With no .cfg left on disk, Bind falls back to the defaults.
        if (Directory.Exists("BepInEx"))
            Directory.Delete("BepInEx", true);
        new GameObject("BepInEx_Manager").AddComponent<BetterWagon>();
    }

    [Fact]
    public void RunSkillTakesThePulledWagonHalfwayToItsEmptyMass()
    {
        Assert.Equal((120f, 70f), WagonRun.Weigh(50));
    }

    [Fact]
    public void SwitchedOffAtRunTimeThePulledWagonStaysLoaded()
    {
        BetterWagon.modEnabled.Value = false;
        try
        {
            Assert.Equal((120f, 120f), WagonRun.Weigh(50));
        }
        finally
        {
            BetterWagon.modEnabled.Value = true;
        }
    }
}
