/*
 * Tests the generator menu and mod loader on the example scene. The loader reads packages and
 * profile files from the plugin folder, reports bad files in the log, and fills the theme,
 * landscape and profile buttons. The menu's adjust, toggle, select, save and load calls must
 * change `MG_Manager.profile` and the labels to match. Log and ready events are static; handlers
 * are attached only by the tests that need them, and Dispose detaches them so they cannot leak
 * into other tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FistVR;
using MapGenerator.Example;
using Packer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace MapGenerator.Tests
{
    public class MenuTests : SceneTest
    {
        /// <summary>
        /// 1 &lt;&lt; 20 = 1048576, large enough to drive any Adjust call to its clamp in either
        /// direction.
        /// </summary>
        private const int Big = 1 << 20;
        /// <summary>
        /// Error-level log texts, gathered once OnLog is attached.
        /// </summary>
        private readonly List<string> errors = new List<string>();
        /// <summary>
        /// How many times the generator-ready event has fired.
        /// </summary>
        private int ready;

        private void OnLog(string text, string stack, LogType type)
        {
            if (type == LogType.Error) errors.Add(text);
        }

        private void OnReady()
        {
            ready++;
        }

        /// <summary>
        /// Removing a delegate that was never added is a no-op in C#, so both can be detached after
        /// any test.
        /// </summary>
        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            MG_Manager.OnGeneratorReadyEvent -= OnReady;
            base.Dispose();
        }

        private MG_Button[] Landscapes()
        {
            // Active landscape buttons only, because GetComponentsInChildren is called with false.
            return scene.menu.landscapeBtnPrefab.transform.parent.gameObject.GetComponentsInChildren<MG_Button>(false);
        }

        /// <summary>
        /// Creates the folder, then writes a bundle holding one asset under the given key.
        /// </summary>
        private static void Write(string path, string key, Object asset)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            AssetBundle.Write(path, new Dictionary<string, Object> { { key, asset } });
        }

        private static void Drain(IEnumerator routine)
        {
            // Runs the coroutine to its end at once, ignoring whatever it yields.
            while (routine.MoveNext()) { }
        }

        private string ProfileFile(string name)
        {
            // Saved profiles go to a fixed folder under the plugin path, as name + ".mappro".
            return Path.Combine(pluginPath, "Taldatia-Packers_MapGenerator-Profiles", name + ".mappro");
        }

        [Fact]
        public void PackageLoadsIntoTheMenuAndSignalsReadyOnce()
        {
            MG_Manager.OnGeneratorReadyEvent += OnReady;
            LoadScene();
            // The ready event must fire exactly once across five frames.
            EngineLoop.Run(5, Frame);
            MG_ModLoader.ModData mod = Assert.Single(MG_ModLoader.mods);
            Assert.Equal(PackagePath("Theme"), mod.directory);
            Assert.True(mod.hasTheme && mod.hasLandscapes);
            Assert.Equal("Forest Outpost", Assert.Single(scene.menu.themeButtons).text.text);
            Assert.Equal("Rolling Hills", Assert.Single(Landscapes()).text.text);
            Assert.Equal(1, ready);
        }

        [Fact]
        public void BadFilesAreLoggedAndSkippedAndReloadingAddsOnlyNewFiles()
        {
            string junk = Path.Combine(pluginPath, "Junk", "junk.mapgen");
            Directory.CreateDirectory(Path.GetDirectoryName(junk));
            File.WriteAllText(junk, "not a bundle");
            string empty = Path.Combine(pluginPath, "Empty", "empty.mapgen");
            // A bundle whose only asset is not keyed "Package" is kept as a mod with a null
            // package and logged as "Missing Package".
            Write(empty, "Other", ScriptableObject.CreateInstance<TerrainLandscape>());
            TerrainLandscape dunes = ScriptableObject.CreateInstance<TerrainLandscape>(), cliffs = ScriptableObject.CreateInstance<TerrainLandscape>();
            dunes.title = "Dunes";
            cliffs.title = "Cliffs";
            MG_Package lands = ScriptableObject.CreateInstance<MG_Package>();
            lands.landscapes = new[] { dunes, cliffs };
            // A package with landscapes but no theme, two folders deep.
            Write(Path.Combine(pluginPath, "a", "b", "lands.mapgen"), "Package", lands);
            Application.logMessageReceived += OnLog;

            LoadScene();
            // The unreadable file is skipped, so the mods are the example theme, the empty bundle
            // and the landscapes package.
            Assert.Equal(3, MG_ModLoader.mods.Count);
            Assert.DoesNotContain(MG_ModLoader.mods, m => m.directory == junk);
            Assert.Null(MG_ModLoader.mods.Find(m => m.directory == empty).package);
            Assert.Contains(errors, e => e.Contains("Failed to load AssetBundle") && e.Contains(junk));
            Assert.Contains(errors, e => e.Contains("Missing Package") && e.Contains(empty));
            Assert.Single(scene.menu.themeButtons);
            // One landscape from the theme plus Dunes and Cliffs.
            Assert.Equal(3, Landscapes().Length);

            scene.menu.SelectLandscape("Unknown");
            // An unknown landscape name is stored as given.
            Assert.Equal("Unknown", MG_Manager.profile.selectedLandscape);

            ExampleScene.WritePackage(PackagePath("Late"), "Late", "Late Hills");
            // Reloading adds only the new package: 3 become 4, with no duplicates.
            Drain(scene.loader.LoadModPackages());
            Assert.Equal(4, MG_ModLoader.mods.Count);
        }

        [Fact]
        public void SavedProfileListsAsAButtonAndLoadsBack()
        {
            LoadScene();
            MG_Menu menu = scene.menu;
            menu.AdjustMapSize(128);
            menu.profileInput.text = "Mine";
            menu.SaveProfile();
            // The saved file is the profile's pretty-printed JsonUtility JSON.
            Assert.Equal(JsonUtility.ToJson(MG_Manager.profile, true), File.ReadAllText(ProfileFile("Mine")));
            Assert.Contains(SM.GlobalUISound.Yay, SM.Played);
            Assert.Equal("Mine", Assert.Single(menu.profileButtons).text.text);
            menu.AdjustMapSize(-Big);
            // Saving under an existing name overwrites the file without adding a second button.
            menu.SaveProfile();
            Assert.Single(menu.profileButtons);
            menu.profileInput.text = "Other";
            menu.SaveProfile();
            Assert.Equal(2, menu.profileButtons.Count);

            menu.AdjustMapSize(Big);
            // Selecting a profile button copies its name into the input field, which LoadProfile
            // then reads.
            menu.profileButtons.Find(b => b.sentence == "Mine").SelectProfile();
            Assert.Equal("Mine", menu.profileInput.text);
            menu.LoadProfile();
            // "Mine" was last saved at the minimum size, 64, and the label shows twice that as
            // "128m²".
            Assert.Equal(64, MG_Manager.profile.mapSize);
            Assert.Equal("128m²", menu.mapSizeText.text);
        }

        [Fact]
        public void BadProfileNamesAndFilesAreRefused()
        {
            LoadScene();
            MG_Menu menu = scene.menu;
            foreach (string name in new[] { "", "Profile", "Pro/file" })
            {
                SM.Played.Clear();
                menu.profileInput.text = name;
                menu.SaveProfile();
                // Empty, "Profile" and "Pro/file" are refused with only the Test sound, and no
                // profile folder is created.
                Assert.Equal(SM.GlobalUISound.Test, Assert.Single(SM.Played));
            }
            Assert.False(Directory.Exists(Path.GetDirectoryName(ProfileFile("x"))));

            GenerationProfile before = MG_Manager.profile;
            foreach (string name in new[] { "", "Unknown" })
            {
                SM.Played.Clear();
                menu.profileInput.text = name;
                menu.LoadProfile();
                Assert.Equal(SM.GlobalUISound.Test, Assert.Single(SM.Played));
            }
            // A failed load leaves the very same profile object in place.
            Assert.Same(before, MG_Manager.profile);

            File.WriteAllText(Path.Combine(pluginPath, "bad.mappro"), "not json");
            File.WriteAllText(Path.Combine(pluginPath, "good.mappro"), JsonUtility.ToJson(new GenerationProfile(), true));
            // Of the two files written at the plugin root, only the parsable one is returned, and
            // the Tink sound is played.
            Assert.Single(MG_ModLoader.LoadProfiles());
            Assert.Contains(SM.GlobalUISound.Tink, SM.Played);
        }

        [Fact]
        public void GamemodeOpensSettingsAndHidesItsRows()
        {
            LoadScene(MapGeneratorPlugin.SupplyRaidGUID);
            MG_Menu menu = scene.menu;
            // Button 1 is shown only when the Supply Raid plugin is registered.
            Assert.True(menu.gamemodeButtons[1].activeSelf);
            scene.manager.SetGamemode(1);
            Assert.False(menu.gamemodeMenu.activeSelf);
            Assert.True(menu.settingsMenus.activeSelf && menu.profileMenu.activeSelf);
            Assert.True(scene.manager.gamemodes[1].activeSelf);
            // Supply Raid shows the sections and static-point rows but hides the loot row;
            // gamemode 0 hides them again.
            Assert.False(menu.SRLootText.transform.parent.gameObject.activeSelf);
            Assert.True(menu.sectionsText.transform.parent.gameObject.activeSelf && menu.staticSRPointText.transform.parent.gameObject.activeSelf);
            scene.manager.SetGamemode(0);
            Assert.False(menu.sectionsText.transform.parent.gameObject.activeSelf || menu.staticSRPointText.transform.parent.gameObject.activeSelf);

            // Rebuilds the engine, plugin list and scene without the Supply Raid plugin, so its
            // button must stay hidden.
            EngineLoop.Reset();
            BepInEx.Bootstrap.Chainloader.PluginInfos.Clear();
            StartPlugin();
            scene = ExampleScene.Build();
            EngineLoop.Step(Frame);
            Assert.False(scene.menu.gamemodeButtons[1].activeSelf);
        }

        /// <summary>
        /// Drives a setting past both clamps and checks each end's value and formatted label.
        /// </summary>
        private static void Bounds(Action<int> adjust, Func<float> value, Text label, float min, float max, Func<float, string> show)
        {
            adjust(-Big);
            Assert.Equal(min, value());
            Assert.Equal(show(min), label.text);
            adjust(Big);
            Assert.Equal(max, value());
            Assert.Equal(show(max), label.text);
        }

        /// <summary>
        /// Every prop count ranges 0..2048. Its label turns red (0.75, 0.25, 0.25) at propLimit and
        /// white again at propMin.
        /// </summary>
        private void Count(Action<int> adjust, Func<int> value, Text label)
        {
            Bounds(adjust, () => value(), label, 0, 2048, v => v.ToString());
            adjust(-Big);
            adjust(scene.menu.propLimit);
            Assert.Equal(new Color(0.75f, 0.25f, 0.25f, 1f), label.color);
            adjust(scene.menu.propMin - scene.menu.propLimit);
            Assert.Equal(Color.white, label.color);
        }

        /// <summary>
        /// Each toggle inverts the value, and the label reads "Enabled" when the new value is true;
        /// two passes return to the start.
        /// </summary>
        private static void Flip(Action toggle, Func<bool> value, Text label)
        {
            for (int i = 0; i < 2; i++)
            {
                bool was = value();
                toggle();
                Assert.Equal(!was, value());
                Assert.Equal(was ? "Disabled" : "Enabled", label.text);
            }
        }

        [Fact]
        public void SettingsStayInBoundsAndShowOnTheirLabels()
        {
            LoadScene();
            MG_Menu m = scene.menu;
            Func<GenerationProfile> p = () => MG_Manager.profile;
            Func<float, string> plain = v => v.ToString(), percent = v => v * 100 + "%";
            // Map size is 64..1024 and is shown doubled, so 64 reads "128m²".
            Bounds(m.AdjustMapSize, () => p().mapSize, m.mapSizeText, 64, 1024, v => v * 2 + "m²");
            Count(m.AdjustTerrainCount, () => p().terrainProps, m.terrainText);
            Count(m.AdjustEnviromentalCount, () => p().enviromentProps, m.enviromentalText);
            Count(m.AdjustStructureCount, () => p().structureCount, m.structureText);
            Count(m.AdjustExteriorCount, () => p().exteriorProps, m.exteriorPropsText);
            // Fractions show as percentages: 0.3 reads "30%".
            Bounds(a => m.AdjustInteriorPropsPercentage(a), () => p().interiorPropDensity, m.interiorPropsText, 0, 1, percent);
            Bounds(m.AdjustSeed, () => p().seed, m.seedText, 0, 100, plain);
            Bounds(m.AdjustCitySpacingCount, () => p().structureSpacing, m.structureSpacingText, 0, 2048, v => v + "m²");
            Bounds(m.AdjustSupplyRaidLoot, () => p().srLootSpawns, m.SRLootText, 0, 128, plain);
            Bounds(a => m.AdjustVolume(a), () => scene.manager.volumeMaster, m.volumeText, 0, 1, percent);
            m.RandomSeed();
            // RandomSeed picks 0..99 and updates the label.
            Assert.InRange(p().seed, 0, 99);
            Assert.Equal(p().seed.ToString(), m.seedText.text);

            // Sections cycle within 2..9: one step above 9 gives 2, and one step below 2 gives 9.
            m.AdjustSectionsCount(9 - p().sections);
            m.AdjustSectionsCount(1);
            Assert.Equal("2", m.sectionsText.text);
            m.AdjustSectionsCount(-1);
            Assert.Equal(9, p().sections);
            Assert.Equal("9", m.sectionsText.text);

            Flip(m.AdjustOneOfAKindCount, () => p().oneOfAKind, m.oneOfAKindText);
            Flip(m.ToggleHub, () => p().hub, m.hubText);
            Flip(m.ToggleStructureSmooth, () => p().structureSmooth, m.structureSmoothText);
            Flip(m.ToggleExtraction, () => p().extractionEdge, m.extractionText);
            Flip(m.ToggleSupplyRaidStaticSupply, () => p().staticSRPoint, m.staticSRPointText);
            Flip(m.ToggleCityGrid, () => p().structureCityGrid, m.structureCityGridText);
            // A third toggle after the flips must leave the spacing row visible.
            m.ToggleCityGrid();
            Assert.True(m.structureSpacingText.transform.parent.gameObject.activeSelf);
        }

        [Fact]
        public void ThemeAndLandscapeButtonsSetTheProfileAndShowIt()
        {
            LoadScene();
            MG_Menu menu = scene.menu;
            MG_Package package = MG_ModLoader.mods[0].package;
            MG_Button theme = menu.themeButtons[0];
            // Both calls are needed: ToggleButton flips the button, and UpdateTheme records the
            // theme and shows its details.
            theme.ToggleButton();
            theme.UpdateTheme();
            Assert.Equal(new[] { "Forest Outpost" }, MG_Manager.profile.loadedThemes);
            Assert.True(theme.isOn && theme.image.gameObject.activeSelf);
            Assert.Equal("Forest Outpost", menu.themeTitle.text);
            Assert.Equal(package.themeDescription, menu.themeDescription.text);
            Assert.Same(package.themePreview, menu.themePreview.sprite);

            Landscapes()[0].SelectLandscape();
            Assert.Equal("Rolling Hills", MG_Manager.profile.selectedLandscape);
            Assert.Equal("Rolling Hills", menu.landscapeTitle.text);
            Assert.Equal("Gentle hills.", menu.landscapeDescription.text);
            Assert.Same(package.landscapes[0].preview, menu.landscapePreview.sprite);

            // Deselecting the only theme empties the list and clears the title.
            theme.ToggleButton();
            theme.UpdateTheme();
            Assert.Empty(MG_Manager.profile.loadedThemes);
            Assert.Equal("", menu.themeTitle.text);
        }

        [Fact]
        public void LoadedProfileRelightsItsThemes()
        {
            ExampleScene.WritePackage(PackagePath("Desert"), "Desert", "Dunes");
            LoadScene();
            MG_Menu menu = scene.menu;
            MG_Button desert = menu.themeButtons.Find(b => b.text.text == "Desert"), forest = menu.themeButtons.Find(b => b != desert);
            foreach (MG_Button b in new[] { desert, forest })
            {
                b.ToggleButton();
                b.UpdateTheme();
            }
            // Selected in order Desert then Forest, the title shows Desert; once Desert is off,
            // Forest is shown.
            Assert.Equal("Desert", menu.themeTitle.text);
            menu.profileInput.text = "Both";
            menu.SaveProfile();
            desert.ToggleButton();
            desert.UpdateTheme();
            Assert.Equal("Forest Outpost", menu.themeTitle.text);
            // The input still reads "Both", so loading restores both themes in their saved order
            // and lights their buttons.
            menu.LoadProfile();
            Assert.Equal(new[] { "Desert", "Forest Outpost" }, MG_Manager.profile.loadedThemes);
            Assert.True(desert.isOn && forest.isOn);
            Assert.Equal("Desert", menu.themeTitle.text);
        }

        [Fact]
        public void GenerateHidesTheMenuAndNavigatorFlips()
        {
            LoadScene();
            MG_Menu menu = scene.menu;
            bool shown = menu.navigator.activeSelf;
            menu.ToggleNavigator();
            Assert.Equal(!shown, menu.navigator.activeSelf);
            menu.ToggleNavigator();
            Assert.Equal(shown, menu.navigator.activeSelf);
            // GenerateButton deactivates the whole menu object.
            menu.GenerateButton();
            Assert.False(menu.gameObject.activeSelf);
        }

        [Fact]
        public void UnloadingFreesBundlesAndKeepsOrDropsAssets()
        {
            LoadScene();
            MG_ModLoader.ModData mod = MG_ModLoader.mods[0];
            MG_Package package = mod.package;
            // A soft unload frees the bundle but keeps the loaded package alive.
            scene.loader.SoftUnloadAllMods();
            Assert.True(mod.bundle == null);
            Assert.False(package == null);

            foreach (Action unload in new Action[] { () => scene.loader.UnloadMods(true), () => Object.Destroy(scene.loader.gameObject) })
            {
                // LoadModPackages adds only directories it lacks, so the list is cleared to force
                // a fresh load.
                MG_ModLoader.mods.Clear();
                Drain(scene.loader.LoadModPackages());
                mod = MG_ModLoader.mods[0];
                package = mod.package;
                unload();
                // A full unload, or destroying the loader's object, frees both the bundle and the
                // package.
                Assert.True(mod.bundle == null && package == null);
            }
            // After the loader's object is destroyed the mod list is empty.
            Assert.Empty(MG_ModLoader.mods);
        }
    }
}
