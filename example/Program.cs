using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Packer;
using UnityEngine;

namespace MapGenerator.Example
{
    /// <summary>
    /// The start: no plug-in loader, engine or game runs here, so this does their part and no more,
    /// then presses the menu's buttons as a player would and prints the generated map.
    /// Usage: example [seed]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            ExampleScene scene = Run(args.Length > 0 ? int.Parse(args[0]) : 42);
            if (scene == null) return 1;
            Console.WriteLine(Describe(scene));
            return 0;
        }

        /// <summary>Runs the start up to a generated map; null when a step did not come back.</summary>
        public static ExampleScene Run(int seed)
        {
            // The loader: the plug-in folder, the plug-ins it found, then this plug-in.
            string pluginPath = Path.Combine(Path.GetTempPath(), "MapGeneratorExample", "plugins");
            if (Directory.Exists(pluginPath)) Directory.Delete(pluginPath, true);
            Directory.CreateDirectory(pluginPath);
            Paths.PluginPath = pluginPath;
            Chainloader.PluginInfos[MapGeneratorPlugin.SupplyRaidGUID] = new PluginInfo();
            new GameObject("BepInEx_Manager").AddComponent<MapGeneratorPlugin>();

            // A theme's author: one package bundle in the plug-in folder.
            ExampleScene.WritePackage(Path.Combine(pluginPath, "Example-Theme", "forest.mapgen"), "Forest Outpost", "Rolling Hills");

            // The engine: the scene, then frames until the mods have loaded into the menu.
            ExampleScene scene = ExampleScene.Build();
            if (!EngineLoop.RunUntil(() => scene.menu.themeButtons.Count > 0, 100, 1f / 60f))
            {
                Console.WriteLine("The theme package did not load.");
                return null;
            }

            // The player: Supply Raid, the theme, the landscape, the seed, a smaller map, generate.
            scene.manager.SetGamemode(1);
            MG_Button theme = scene.menu.themeButtons[0];
            theme.ToggleButton();
            theme.UpdateTheme();
            MG_Button landscape = scene.menu.landscapeBtnPrefab.transform.parent.gameObject.GetComponentsInChildren<MG_Button>(false)[0];
            landscape.SelectLandscape();
            scene.menu.AdjustSeed(seed - MG_Manager.profile.seed);
            scene.menu.AdjustMapSize(-64);
            scene.menu.AdjustTerrainCount(32);
            scene.menu.AdjustInteriorPropsPercentage(0.3f);
            scene.menu.ToggleHub();
            scene.manager.SetGenerate();
            scene.menu.GenerateButton();
            if (!EngineLoop.RunUntil(() => scene.manager.mapGenerated, 1000, 1f / 60f))
            {
                Console.WriteLine("The map was not generated.");
                return null;
            }
            return scene;
        }

        /// <summary>What came back: the ground, the objects placed per kind, the supply points, the navmesh.</summary>
        public static string Describe(ExampleScene scene)
        {
            GenerationProfile profile = MG_Manager.profile;
            StringWriter text = new StringWriter();
            text.WriteLine();
            text.WriteLine("Map generated: seed " + profile.seed + ", map size " + profile.mapSize + ", themes " + string.Join(", ", profile.loadedThemes) + ", landscape " + profile.selectedLandscape);
            float low = float.MaxValue, high = float.MinValue;
            foreach (TerrainChunk chunk in scene.terrainManager.chunks)
            {
                foreach (Vector3 v in chunk.vertices)
                {
                    low = Math.Min(low, v.y);
                    high = Math.Max(high, v.y);
                }
            }
            text.WriteLine("Terrain: " + scene.terrainManager.chunks.Count + " chunks, heights " + low.ToString("F2") + " to " + high.ToString("F2"));
            MG_Manager m = scene.manager;
            text.WriteLine("Terrain props: " + (m.parentTerrain.childCount - scene.terrainManager.chunks.Count) + ", structures and one-of-a-kind: " + m.parentStructures.childCount
                + " (" + m.generatedStructures.Count + " structures), interior: " + m.generatedStructures.Sum(s => s.interiorProps.Count(slot => slot.childCount > 0))
                + ", environment: " + m.parentEnviroment.childCount + ", exterior: " + m.parentExteriorProps.childCount);
            for (int i = 0; i < scene.supplyRaid.supplyPoints.Length; i++)
                text.WriteLine("Supply point " + i + ": capture zone at " + scene.supplyRaid.supplyPoints[i].captureZone.position);
            text.Write("Navmesh built: " + (scene.surface.navMeshData != null ? "yes" : "no"));
            return text.ToString();
        }
    }
}
