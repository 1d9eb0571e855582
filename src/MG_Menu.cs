/*
 * Unity menu controller that edits the shared map generation profile and mirrors it onto the
 * settings panel. Start caches MG_Manager.profile into a local field, so the manager's profile
 * must exist by then. Most setters change one profile field and then call UpdateUI. UpdateUI
 * redraws every label, rebuilds the theme toggles from profile.loadedThemes, writes the profile
 * back to MG_Manager.profile and, on an H3MP host, pushes a network sync. The Populate methods
 * clone hidden prefab buttons under the prefab's own parent, one clone per loaded profile, theme
 * or landscape.
 */
using H3MP.Networking;
using System.Collections.Generic;
using FistVR;
using UnityEngine;
using UnityEngine.UI;
using System;
using Packer;

namespace MapGenerator
{
    public class MG_Menu : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last menu to wake wins; the static SetClientEnable and
        /// SetClientDisable reach the scene objects only through this reference.
        /// </summary>
        public static MG_Menu instance;
        /// <summary>
        /// Working copy of the profile. LoadProfile replaces it, and UpdateUI copies it back into
        /// MG_Manager.profile; the seed methods edit MG_Manager.profile instead of this field.
        /// </summary>
        private GenerationProfile profile;
        [Header("Menu")]
        [HideInInspector] public bool canGenerate = true;
        /// <summary>
        /// Target colour that count labels blend toward as their values rise.
        /// </summary>
        [SerializeField] private Color redText = new Color(0.75f, 0.25f, 0.25f, 1f);

        #region GameObjects

        public GameObject generateButton, settingsMenus;

        [Header("H3MP")]
        public GameObject networkObject;
        public GameObject[] disableClient, enableClient;

        #endregion

        #region Text

        [Header("Settings")]
        public Text mapSizeText;
        public Text seedText, structureText, terrainText, interiorPropsText, exteriorPropsText, enviromentalText, oneOfAKindText, hubText, staticSRPointText;
        public Text sectionsText, structureCityGridText, structureSpacingText, structureSmoothText;
        public Text volumeText;
        public Text SRLootText, extractionText;
        /// <summary>
        /// Range fed to InverseLerp for label colour: with terrainProps 128 the blend is
        /// (128-64)/(192-64)=0.5, halfway to redText; 64 or less stays white, and 192 or more is
        /// fully red.
        /// </summary>
        public int propMin = 64, propLimit = 192;
        /// <summary>
        /// Upper clamp for the terrain, environment, structure and exterior counts.
        /// </summary>
        private int maxProps = 2048;

        [Header("Gamemodes")]
        public GameObject gamemodeMenu;
        public GameObject[] gamemodeButtons, gamemodePostGenerate, postGenerate;
        #endregion

        #region Themes

        [Header("Themes")]
        public Image themePreview;
        public Text themeTitle, themeDescription;
        public GameObject themeBtnPrefab;
        [HideInInspector] public List<MG_Button> themeButtons = new List<MG_Button>();
        /// <summary>
        /// The theme button whose title, description and preview are on show; it is null when no
        /// theme has been shown yet or all were switched off.
        /// </summary>
        [HideInInspector] private MG_Button themeMain;
        public GameObject[] themeLoading;

        #endregion

        #region Landscapes

        [Header("Landscapes")]
        public Image landscapePreview;
        public Text landscapeTitle, landscapeDescription;
        public GameObject landscapeBtnPrefab;

        #endregion

        #region Profiles

        [Header("Profiles")]
        public GameObject profileMenu;
        public InputField profileInput;
        public GameObject profileBtnPrefab;
        public List<MG_Button> profileButtons = new List<MG_Button>();
        public MG_Button profileSelected;

        #endregion



        [Header("Leaving Zone")]
        public Text countDownText;

        [Header("Debug")]
        public GameObject navigator;

        private void Awake()
        {
            instance = this;
        }
        private void Start()
        {
            profile = MG_Manager.profile;
            settingsMenus.SetActive(false);
            gamemodeMenu.SetActive(true);
            // Start turns these three buttons on or off by plugin flag and leaves index 0 in its
            // scene state.
            gamemodeButtons[1].SetActive(MapGeneratorPlugin.SupplyRaid);
            gamemodeButtons[2].SetActive(MapGeneratorPlugin.TakeAndHold);
            gamemodeButtons[3].SetActive(MapGeneratorPlugin.Survival);
            gamemodePostGenerate[0].gameObject.SetActive(false);
            networkObject.SetActive(MapGeneratorPlugin.H3MP);
        }
        public void GenerateButton()
        {
            // Hides the whole menu object this component sits on.
            gameObject.SetActive(false);
        }

        public void ToggleNavigator()
        {
            navigator.SetActive(!navigator.activeSelf);
        }

        public void EnableSettings()
        {
            // UpdateUI runs before the per-mode rows are hidden, so every label is filled even if
            // its row is about to disappear.
            settingsMenus.SetActive(true);
            UpdateUI();
            profileMenu.SetActive(true);
            switch (MG_Manager.instance.gamemode)
            {
                // Sandbox hides the rows for sections, static supply point and supply loot, and
                // Supply Raid hides only the loot row; the parent is hidden so the whole row goes.
                // Nothing here turns these rows back on.
                case GamemodeEnum.Sandbox: sectionsText.transform.parent.gameObject.SetActive(false); staticSRPointText.transform.parent.gameObject.SetActive(false); SRLootText.transform.parent.gameObject.SetActive(false); break;
                case GamemodeEnum.SupplyRaid: SRLootText.transform.parent.gameObject.SetActive(false); break;
                case GamemodeEnum.TakeAndHold: break;
                case GamemodeEnum.Survival: break;
            }
        }

        public void PopulateProfiles()
        {
            // Old buttons are destroyed first so that repeated calls, such as after SaveProfile,
            // don't stack duplicate entries.
            for (int i = 0; i < profileButtons.Count; i++) // Destory old ones
                Destroy(profileButtons[i].gameObject);
            profileButtons.Clear();

            for (int i = 0; i < MG_ModLoader.profiles.Count; i++)
            {
                if (MG_ModLoader.profiles[i] == null)
                    continue;

                MG_Button button = Instantiate(profileBtnPrefab, profileBtnPrefab.transform.parent).GetComponent<MG_Button>();
                // The clone is activated because the template it came from can be inactive.
                button.gameObject.SetActive(true);
                button.sentence = MG_ModLoader.profiles[i].name;
                button.text.text = MG_ModLoader.profiles[i].name;
                profileButtons.Add(button);
            }
        }

        public void SetProfile(string profileName)
        {
            // An empty name leaves the input field unchanged and plays the Test sound instead of
            // Up.
            if (profileName != "") // Only set profiles that have names inside them
            {
                profileInput.text = profileName;
                SM.PlayGlobalUISound(SM.GlobalUISound.Up, GM.CurrentPlayerBody.transform.position);
            }
            else
                SM.PlayGlobalUISound(SM.GlobalUISound.Test, GM.CurrentPlayerBody.transform.position);

        }
        public void SaveProfile()
        {
            // Saving needs a name; on success the profile list is reloaded from disk state and the
            // buttons and labels are rebuilt so the new entry shows up.
            if (profileInput.text == "")
            {
                SM.PlayGlobalUISound(SM.GlobalUISound.Test, GM.CurrentPlayerBody.transform.position);
                return;
            }
            if (MG_ModLoader.SaveProfile(profileInput.text))
            {
                SM.PlayGlobalUISound(SM.GlobalUISound.Yay, GM.CurrentPlayerBody.transform.position);
                MG_ModLoader.LoadProfiles();
                PopulateProfiles();
                UpdateUI();
            }
            else
                SM.PlayGlobalUISound(SM.GlobalUISound.Test, GM.CurrentPlayerBody.transform.position);

        }
        public void LoadProfile()
        {
            if (profileInput.text == "")
            {
                SM.PlayGlobalUISound(SM.GlobalUISound.Test, GM.CurrentPlayerBody.transform.position);
                return;
            }
            // Linear search; the first non-null profile whose name equals the input text exactly
            // is used, and when none matches the Test sound plays.
            for (int i = 0; i < MG_ModLoader.profiles.Count; i++)
            {
                if (MG_ModLoader.profiles[i] != null && MG_ModLoader.profiles[i].name == profileInput.text)
                {
                    Debug.Log("Map Generator: Loading Profile - " + MG_ModLoader.profiles[i].name);
                    // Both the local field and the manager's profile now point at the loaded
                    // entry, so later edits through either one act on the loaded profile.
                    profile = MG_Manager.profile = MG_ModLoader.profiles[i];
                    profile.seed = MG_Manager.profile.seed = MG_ModLoader.profiles[i].seed;
                    UpdateUI();
                    return;
                }
            }
            SM.PlayGlobalUISound(SM.GlobalUISound.Test, GM.CurrentPlayerBody.transform.position);
        }
        public void PopulateThemes()
        {
            // index counts only mods with a theme, so it matches the button's position in
            // themeButtons, which ToggleTheme relies on. With mods A (theme), B (none) and C
            // (theme), A gets 0 and C gets 1.
            int index = 0;
            for (int i = 0; i < MG_ModLoader.mods.Count; i++)
            {
                if (MG_ModLoader.mods[i].hasTheme == false)
                    continue;
                // Appends to themeButtons; entries from earlier calls are kept.
                MG_Button button = Instantiate(themeBtnPrefab, themeBtnPrefab.transform.parent).GetComponent<MG_Button>();
                button.gameObject.SetActive(true);
                button.index = index;
                button.text.text = MG_ModLoader.mods[i].package.themeName;
                button.modData = MG_ModLoader.mods[i];
                themeButtons.Add(button);
                index++;
            }
        }
        public void ToggleTheme(int i, bool isOn)
        {
            // i is a position in themeButtons, and a theme is stored in the profile by its
            // themeName string.
            MG_ModLoader.ModData modData = themeButtons[i].modData;
            if (isOn)
            {
                // The Contains checks keep loadedThemes free of duplicates, so toggling on twice
                // adds the name once.
                if (!profile.loadedThemes.Contains(modData.package.themeName))
                    profile.loadedThemes.Add(modData.package.themeName);
            }
            else
            {
                if (profile.loadedThemes.Contains(modData.package.themeName))
                    profile.loadedThemes.Remove(modData.package.themeName);
            }

            // Only the first theme switched on while none is shown fills the preview. Switching
            // off the shown theme leaves its preview in place, and themeMain is cleared only once
            // the loaded list is empty.
            if (themeMain == null)
            {
                themeTitle.text = modData.package.themeName;
                themeDescription.text = modData.package.themeDescription;
                themePreview.sprite = modData.package.themePreview;
                themePreview.color = Color.white;
                themeMain = themeButtons[i];
            }
            else if (profile.loadedThemes.Count == 0)
                themeMain = null;
        }
        public void SelectLandscape(string title)
        {
            // Clients can't change the landscape; the host sets it and UpdateUI resolves the title
            // into a preview.
            if (MG_Manager.instance.isClient)
                return;

            profile.selectedLandscape = title;
            UpdateUI();
        }

        public void PopulateLandscapes()
        {
            for (int i = 0; i < MG_ModLoader.mods.Count; i++)
            {
                if (MG_ModLoader.mods[i].hasLandscapes == false)
                    continue;
                for (int x = 0; x < MG_ModLoader.mods[i].package.landscapes.Length; x++)
                {
                    if (MG_ModLoader.mods[i].package.landscapes[x] == null)
                        continue;
                    // These buttons aren't tracked in a list. index is the mod's position in
                    // MG_ModLoader.mods, counting mods without landscapes, and value is the
                    // landscape's slot, so mod 2's third landscape gets index 2 and value 2.
                    MG_Button button = Instantiate(landscapeBtnPrefab, landscapeBtnPrefab.transform.parent).GetComponent<MG_Button>();
                    button.gameObject.SetActive(true);
                    button.text.text = MG_ModLoader.mods[i].package.landscapes[x].title;
                    button.modData = MG_ModLoader.mods[i];
                    button.index = i;
                    button.value = x;
                }
            }
        }
        public void UpdateUI()
        {
            // UpdateUI can run before a player body exists, so the sound is skipped then.
            if (GM.CurrentPlayerBody != null)
                SM.PlayGlobalUISound(SM.GlobalUISound.Up, GM.CurrentPlayerBody.transform.position);
            seedText.text = MG_Manager.profile.seed.ToString();
            // Shows twice the stored value: a mapSize of 256 reads "512m²".
            mapSizeText.text = (profile.mapSize * 2).ToString() + "m²";
            terrainText.text = profile.terrainProps.ToString();
            terrainText.color = Color.Lerp(Color.white, redText, Mathf.InverseLerp(propMin, propLimit, profile.terrainProps));

            structureText.text = profile.structureCount.ToString();
            structureText.color = Color.Lerp(Color.white, redText, Mathf.InverseLerp(propMin, propLimit, profile.structureCount));
            // Density 0 to 1 is shown as a floored percent, so 0.375 reads 37%. Its colour is
            // fully red from 0.6 up.
            interiorPropsText.text = Mathf.FloorToInt(Mathf.Lerp(0f, 100f, profile.interiorPropDensity)).ToString() + "%";
            interiorPropsText.color = Color.Lerp(Color.white, redText, Mathf.InverseLerp(0f, 0.6f, profile.interiorPropDensity));
            exteriorPropsText.text = profile.exteriorProps.ToString();
            exteriorPropsText.color = Color.Lerp(Color.white, redText, Mathf.InverseLerp(propMin, propLimit, profile.exteriorProps));

            enviromentalText.text = profile.enviromentProps.ToString();
            enviromentalText.color = Color.Lerp(Color.white, redText, Mathf.InverseLerp(propMin, propLimit, profile.enviromentProps));

            oneOfAKindText.text = profile.oneOfAKind ? "Enabled" : "Disabled";
            hubText.text = profile.hub ? "Enabled" : "Disabled";
            structureCityGridText.text = profile.structureCityGrid ? "Enabled" : "Disabled";
            // The spacing row is shown only while the city grid is on.
            structureSpacingText.transform.parent.gameObject.SetActive(profile.structureCityGrid);
            structureSpacingText.text = profile.structureSpacing.ToString() + "m²";

            // These optional labels are checked for existence before use; the other labels are
            // assumed assigned.
            if (structureSmoothText)
                structureSmoothText.text = profile.structureSmooth ? "Enabled" : "Disabled";

            sectionsText.text = profile.sections.ToString();

            if (extractionText)
                extractionText.text = profile.extractionEdge ? "Enabled" : "Disabled";

            staticSRPointText.text = profile.staticSRPoint ? "Enabled" : "Disabled";
            if (SRLootText)
            {
                SRLootText.text = profile.srLootSpawns.ToString();
            }

            TerrainLandscape landscape = MG_ModLoader.GetLandscape(profile.selectedLandscape);
            // When no landscape matches the selected title, the previous title, description and
            // preview stay on screen.
            if (landscape)
            {
                landscapeTitle.text = landscape.title;
                landscapeDescription.text = landscape.description;
                landscapePreview.sprite = landscape.preview;
            }

            // Commits the working profile to the manager, which the network sync and generation
            // read.
            MG_Manager.profile = profile;

            // Resets every theme toggle and the preview. The loop below then turns toggles back on
            // for each loaded theme name, matched against button text, and ToggleTheme makes the
            // first match in loadedThemes order the shown theme.
            for (int i = 0; i < themeButtons.Count; i++)
            {
                if (themeButtons[i])
                    themeButtons[i].SetToggleButton(false);
            }

            themeTitle.text = "";
            themeDescription.text = "";
            themePreview.color = new Color(1f, 1f, 1f, 0f);
            themeMain = null;

            for (int s = 0; s < profile.loadedThemes.Count; s++)
            {
                for (int i = 0; i < themeButtons.Count; i++)
                {
                    if (themeButtons[i] && themeButtons[i].text.text == profile.loadedThemes[s])
                    {
                        ToggleTheme(i, true);
                        themeButtons[i].SetToggleButton(true);
                    }
                }
            }

            // Clients only get the generate button; an H3MP host also broadcasts the profile on
            // every UI refresh. Without H3MP the generate button is left as it is here.
            if (MG_Manager.instance.isClient) // Client
            {
                generateButton.SetActive(true);
            }
            else if (MapGeneratorPlugin.H3MP) // Server
            {
                SendData();
                generateButton.SetActive(true);
            }
        }
        public void AdjustVolume(float volume)
        {
            // volume is a delta, and the result is clamped to 0..1 and shown as a rounded percent,
            // so 0.25 plus 0.1 reads 35%.
            MG_Manager.instance.volumeMaster = Mathf.Clamp01(MG_Manager.instance.volumeMaster + volume);
            volumeText.text = Mathf.RoundToInt(MG_Manager.instance.volumeMaster * 100f).ToString() + "%";
        }
        public void RandomSeed()
        {
            // The integer Range excludes its maximum, so this gives 0 to 99, while AdjustSeed can
            // reach 100.
            MG_Manager.profile.seed = UnityEngine.Random.Range(0, 100);
            UpdateUI();
        }
        public void AdjustSeed(int amount)
        {
            MG_Manager.profile.seed = Mathf.Clamp(MG_Manager.profile.seed + amount, 0, 100);
            UpdateUI();
        }
        public void AdjustMapSize(int amount)
        {
            // The += inside Clamp changes the field first, then the clamped value overwrites it.
            // 1000 plus 64 gives 1064, which is stored as 1024.
            profile.mapSize = Mathf.Clamp(profile.mapSize += amount, 64, 1024);
            UpdateUI();
        }
        public void AdjustTerrainCount(int amount)
        {
            // The same pattern bounds each count to 0..maxProps (2048).
            profile.terrainProps = Mathf.Clamp(profile.terrainProps += amount, 0, maxProps);
            UpdateUI();
        }
        public void AdjustEnviromentalCount(int amount)
        {
            profile.enviromentProps = Mathf.Clamp(profile.enviromentProps += amount, 0, maxProps);
            UpdateUI();
        }

        public void AdjustStructureCount(int amount)
        {
            profile.structureCount = Mathf.Clamp(profile.structureCount += amount, 0, maxProps);
            UpdateUI();
        }
        public void AdjustExteriorCount(int amount)
        {
            profile.exteriorProps = Mathf.Clamp(profile.exteriorProps += amount, 0, maxProps);
            UpdateUI();
        }
        public void AdjustInteriorPropsPercentage(float amount)
        {
            // Density is bounded to 0..1; a step of 0.1 from 0.95 stops at 1.
            profile.interiorPropDensity = Mathf.Clamp01(profile.interiorPropDensity += amount);
            UpdateUI();
        }

        public void AdjustOneOfAKindCount()
        {
            profile.oneOfAKind = !profile.oneOfAKind;
            UpdateUI();
        }

        public void ToggleHub()
        {
            profile.hub = !profile.hub;
            UpdateUI();
        }
        public void ToggleCityGrid()
        {
            profile.structureCityGrid = !profile.structureCityGrid;
            UpdateUI();
        }
        public void ToggleStructureSmooth()
        {
            profile.structureSmooth = !profile.structureSmooth;
            UpdateUI();
        }
        public void AdjustCitySpacingCount(int amount)
        {
            // Spacing is bounded to 0..2048 on its own, not through maxProps.
            profile.structureSpacing = Mathf.Clamp(profile.structureSpacing += amount, 0, 2048);
            UpdateUI();
        }

        public void ToggleExtraction()
        {
            profile.extractionEdge = !profile.extractionEdge;
            UpdateUI();
        }

        public void AdjustSectionsCount(int amount)
        {
            // Wraps within 2..9: stepping down from 2 gives 9, and stepping up from 9 gives 2.
            int sections = profile.sections + amount;
            if (sections < 2)
                sections = 9;
            else if (sections > 9)
                sections = 2;
            profile.sections = sections;
            // Only this label is refreshed, without UpdateUI, so this change plays no sound and
            // sends no network sync. The two supply raid setters below behave the same way.
            sectionsText.text = profile.sections.ToString();
        }
        public void ToggleSupplyRaidStaticSupply()
        {
            profile.staticSRPoint = !profile.staticSRPoint;
            staticSRPointText.text = profile.staticSRPoint ? "Enabled" : "Disabled";
        }
        public void AdjustSupplyRaidLoot(int amount)
        {
            // Loot spawns are bounded to 0..128.
            profile.srLootSpawns = Mathf.Clamp(profile.srLootSpawns + amount, 0, 128);
            SRLootText.text = profile.srLootSpawns.ToString();
        }

        public void RefreshClient()
        {
            // A client asks the host to resend the profile; without H3MP nothing happens.
            if (MapGeneratorPlugin.H3MP)
                RequestData();
        }

        #region static
        /// <summary>
        /// Static toggles for objects that show or hide on clients. They need Awake to have set
        /// instance, and unassigned array slots are skipped.
        /// </summary>
        public static void SetClientEnable(bool set)
        {
            for (int i = 0; i < instance.enableClient.Length; i++)
            {
                if (instance.enableClient[i] != null)
                    instance.enableClient[i].SetActive(set);
            }
        }
        public static void SetClientDisable(bool set)
        {
            for (int i = 0; i < instance.disableClient.Length; i++)
            {
                if (instance.disableClient[i] != null)
                    instance.disableClient[i].SetActive(set);
            }
        }
        #endregion

        /// <summary>
        /// Sends the current manager profile through the networking singleton; UpdateUI calls this
        /// on the host.
        /// </summary>
        public void SendData()
        {
            MapGen_Networking.instance.Sync_Send();
        }
        /// <summary>
        /// Asks the host for its profile; RefreshClient is the path that calls this.
        /// </summary>
        public void RequestData()
        {
            MapGen_Networking.instance.RequestSync_Send();
        }
    }
}
