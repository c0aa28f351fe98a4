/*
 * Adds three plantable saplings (birch, oak and ancient) to the cultivator's build list, and
 * changes how the game's own beech, pine and fir saplings grow. Awake binds the config entries and
 * applies the Harmony patches. Update then polls every frame: it finds the tree and sapling
 * prefabs by name, clones the beech sapling three times and points each clone at a different grown
 * tree. Once ObjectDB and the effect prefabs exist, it sets each clone's cost, biome, grow radius
 * and placement effects. Every early return means "retry next frame", and the final step disables
 * the component so the cultivator list is extended only once. The static fields are the state
 * shared with the hook classes; isCloningPrefab is true only while a clone is being instantiated.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using UnityEngine;

namespace Plant_all_trees
{
    [BepInPlugin(GUID, MODNAME, "1.0.0.7")]
    public class Plant_all_trees : BaseUnityPlugin
    {
        public const string MODNAME = "Plant_all_trees";
        public const string AUTHOR = "Melretix";
        public const string GUID = "com.Melretix.Plant_all_trees";
        public const string VERSION = "1.0.0.0";

        /// <summary>
        /// Written to both the placement biome and the growth biome when EnforceBiomes is off; it
        /// is cast directly onto the enum rather than built from named members.
        /// </summary>
        private const Heightmap.Biome AllBiomes = (Heightmap.Biome)1023;
                
        /// <summary>
        /// Found by the name "Cultivator" in ObjectDB; its shared build piece list is where the
        /// three sapling objects are finally added.
        /// </summary>
        public static ItemDrop cultivatorItem;

        /// <summary>
        /// Found by name in the last search in Update; every new sapling piece plays both effects
        /// when placed, with the visual effect listed first.
        /// </summary>
        public static GameObject placeWoodPoleVfx;
        public static GameObject buildCultivatorSfx;        

        public static ConfigEntry<bool> modEnabled;
        public static ConfigEntry<int> nexusID;
        public static ConfigEntry<bool> placeAnywhere;
        public static ConfigEntry<bool> enforceBiomes;
        public static ConfigEntry<bool> needSpace;
        public static ConfigEntry<bool> enableCustomGrowthTime;
        /// <summary>
        /// Raised only around each Instantiate of a sapling clone; the ZNetView Awake prefix reads
        /// it to skip that Awake.
        /// </summary>
        public static bool isCloningPrefab;

        /// <summary>
        /// Birch group: the cloned sapling object, the FineWood item that pays for it, its Piece,
        /// the Birch1 tree it grows into, and its cost and growth time settings.
        /// </summary>
        public static GameObject birchSaplingObject;
        public static ItemDrop birchSaplingItem;
        public static Piece birchSaplingPiece;
        public static Plant birchSaplingPlant;
        public static GameObject birchTreeObject;
        public static ConfigEntry<int> birchCost;
        public static ConfigEntry<int> birchGrowthTime;

        /// <summary>
        /// Oak group, laid out like birch; the clone grows into Oak1 and is paid for with Wood.
        /// </summary>
        public static GameObject oakSaplingObject;        
        public static ItemDrop oakSaplingItem;
        public static Piece oakSaplingPiece;
        public static Plant oakSaplingPlant;
        public static GameObject oakTreeObject;
        public static ConfigEntry<int> oakCost;
        public static ConfigEntry<int> oakGrowthTime;

        /// <summary>
        /// Ancient group, laid out like birch; the clone grows into SwampTree1 and is paid for with
        /// AncientSeed.
        /// </summary>
        public static GameObject swampSaplingObject;
        public static ItemDrop swampSaplingItem;
        public static Piece swampSaplingPiece;
        public static Plant swampSaplingPlant;
        public static GameObject swampTreeObject;
        public static ConfigEntry<int> swampCost;
        public static ConfigEntry<int> swampGrowthTime;

        /// <summary>
        /// The game's own saplings, edited in place rather than cloned; beech is also the template
        /// that all three new saplings are copied from.
        /// </summary>
        public static GameObject beechSapling;
        public static GameObject pineSapling;
        public static GameObject firSapling;

        public static ConfigEntry<int> beechGrowthTime;
        public static ConfigEntry<int> pineGrowthTime;
        public static ConfigEntry<int> firGrowthTime;
        /// <summary>
        /// All settings are bound before the enabled check, so they appear in the config file even
        /// when the mod is switched off.
        /// </summary>
        public void Awake()
        {
            // Config file settings
            modEnabled = base.Config.Bind<bool>("General", "Enabled", true, "Enable this mod");
            nexusID = base.Config.Bind<int>("General", "NexusID", 340, "Nexus mod ID for updates");
            // Read in SaplingPiece; when true, the new pieces are flagged as neither ground-only
            // nor ground pieces.
            placeAnywhere = base.Config.Bind<bool>("General", "PlaceAnywhere", false, "Allow resources to be placed anywhere.");
            // Chooses in Update between the fixed biomes (Meadows, Swamp) and the AllBiomes value.
            enforceBiomes = base.Config.Bind<bool>("General", "EnforceBiomes", false, "Only allow resources to be placed in their respective biome");
            // When false, the grow radius of all six saplings is set to zero; when true, radii
            // keep the values copied from the beech sapling.
            needSpace = base.Config.Bind<bool>("General", "NeedSpace", true, "Resources need space to grow");
            enableCustomGrowthTime = base.Config.Bind<bool>("General", "EnableCustomGrowthTime", true, "Enable custom growth times");

            // Times are in seconds and are applied only while EnableCustomGrowthTime is true; each
            // setting also sets a maximum of 1.5 times its value.
            beechGrowthTime = base.Config.Bind<int>("General", "BeechGrowthTime", 3000, "Number of seconds it takes for a beech tree to grow");
            pineGrowthTime = base.Config.Bind<int>("General", "PineGrowthTime", 3000, "Number of seconds it takes for a pine tree to grow");
            firGrowthTime = base.Config.Bind<int>("General", "FirGrowthTime", 3000, "Number of seconds it takes for a fir tree to grow");

            // The cost is an amount of the paying item; for birch that item is FineWood, so the
            // default is 1 FineWood.
            birchCost = base.Config.Bind<int>("General", "BirchCost", 1, "Number of birch required to place a birch tree");
            birchGrowthTime = base.Config.Bind<int>("General", "BirchGrowthTime", 3000, "Number of seconds it takes for a birch tree to grow");

            // The oak default is 10 Wood.
            oakCost = base.Config.Bind<int>("General", "OakCost", 10, "Number of wood required to place an oak tree");
            oakGrowthTime = base.Config.Bind<int>("General", "OakGrowthTime", 3000, "Number of seconds it takes for an oak tree to grow");

            // The ancient sapling is paid for in AncientSeed.
            swampCost = base.Config.Bind<int>("General", "swampCost", 1, "Number of seeds required to place an swamp tree");
            swampGrowthTime = base.Config.Bind<int>("General", "swampGrowthTime", 3000, "Number of seconds it takes for an swamp tree to grow");


            // Called on a component, this keeps the plugin's GameObject alive across scene loads,
            // so Update can keep polling.
            UnityEngine.Object.DontDestroyOnLoad(this);          

            // Disable mod if disabled from config
            if (!modEnabled.Value)
            {
                // A disabled component gets no Update calls, and returning here leaves the patches
                // unapplied, so the mod does nothing.
                base.enabled = false;
                return;
            }
            // Apply Harmony patches
            Harmony harmony = new Harmony(GUID);
            // Applies the HarmonyPatch classes found in this assembly, such as the SetLocalPlayer,
            // ZNetScene Awake and ZNetView Awake hooks.
            harmony.PatchAll();
            
        }
        /// <summary>
        /// The returned clone is under the hidden parent and carries clone_name.
        /// </summary>
        public void ItemCloner(GameObject to_clone, ref GameObject clone, string clone_name, string item_name)
        {
            clone = Prefab.InstantiateClone(to_clone, clone_name);
            // to_clone must carry a Plant component; otherwise GetComponent returns null and this
            // assignment throws.
            clone.GetComponent<Plant>().m_name = item_name;            
            UnityEngine.Object.DontDestroyOnLoad(clone);
            clone.hideFlags = HideFlags.HideInHierarchy;            
        }
        public void TransformTo(ref GameObject go, GameObject treetype)
        {
            // Only the first grown prefab is replaced, so any other entries keep the beech
            // sapling's trees; an empty array would throw here.
            go.GetComponent<Plant>().m_grownPrefabs[0] =  treetype;            
        }
        public void SaplingPiece(GameObject go, ref Piece p, string description)
        {
            // p is the Piece component on go itself, so every edit made through it changes the
            // sapling object directly.
            p = go.GetComponent<Piece>();
            // Copies the Plant name, which Update sets right after cloning; the SetLocalPlayer
            // hook later adds this name to known recipes.
            p.m_name = go.GetComponent<Plant>().m_name;            
            p.m_description = description;
            p.m_category = Piece.PieceCategory.Misc;
            // Saplings may be placed on plain ground, not only on cultivated soil.
            p.m_cultivatedGroundOnly = false;
            // When PlaceAnywhere is true, both flags become false and placement is no longer
            // limited to the ground.
            p.m_groundOnly = placeAnywhere.Value == false;
            p.m_groundPiece = placeAnywhere.Value == false;
        }
        /// <summary>
        /// Runs every frame until the last step disables the component; each early return is a
        /// retry point, and the steps before it are repeated on the next frame.
        /// </summary>
        public void Update()
        {
            // Scans every loaded GameObject, including assets that are not in a scene, and stops
            // once all six names are set; until then, a later match replaces an earlier one.
            foreach (GameObject game_object in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
            {
                if (game_object.name == "Beech_Sapling")
                {
                    beechSapling = game_object;
                }
                if (game_object.name == "PineTree_Sapling")
                {
                    pineSapling = game_object;
                }
                if (game_object.name == "FirTree_Sapling")
                {
                    firSapling = game_object;
                }
                if (game_object.name == "Birch1")
                {                
                    birchTreeObject = game_object;                    
                }
                if (game_object.name == "Oak1")
                {
                    oakTreeObject = game_object;                    
                }
                if (game_object.name == "SwampTree1")
                {
                    swampTreeObject = game_object;                    
                }
                if (birchTreeObject != null && oakTreeObject != null && swampTreeObject != null && beechSapling != null && pineSapling != null && firSapling != null)
                {
                    break;
                }
            }

            // If any of the six is still missing, nothing is cloned and the whole search runs
            // again next frame.
            if (birchTreeObject == null || oakTreeObject == null || swampTreeObject == null || beechSapling == null || pineSapling == null || firSapling == null)
            {
                return; // could not find prefab, try on next tick
            }

            // The null check makes each clone happen only once; later frames skip straight to the
            // growth times.
            if (birchSaplingObject == null)
            {
                // The flag makes the ZNetView Awake prefix skip the clone's network view setup; it
                // is lowered straight after, so normal spawns are unaffected.
                isCloningPrefab = true;
                // Uses plain Instantiate, not Prefab.InstantiateClone, so this clone is not placed
                // under the hidden parent.
                birchSaplingObject = UnityEngine.Object.Instantiate(beechSapling);
                birchSaplingObject.name = "birch_sapling";
                birchSaplingObject.GetComponent<Plant>().m_name = "Birch Sapling";
                UnityEngine.Object.DontDestroyOnLoad(birchSaplingObject);
                birchSaplingObject.hideFlags = HideFlags.HideInHierarchy;

                // The clone keeps the beech sapling's other settings; only the tree it grows into
                // changes here.
                TransformTo(ref birchSaplingObject, birchTreeObject);
                isCloningPrefab = false;
            }
            // Same steps as birch; only the names and the grown tree differ.
            if (oakSaplingObject == null)
            {
                isCloningPrefab = true;
                oakSaplingObject = UnityEngine.Object.Instantiate(beechSapling);
                oakSaplingObject.name = "oak_sapling";
                oakSaplingObject.GetComponent<Plant>().m_name = "Oak Sapling";
                UnityEngine.Object.DontDestroyOnLoad(oakSaplingObject);
                oakSaplingObject.hideFlags = HideFlags.HideInHierarchy;

                TransformTo(ref oakSaplingObject, oakTreeObject);
                isCloningPrefab = false;
            }
            // Same steps again, named as the ancient sapling and growing into SwampTree1.
            if (swampSaplingObject == null)
            {
                isCloningPrefab = true;
                swampSaplingObject = UnityEngine.Object.Instantiate(beechSapling);
                swampSaplingObject.name = "ancient_sapling";
                swampSaplingObject.GetComponent<Plant>().m_name = "Ancient Sapling";
                UnityEngine.Object.DontDestroyOnLoad(swampSaplingObject);
                swampSaplingObject.hideFlags = HideFlags.HideInHierarchy;

                TransformTo(ref swampSaplingObject, swampTreeObject);
                isCloningPrefab = false;
            }

            // Reapplied on every frame until setup finishes. The maximum is 1.5 times the setting,
            // so the default of 3000 gives m_growTime 3000 and m_growTimeMax 4500.
            if (enableCustomGrowthTime.Value)
            {
                birchSaplingObject.GetComponent<Plant>().m_growTime = birchGrowthTime.Value;
                birchSaplingObject.GetComponent<Plant>().m_growTimeMax = birchGrowthTime.Value * 1.5f;                
                
                oakSaplingObject.GetComponent<Plant>().m_growTime = oakGrowthTime.Value;
                oakSaplingObject.GetComponent<Plant>().m_growTimeMax = oakGrowthTime.Value * 1.5f;

                swampSaplingObject.GetComponent<Plant>().m_growTime = swampGrowthTime.Value;
                swampSaplingObject.GetComponent<Plant>().m_growTimeMax = swampGrowthTime.Value * 1.5f;

                // These are the game's own sapling objects, so the new times replace their
                // original values directly.
                beechSapling.GetComponent<Plant>().m_growTime = beechGrowthTime.Value;
                beechSapling.GetComponent<Plant>().m_growTimeMax = beechGrowthTime.Value * 1.5f;
                
                pineSapling.GetComponent<Plant>().m_growTime = pineGrowthTime.Value;
                pineSapling.GetComponent<Plant>().m_growTimeMax = pineGrowthTime.Value * 1.5f;

                firSapling.GetComponent<Plant>().m_growTime = firGrowthTime.Value;
                firSapling.GetComponent<Plant>().m_growTimeMax = firGrowthTime.Value * 1.5f; 
            }


            // Until ObjectDB exists, each frame repeats the name search and growth times above,
            // but not the cloning.
            if (ObjectDB.instance == null)
            {
                return;
            }

            // Matches items by GameObject name: FineWood pays for birch, Wood for oak and
            // AncientSeed for ancient, and the loop stops once these three and the cultivator are
            // all found.
            foreach (GameObject item in ObjectDB.instance.m_items)
            {
                if (item.GetComponent<ItemDrop>().name == "FineWood")
                {
                    birchSaplingItem = item.GetComponent<ItemDrop>();
                }
                if (item.GetComponent<ItemDrop>().name == "Wood")
                {
                    oakSaplingItem = item.GetComponent<ItemDrop>();
                }
                if (item.GetComponent<ItemDrop>().name == "AncientSeed")
                {
                    swampSaplingItem = item.GetComponent<ItemDrop>();
                }
                if (item.GetComponent<ItemDrop>().name == "Cultivator")
                {
                    cultivatorItem = item.GetComponent<ItemDrop>();
                }

                if (cultivatorItem != null && birchSaplingItem != null && oakSaplingItem != null && swampSaplingItem != null)
                {
                    break;
                }
            }

            // No piece is configured until all four items exist.
            if (cultivatorItem == null || birchSaplingItem == null || oakSaplingItem == null || swampSaplingItem == null)
            {
                return; // could not find cultivator, try on next tick
            }            

            // Reached again on every retry below, so PlaceAnywhere is read afresh each time.
            SaplingPiece(birchSaplingObject, ref birchSaplingPiece, "Plant saplings to grow birch trees");
            SaplingPiece(oakSaplingObject, ref oakSaplingPiece, "Plant saplings to grow oak trees");
            SaplingPiece(swampSaplingObject, ref swampSaplingPiece, "Plant saplings to grow ancient trees");
            
            // Limits both placement and growth: birch and oak to Meadows, ancient to Swamp. The
            // game's own saplings are not changed in this branch.
            if (enforceBiomes.Value)
            {
                birchSaplingPiece.m_onlyInBiome = Heightmap.Biome.Meadows;
                oakSaplingPiece.m_onlyInBiome = Heightmap.Biome.Meadows;
                swampSaplingPiece.m_onlyInBiome = Heightmap.Biome.Swamp;

                birchSaplingPiece.GetComponent<Plant>().m_biome = Heightmap.Biome.Meadows;
                oakSaplingPiece.GetComponent<Plant>().m_biome = Heightmap.Biome.Meadows;
                swampSaplingPiece.GetComponent<Plant>().m_biome = Heightmap.Biome.Swamp;                
            }
            else
            {
                // Both biome fields of the three clones, and the growth biome of the game's three
                // saplings, take the AllBiomes value.
                birchSaplingPiece.m_onlyInBiome = AllBiomes;
                oakSaplingPiece.m_onlyInBiome = AllBiomes;
                swampSaplingPiece.m_onlyInBiome = AllBiomes;

                birchSaplingPiece.GetComponent<Plant>().m_biome = AllBiomes;
                oakSaplingPiece.GetComponent<Plant>().m_biome = AllBiomes;
                swampSaplingPiece.GetComponent<Plant>().m_biome = AllBiomes;

                beechSapling.GetComponent<Plant>().m_biome = AllBiomes;
                pineSapling.GetComponent<Plant>().m_biome = AllBiomes;
                firSapling.GetComponent<Plant>().m_biome = AllBiomes;
            }            
            // A zero grow radius means a sapling no longer needs clear space around it.
            if (needSpace.Value == false)
            {
                birchSaplingPiece.GetComponent<Plant>().m_growRadius = 0;
                oakSaplingPiece.GetComponent<Plant>().m_growRadius = 0;
                swampSaplingPiece.GetComponent<Plant>().m_growRadius = 0;

                beechSapling.GetComponent<Plant>().m_growRadius = 0;
                pineSapling.GetComponent<Plant>().m_growRadius = 0;
                firSapling.GetComponent<Plant>().m_growRadius = 0;
            }

            // Replaces the cost copied from beech with one requirement, the item found above and
            // its configured amount, with m_recover set to false.
            birchSaplingPiece.m_resources = new Piece.Requirement[1];
            birchSaplingPiece.m_resources[0] = new Piece.Requirement();
            birchSaplingPiece.m_resources[0].m_resItem = birchSaplingItem;
            birchSaplingPiece.m_resources[0].m_amount = birchCost.Value;
            birchSaplingPiece.m_resources[0].m_recover = false;

            oakSaplingPiece.m_resources = new Piece.Requirement[1];
            oakSaplingPiece.m_resources[0] = new Piece.Requirement();
            oakSaplingPiece.m_resources[0].m_resItem = oakSaplingItem;
            oakSaplingPiece.m_resources[0].m_amount = oakCost.Value;
            oakSaplingPiece.m_resources[0].m_recover = false;

            swampSaplingPiece.m_resources = new Piece.Requirement[1];
            swampSaplingPiece.m_resources[0] = new Piece.Requirement();
            swampSaplingPiece.m_resources[0].m_resItem = swampSaplingItem;
            swampSaplingPiece.m_resources[0].m_amount = swampCost.Value;
            swampSaplingPiece.m_resources[0].m_recover = false;

            // Third name search, this time for the placement effects; if either is missing, the
            // next frame repeats all the steps above.
            foreach (GameObject game_object in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
            {
                if (game_object.name == "vfx_Place_wood_pole")
                {
                    placeWoodPoleVfx = game_object;
                }
                if (game_object.name == "sfx_build_cultivator")
                {
                    buildCultivatorSfx = game_object;
                }

                if (placeWoodPoleVfx != null && buildCultivatorSfx != null)
                {
                    break;
                }
            }

            if (placeWoodPoleVfx == null || buildCultivatorSfx == null)
            {
                return; // could not find prefab, try on next tick
            }

            // Each piece gets a fresh two-entry effect list, the visual effect at index 0 and the
            // sound at index 1, replacing the list copied from beech.
            birchSaplingPiece.m_placeEffect.m_effectPrefabs = new EffectList.EffectData[2];
            birchSaplingPiece.m_placeEffect.m_effectPrefabs[0] = new EffectList.EffectData();
            birchSaplingPiece.m_placeEffect.m_effectPrefabs[0].m_prefab = placeWoodPoleVfx;
            birchSaplingPiece.m_placeEffect.m_effectPrefabs[0].m_enabled = true;
            birchSaplingPiece.m_placeEffect.m_effectPrefabs[1] = new EffectList.EffectData();
            birchSaplingPiece.m_placeEffect.m_effectPrefabs[1].m_prefab = buildCultivatorSfx;
            birchSaplingPiece.m_placeEffect.m_effectPrefabs[1].m_enabled = true;
            
            oakSaplingPiece.m_placeEffect.m_effectPrefabs = new EffectList.EffectData[2];
            oakSaplingPiece.m_placeEffect.m_effectPrefabs[0] = new EffectList.EffectData();
            oakSaplingPiece.m_placeEffect.m_effectPrefabs[0].m_prefab = placeWoodPoleVfx;
            oakSaplingPiece.m_placeEffect.m_effectPrefabs[0].m_enabled = true;
            oakSaplingPiece.m_placeEffect.m_effectPrefabs[1] = new EffectList.EffectData();
            oakSaplingPiece.m_placeEffect.m_effectPrefabs[1].m_prefab = buildCultivatorSfx;
            oakSaplingPiece.m_placeEffect.m_effectPrefabs[1].m_enabled = true;

            swampSaplingPiece.m_placeEffect.m_effectPrefabs = new EffectList.EffectData[2];
            swampSaplingPiece.m_placeEffect.m_effectPrefabs[0] = new EffectList.EffectData();
            swampSaplingPiece.m_placeEffect.m_effectPrefabs[0].m_prefab = placeWoodPoleVfx;
            swampSaplingPiece.m_placeEffect.m_effectPrefabs[0].m_enabled = true;
            swampSaplingPiece.m_placeEffect.m_effectPrefabs[1] = new EffectList.EffectData();
            swampSaplingPiece.m_placeEffect.m_effectPrefabs[1].m_prefab = buildCultivatorSfx;
            swampSaplingPiece.m_placeEffect.m_effectPrefabs[1].m_enabled = true;

            // Makes the three saplings buildable with the cultivator; this runs once because the
            // next line disables the component.
            cultivatorItem.m_itemData.m_shared.m_buildPieces.m_pieces.Add(birchSaplingObject);
            cultivatorItem.m_itemData.m_shared.m_buildPieces.m_pieces.Add(oakSaplingObject);            
            cultivatorItem.m_itemData.m_shared.m_buildPieces.m_pieces.Add(swampSaplingObject);

            // With no further Update calls, the build list gets no duplicates and the name scans
            // stop.
            enabled = false;
        }
    }    
}
