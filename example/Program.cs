// The start: a console program that does the host's part, the game's and the loader's, for one plug-in a
// run (they patch the same game code), and prints what came out.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using BepInEx;
using Plant_all_trees;
using UnityEngine;
using PlantAllTrees = Plant_all_trees.Plant_all_trees;

static class Program
{
    /// <summary>
    /// Dispatches on the first argument. With no arguments FirstOrDefault gives null, so Main
    /// prints the usage line and returns 1, as it does for an unknown name.
    /// </summary>
    static int Main(string[] args)
    {
        // Makes float.Parse and the printed numbers use '.' for decimals whatever the machine's
        // locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        switch (args.FirstOrDefault())
        {
            case "LightWagon":
                Wagon<LightWagon.BetterWagon>(args);
                return 0;
            case "BetterWagonLight":
                Wagon<BetterWagonLight.BetterWagonLight>(args);
                return 0;
            case "Plant_all_trees":
                PlantAllTreesRun(args);
                return 0;
        }
        Console.Error.WriteLine("usage: LightWagon|BetterWagonLight <run skill level> <cargo weight>, or Plant_all_trees");
        return 1;
    }

    /// <summary>
    /// Loads the plug-in as the loader does, then weighs a wagon of four bodies with base mass 20 and the
    /// given cargo, first not attached, then attached to the local player.
    /// </summary>
    static void Wagon<T>(string[] args) where T : BaseUnityPlugin
    {
        // The new object is active, so AddComponent runs the plug-in's constructor (reading or
        // writing its .cfg) and then its Awake, all before any wagon call.
        new GameObject("BepInEx_Manager").AddComponent<T>();
        // Sets Player.m_localPlayer and gives the player the Rigidbody that AttachTo joins to.
        Player player = GameContent.SpawnPlayer();
        // A level from 0 to 100; GetSkillFactor divides by 100, so 50 gives 0.5. A missing or
        // non-numeric argument makes float.Parse throw.
        player.GetSkills().SetLevel(Skills.SkillType.Run, float.Parse(args[1]));
        // The four Rigidbodies are added before Vagon, so its Awake caches all four. UpdateMass
        // gives each (base + cargo) / 4; cargo 100 gives 30 each, 120 in total.
        Vagon wagon = GameContent.MakeWagon(4, 20, float.Parse(args[2]));
        wagon.UpdateMass();
        PrintMass("not attached", wagon);
        // The joint's connectedBody is the player's Rigidbody, so IsAttached(player) is true for
        // the second weighing.
        wagon.AttachTo(player);
        wagon.UpdateMass();
        PrintMass("attached", wagon);
    }

    static void PrintMass(string state, Vagon wagon)
    {
        // Reads the wagon's own bodies in the order they were added.
        float[] masses = wagon.GetComponents<Rigidbody>().Select(body => body.mass).ToArray();
        Console.WriteLine($"{state}: total {masses.Sum()} ({string.Join(", ", masses)})");
    }

    static void PlantAllTreesRun(string[] args)
    {
        // The prefabs and the Cultivator's three game saplings exist before the loader starts.
        GameContent.MakePrefabs();
        ModLoader.Main(args);
        // Ten seconds on, Main's thread has the plug-in made in a frame on this, the main thread.
        PlantAllTrees plugin;
        // Load is null until then; the null-conditional lets the loop keep polling, sleeping 100
        // ms and playing a frame each time.
        while ((plugin = ModLoader.Load?.GetComponent<PlantAllTrees>()) == null)
        {
            Thread.Sleep(100);
            Frame.Play();
        }
        // ObjectDB.instance is the woken copy, but its m_items list holds the same GameObjects, so
        // the Cultivator read here is the prefab itself.
        GameContent.LoadWorld();
        PieceTable cultivator = ObjectDB.instance.m_items.Single(item => item.name == "Cultivator").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
        // The game's own piece count, here 3; pieces appended later are the plug-in's, picked out
        // with Skip.
        int gamePieces = cultivator.m_pieces.Count;
        // No frame limit here: frames play until the plug-in disables itself.
        while (plugin.enabled)
            Frame.Play();
        Player player = GameContent.SpawnPlayer();

        foreach (GameObject sapling in cultivator.m_pieces.Skip(gamePieces))
        {
            Piece piece = sapling.GetComponent<Piece>();
            Plant plant = sapling.GetComponent<Plant>();
            // Each requirement prints as "Name x amount given back", or "not given back" when
            // m_recover is false, e.g. "Wood x 10 not given back".
            string cost = string.Join(", ", piece.m_resources.Select(r => $"{r.m_resItem.name} x {r.m_amount}{(r.m_recover ? "" : " not")} given back"));
            string effects = string.Join(" and ", piece.m_placeEffect.m_effectPrefabs.Select(e => e.m_prefab.name));
            Console.WriteLine($"{piece.m_name}: cost {cost}, grows into {plant.m_grownPrefabs[0].name}, grow time {plant.m_growTime} to {plant.m_growTimeMax}, "
                + $"placed in {Biomes(piece.m_onlyInBiome)}, grows in {Biomes(plant.m_biome)}, grow radius {plant.m_growRadius}, "
                + $"ground only {piece.m_groundOnly}, ground piece {piece.m_groundPiece}, cultivated ground only {piece.m_cultivatedGroundOnly}, place effects {effects}");
        }
        if (cultivator.m_pieces.Count == gamePieces)
            Console.WriteLine("No piece was added to the Cultivator.");
        // The game's own saplings, looked up by name through ZNetScene, to show their values after
        // the plug-in ran.
        foreach (string name in new[] { "Beech_Sapling", "PineTree_Sapling", "FirTree_Sapling" })
        {
            Plant plant = ZNetScene.instance.GetPrefab(name).GetComponent<Plant>();
            Console.WriteLine($"{name}: grow time {plant.m_growTime} to {plant.m_growTimeMax}, grows in {Biomes(plant.m_biome)}, grow radius {plant.m_growRadius}");
        }

        // GetPrefab returns null for a name that ZNetScene.Awake did not register from its prefab
        // list.
        foreach (string name in new[] { "birch_sapling", "oak_sapling", "ancient_sapling" })
            Console.WriteLine($"ZNetScene finds {name}: {ZNetScene.instance.GetPrefab(name) != null}");
        Console.WriteLine($"network objects: {string.Join(", ", ZNetView.s_registered.Select(view => view.name))}");
        foreach (string recipe in new[] { "Birch Sapling", "Oak Sapling", "Ancient Sapling" })
            Console.WriteLine($"player knows {recipe}: {player.IsRecipeKnown(recipe)}");
    }

    /// <summary>
    /// 1023 prints as "every biome"; any other value uses the flags enum's ToString, e.g. "Meadows,
    /// Swamp".
    /// </summary>
    static string Biomes(Heightmap.Biome biome) => biome == (Heightmap.Biome)1023 ? "every biome" : biome.ToString();
}
