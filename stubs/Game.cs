// Stand-in for the game's own classes (global namespace), not the game: the members that the plug-ins
// call and what their jobs need from them, plus GameContent, the game's content as the example and the
// tests make it. The game's methods that the plug-ins patch are kept out of line, as the game's larger
// bodies are, so that a patch reaches every caller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Skills
{
    public enum SkillType { Run }

    private readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    public float GetSkillFactor(SkillType skillType) => m_levels.GetValueOrDefault(skillType) / 100f;

    /// <summary>The host's call: gives the skill a level from 0 to 100.</summary>
    public void SetLevel(SkillType skillType, float level) => m_levels[skillType] = level;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    private readonly Skills m_skills = new Skills();
    private HashSet<string> m_knownRecipes = new HashSet<string>();

    public Skills GetSkills() => m_skills;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLocalPlayer() => m_localPlayer = this;

    public bool IsRecipeKnown(string name) => m_knownRecipes.Contains(name);
}

public class Vagon : MonoBehaviour
{
    public float m_baseMass = 20f;
    /// <summary>Stands in for the weight of what the wagon's container holds.</summary>
    public float m_cargoWeight;

    private Rigidbody[] m_bodies = new Rigidbody[0];
    private ConfigurableJoint m_attachJoin;

    private void Awake() => m_bodies = GetComponents<Rigidbody>();

    public bool IsAttached(Player player) => m_attachJoin != null && player != null && m_attachJoin.connectedBody == player.GetComponent<Rigidbody>();

    /// <summary>The host's call: the player takes hold of the wagon.</summary>
    public void AttachTo(Player player)
    {
        m_attachJoin = gameObject.AddComponent<ConfigurableJoint>();
        m_attachJoin.connectedBody = player.GetComponent<Rigidbody>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMass()
    {
        if (m_bodies.Length == 0)
            return;
        SetMass(m_baseMass + m_cargoWeight);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetMass(float mass)
    {
        foreach (Rigidbody body in m_bodies)
            body.mass = mass / m_bodies.Length;
    }
}

public class Heightmap : MonoBehaviour
{
    /// <summary>One bit a biome; 1023 is every biome.</summary>
    [Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, BlackForest = 8 }
}

[Serializable]
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled;
    }
}

public class Plant : MonoBehaviour
{
    public string m_name = "";
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_growTime;
    public float m_growTimeMax;
    public float m_growRadius;
    public Heightmap.Biome m_biome;
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public bool m_recover;
    }

    public string m_name = "";
    public string m_description = "";
    public PieceCategory m_category;
    public bool m_groundPiece;
    public bool m_groundOnly;
    public bool m_cultivatedGroundOnly;
    public Heightmap.Biome m_onlyInBiome;
    public Requirement[] m_resources = new Requirement[0];
    public EffectList m_placeEffect = new EffectList();
}

[Serializable]
public class PieceTable
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
    }

    [Serializable]
    public class SharedData
    {
        public PieceTable m_buildPieces = new PieceTable();
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;
}

public class ZNetView : MonoBehaviour
{
    /// <summary>Every view registered as a network object, for the host to read.</summary>
    public static readonly List<ZNetView> s_registered = new List<ZNetView>();

    private void Awake() => s_registered.Add(this);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<string, GameObject> m_namedPrefabs = new Dictionary<string, GameObject>();

    /// <summary>Registers every prefab by name.</summary>
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs)
            m_namedPrefabs[prefab.name] = prefab;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;
}

/// <summary>
/// The game's content, made by the host (example/) and the tests alike: the prefabs, held under an inactive
/// object as the game holds them, and the world that loading a game wakes from them.
/// </summary>
public static class GameContent
{
    private static GameObject s_prefabs, s_objectDB, s_netScene;

    public static void MakePrefabs()
    {
        s_prefabs = new GameObject("_GamePrefabs");
        s_prefabs.SetActive(false);
        GameObject beech = Sapling("Beech_Sapling", "Beech Sapling", Prefab("Beech1"), Heightmap.Biome.Meadows);
        beech.AddComponent<ZNetView>();
        GameObject[] saplings = { beech, Sapling("PineTree_Sapling", "Pine Sapling", Prefab("Pine1"), Heightmap.Biome.BlackForest), Sapling("FirTree_Sapling", "Fir Sapling", Prefab("FirTree"), Heightmap.Biome.BlackForest) };
        foreach (string name in new[] { "Birch1", "Oak1", "SwampTree1", "vfx_Place_wood_pole", "sfx_build_cultivator" })
            Prefab(name);
        GameObject[] items = new[] { "FineWood", "Wood", "AncientSeed", "Cultivator" }.Select(name => Prefab(name)).ToArray();
        foreach (GameObject item in items)
            item.AddComponent<ItemDrop>();
        items[3].GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.AddRange(saplings);

        GameObject[] netPrefabs = Resources.FindObjectsOfTypeAll(typeof(GameObject)).Cast<GameObject>().Where(o => o.transform.parent == s_prefabs.transform).ToArray();
        s_objectDB = Prefab("_ObjectDB");
        s_objectDB.AddComponent<ObjectDB>().m_items.AddRange(items);
        s_netScene = Prefab("_ZNetScene");
        s_netScene.AddComponent<ZNetScene>().m_prefabs.AddRange(netPrefabs);
    }

    /// <summary>Loading a world: ObjectDB and ZNetScene wake from their prefabs.</summary>
    public static void LoadWorld()
    {
        UnityEngine.Object.Instantiate(s_objectDB);
        UnityEngine.Object.Instantiate(s_netScene);
    }

    /// <summary>The local player, with a body for the wagon's joint and a network view.</summary>
    public static Player SpawnPlayer()
    {
        var gameObject = new GameObject("Player");
        gameObject.AddComponent<Rigidbody>();
        gameObject.AddComponent<ZNetView>();
        Player player = gameObject.AddComponent<Player>();
        player.SetLocalPlayer();
        return player;
    }

    public static Vagon MakeWagon(int bodies, float baseMass, float cargoWeight)
    {
        var gameObject = new GameObject("Cart");
        for (int i = 0; i < bodies; i++)
            gameObject.AddComponent<Rigidbody>();
        Vagon wagon = gameObject.AddComponent<Vagon>();
        wagon.m_baseMass = baseMass;
        wagon.m_cargoWeight = cargoWeight;
        return wagon;
    }

    private static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        prefab.transform.parent = s_prefabs.transform;
        return prefab;
    }

    private static GameObject Sapling(string name, string plantName, GameObject grownPrefab, Heightmap.Biome biome)
    {
        GameObject sapling = Prefab(name);
        Plant plant = sapling.AddComponent<Plant>();
        plant.m_name = plantName;
        plant.m_grownPrefabs = new[] { grownPrefab };
        plant.m_growTime = 4000;
        plant.m_growTimeMax = 5000;
        plant.m_growRadius = 2;
        plant.m_biome = biome;
        Piece piece = sapling.AddComponent<Piece>();
        piece.m_name = plantName;
        piece.m_groundPiece = piece.m_groundOnly = piece.m_cultivatedGroundOnly = true;
        piece.m_onlyInBiome = biome;
        return sapling;
    }
}
