/*
 * Drives the map generator through its menu on an example scene and checks the built map. The
 * checks cover hook order, theme assets, object placement, seed repeatability, the city grid,
 * sections, Supply Raid points, the edge countdown, background audio, teleporting and ground
 * queries. Most tests call Ready to pick every theme, a landscape, seed 42 and a 64 map size, then
 * Generate, then read back `scene.manager` and other scene parts. `MG_Manager.profile`,
 * `MG_Manager.sections`, the `MG_Manager` events and `MG_ModLoader.mods` are static and shared, so
 * handlers a test adds are removed again before it asserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FistVR;
using MapGenerator.Example;
using Packer;
using SupplyRaid;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MapGenerator.Tests
{
    public class GenerationTests : SceneTest
    {
        /// <summary>
        /// Short alias for the scene's generator manager, which most assertions read.
        /// </summary>
        private MG_Manager M { get { return scene.manager; } }

        /// <summary>
        /// Brings the scene to a known state before Generate: loads the scene with any extra plugin
        /// GUIDs, turns on every theme button, picks the first active landscape button and sets
        /// seed and size. After it, mapSize is 64, which later numbers rely on (skybox 64 * 1.99,
        /// positions within ±48).
        /// </summary>
        private void Ready(params string[] guids)
        {
            LoadScene(guids);
            // Each theme needs both calls: ToggleButton flips the button and UpdateTheme writes
            // the selection into the profile.
            foreach (MG_Button b in scene.menu.themeButtons)
            {
                b.ToggleButton();
                b.UpdateTheme();
            }
            scene.menu.landscapeBtnPrefab.transform.parent.gameObject.GetComponentsInChildren<MG_Button>(false)[0].SelectLandscape();
            // AdjustSeed adds a delta, so adding 42 minus the current seed lands on 42 whatever
            // the default was.
            scene.menu.AdjustSeed(42 - MG_Manager.profile.seed);
            scene.menu.AdjustMapSize(-64);
        }

        /// <summary>
        /// Returns only direct children. GetComponentsInChildren(true) yields p itself,
        /// grandchildren and inactive objects too, and the parent filter drops all but the
        /// immediate children.
        /// </summary>
        private static Transform[] Kids(Transform p)
        {
            return p.gameObject.GetComponentsInChildren<Transform>(true).Where(t => t.parent == p).ToArray();
        }

        /// <summary>
        /// Compares points by distance within 1e-3, and prints both vectors on failure.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
        }

        /// <summary>
        /// Casts 200 units straight down from (x, y, z) against layer 8 only (mask 1 &lt;&lt; 8),
        /// and fails the test if nothing is hit.
        /// </summary>
        private static RaycastHit Cast(float x, float y, float z)
        {
            RaycastHit hit;
            Assert.True(Physics.Raycast(new Ray { origin = new Vector3(x, y, z), direction = Vector3.down }, out hit, 200f, 1 << 8));
            return hit;
        }

        [Fact]
        public void GenerateBuildsTheMapFromTheSelectedTheme()
        {
            // ToggleHub switches the hub on, so a hub structure from the theme is spawned (checked
            // as "Hub(Clone)" below).
            Ready();
            scene.menu.ToggleHub();
            List<int> order = new List<int>();
            MG_Manager.OnGenerate e1 = () => order.Add(1);
            MG_Manager.OnPostTerrainGenerate e2 = () => order.Add(2);
            MG_Manager.OnPostPropGenerate e3 = () => order.Add(3);
            MG_Manager.OnGamemodePostGenerate e4 = () => order.Add(4);
            MG_Manager.OnPostGenerate e5 = () => order.Add(5);
            // These events are static, so each handler is removed right after Generate; left
            // attached, it would keep firing in later tests.
            MG_Manager.OnGenerateEvent += e1;
            MG_Manager.OnPostTerrainGenerateEvent += e2;
            MG_Manager.OnPostPropGenerateEvent += e3;
            MG_Manager.OnGamemodePostGenerateEvent += e4;
            MG_Manager.OnPostGenerateEvent += e5;
            Generate();
            MG_Manager.OnGenerateEvent -= e1;
            MG_Manager.OnPostTerrainGenerateEvent -= e2;
            MG_Manager.OnPostPropGenerateEvent -= e3;
            MG_Manager.OnGamemodePostGenerateEvent -= e4;
            MG_Manager.OnPostGenerateEvent -= e5;
            // The five generation stages must fire once each, in this order.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, order);

            // With one theme selected, each manager asset list must equal that theme package's
            // list.
            MG_Package pkg = MG_ModLoader.mods[0].package;
            Assert.Equal(new[] { pkg.hubs, pkg.structures, pkg.terrain, pkg.enviromental, pkg.exteriorProps, pkg.interiorProps, pkg.oneOfAKind },
                new[] { M.hubs, M.structures, M.terrain, M.enviromental, M.exteriorProps, M.interiorProps, M.oneOfAKind });
            Assert.True(M.skybox.activeSelf && M.skybox.name == "Skybox(Clone)");
            // The skybox is scaled 1.99 times mapSize across and 128 high: 64 * 1.99 = 127.36 on x
            // and z.
            Near(new Vector3(64 * 1.99f, 128f, 64 * 1.99f), M.skybox.transform.localScale);
            Assert.Same(pkg.backgroundAudio, M.backgroundSource.clip);
            Assert.True(M.backgroundSource.isPlaying && M.backgroundSource.loop);
            Material mat = scene.terrainManager.landscapeMaterial;
            // All three splat slots get the theme's primary texture, tiled 8 times on x.
            foreach (string s in new[] { "_Splat0", "_Splat1", "_Splat2" }) Assert.Same(pkg.primaryTexture, mat.GetTexture(s));
            Assert.Equal(8f, mat.GetTextureScale("_Splat0").x);
            Assert.Same(pkg.primaryTexture, pkg.terrainMaterials[0].GetTexture("_MainTex"));

            // Counts follow the profile defaults left by Ready: 5 sections, 4 terrain chunks and 8
            // structures.
            Assert.Equal(5, MG_Manager.sections.Length);
            Assert.Equal(4, scene.terrainManager.chunks.Count);
            Assert.Equal(8, M.generatedStructures.Count);
            // The reverb system's environments are every structure's environments joined in
            // generation order.
            Assert.Equal(M.generatedStructures.SelectMany(s => s.reverbEnviroments), scene.reverbSystem.Environments);
            Assert.Equal(FVRSoundEnvironment.Forest, scene.reverbSystem.CurrentSettings);
            Assert.NotNull(scene.surface.navMeshData);
            // The navmesh volume spans 2 * mapSize = 128 on x and z.
            Near(new Vector3(128f, 124f, 128f), scene.surface.size);
            Assert.True(scene.itemCatcher.floorCollision.enabled);
            Assert.False(scene.menu.generateButton.activeSelf);
            Assert.True(scene.menu.gamemodePostGenerate[0].activeSelf && scene.menu.postGenerate[0].activeSelf);
            Assert.False(M.disableOnGenerate[0].activeSelf || M.generationIcon.transform.parent.gameObject.activeSelf);

            Transform hub = M.hubStructure;
            Assert.Equal("Hub(Clone)", hub.name);
            // The hub's box collider is turned off so PhysicsCast reaches the ground under it. The
            // hub must then sit on the ground at the map centre.
            hub.GetComponent<BoxCollider>().enabled = false;
            Near(M.PhysicsCast(Vector3.zero), hub.position);
        }

        [Fact]
        public void PlacedObjectsStandOnTheGroundInsideTheBufferAndScale()
        {
            Ready();
            // Adjust calls add to the current counts: terrain ends at 32, and exterior props end
            // at 64 as checked below.
            scene.menu.AdjustTerrainCount(32);
            scene.menu.AdjustExteriorCount(48);
            scene.menu.AdjustInteriorPropsPercentage(0.3f);
            MG_Manager.profile.enviromentScaleMin = 0.5f;
            MG_Manager.profile.enviromentScaleMax = 1.5f;
            // allScale multiplies placed objects; environment props also get a random factor
            // between the min and max.
            MG_Manager.profile.allScale = 2f;
            Generate();

            // The terrain object itself lives under parentTerrain and is excluded so only terrain
            // props are counted.
            Transform[] terrainProps = Kids(M.parentTerrain).Where(t => t.name != "Terrain").ToArray();
            Assert.Equal(32, terrainProps.Length);
            Assert.Equal(9, Kids(M.parentStructures).Length);
            Assert.Equal(64, Kids(M.parentExteriorProps).Length);
            foreach (MG_Structure s in M.generatedStructures)
            {
                // With density 0.3 each structure fills 2 of its interior slots.
                Transform[] filled = s.interiorProps.Where(slot => slot.childCount > 0).ToArray();
                Assert.Equal(2, filled.Length);
                // Each filled slot holds exactly one prop, placed at the slot's position.
                Assert.All(filled, slot => Near(slot.position, Kids(slot).Single().position));
                Near(Vector3.one * 2f, s.transform.localScale);
                // Structures carry allScale 2, while their interior props keep local scale 1 and
                // so take the structure's scale only once.
                Assert.All(filled, slot => Near(Vector3.one, Kids(slot).Single().localScale));
            }
            Assert.All(terrainProps, t => Near(Vector3.one * 2f, t.localScale));
            float[] env = Kids(M.parentEnviroment).Select(t => t.localScale.x).ToArray();
            Assert.Equal(64, env.Length);
            // Environment scale is 2 * [0.5, 1.5], so it lies in [1, 3]; more than one distinct
            // value shows the factor is random per object.
            Assert.All(env, s => Assert.InRange(s, 1f, 3f));
            Assert.True(env.Distinct().Count() > 1);

            // Structure colliders would stop the ground cast at their top, so they are disabled
            // before checking that objects rest on the ground.
            foreach (BoxCollider c in M.parentStructures.gameObject.GetComponentsInChildren<BoxCollider>(true)) c.enabled = false;
            Transform[] parents = { M.parentTerrain, M.parentStructures, M.parentEnviroment, M.parentExteriorProps };
            foreach (Transform t in parents.SelectMany(Kids).Where(t => t.name != "Terrain"))
            {
                // With mapSize 64 nothing may be placed within 16 units of the edge.
                Assert.InRange(t.position.x, -48f, 48f);
                Assert.InRange(t.position.z, -48f, 48f);
                Near(M.PhysicsCast(t.position), t.position);
            }
        }

        /// <summary>
        /// Fingerprints the map as name + position + Euler rotation for each generated object, in
        /// generation order.
        /// </summary>
        private string[] Snapshot()
        {
            return M.generatedObjects.Select(o => o.name + o.transform.position + o.transform.rotation.eulerAngles).ToArray();
        }

        [Fact]
        public void SameSeedRebuildsTheSameMapAndReplacesTheOldOne()
        {
            Ready();
            Generate();
            GameObject[] first = M.generatedObjects.ToArray();
            string[] map = Snapshot();
            Generate();
            Assert.Equal(map, Snapshot());
            // Regenerating destroys the previous objects (Unity's == null is true for destroyed
            // objects), and the environment count stays 64 instead of doubling.
            Assert.All(first, o => Assert.True(o == null));
            Assert.Equal(64, M.parentEnviroment.childCount);
            // Seed moves from 42 to 43, which must change the layout.
            scene.menu.AdjustSeed(1);
            Generate();
            Assert.NotEqual(map, Snapshot());
        }

        [Fact]
        public void StructuresStillFinishTheMapWhenNoThemeHasInteriorProps()
        {
            Ready();
            scene.menu.AdjustInteriorPropsPercentage(0.3f);
            // Empties the only theme's interior prop list, so generation must still finish and
            // leave every slot empty.
            MG_ModLoader.mods[0].package.interiorProps.Clear();
            Generate();
            Assert.NotEmpty(M.generatedStructures);
            Assert.All(M.generatedStructures, s => Assert.All(s.interiorProps, slot => Assert.Equal(0, slot.childCount)));
        }

        [Fact]
        public void CityGridPutsStructuresOnTheGridTurnedByRightAngles()
        {
            Ready();
            scene.menu.ToggleCityGrid();
            Generate();
            Assert.NotEmpty(M.generatedStructures);
            foreach (MG_Structure s in M.generatedStructures)
            {
                // Under the city grid, x and z must be multiples of 16 and yaw a multiple of 90°,
                // to 3 decimals.
                Assert.Equal(0f, s.transform.position.x % 16f, 3);
                Assert.Equal(0f, s.transform.position.z % 16f, 3);
                float turns = s.transform.rotation.eulerAngles.y / 90f;
                Assert.Equal((float)Math.Round(turns), turns, 3);
            }
        }

        [Fact]
        public void FirstSelectedThemeWithEachAssetSuppliesIt()
        {
            // Adds a second theme package, so two theme buttons exist.
            ExampleScene.WritePackage(PackagePath("Desert"), "Desert", "Dunes");
            LoadScene();
            scene.menu.AdjustMapSize(-64);
            MG_ModLoader.ModData second = MG_ModLoader.mods[1];
            MG_Package p0 = MG_ModLoader.mods[0].package, p1 = second.package;
            // The first selected theme lacks a primary texture, so the next selected theme must
            // supply it.
            p1.primaryTexture = null;
            p1.skybox.name = "FirstSky";
            // OrderBy is stable and puts the second mod's button first, so that theme is selected
            // first and the forest theme second.
            foreach (MG_Button b in scene.menu.themeButtons.OrderBy(b => b.modData == second ? 0 : 1).ToArray())
            {
                b.ToggleButton();
                b.UpdateTheme();
            }
            Generate();

            // Structures are gathered from both selected themes.
            Assert.Equal(2, M.structures.Count);
            // Skybox and audio come from the first selected theme because it has them.
            Assert.Equal("FirstSky(Clone)", M.skybox.name);
            Assert.Same(p1.backgroundAudio, M.backgroundSource.clip);
            Assert.Same(p0.primaryTexture, scene.terrainManager.landscapeMaterial.GetTexture("_Splat0"));
            Assert.Same(p0.primaryTexture, p0.terrainMaterials[0].GetTexture("_MainTex"));
            // Only the supplying theme's terrain material gets the texture.
            Assert.Null(p1.terrainMaterials[0].GetTexture("_MainTex"));
        }

        [Fact]
        public void SectionsNeverOverlapForAnyCount()
        {
            // Tries every section count from 2 to 9 and checks the regions pairwise.
            LoadScene();
            for (int n = 2; n <= 9; n++)
            {
                M.SetupSections(n);
                Section[] s = MG_Manager.sections;
                Assert.Equal(n, s.Length);
                for (int i = 0; i < n; i++)
                    for (int j = i + 1; j < n; j++)
                        Assert.False(s[i].minX < s[j].maxX && s[j].minX < s[i].maxX && s[i].minZ < s[j].maxZ && s[j].minZ < s[i].maxZ);
            }
        }

        /// <summary>
        /// A point is correctly placed if it sits on some structure's capture zone, or if it lies
        /// inside the section and on the ground.
        /// </summary>
        private void AssertPlaced(SR_SupplyPoint point, Section s)
        {
            Vector3 c = point.captureZone.position;
            // Maps world x and z to 0..1 map space: (c + m) / (2m). With m = 64, x = -32 gives
            // 0.25.
            float m = MG_Manager.profile.mapSize, x = (c.x + m) / (2 * m), z = (c.z + m) / (2 * m);
            Assert.True(M.parentStructures.gameObject.GetComponentsInChildren<MG_Structure>(true).Any(st => st.captureZone.position == c)
                || (x >= s.minX && x <= s.maxX && z >= s.minZ && z <= s.maxZ && Math.Abs(M.PhysicsCast(c).y - c.y) < 1e-3f));
        }

        [Fact]
        public void SupplyRaidPlacesOnePointPerSectionAndReplacesOldPoints()
        {
            Ready(MapGeneratorPlugin.SupplyRaidGUID);
            // Gamemode 1 is Supply Raid, offered because its plugin GUID was loaded.
            M.SetGamemode(1);
            scene.menu.ToggleHub();
            scene.menu.ToggleSupplyRaidStaticSupply();
            Generate();
            SR_SupplyPoint[] first = scene.supplyRaid.supplyPoints;
            // With the hub and a static supply point, point 0 is at the hub's capture zone and
            // points 1 to 5 take one each of the 5 sections.
            Assert.Equal(6, first.Length);
            Assert.Equal(first, scene.srManager.supplyPoints);
            Near(M.hubStructure.GetComponent<MG_Structure>().captureZone.position, first[0].captureZone.position);
            for (int i = 1; i < 6; i++) AssertPlaced(first[i], MG_Manager.sections[i - 1]);
            Assert.True(scene.srManager.forceStaticPlayerSupplyPoint);

            scene.menu.ToggleHub();
            scene.menu.ToggleSupplyRaidStaticSupply();
            // Sections go from 5 to 6. Without the hub or a static point, all 6 points come from
            // sections, and the hub falls back to hubDefault.
            scene.menu.AdjustSectionsCount(1);
            Generate();
            Assert.All(first, p => Assert.True(p == null));
            Assert.Same(M.hubDefault.transform, M.hubStructure);
            SR_SupplyPoint[] next = scene.supplyRaid.supplyPoints;
            Assert.Equal(6, next.Length);
            Assert.Equal(next, scene.srManager.supplyPoints);
            for (int i = 0; i < 6; i++) AssertPlaced(next[i], MG_Manager.sections[i]);
            Assert.False(scene.srManager.forceStaticPlayerSupplyPoint);
        }

        [Fact]
        public void SupplyPointMarkerThatMissesStructuresKeepsItsCastPosition()
        {
            Ready(MapGeneratorPlugin.SupplyRaidGUID);
            M.SetGamemode(1);
            Generate();
            // Positions of every structure's sosig spawns and patrol path markers.
            Vector3[] markers = M.generatedStructures.SelectMany(s => s.sosigSpawns.Concat(s.patrolPaths)).Select(t => t.position).ToArray();
            Func<Transform, bool> onMarker = t => markers.Any(m => Vector3.Distance(m, t.position) < 1e-3f);
            // && binds tighter than ||. At least one point must have only its first sosig spawn,
            // or only its first patrol point, on a structure marker, with the second placed
            // elsewhere.
            Assert.Contains(scene.supplyRaid.supplyPoints, p => onMarker(p.sosigSpawns[0]) && !onMarker(p.sosigSpawns[1])
                || onMarker(p.patrolPaths[0].patrolPoints[0]) && !onMarker(p.patrolPaths[0].patrolPoints[1]));
        }

        [Fact]
        public void PlayerAtTheEdgeIsCountedDownThenSentToRespawn()
        {
            LoadScene();
            Transform player = GM.CurrentPlayerBody.transform;
            Text count = scene.menu.countDownText;
            GameObject zone = count.transform.parent.gameObject;
            float m = MG_Manager.profile.mapSize;
            // Puts the player 4 units inside each of the four edges; one 0.25 s step must show the
            // countdown at "10" at the player's head.
            foreach (Vector3 edge in new[] { new Vector3(m - 4, 0, 0), new Vector3(4 - m, 0, 0), new Vector3(0, 0, m - 4), new Vector3(0, 0, 4 - m) })
            {
                player.position = edge;
                EngineLoop.Step(0.25f);
                Assert.True(zone.activeSelf);
                Assert.Equal("10", count.text);
                Near(GM.CurrentPlayerBody.Head.position, zone.transform.position);
                // 6 units inside the edge on both axes is outside the warning zone, so the
                // countdown hides.
                player.position = new Vector3(m - 6, 0, 6 - m);
                EngineLoop.Step(0.25f);
                Assert.False(zone.activeSelf);
            }

            player.position = new Vector3(m - 1, 0, 0);
            // 39 steps of 0.25 s make 9.75 s, and the player is not yet moved.
            EngineLoop.Run(39, 0.25f);
            Assert.Equal(m - 1, player.position.x);
            // The 40th step reaches 10 s and sends the player to the respawn point; the next step
            // hides the countdown and resets it to "10".
            EngineLoop.Step(0.25f);
            Near(M.respawnPoint.position, player.position);
            EngineLoop.Step(0.25f);
            Assert.False(zone.activeSelf);
            Assert.Equal("10", count.text);

            // After ToggleExtraction the edge no longer triggers: 10.25 s at the edge moves
            // nothing.
            scene.menu.ToggleExtraction();
            player.position = new Vector3(m - 1, 0, 0);
            EngineLoop.Run(41, 0.25f);
            Assert.False(zone.activeSelf);
            Assert.Equal(m - 1, player.position.x);
        }

        [Fact]
        public void BackgroundAudioEasesToTheOutdoorOrIndoorVolume()
        {
            Ready();
            Generate();
            AudioSource source = M.backgroundSource;
            // AdjustVolume adds to volumeMaster; the targets below are 0.4 outdoors and 0.2 in
            // SmallRoom.
            scene.menu.AdjustVolume(-0.5f);
            FVRReverbEnvironment env = new GameObject("Reverb").AddComponent<FVRReverbEnvironment>();
            scene.reverbSystem.CurrentReverbEnvironment = env;
            env.Environment = FVRSoundEnvironment.Forest;
            EngineLoop.Run(2, 0.25f);
            // The asserted values fit a change of 0.125 per 0.25 s step: two steps up give 0.25,
            // and one Bunker step from 0.4 gives 0.275.
            Assert.Equal(0.25f, source.volume, 4);
            FVRSoundEnvironment indoor = FVRSoundEnvironment.SmallRoom;
            // Eight steps are enough to settle at each target; every listed environment except
            // SmallRoom, including the value cast from 1, must reach the outdoor 0.4.
            foreach (FVRSoundEnvironment e in new[] { indoor, (FVRSoundEnvironment)1, FVRSoundEnvironment.Forest, FVRSoundEnvironment.VastRocky, FVRSoundEnvironment.Valley, FVRSoundEnvironment.MarbleEdge })
            {
                env.Environment = e;
                EngineLoop.Run(8, 0.25f);
                Assert.Equal(e == indoor ? 0.2f : 0.4f, source.volume, 4);
            }
            env.Environment = FVRSoundEnvironment.Bunker;
            EngineLoop.Step(0.25f);
            Assert.Equal(0.275f, source.volume, 4);
        }

        [Fact]
        public void TeleportGoesToTheHubSpawnOrToRandomGround()
        {
            Ready();
            scene.menu.ToggleHub();
            Generate();
            Transform player = GM.CurrentPlayerBody.transform;
            // With the hub on, teleporting puts the player on the hub's player spawn.
            M.TeleportPlayerToRandomPosition();
            Near(M.hubStructure.GetComponent<MG_Structure>().playerSpawn.position, player.position);

            scene.menu.ToggleHub();
            // With the hub off, two teleports must differ and land on ground within ±48.
            M.TeleportPlayerToRandomPosition();
            Vector3 a = player.position;
            M.TeleportPlayerToRandomPosition();
            Assert.True(a != player.position);
            Assert.InRange(a.x, -48f, 48f);
            Assert.InRange(a.z, -48f, 48f);
            Near(M.PhysicsCast(a), a);
        }

        [Fact]
        public void SurfaceQueriesReadTheGroundBelow()
        {
            Ready();
            // The ground found under (3, 4) sits at height 125 although the query starts at y =
            // -7, so only x and z of the input matter.
            Near(new Vector3(3f, 125f, 4f), M.PhysicsCast(new Vector3(3f, -7f, 4f)));
            scene.menu.AdjustStructureCount(-8);
            scene.menu.AdjustOneOfAKindCount();
            Generate();

            TerrainManager tm = scene.terrainManager;
            TerrainChunk chunk = tm.chunks[0];
            Vector3[] n = chunk.mesh.normals;
            // World position of the chunk vertex at grid (2, 2); the ground query there must
            // return it.
            Vector3 v = chunk.terrain.transform.TransformPoint(chunk.vertices[tm.GetVertexAtCoordinates(2, 2)]);
            Near(v, M.PhysicsCast(new Vector3(v.x, -7f, v.z)));
            // The ray hits at x + 1, only 0.0004 off the row in z, and its normal must equal the
            // normalized sum of the normals at vertices (2, 2) and (3, 2), within 2e-3.
            Vector3 edge = (n[tm.GetVertexAtCoordinates(2, 2)] + n[tm.GetVertexAtCoordinates(3, 2)]).normalized;
            Assert.True(Vector3.Distance(edge, scene.generation.GetHitNormal(Cast(v.x + 1f, 125f, v.z + 0.0004f))) < 2e-3f);
            // A hit far below the terrain must give a straight-up normal.
            RaycastHit floor = Cast(0f, -150f, 0f);
            Near(Vector3.up, scene.generation.GetHitNormal(floor));
        }
    }
}
