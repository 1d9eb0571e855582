/*
 * Drives procedural map generation as a scene-wide singleton and handles some per-frame upkeep.
 * Update enables the menu once mods finish loading, spins a progress icon, blends background
 * volume by reverb environment, runs the map-edge countdown and starts GenerateMap when the
 * generate flag is set. GenerateMap runs its stages in a fixed order: themes, hub, skybox,
 * sections, terrain, props, reverb zones, gamemode, navmesh. It reseeds Unity's random generator
 * from the profile seed before most stages and raises a static event after several of them. The
 * profile, the section layout and the instance are static and shared with other classes. Helpers
 * return random or grid-snapped map positions and cast downward onto the environment layers.
 */
using FistVR;
using MapGenerator._Atlas;
using SupplyRaid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using static MapGenerator.MG_Package;

namespace MapGenerator
{
    /// <summary>
    /// Other code reaches this component through the static instance field set in Awake, so a
    /// second copy in the scene would replace that reference.
    /// </summary>
    public class MG_Manager : MonoBehaviour
    {
        /// <summary>
        /// Awake runs before any Start, so instance is already set when other components look it up
        /// in their own Start.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            profile = new GenerationProfile();
            // Replaces the static profile with a fresh one. The integer Range excludes its upper
            // bound, so the seed is 0 to 99, and every reseed in GenerateMap uses this value
            // unless something changes it first.
            profile.seed = UnityEngine.Random.Range(0, 100);
        }

        void Update()
        {
            AudioManagerUpdate();
            if (MG_ModLoader.modsLoaded)
            {
                // The flag is cleared at once, so menu population and the ready event run only
                // once for each time the loader sets it.
                MG_ModLoader.modsLoaded = false;
                Debug.Log("Map Generator Manager Started");
                // These objects are shown while the menu is in use and hidden again at the end of
                // GenerateMap.
                for (int i = 0; i < disableOnGenerate.Length; i++)
                { if (disableOnGenerate[i] != null) disableOnGenerate[i].SetActive(true); }

                MG_Menu.instance.PopulateThemes();
                MG_Menu.instance.PopulateLandscapes();
                OnGeneratorReadyEvent?.Invoke();
            }

            //GenerationIcon
            if (generationIcon.activeSelf) generationIcon.transform.Rotate(0, 0, -90 * Time.deltaTime, Space.Self);

            //Generate Map Button
            if (generate) StartCoroutine(GenerateMap());

            //Extraction
            if (profile.extractionEdge) PlayerOutsideMap();
        }

        /// <summary>
        /// Counts down while the player stands within 5 units of any edge on x or z. With mapSize
        /// 200, an x or z of 196 or more, or -196 or less, counts as being at the edge. The
        /// countdown text is moved to the head each frame so it stays in view.
        /// </summary>
        void PlayerOutsideMap()
        {
            if (GM.CurrentPlayerBody == null) return;

            Vector3 playerPos = GM.CurrentPlayerBody.transform.position;
            if (playerPos.x >= profile.mapSize - 5 || playerPos.x <= -profile.mapSize + 5 || playerPos.z >= profile.mapSize - 5 || playerPos.z <= -profile.mapSize + 5)
            {
                extractionTimer -= Time.deltaTime;
                // Once the timer is at or below zero, the teleport call runs on every frame the
                // player is still in the edge band. Moving back inside resets the timer in the
                // else branch.
                if (extractionTimer <= 0) 
                { 
                    GM.CurrentMovementManager.TeleportToPoint(respawnPoint.position, true, respawnPoint.rotation.eulerAngles);
                    
                }
                MG_Menu.instance.countDownText.transform.parent.gameObject.SetActive(true);
                // RoundToInt rounds to the nearest whole number, so 9.4 seconds left shows 9 and
                // 9.6 shows 10.
                MG_Menu.instance.countDownText.text = Mathf.RoundToInt(extractionTimer).ToString();
                MG_Menu.instance.countDownText.transform.parent.position = GM.CurrentPlayerBody.Head.transform.position;
                MG_Menu.instance.countDownText.transform.parent.rotation = GM.CurrentPlayerBody.Head.transform.rotation;
            }
            else if (extractionTimer != 10)
            { 
                // The reset only happens when the timer has changed, so the UI is not touched on
                // every frame spent inside the map.
                extractionTimer = 10;
                MG_Menu.instance.countDownText.text = "10";
                MG_Menu.instance.countDownText.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Target volumes for the background source. Each is multiplied by volumeMaster before use.
        /// </summary>
        public float volumeOutside = 1;
        public float volumeInside = 0.5f;
        public float volumeMaster = 1;
        void AudioManagerUpdate()
        {
            if (backgroundSource.clip == null || reverbSystem.CurrentReverbEnvironment == null) return;

            // Enum values 0 and 1, plus the four named open environments, count as outdoors. Every
            // other environment uses the inside volume.
            if ((int)reverbSystem.CurrentReverbEnvironment.Environment <= 1 || reverbSystem.CurrentReverbEnvironment.Environment == FVRSoundEnvironment.Forest || reverbSystem.CurrentReverbEnvironment.Environment == FVRSoundEnvironment.VastRocky || reverbSystem.CurrentReverbEnvironment.Environment == FVRSoundEnvironment.Valley || reverbSystem.CurrentReverbEnvironment.Environment == FVRSoundEnvironment.MarbleEdge)
                isOutside = true;
            else
                isOutside = false;

            // MoveTowards changes volume by at most 0.5 per second. With master 1, going from
            // outside 1 to inside 0.5 takes about one second instead of snapping.
            backgroundSource.volume = Mathf.MoveTowards(backgroundSource.volume, isOutside ? volumeOutside * volumeMaster : volumeInside * volumeMaster, Time.deltaTime * 0.5f);
        }

        IEnumerator GenerateMap()
        {
            //Turn on Generation Icon
            if (generationIcon) generationIcon.transform.parent.gameObject.SetActive(true);

            // Subscribers run before anything is torn down, so they can still see the previous
            // map.
            OnGenerateEvent?.Invoke();
            MG_Menu.instance.generateButton.SetActive(false);
            UnityEngine.Random.InitState(profile.seed);
            // Update starts a new coroutine on every frame that generate is true. The coroutine
            // runs synchronously up to its first yield, so clearing the flag here means only one
            // run starts.
            generate = false;

            //Delete procedural generated structures
            for (int i = 0; i < generatedObjects.Count; i++)
            { Destroy(generatedObjects[i]); }
            // Objects from the previous run, including any spawned hub copy, are destroyed and the
            // list is emptied, so the new run starts with nothing tracked.
            generatedObjects.Clear();

            //Load Themes
            for (int i = 0; i < MG_Menu.instance.themeLoading.Length; i++)
            { MG_Menu.instance.themeLoading[i].gameObject.SetActive(true); }
            // Yielding a frame lets the loading indicators appear before theme loading starts.
            yield return null;
            // Waits until the loader has finished every theme in the profile, so later stages can
            // use their content.
            yield return StartCoroutine(MG_ModLoader.instance.LoadThemes(profile.loadedThemes.ToArray()));
            for (int i = 0; i < MG_Menu.instance.themeLoading.Length; i++)
            { MG_Menu.instance.themeLoading[i].gameObject.SetActive(false); }
            yield return null;

            //Reset Hub Struct
            if (profile.hub)
            {
                if (hubs.Count > 0)
                {
                    // The pick comes from the seeded generator, so the same seed and the same hubs
                    // list give the same hub.
                    GameObject hubPrefab = hubs[UnityEngine.Random.Range(0, hubs.Count)];
                    GameObject newHub = null;
                    //try to spawn, upon error generates a missing prefab game object
                    if (hubPrefab) newHub = Instantiate(hubPrefab, parentStructures);
                    //if null don't use the new structure, default back to the original hub
                    if (newHub == null)
                        hubStructure = hubDefault.transform;
                    else
                    {
                        hubStructure = newHub.transform;
                        // Spawned hubs are tracked so the next run destroys them. hubDefault is
                        // never added to the list, so it survives every regeneration.
                        generatedObjects.Add(newHub);
                    }
                }
                else
                {
                    hubStructure = hubDefault.transform;
                }
            }
            else
                hubStructure = hubDefault.transform;
            
            hubStructure.gameObject.SetActive(true);

            //Setup Skybox
            if (skybox == null) skybox = skyboxDefault;
            // With mapSize 200 the skybox becomes 398 by 400 by 398.
            skybox.transform.localScale = new Vector3(profile.mapSize * 1.99f, profile.mapSize * 2, profile.mapSize * 1.99f);
            skybox.SetActive(true);


            //Create Sections
            SetupSections(profile.sections);
            //Generate Terrain
            yield return StartCoroutine(GenerateTerrain());

            // Reseeding after each stage keeps later stages on the same random sequence, however
            // many values the previous stage used.
            UnityEngine.Random.InitState(profile.seed);
            OnPostTerrainGenerateEvent?.Invoke();

            //Generate Terrain Props
            UnityEngine.Random.InitState(profile.seed);
            // The generationSystem enum value indexes the generations array, so the array order
            // must match the enum.
            yield return StartCoroutine(generations[(int)profile.generationSystem].GenerateProps());

            //Add Generated Structure Reverb Enviroments
            UnityEngine.Random.InitState(profile.seed);
            // Registers reverb zones from structures placed during prop generation, skipping null
            // entries.
            for (int i = 0; i < generatedStructures.Count; i++)
            {
                for (int x = 0; x < generatedStructures[i].reverbEnviroments.Length; x++)
                {
                    if (generatedStructures[i].reverbEnviroments[x] != null) reverbSystem.Environments.Add(generatedStructures[i].reverbEnviroments[x]);
                }
            }
            // Forest is one of the environments AudioManagerUpdate treats as outdoors.
            reverbSystem.SetCurrentReverbSettings(FVRSoundEnvironment.Forest);

            OnPostPropGenerateEvent?.Invoke();

            //Gamemode Setup
            yield return StartCoroutine(SetupGamemode());

            UnityEngine.Random.InitState(profile.seed);
            OnGamemodePostGenerateEvent?.Invoke();

            //Generate Navmesh
            surface.size = new Vector3(profile.mapSize * 2, raycastHeight - 1, profile.mapSize * 2);
            // Clears the old navmesh before building a new one. Building comes after props and
            // gamemode setup so their colliders are included. With mapSize 200 and raycastHeight
            // 125 the surface is 400 by 124 by 400.
            surface.RemoveData();
            yield return null;
            UnityEngine.Random.InitState(profile.seed);
            surface.BuildNavMesh();
            yield return null;

            ItemCatcher.instance.floorCollision.enabled = true;
            // Switches the item catcher onto the Environment layer and enables its floor only once
            // the map exists.
            ItemCatcher.instance.gameObject.layer = LayerMask.NameToLayer("Environment");

            UnityEngine.Random.InitState(profile.seed);
            for (int i = 0; i < disableOnGenerate.Length; i++)
            { if (disableOnGenerate[i] != null) disableOnGenerate[i].SetActive(false); }

            OnPostGenerateEvent?.Invoke();

            Debug.Log("Map Generator: Generation Complete");
            // gamemodePostGenerate is indexed by the gamemode enum value, and a null entry is
            // skipped.
            if (MG_Menu.instance.gamemodePostGenerate[((int)gamemode)] != null)
            { MG_Menu.instance.gamemodePostGenerate[((int)gamemode)].gameObject.SetActive(true); }
            for (int i = 0; i < MG_Menu.instance.postGenerate.Length; i++)
            { MG_Menu.instance.postGenerate[i].SetActive(true); }

            //Turn off Generation Icon
            if (generationIcon) generationIcon.transform.parent.gameObject.SetActive(false);
            // Set only after every stage has finished, so it never reads true partway through a
            // run.
            mapGenerated = true;
        }

        /// <summary>
        /// Keeps the requested mode only when the matching plugin flag is true. Every other case
        /// ends as Sandbox.
        /// </summary>
        void SetGamemode(GamemodeEnum mode)
        {
            switch (mode)
            {
                case GamemodeEnum.SupplyRaid:
                    if (Packer.MapGeneratorPlugin.SupplyRaid)
                    { gamemode = GamemodeEnum.SupplyRaid; return; }
                    break;
                case GamemodeEnum.TakeAndHold:
                    if (Packer.MapGeneratorPlugin.TakeAndHold)
                    { gamemode = GamemodeEnum.TakeAndHold; return; }
                    break;
                case GamemodeEnum.Survival:
                    if (Packer.MapGeneratorPlugin.Survival)
                    { gamemode = GamemodeEnum.Survival; return; }
                    break;
                default:
                    break;
            }
            gamemode = GamemodeEnum.Sandbox;
        }

        /// <summary>
        /// Casts the menu index straight to the enum without checking plugin flags. gamemodes must
        /// have an entry at index i.
        /// </summary>
        public void SetGamemode(int i)
        {
            gamemode = (GamemodeEnum)i;
            MG_Menu.instance.gamemodeMenu.SetActive(false);
            MG_Menu.instance.EnableSettings();
            if (gamemodes[i] != null) gamemodes[i].SetActive(true);
        }

        /// <summary>
        /// Only SupplyRaid has setup work. The other modes finish at once.
        /// </summary>
        IEnumerator SetupGamemode()
        {
            switch (gamemode)
            {
                case GamemodeEnum.SupplyRaid:
                    // Yielding the nested enumerator makes Unity run it to completion before
                    // SetupGamemode ends.
                    yield return SetupSupplyRaid();
                    break;
                case GamemodeEnum.Sandbox:
                    break;
                case GamemodeEnum.TakeAndHold:
                    break;
                case GamemodeEnum.Survival:
                    break;
            }
        }

        IEnumerator SetupSupplyRaid()
        {
            // Reads the SupplyRaidGame component from the gamemodes entry at the current mode's
            // index and waits for its supply point setup.
            yield return StartCoroutine(gamemodes[((int)gamemode)].GetComponent<SupplyRaidGame>().SetupSupplyPoints());
        }

        /// <summary>
        /// Ignores start.y and casts down from raycastHeight at start's x and z. With the default
        /// height of 125, the ray runs from y 125 to y -1. On a miss it returns that column at
        /// raycastHeight, so callers must compare heights to detect a miss.
        /// </summary>
        public Vector3 PhysicsCast(Vector3 start)
        {
            Ray ray = new Ray();
            ray.direction = Vector3.down;
            Vector3 falsePos = new Vector3(start.x, raycastHeight, start.z);
            ray.origin = falsePos;

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, raycastHeight + 1f, enviromentMask))
            {
                falsePos = hit.point;
            }
            return falsePos;
        }

        IEnumerator GenerateTerrain()
        {
            // With mapSize 200 and generationBuffer 16, the base is scaled to 368 on each axis.
            int boarderSize = (profile.mapSize - generationBuffer) * 2;
            baseTerrainBase.localScale = new Vector3(boarderSize, boarderSize, boarderSize);

            // The terrain start offset grows with the seed. Seed 42 with mapSize 200 gives (8400,
            // 8400), so different seeds sample different regions.
            terrainManager.startPosition = new Vector2(profile.seed * profile.mapSize, profile.seed * profile.mapSize);
            terrainManager.selectedLandscape = MG_ModLoader.GetLandscape(profile.selectedLandscape);

            // A missing landscape is only logged. Setup still runs with the null selection.
            if (terrainManager.selectedLandscape == null) Debug.LogError("Map Generator: No Landscape Selected! Reverting to default landscape");
            else
            {
                Debug.Log("Map Generator: Selected Landscape - " + terrainManager.selectedLandscape.title);
            }
            yield return terrainManager.Setup();
        }
        public Vector3 GetRandomMapPosition()
        {
            // Float Range includes both ends. With mapSize 200 and buffer 16, x and z fall in -184
            // to 184, and y is raycastHeight, ready for a downward cast.
            float mapSize = profile.mapSize - generationBuffer;
            Vector3 position = new Vector3(UnityEngine.Random.Range(-mapSize, mapSize), raycastHeight, UnityEngine.Random.Range(-mapSize, mapSize));

            return position;
        }

        public Vector3 GetRandomMapPositionGrid(int spacing)
        {
            int mapSize = profile.mapSize - generationBuffer;
            // Trace with mapSize 200, buffer 16 and spacing 50: 368/50 is 7 by integer division.
            // The indices run 0 to 7, centred values -3.5 to 3.5, and outputs -175 to 175 in steps
            // of 50. An odd length puts points at half steps around the centre.
            int length = mapSize * 2 / spacing;
            float xPosition = UnityEngine.Random.Range(0, length + 1);
            float yPosition = UnityEngine.Random.Range(0, length + 1);
            xPosition -= (length / 2f);
            yPosition -= (length / 2f);
            xPosition *= spacing;
            yPosition *= spacing;

            return new Vector3(xPosition, raycastHeight, yPosition);
        }

        /// <summary>
        /// Prefers the hub's playerSpawn when hubs are enabled. Otherwise it casts down from a
        /// random map position. If that cast misses, the player is not moved.
        /// </summary>
        public void TeleportPlayerToRandomPosition()
        {
            //Teleport Player to the Hub Spawn
            if (profile.hub)
            {
                MG_Structure hub = hubStructure.GetComponent<MG_Structure>();

                if (hub && hub.playerSpawn)
                {
                    GM.CurrentMovementManager.TeleportToPoint(hub.playerSpawn.position, true, hub.playerSpawn.rotation.eulerAngles);
                    return;
                }
            }

            //Teleport to an open random position
            RaycastHit hit = new RaycastHit();

            Ray ray = new Ray();
            ray.origin = GetRandomMapPosition();
            ray.direction = Vector3.down;

            if (Physics.Raycast(ray, out hit, raycastHeight + 1f, enviromentMask))
            {
                // The integer Range gives a random yaw from -180 to 179 degrees.
                GM.CurrentMovementManager.TeleportToPoint(hit.point, true, Vector3.up * UnityEngine.Random.Range(-180, 180));
            }
        }

        #region Menu Tied
        public void SetGenerate()
        {
            // GenerateMap starts on the next Update, not inside this call.
            generate = true;
        }
        #endregion


        /// <summary>
        /// Prefab pools for generation. Within this class only hubs is read, in GenerateMap.
        /// </summary>
        [Header("Generation Collection")]
        public List<GameObject> hubs = new List<GameObject>();
        public List<GameObject> interiorProps = new List<GameObject>();
        public List<GameObject> exteriorProps = new List<GameObject>();
        public List<GameObject> enviromental = new List<GameObject>();
        public List<GameObject> terrain = new List<GameObject>();
        public List<GameObject> structures = new List<GameObject>();
        public List<GameObject> oneOfAKind = new List<GameObject>();

        public MatDefEnum atlasMatDef = MatDefEnum.Ground_Dirt;

        [HideInInspector]
        public float raycastHeight = 125;
        [SerializeField]
        public static GenerationProfile profile = new GenerationProfile();

        /// <summary>
        /// Everything in generatedObjects is destroyed at the start of each run.
        /// generatedStructures supplies reverb zones after props are generated.
        /// </summary>
        public List<GameObject> generatedObjects = new List<GameObject>();
        public List<MG_Structure> generatedStructures = new List<MG_Structure>();

        public static MG_Manager instance;
        public GameObject[] gamemodes;
        public Transform respawnPoint;
        public GameObject generationIcon;
        public bool generate = false;
        public GamemodeEnum gamemode = GamemodeEnum.Sandbox;
        public bool mapGenerated = false;
        public bool isClient = false;
        /// <summary>
        /// Units trimmed from each map edge for the terrain base and for random positions.
        /// </summary>
        public int generationBuffer = 16;

        /// <summary>
        /// Seconds left before the edge teleport. Reset to 10 when the player is back inside.
        /// </summary>
        private float extractionTimer = 10;
        private bool isOutside = false;

        public delegate void OnGeneratorReady();
        /// <summary>
        /// Raised when the loader reports mods loaded, from Update rather than GenerateMap.
        /// </summary>
        public static event OnGeneratorReady OnGeneratorReadyEvent;

        public delegate void OnGenerate();
        /// <summary>
        /// The generation events fire in declaration order, starting here before cleanup. Being
        /// static, handlers stay registered until they remove themselves.
        /// </summary>
        public static event OnGenerate OnGenerateEvent;

        public delegate void OnPostTerrainGenerate();
        public static event OnPostTerrainGenerate OnPostTerrainGenerateEvent;

        public delegate void OnPostPropGenerate();
        public static event OnPostPropGenerate OnPostPropGenerateEvent;

        public delegate void OnGamemodePostGenerate();
        public static event OnGamemodePostGenerate OnGamemodePostGenerateEvent;

        public delegate void OnPostGenerate();
        public static event OnPostGenerate OnPostGenerateEvent;

        [Header("Audio")]
        public AudioSource backgroundSource;

        [Header("Terrain")]
        public TerrainManager terrainManager;

        [Header("Generation Objects")]
        public FVRReverbSystem reverbSystem;
        /// <summary>
        /// Indexed by profile.generationSystem in GenerateMap.
        /// </summary>
        public Generation_Core[] generations;
        public LayerMask enviromentMask;
        public NavMeshSurface surface;

        [Header("Hub")]
        public GameObject[] disableOnGenerate;
        public Transform hubStructure;
        public GameObject hubDefault;

        public GameObject skyboxDefault;


        [Header("Parents")]
        [HideInInspector]
        public GameObject skybox;
        public Transform baseTerrainBase;
        public Transform parentTerrain;
        public Transform parentEnviroment;
        public Transform parentStructures;
        public Transform parentExteriorProps;

        //gameplay
        public static Section[] sections;
        /// <summary>
        /// Each section is shrunk by 10 percent of its span on each side, through the Section
        /// constructor.
        /// </summary>
        const float sectionBuffer = 0.1f;
        /// <summary>
        /// Bounds are fractions of the map from 0 to 1 on x and z, leaving a 0.05 margin at each
        /// outer edge. The default branch sits in the middle of the switch, but C# matches it for
        /// every count not listed, including 5.
        /// </summary>
        public void SetupSections(int count)
        {
            sections = new Section[count];
            switch (count)
            {
                case 2:
                    sections[0] = new Section(0.05f, 0.5f, 0.05f, 0.95f, sectionBuffer);
                    sections[1] = new Section(0.5f, 0.95f, 0.05f, 0.95f, sectionBuffer);
                    break;
                case 3:
                    // In the three-section layout the middle strip is sections[0], ahead of the
                    // two outer strips.
                    sections[0] = new Section(0.33f, 0.64f, 0.05f, 0.95f, sectionBuffer);
                    sections[1] = new Section(0.05f, 0.33f, 0.05f, 0.95f, sectionBuffer);
                    sections[2] = new Section(0.64f, 0.95f, 0.05f, 0.95f, sectionBuffer);
                    break;
                case 4:
                    sections[0] = new Section(0.05f, 0.5f, 0.05f, 0.5f, sectionBuffer);
                    sections[1] = new Section(0.5f, 0.95f, 0.05f, 0.5f, sectionBuffer);
                    sections[2] = new Section(0.05f, 0.5f, 0.5f, 0.95f, sectionBuffer);
                    sections[3] = new Section(0.5f, 0.95f, 0.5f, 0.95f, sectionBuffer);
                    break;

                default:
                    sections[0] = new Section(0.33f, 0.67f, 0.33f, 0.67f, sectionBuffer);//Center
                    sections[1] = new Section(0.05f, 0.33f, 0.05f, 0.33f, sectionBuffer);//Bottom Left
                    sections[2] = new Section(0.67f, 0.95f, 0.05f, 0.33f, sectionBuffer);//Bottom Right
                    sections[3] = new Section(0.05f, 0.33f, 0.67f, 0.95f, sectionBuffer);//Top Left
                    sections[4] = new Section(0.67f, 0.95f, 0.67f, 0.95f, sectionBuffer);//Top Right
                    break;
                case 6:
                    sections[0] = new Section(0.05f, 0.5f, 0.67f, 0.95f, sectionBuffer);//Top Left
                    sections[1] = new Section(0.5f, 0.95f, 0.67f, 0.95f, sectionBuffer);//Top Right
                    sections[2] = new Section(0.05f, 0.5f, 0.05f, 0.33f, sectionBuffer);//Bottom Left
                    sections[3] = new Section(0.5f, 0.95f, 0.05f, 0.33f, sectionBuffer);//Bottom Right
                    sections[4] = new Section(0.05f, 0.5f, 0.33f, 0.67f, sectionBuffer);//Middle Left
                    sections[5] = new Section(0.5f, 0.95f, 0.33f, 0.67f, sectionBuffer);//Middle Right
                    break;
                case 7:
                    sections[0] = new Section(0.05f, 0.33f, 0.33f, 0.64f, sectionBuffer);//Center Left
                    sections[1] = new Section(0.33f, 0.64f, 0.33f, 0.64f, sectionBuffer);//Center
                    sections[2] = new Section(0.64f, 0.95f, 0.33f, 0.64f, sectionBuffer);//Center Right
                    sections[3] = new Section(0.05f, 0.5f, 0.05f, 0.33f, sectionBuffer);//Bottom Left
                    sections[4] = new Section(0.5f, 0.95f, 0.05f, 0.33f, sectionBuffer);//Bottom Right
                    sections[5] = new Section(0.05f, 0.5f, 0.64f, 0.95f, sectionBuffer);//Top Left
                    sections[6] = new Section(0.5f, 0.95f, 0.64f, 0.95f, sectionBuffer);//Top Right
                    break;
                case 8:
                    sections[0] = new Section(0.05f, 0.33f, 0.33f, 0.64f, sectionBuffer);//Center Left
                    sections[1] = new Section(0.64f, 0.95f, 0.33f, 0.64f, sectionBuffer);//Center Right
                    sections[2] = new Section(0.05f, 0.33f, 0.05f, 0.33f, sectionBuffer);//Bottom Left
                    sections[3] = new Section(0.33f, 0.64f, 0.05f, 0.33f, sectionBuffer);//Bottom Center 
                    sections[4] = new Section(0.64f, 0.95f, 0.05f, 0.33f, sectionBuffer);//Bottom Right
                    sections[5] = new Section(0.05f, 0.33f, 0.64f, 0.95f, sectionBuffer);//Top Left
                    sections[6] = new Section(0.33f, 0.64f, 0.64f, 0.95f, sectionBuffer);//Top Center
                    sections[7] = new Section(0.64f, 0.95f, 0.64f, 0.95f, sectionBuffer);//Top Right
                    break;
                case 9:
                    sections[0] = new Section(0.05f, 0.33f, 0.33f, 0.64f, sectionBuffer);//Center Left
                    sections[1] = new Section(0.33f, 0.64f, 0.33f, 0.64f, sectionBuffer);//Center
                    sections[2] = new Section(0.64f, 0.95f, 0.33f, 0.64f, sectionBuffer);//Center Right
                    sections[3] = new Section(0.05f, 0.33f, 0.05f, 0.33f, sectionBuffer);//Bottom Left
                    sections[4] = new Section(0.33f, 0.64f, 0.05f, 0.33f, sectionBuffer);//Bottom Center 
                    sections[5] = new Section(0.64f, 0.95f, 0.05f, 0.33f, sectionBuffer);//Bottom Right
                    sections[6] = new Section(0.05f, 0.33f, 0.64f, 0.95f, sectionBuffer);//Top Left
                    sections[7] = new Section(0.33f, 0.64f, 0.64f, 0.95f, sectionBuffer);//Top Center
                    sections[8] = new Section(0.64f, 0.95f, 0.64f, 0.95f, sectionBuffer);//Top Right
                    break;
            }
        }
    }

    /// <summary>
    /// A rectangle on the map in fractional coordinates, already shrunk by the buffer when
    /// constructed.
    /// </summary>
    public class Section
    {
        public float minX;
        public float minZ;
        public float maxX;
        public float maxZ;

        /// <summary>
        /// Not set by the constructor, so it stays false unless other code sets it.
        /// </summary>
        public bool isFlat = false;

        public Section(float xMin, float xMax, float zMin, float zMax, float buffer)
        {
            // Trace with xMin 0.05, xMax 0.5 and buffer 0.1: the span is 0.45, the inset is 0.045,
            // and the bounds become 0.095 to 0.455.
            float xBuffer = (xMax - xMin) * buffer;
            float zBuffer = (zMax - zMin) * buffer;
            minX = xMin + xBuffer;
            minZ = zMin + zBuffer;
            maxX = xMax - xBuffer;
            maxZ = zMax - zBuffer;
        }
    }
}
