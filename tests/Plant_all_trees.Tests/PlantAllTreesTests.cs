/*
 * Plays the game as the example does, once for all tests, and checks what the Plant_all_trees
 * plug-in leaves behind: three saplings on the Cultivator with their costs and grown trees, their
 * biomes when enforceBiomes is on, their lookup through ZNetScene, which network views are
 * registered, and the recipes the local player knows. Tests that change a setting set it back in
 * finally.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Plant_all_trees;
using UnityEngine;
using Xunit;
using PlantAllTrees = Plant_all_trees.Plant_all_trees;

public class PlantAllTreesTests
{
    private static readonly PlantAllTrees Plugin;
    private static readonly Player LocalPlayer;
    private static readonly string[] SaplingNames = { "birch_sapling", "oak_sapling", "ancient_sapling" };

    // The game as the example plays it, from the default settings, with the plug-in started by
    // ModLoader.Main, ten seconds on, in a frame on the main thread; the local player is set once the
    // plug-in has turned itself off.
    static PlantAllTreesTests()
    {
        if (Directory.Exists("BepInEx"))
            Directory.Delete("BepInEx", true);
        GameContent.MakePrefabs();
        ModLoader.Main(new string[0]);
        // Each Frame.Play first runs what other threads posted to the main thread, so Load appears
        // only after a frame.
        while (ModLoader.Load == null)
        {
            Thread.Sleep(100);
            Frame.Play();
        }
        Plugin = ModLoader.Load.GetComponent<PlantAllTrees>();
        // Instantiating the ObjectDB and ZNetScene prefabs wakes the copies and sets their
        // instance fields before the plug-in is played to off.
        GameContent.LoadWorld();
        PlayUntilOff();
        LocalPlayer = GameContent.SpawnPlayer();
    }

    private static void PlayUntilOff()
    {
        // Stops once the plug-in sets enabled to false, and after ten frames at most, so one that
        // never turns off cannot hold the tests forever.
        for (int frame = 0; frame < 10 && Plugin.enabled; frame++)
            Frame.Play();
    }

    /// <summary>
    /// Returns the first Cultivator piece with each name, in SaplingNames order; First throws if a
    /// name is not on the table.
    /// </summary>
    private static GameObject[] Saplings() => SaplingNames.Select(name => ObjectDB.instance.m_items.Single(item => item.name == "Cultivator")
        .GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.First(piece => piece.name == name)).ToArray();

    [Fact]
    public void TheThreeSaplingsAreOnTheCultivatorWithTheirCostsAndTrees()
    {
        Assert.False(Plugin.enabled);
        // Each tuple is the only requirement's item name, amount and recover flag, then the grown
        // prefab's name; Assert.Single also fails unless there is exactly one requirement.
        Assert.Equal(new[] { ("FineWood", 1, false, "Birch1"), ("Wood", 10, false, "Oak1"), ("AncientSeed", 1, false, "SwampTree1") },
            Saplings().Select(sapling => (Assert.Single(sapling.GetComponent<Piece>().m_resources), sapling.GetComponent<Plant>().m_grownPrefabs[0]))
                .Select(s => (s.Item1.m_resItem.name, s.Item1.m_amount, s.Item1.m_recover, s.Item2.name)));
        Assert.Equal("Beech1", PlantAllTrees.beechSapling.GetComponent<Plant>().m_grownPrefabs[0].name);
    }

    [Fact]
    public void EnforceBiomesKeepsEachSaplingToItsOwnBiome()
    {
        // 1023 sets every biome bit, so the saplings start out placeable and growing everywhere.
        var everyBiome = (Heightmap.Biome)1023;
        Assert.All(Saplings(), sapling => Assert.Equal((everyBiome, everyBiome), (sapling.GetComponent<Piece>().m_onlyInBiome, sapling.GetComponent<Plant>().m_biome)));
        PlantAllTrees.enforceBiomes.Value = true;
        try
        {
            // Turning it on again makes Frame.Play send it Update until it switches itself off
            // with the setting on.
            Plugin.enabled = true;
            PlayUntilOff();
            Assert.Equal(new[] { Heightmap.Biome.Meadows, Heightmap.Biome.Meadows, Heightmap.Biome.Swamp }, Saplings().Select(sapling => sapling.GetComponent<Piece>().m_onlyInBiome));
            Assert.Equal(new[] { Heightmap.Biome.Meadows, Heightmap.Biome.Meadows, Heightmap.Biome.Swamp }, Saplings().Select(sapling => sapling.GetComponent<Plant>().m_biome));
        }
        finally
        {
            PlantAllTrees.enforceBiomes.Value = false;
        }
    }

    [Fact]
    public void ZNetSceneFindsTheSaplingsByName()
    {
        Assert.Equal(Saplings(), SaplingNames.Select(name => ZNetScene.instance.GetPrefab(name)));
    }

    [Fact]
    public void CopiesDoNotRegisterAsNetworkObjectsWhileOtherViewsDo()
    {
        // ZNetView.Awake adds a view whenever it is woken on an active object, as the player's
        // view is at AddComponent.
        Assert.Contains(LocalPlayer.GetComponent<ZNetView>(), ZNetView.s_registered);
        Assert.All(Saplings(), sapling => Assert.DoesNotContain(sapling.GetComponent<ZNetView>(), ZNetView.s_registered));
    }

    [Fact]
    public void TheLocalPlayerKnowsTheSaplingRecipes()
    {
        Assert.All(new[] { "Birch Sapling", "Oak Sapling", "Ancient Sapling" }, recipe => Assert.True(LocalPlayer.IsRecipeKnown(recipe)));
    }
}
