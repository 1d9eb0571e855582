/*
 * Creates, in code, the objects and component links the map generator reads from its scene, and
 * writes theme package bundles for it to load. Build creates the player, the manager with its
 * parent transforms and hub, the terrain, generation, navmesh and item catcher objects, the
 * inactive Supply Raid objects and the menu, then fills in the references between them. Most child
 * objects come from Child, which parents a new object and sets its local position. Label and
 * ButtonPrefab build the menu's row and template layout on top of Child. WritePackage fills an
 * MG_Package with one of each prefab kind from Structure and Prop, writes it, then destroys those
 * authoring objects.
 */
using System.Collections.Generic;
using System.IO;
using FistVR;
using MapGenerator._Atlas;
using SupplyRaid;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace MapGenerator.Example
{
    /// <summary>
    /// Builds what the game's scene holds for the map generator, with every field its classes read,
    /// as the engine would when loading that scene. Shared by the start and the tests.
    /// </summary>
    public class ExampleScene
    {
        /// <summary>
        /// Public handles to what Build made, so callers such as Program can press menu buttons and
        /// read results without searching the scene.
        /// </summary>
        public MG_Manager manager;
        public MG_Menu menu;
        public MG_ModLoader loader;
        public MapGen_Networking networking;
        public TerrainManager terrainManager;
        public Generation_Generic generation;
        public SupplyRaidGame supplyRaid;
        public SR_Manager srManager;
        public FVRReverbSystem reverbSystem;
        public NavMeshSurface surface;
        public ItemCatcher itemCatcher;
        public GameObject hubDefault;

        /// <summary>
        /// Looked up through LayerMask.NameToLayer on each read. The manager's mask, each package
        /// structure's layer and each terrain chunk's layer all come from this one layer.
        /// </summary>
        private static int environment { get { return LayerMask.NameToLayer("Environment"); } }

        public static ExampleScene Build()
        {
            ExampleScene scene = new ExampleScene();

            // The player, as the game sets it up.
            GameObject player = new GameObject("Player");
            FVRPlayerBody body = player.AddComponent<FVRPlayerBody>();
            // The head sits 1.8 above the player object's origin.
            body.Head = Child(player.transform, "Head", new Vector3(0f, 1.8f, 0f));
            GM.CurrentPlayerBody = body;
            GM.CurrentMovementManager = player.AddComponent<FVRMovementManager>();
            scene.reverbSystem = new GameObject("ReverbSystem").AddComponent<FVRReverbSystem>();

            // Manager first, so its Start makes the profile before the menu takes it.
            GameObject managerObject = new GameObject("MapGenerator");
            MG_Manager manager = scene.manager = managerObject.AddComponent<MG_Manager>();
            manager.backgroundSource = managerObject.AddComponent<AudioSource>();
            // The manager shares the same reverb system object that the scene keeps a handle to.
            manager.reverbSystem = scene.reverbSystem;
            // A mask with only the Environment layer's bit set: layer index n gives 1 << n.
            // Structure puts package structures on that same layer, so casts masked with
            // enviromentMask can hit their boxes.
            manager.enviromentMask = 1 << environment;
            // The respawn point sits 5 above the manager object's origin.
            manager.respawnPoint = Child(managerObject.transform, "RespawnPoint", new Vector3(0f, 5f, 0f));
            GameObject iconHolder = Child(managerObject.transform, "GenerationIconHolder", Vector3.zero).gameObject;
            manager.generationIcon = Child(iconHolder.transform, "GenerationIcon", Vector3.zero).gameObject;
            // The holder starts hidden, so the icon under it stays out of view while the holder is
            // inactive.
            iconHolder.SetActive(false);
            manager.baseTerrainBase = Child(managerObject.transform, "TerrainBase", Vector3.zero);
            // TerrainManager parents each chunk under parentTerrain, and Describe in Program
            // counts the children of these parents to tally placed objects, so any extra child
            // added here would change those counts.
            manager.parentTerrain = Child(managerObject.transform, "Terrain", Vector3.zero);
            manager.parentEnviroment = Child(managerObject.transform, "Enviroment", Vector3.zero);
            manager.parentStructures = Child(managerObject.transform, "Structures", Vector3.zero);
            manager.parentExteriorProps = Child(managerObject.transform, "ExteriorProps", Vector3.zero);
            manager.skyboxDefault = Child(managerObject.transform, "SkyboxDefault", Vector3.zero).gameObject;
            // The fallback skybox starts hidden.
            manager.skyboxDefault.SetActive(false);
            // The lobby is the one object in disableOnGenerate.
            manager.disableOnGenerate = new[] { Child(managerObject.transform, "Lobby", Vector3.zero).gameObject };

            // The default hub sits at the manager's origin, with a spawn 0.5 up and 2 forward and
            // a capture zone at its centre. The manager receives both the object and its
            // transform.
            scene.hubDefault = Child(managerObject.transform, "HubDefault", Vector3.zero).gameObject;
            MG_Structure hub = scene.hubDefault.AddComponent<MG_Structure>();
            hub.playerSpawn = Child(scene.hubDefault.transform, "PlayerSpawn", new Vector3(0f, 0.5f, 2f));
            hub.captureZone = Child(scene.hubDefault.transform, "CaptureZone", Vector3.zero);
            manager.hubDefault = scene.hubDefault;
            manager.hubStructure = scene.hubDefault.transform;

            scene.terrainManager = new GameObject("TerrainManager").AddComponent<TerrainManager>();
            // TerrainManager gives every chunk's renderer this material as its sharedMaterial.
            scene.terrainManager.landscapeMaterial = new Material();
            manager.terrainManager = scene.terrainManager;
            scene.generation = new GameObject("Generation_Generic").AddComponent<Generation_Generic>();
            // Only one generator is registered.
            manager.generations = new Generation_Core[] { scene.generation };
            scene.surface = new GameObject("NavMesh").AddComponent<NavMeshSurface>();
            manager.surface = scene.surface;

            GameObject catcher = new GameObject("ItemCatcher");
            scene.itemCatcher = catcher.AddComponent<ItemCatcher>();
            BoxCollider floor = catcher.AddComponent<BoxCollider>();
            // The catcher floor is a 4096 by 4096 slab, 1 thick, centred 200 below the origin, so
            // it reaches 2048 out on x and z. It starts disabled and is handed to the catcher as
            // floorCollision.
            floor.size = new Vector3(4096f, 1f, 4096f);
            floor.enabled = false;
            catcher.transform.position = new Vector3(0f, -200f, 0f);
            scene.itemCatcher.floorCollision = floor;

            // Supply Raid's objects, switched on when the mode is chosen.
            GameObject supplyRaidObject = new GameObject("SupplyRaid");
            // The object is deactivated before its components are added, so their fields below are
            // filled in while it is still inactive.
            supplyRaidObject.SetActive(false);
            scene.srManager = supplyRaidObject.AddComponent<SR_Manager>();
            scene.supplyRaid = supplyRaidObject.AddComponent<SupplyRaidGame>();
            scene.supplyRaid.manager = scene.srManager;
            scene.supplyRaid.supplyPointPrefab = SupplyPointPrefab(supplyRaidObject.transform);
            // This array is indexed by GamemodeEnum. Slot 1 is SupplyRaid, the only mode with an
            // object here; Sandbox, TakeAndHold and Survival stay null. Program's SetGamemode(1)
            // picks this entry.
            manager.gamemodes = new GameObject[] { null, supplyRaidObject, null, null };

            scene.menu = BuildMenu();
            scene.loader = new GameObject("ModLoader").AddComponent<MG_ModLoader>();
            scene.networking = new GameObject("Networking").AddComponent<MapGen_Networking>();
            return scene;
        }

        /// <summary>
        /// Creates the menu object and every child its fields point to: host-only and client-only
        /// groups, labelled setting rows, four gamemode buttons with their post-generate groups,
        /// the theme, landscape and profile panels with their button templates, and the countdown.
        /// </summary>
        private static MG_Menu BuildMenu()
        {
            GameObject menuObject = new GameObject("Menu");
            MG_Menu menu = menuObject.AddComponent<MG_Menu>();
            menu.generateButton = Child(menuObject.transform, "GenerateButton", Vector3.zero).gameObject;
            menu.settingsMenus = Child(menuObject.transform, "Settings", Vector3.zero).gameObject;
            menu.networkObject = Child(menuObject.transform, "H3MP", Vector3.zero).gameObject;
            menu.disableClient = new[] { Child(menuObject.transform, "HostOnly", Vector3.zero).gameObject };
            menu.enableClient = new[] { Child(menuObject.transform, "ClientOnly", Vector3.zero).gameObject };

            // Every setting label goes under Settings, each inside its own row made by Label.
            Transform settings = menu.settingsMenus.transform;
            menu.mapSizeText = Label(settings, "MapSize");
            menu.seedText = Label(settings, "Seed");
            menu.structureText = Label(settings, "Structures");
            menu.terrainText = Label(settings, "TerrainProps");
            menu.interiorPropsText = Label(settings, "InteriorProps");
            menu.exteriorPropsText = Label(settings, "ExteriorProps");
            menu.enviromentalText = Label(settings, "Enviromental");
            menu.oneOfAKindText = Label(settings, "OneOfAKind");
            menu.hubText = Label(settings, "Hub");
            menu.staticSRPointText = Label(settings, "StaticSRPoint");
            menu.sectionsText = Label(settings, "Sections");
            menu.structureCityGridText = Label(settings, "CityGrid");
            menu.structureSpacingText = Label(settings, "CitySpacing");
            menu.structureSmoothText = Label(settings, "StructureSmooth");
            menu.volumeText = Label(settings, "Volume");
            menu.SRLootText = Label(settings, "SRLoot");
            menu.extractionText = Label(settings, "Extraction");

            menu.gamemodeMenu = Child(menuObject.transform, "Gamemodes", Vector3.zero).gameObject;
            // There are four slots, one per GamemodeEnum value, so button i and post-generate
            // group i line up with entry i of the manager's gamemodes.
            menu.gamemodeButtons = new GameObject[4];
            menu.gamemodePostGenerate = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                menu.gamemodeButtons[i] = Child(menu.gamemodeMenu.transform, "Gamemode" + i, Vector3.zero).gameObject;
                // Post-generate groups hang directly under the menu, not under the gamemode panel.
                menu.gamemodePostGenerate[i] = Child(menuObject.transform, "PostGenerate" + i, Vector3.zero).gameObject;
            }
            menu.postGenerate = new[] { Child(menuObject.transform, "PostGenerate", Vector3.zero).gameObject };
            // The shared post-generate group starts hidden.
            menu.postGenerate[0].SetActive(false);

            Transform themes = Child(menuObject.transform, "Themes", Vector3.zero);
            menu.themePreview = Child(themes, "Preview", Vector3.zero).gameObject.AddComponent<Image>();
            menu.themeTitle = Label(themes, "Title");
            menu.themeDescription = Label(themes, "Description");
            // The theme button template is built inactive by ButtonPrefab.
            menu.themeBtnPrefab = ButtonPrefab(themes, "ThemeButton");
            menu.themeLoading = new[] { Child(themes, "Loading", Vector3.zero).gameObject };
            // The theme loading indicator starts hidden.
            menu.themeLoading[0].SetActive(false);

            Transform landscapes = Child(menuObject.transform, "Landscapes", Vector3.zero);
            menu.landscapePreview = Child(landscapes, "Preview", Vector3.zero).gameObject.AddComponent<Image>();
            menu.landscapeTitle = Label(landscapes, "Title");
            menu.landscapeDescription = Label(landscapes, "Description");
            menu.landscapeBtnPrefab = ButtonPrefab(landscapes, "LandscapeButton");

            menu.profileMenu = Child(menuObject.transform, "Profiles", Vector3.zero).gameObject;
            menu.profileInput = Child(menu.profileMenu.transform, "Input", Vector3.zero).gameObject.AddComponent<InputField>();
            menu.profileBtnPrefab = ButtonPrefab(menu.profileMenu.transform, "ProfileButton");

            // The countdown hangs in the world at the player's head, outside the menu.
            menu.countDownText = Label(new GameObject("LeavingZone").transform, "CountDown");
            // countDownText.transform.parent is the CountDownRow that Label made, so this hides
            // the row while LeavingZone itself stays active.
            menu.countDownText.transform.parent.gameObject.SetActive(false);
            menu.navigator = Child(menuObject.transform, "Navigator", Vector3.zero).gameObject;
            return menu;
        }

        /// <summary>
        /// Writes one theme package as a *.mapgen bundle: placeholder art, one landscape, a
        /// structure with markers and a collider, and one prefab of each prop kind.
        /// </summary>
        public static MG_Package WritePackage(string path, string themeName, string landscapeTitle)
        {
            // CreateInstance runs MG_Package's field initializers, so the prefab lists already
            // exist and the Adds below work on a fresh instance.
            MG_Package package = ScriptableObject.CreateInstance<MG_Package>();
            package.themeName = themeName;
            package.themeDescription = "A placeholder theme named " + themeName + ".";
            package.themePreview = new Sprite();

            TerrainLandscape landscape = ScriptableObject.CreateInstance<TerrainLandscape>();
            landscape.title = landscapeTitle;
            landscape.description = "Gentle hills.";
            landscape.preview = new Sprite();
            // Linear 0 to 1 curves pass noise through unchanged: a sample of 0.5 stays 0.5.
            landscape.noiseCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            landscape.mountainCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            package.landscapes = new[] { landscape };

            // This list collects every object that Structure and Prop create, so all of them can
            // be destroyed once the bundle is written.
            List<GameObject> made = new List<GameObject>();
            package.hubs.Add(Structure("Hub", made));
            package.structures.Add(Structure("Bunker", made));
            package.terrain.Add(Prop("Rock", made));
            package.enviromental.Add(Prop("Tree", made));
            package.exteriorProps.Add(Prop("Crate", made));
            package.interiorProps.Add(Prop("Shelf", made));
            package.oneOfAKind.Add(Prop("Tower", made));
            package.skybox = Prop("Skybox", made);
            package.backgroundAudio = new AudioClip();
            package.audioIndoorVolume = 0.4f;
            package.audioOutdoorVolume = 0.8f;
            package.primaryTexture = new Texture2D(4, 4);
            package.primaryScale = 8f;
            package.terrainMaterials = new[] { new Material() };

            // Creates the theme's folder, for example Example-Theme under the plug-in path, before
            // the bundle is written into it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The package is stored under the key Package, the asset name it is loaded by.
            AssetBundle.Write(path, new Dictionary<string, Object> { { "Package", package } });
            // The authoring objects are not part of the game's scene.
            foreach (GameObject go in made) Object.Destroy(go);
            return package;
        }

        /// <summary>
        /// Every prop is a bare named object registered in made, so WritePackage destroys it after
        /// writing.
        /// </summary>
        private static GameObject Prop(string name, List<GameObject> made)
        {
            GameObject prop = new GameObject(name);
            made.Add(prop);
            return prop;
        }

        /// <summary>
        /// Structure builds on Prop, so it is destroyed after writing too. The 10 by 4 by 10 box,
        /// centred 2 up, spans y 0 to 4 and x and z -5 to 5. Roof markers at 4.1 therefore sit 0.1
        /// above its top.
        /// </summary>
        private static GameObject Structure(string name, List<GameObject> made)
        {
            GameObject structure = Prop(name, made);
            // Same layer as the manager's enviromentMask bit.
            structure.layer = environment;
            BoxCollider box = structure.AddComponent<BoxCollider>();
            box.size = new Vector3(10f, 4f, 10f);
            box.center = new Vector3(0f, 2f, 0f);
            MG_Structure markers = structure.AddComponent<MG_Structure>();
            markers.playerSpawn = Child(structure.transform, "PlayerSpawn", new Vector3(0f, 4.1f, -3f));
            markers.captureZone = Child(structure.transform, "CaptureZone", new Vector3(0f, 4.1f, 0f));
            markers.squadPoint = Child(structure.transform, "SquadPoint", new Vector3(3f, 4.1f, 0f));
            markers.buyMenu = Child(structure.transform, "BuyMenu", new Vector3(-3f, 4.1f, 3f));
            markers.recyclerMenu = Child(structure.transform, "Recycler", new Vector3(-1f, 4.1f, 3f));
            markers.ammoMenu = Child(structure.transform, "Ammo", new Vector3(1f, 4.1f, 3f));
            markers.magazineMenu = Child(structure.transform, "Magazine", new Vector3(3f, 4.1f, 3f));
            markers.attachmentMenu = Child(structure.transform, "Attachment", new Vector3(3f, 4.1f, -3f));
            // Four interior slots at floor level, 2 from each axis, inside the box's ±5 footprint.
            markers.interiorProps = new[] { Child(structure.transform, "Slot0", new Vector3(-2f, 0f, -2f)), Child(structure.transform, "Slot1", new Vector3(2f, 0f, -2f)), Child(structure.transform, "Slot2", new Vector3(-2f, 0f, 2f)), Child(structure.transform, "Slot3", new Vector3(2f, 0f, 2f)) };
            // The spawn, guard and patrol markers lie 6 from the centre, outside the ±5 footprint
            // at ground level. The sniper point sits on the roof.
            markers.sosigSpawns = new[] { Child(structure.transform, "SosigSpawn", new Vector3(0f, 0f, -6f)) };
            markers.guardPoints = new[] { Child(structure.transform, "GuardPoint", new Vector3(-6f, 0f, 0f)) };
            markers.sniperPoints = new[] { Child(structure.transform, "SniperPoint", new Vector3(0f, 4.1f, 4f)) };
            markers.patrolPaths = new[] { Child(structure.transform, "PatrolPoint", new Vector3(6f, 0f, 6f)) };
            // The reverb zone is a child at the structure's centre, set to a small room.
            FVRReverbEnvironment reverb = Child(structure.transform, "Reverb", Vector3.zero).gameObject.AddComponent<FVRReverbEnvironment>();
            reverb.Environment = FVRSoundEnvironment.SmallRoom;
            markers.reverbEnviroments = new[] { reverb };
            return structure;
        }

        /// <summary>
        /// Builds a template that is kept inactive under the Supply Raid object and given to
        /// SupplyRaidGame as supplyPointPrefab. The five stations are grouped under a Menus child,
        /// 1 apart along x at z 2.
        /// </summary>
        private static GameObject SupplyPointPrefab(Transform parent)
        {
            GameObject pointObject = Child(parent, "SupplyPoint", Vector3.zero).gameObject;
            pointObject.SetActive(false);
            SR_SupplyPoint point = pointObject.AddComponent<SR_SupplyPoint>();
            Transform t = pointObject.transform;
            point.captureZone = Child(t, "CaptureZone", Vector3.zero);
            point.respawn = Child(t, "Respawn", new Vector3(0f, 0f, -2f));
            point.squadPoint = Child(t, "SquadPoint", new Vector3(2f, 0f, 0f));
            Transform menus = Child(t, "Menus", Vector3.zero);
            point.buyMenu = Child(menus, "BuyMenu", new Vector3(-2f, 0f, 2f));
            point.recycler = Child(menus, "Recycler", new Vector3(-1f, 0f, 2f));
            point.ammoStation = Child(menus, "AmmoStation", new Vector3(0f, 0f, 2f));
            point.duplicator = Child(menus, "Duplicator", new Vector3(1f, 0f, 2f));
            point.attachmentStation = Child(menus, "AttachmentStation", new Vector3(2f, 0f, 2f));
            // Both sosig spawns share the point's origin.
            point.sosigSpawns = new[] { Child(t, "SosigSpawn0", Vector3.zero), Child(t, "SosigSpawn1", Vector3.zero) };
            point.guardPoints.Add(Child(t, "GuardPoint", Vector3.zero));
            point.sniperPoints.Add(Child(t, "SniperPoint", Vector3.zero));
            // One patrol path with two points, both at the origin.
            SR_PatrolPath path = new SR_PatrolPath();
            path.patrolPoints.Add(Child(t, "PatrolPoint0", Vector3.zero));
            path.patrolPoints.Add(Child(t, "PatrolPoint1", Vector3.zero));
            point.patrolPaths = new[] { path };
            return pointObject;
        }

        /// <summary>
        /// Builds a template button: a Text child for its label, a Selected image that starts
        /// hidden, and the whole object inactive. Program finds landscape buttons with
        /// GetComponentsInChildren(false) on this template's parent, which skips inactive objects,
        /// so the template itself is not among them.
        /// </summary>
        private static GameObject ButtonPrefab(Transform parent, string name)
        {
            GameObject buttonObject = Child(parent, name, Vector3.zero).gameObject;
            MG_Button button = buttonObject.AddComponent<MG_Button>();
            button.text = Child(buttonObject.transform, "Text", Vector3.zero).gameObject.AddComponent<Text>();
            button.image = Child(buttonObject.transform, "Selected", Vector3.zero).gameObject.AddComponent<Image>();
            button.image.gameObject.SetActive(false);
            buttonObject.SetActive(false);
            return buttonObject;
        }

        /// <summary>A label inside its own row, since the menu hides rows through the label's parent.</summary>
        private static Text Label(Transform parent, string name)
        {
            // For the name Seed this makes SeedRow under parent and Seed under SeedRow holding the
            // Text, so the returned label's parent is the row.
            return Child(Child(parent, name + "Row", Vector3.zero), name, Vector3.zero).gameObject.AddComponent<Text>();
        }

        private static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            Transform child = new GameObject(name).transform;
            // Passing worldPositionStays as false keeps the new object's local transform, so the
            // localPosition set next is an offset from parent.
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }
    }
}
