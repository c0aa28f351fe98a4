/*
 * Checks the BetterWagonLight plug-in through WagonRun.Weigh. The plug-in is loaded once from
 * default settings, and one test switches its Enabled setting off.
 */
using System.IO;
using UnityEngine;
using Xunit;
using Plugin = BetterWagonLight.BetterWagonLight;

public class BetterWagonLightTests
{
    private static readonly Plugin Loaded;

    // Loaded once, as the loader loads it, from the default settings.
    static BetterWagonLightTests()
    {
        if (Directory.Exists("BepInEx"))
            Directory.Delete("BepInEx", true);
        Loaded = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    [Fact]
    public void PulledTheWagonWeighsItsEmptyMassWhateverItCarries()
    {
        Assert.Equal((120f, 20f), WagonRun.Weigh(0));
    }

    [Fact]
    public void SwitchedOffAtRunTimeThePulledWagonStaysLoaded()
    {
        // Binding the same section and key as a bool returns the entry already bound, so setting
        // Value changes the live setting; finally turns it back on for other tests.
        var enabled = Loaded.Config.Bind("General", "Enabled", true, "Enable this mod");
        enabled.Value = false;
        try
        {
            Assert.Equal((120f, 120f), WagonRun.Weigh(0));
        }
        finally
        {
            enabled.Value = true;
        }
    }
}
