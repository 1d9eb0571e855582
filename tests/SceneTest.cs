using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using FistVR;
using H3MP;
using H3MP.Networking;
using MapGenerator;
using MapGenerator.Example;
using Packer;
using UnityEngine;
using Xunit;

// Tests share static state (singletons, mods, the profile), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MapGenerator.Tests
{
    /// <summary>
    /// Starts each test from an empty scene and a fresh plug-in folder, and builds the example's
    /// scene the way the start does.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected const float Frame = 1f / 60f;
        protected readonly string pluginPath;
        protected ExampleScene scene;

        protected SceneTest()
        {
            EngineLoop.Reset();
            pluginPath = Path.Combine(Path.GetTempPath(), "MapGeneratorTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pluginPath);
            Paths.PluginPath = pluginPath;
            Chainloader.PluginInfos.Clear();
            MG_ModLoader.mods.Clear();
            MG_ModLoader.profiles.Clear();
            MG_ModLoader.modsLoaded = false;
            MG_Manager.profile = new GenerationProfile();
            SM.Played.Clear();
            Mod.managerObject = null;
            Mod.registeredCustomPacketIDs.Clear();
            Mod.customPacketHandlers.Clear();
            Client.isFullyConnected = false;
            ThreadManager.host = true;
            ThreadManager.Pump();
            ThreadManager.host = false;
            ThreadManager.Pump();
        }

        /// <summary>The loader's part: the plug-ins it found, then this plug-in.</summary>
        protected void StartPlugin(params string[] guids)
        {
            foreach (string guid in guids) Chainloader.PluginInfos[guid] = new PluginInfo();
            new GameObject("BepInEx_Manager").AddComponent<MapGeneratorPlugin>();
        }

        protected string PackagePath(string name)
        {
            return Path.Combine(pluginPath, name, name + ".mapgen");
        }

        /// <summary>The start's sequence up to the loaded menu: plug-in, one package, scene, frames.</summary>
        protected ExampleScene LoadScene(params string[] guids)
        {
            StartPlugin(guids);
            ExampleScene.WritePackage(PackagePath("Theme"), "Forest Outpost", "Rolling Hills");
            scene = ExampleScene.Build();
            Assert.True(EngineLoop.RunUntil(() => scene.menu.themeButtons.Count > 0, 100, Frame));
            return scene;
        }

        /// <summary>Presses generate as a player would and runs frames until the map is done.</summary>
        protected void Generate()
        {
            scene.manager.mapGenerated = false;
            scene.manager.SetGenerate();
            scene.menu.GenerateButton();
            Assert.True(EngineLoop.RunUntil(() => scene.manager.mapGenerated, 1000, Frame));
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            Directory.Delete(pluginPath, true);
        }
    }
}
