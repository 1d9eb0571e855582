/*
 * Finds every .mapgen asset bundle under the BepInEx plugin folder and loads each one with its
 * MG_Package asset into the static mods list. It then reads the saved .mappro profiles and asks
 * the menu to list them. Loading runs as a coroutine started in Start, and modsLoaded turns true
 * only after that work ends. LoadThemes later merges the packages named by theme into MG_Manager
 * and sets the terrain textures. SaveProfile and LoadProfiles move GenerationProfile objects to
 * and from JSON files, and the bundles are released by the unload methods or when this component
 * is destroyed.
 */
using System;
using BepInEx;
using UnityEngine;
using System.IO;
using System.Collections;
using System.Linq;
using FistVR;
using System.Collections.Generic;

namespace MapGenerator
{
    public class MG_ModLoader : MonoBehaviour
    {
        /// <summary>
        /// One entry per loaded bundle. An entry in mods always has a bundle, because entries are
        /// added only after the bundle loads, but package stays null when the bundle holds no
        /// MG_Package asset named Package.
        /// </summary>
        [System.Serializable]
        public class ModData
        {
            public string                 name;
            public string                 directory;
            public AssetBundle            bundle;
            public MG_Package             package;
            public bool                   hasLandscapes = false;
            public bool                   hasTheme      = false;
        }
        
        // Public Properties
        public static MG_ModLoader instance;
        /// <summary>
        /// Becomes true one frame after the menu has been given the profiles, at the very end of
        /// LoadModPackages.
        /// </summary>
        public static bool modsLoaded = false;
        /// <summary>
        /// Static, so loaded bundles outlive any single loader; LoadModPackages compares each
        /// entry's directory with the scanned paths to skip files it has already loaded.
        /// </summary>
        public static List<ModData> mods = new List<ModData>();
        
        /// <summary>
        /// Holds the full paths of the .mapgen files found by the last scan, not folder paths, and
        /// is replaced as a whole on each scan.
        /// </summary>
        public List<string> modDirectories = new List<string>();

        public static List<GenerationProfile> profiles = new List<GenerationProfile>();
        
        // Unity Methods
        private void Awake()
        {
            // Each Awake overwrites this static reference, so with two loaders it points at the
            // one awakened last.
            instance = this;
        }

        private void Start()
        {
            // Run as a coroutine so each bundle and package load can be awaited across frames
            // without blocking the game.
            StartCoroutine(LoadModPackages());
        }

        // Mod Handling
        public IEnumerator LoadModPackages()
        {
            Debug.Log("Map Generator: Loading Mod Packages");
            
            // Searches all subfolders, so a .mapgen file inside any plugin's folder is found.
            modDirectories = Directory.GetFiles(Paths.PluginPath, "*.mapgen", SearchOption.AllDirectories).ToList();
            
            for (var i = 0; i < modDirectories.Count; i++)
            {
                bool continueOut = false;
                for (var z = 0; z < mods.Count; z++)
                {
                    if (mods[z].directory == modDirectories[i])
                    {
                        continueOut = true;
                        break;
                    }
                }

                // A path already present in mods was handled by an earlier run and is not loaded
                // twice.
                if (continueOut)
                    continue;
                
                Debug.Log("Map Generator: Loading - " + modDirectories[i]);

                ModData newMod = new ModData();
                newMod.directory = modDirectories[i];
                // The name keeps the extension, so "forest.mapgen" stays "forest.mapgen".
                newMod.name = Path.GetFileName(modDirectories[i]);

                // Bundle
                AssetBundleCreateRequest asyncBundleRequest = AssetBundle.LoadFromFileAsync(newMod.directory);
                yield return asyncBundleRequest;

                var localAssetBundle = asyncBundleRequest.assetBundle;

                // A failed bundle is only logged and never added to mods, so the next scan tries
                // that file again.
                if (localAssetBundle == null)
                {
                    Debug.LogError("Failed to load AssetBundle - " + modDirectories[i]);
                    continue;
                }

                newMod.bundle = localAssetBundle;

                // The entry is added before its package is known, so it can stay in mods with a
                // null package; GetLandscape and LoadThemes skip such entries.
                mods.Add(newMod);
                
                // Package
                var assetRequest = localAssetBundle.LoadAssetWithSubAssetsAsync<MG_Package>("Package");
                yield return assetRequest;

                if (assetRequest == null || assetRequest.asset as MG_Package == null)
                {
                    Debug.LogError("Map Generator - Missing Package " + modDirectories[i]);
                    continue;
                }
                
                newMod.package = assetRequest.asset as MG_Package;
                
                // InitilizeMod Components
                if (newMod.package.themeName != "")
                {
                    newMod.hasTheme = true;
                }
                
                if (newMod.package.landscapes.Length != 0)
                {
                    newMod.hasLandscapes = true;
                }
            }
            // Profiles are read only after every bundle has been handled, and the menu is
            // refreshed straight away, so MG_Menu.instance must already exist here.
            LoadProfiles();
            MG_Menu.instance.PopulateProfiles();
            yield return null;
            
            modsLoaded = true;
        }

        /// <summary>
        /// Writes MG_Manager.profile as indented JSON to &lt;name&gt;.mappro in a profiles folder
        /// under the plugin path, replacing any file of that name, and returns whether the write
        /// succeeded. It returns false without writing when there is no profile or when the cleaned
        /// name is the default "Profile".
        /// </summary>
        public static bool SaveProfile(string saveName)
        {
            if (MG_Manager.profile == null)
                return false;

            // The cleaned name is stored on the profile before the check below, so it stays there
            // even when false is returned; "my:map" becomes "mymap" on Windows, where ':' is not
            // allowed in file names.
            MG_Manager.profile.name = CleanFileName(saveName);
            
            // "Profile" is the default name in GenerationProfile, so a profile still carrying it,
            // or a typed name that cleans down to it, is not saved.
            if (MG_Manager.profile.name == "Profile")
                return false;
            
            bool success = false;

            string pluginFolderPath = Paths.PluginPath + "\\Taldatia-Packers_MapGenerator-Profiles\\";
            string filePath         = pluginFolderPath + MG_Manager.profile.name + ".mappro";

            try
            {
                if (!Directory.Exists(pluginFolderPath))
                {
                    Directory.CreateDirectory(pluginFolderPath);
                }
            }
            catch (Exception e)
            {
                // Failures play a Tink UI sound at the player body's position, which needs
                // GM.CurrentPlayerBody to exist.
                SM.PlayGlobalUISound(SM.GlobalUISound.Tink, GM.CurrentPlayerBody.transform.position);
                Debug.Log("Map Generator: Failed Saving Profile - " + e.Message);

                return false;
            }

            try
            {
                if (!File.Exists(filePath))
                {
                    FileStream fs = File.Create(filePath);
                    fs.Close();
                }

                Debug.Log("Map Generator: Writing to " + filePath);
                // The false argument means overwrite: any earlier content of the file is replaced,
                // not appended to.
                using (StreamWriter writer = new StreamWriter(filePath, false))
                {
                    // Write to the text
                    string json = JsonUtility.ToJson(MG_Manager.profile, true);
                    writer.Write(json);

                    // Done
                    writer.Close();
                }

                success = true;

            }
            catch (Exception e)
            {
                SM.PlayGlobalUISound(SM.GlobalUISound.Tink, GM.CurrentPlayerBody.transform.position);
                Debug.LogError("Map Generator: Failed Saving Profile - " + e.Message);
                success = false;
            }

            return success;
        }
        
        /// <summary>
        /// Strips every occurrence of each invalid file name character in turn; a name made only of
        /// such characters comes back empty.
        /// </summary>
        private static string CleanFileName(string fileName)
        {
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
        }

        /// <summary>
        /// Rebuilds the static profiles list from every *.mappro file found anywhere under the
        /// plugin folder. Returns null, leaving the list empty, if no files exist. A file that fails
        /// to read is skipped.
        /// </summary>
        public static List<GenerationProfile> LoadProfiles()
        {
            profiles.Clear();
            
            // Searching every subfolder picks up files written by SaveProfile as well as .mappro
            // files shipped inside other plugin folders.
            var modDirectories = Directory.GetFiles(Paths.PluginPath, "*.mappro", SearchOption.AllDirectories).ToList();

            if (modDirectories.Count == 0)
            {
                Debug.LogError("Map Generator: No profiles were found!");
                return null;
            }
            
            for (var i = 0; i < modDirectories.Count; i++)
            {
                try
                {
                    // Read the text
                    using (StreamReader reader = new StreamReader(modDirectories[i]))
                    {
                        string       line   = reader.ReadToEnd();
                        GenerationProfile profile = JsonUtility.FromJson<GenerationProfile>(line);
                        
                        profiles.Add(profile);
                        Debug.Log("Map Generator: Loaded External Profile - " + profile.name);
                    }
                }
                catch (Exception e)
                {
                    SM.PlayGlobalUISound(SM.GlobalUISound.Tink, GM.CurrentPlayerBody.transform.position);
                    Debug.Log(e.Message);
                    // An unreadable or malformed file is skipped, and the scan goes on.
                    continue;
                }
            }
            

            // The returned list is the static profiles field itself, so callers share it with the
            // next LoadProfiles call, which clears it.
            return profiles;
        }

        // Theme Loader
        public IEnumerator LoadThemes(string[] loadThemes)
        {
            // Index into loadThemes of the theme that may set the terrain textures; it starts at
            // the first theme and moves on whenever that theme has no primary texture.
            int mainTexture = 0;
            
            for (var x = 0; x < loadThemes.Length; x++)
            {
                // For each requested name only the first mod with that theme name is used, because
                // the loop breaks after a match.
                for (var i = 0; i < mods.Count; i++)
                {
                    if (mods[i] == null || mods[i].package == null || loadThemes[x] == "")
                        continue;
                    
                    if (mods[i].package.themeName == loadThemes[x])
                    {
                        // Every matched theme appends to the same MG_Manager lists, in the order
                        // the names appear in loadThemes.
                        MG_Manager.instance.hubs.AddRange(mods[i].package.hubs);
                        MG_Manager.instance.interiorProps.AddRange(mods[i].package.interiorProps);
                        MG_Manager.instance.exteriorProps.AddRange(mods[i].package.exteriorProps);
                        MG_Manager.instance.enviromental.AddRange(mods[i].package.enviromental);
                        MG_Manager.instance.terrain.AddRange(mods[i].package.terrain);
                        MG_Manager.instance.structures.AddRange(mods[i].package.structures);
                        MG_Manager.instance.oneOfAKind.AddRange(mods[i].package.oneOfAKind);

                        // The first matched theme that has a skybox supplies a copy of it; later
                        // themes cannot replace it while one is set.
                        if (MG_Manager.instance.skybox == null && mods[i].package.skybox != null)
                            MG_Manager.instance.skybox = Instantiate(mods[i].package.skybox);

                        // Likewise the first theme with background audio sets the clip, starts it
                        // looping at volume 0 and stores its indoor and outdoor volumes on
                        // MG_Manager.
                        if (MG_Manager.instance.backgroundSource.clip == null && mods[i].package.backgroundAudio != null)
                        {
                            MG_Manager.instance.volumeInside      = mods[i].package.audioIndoorVolume;
                            MG_Manager.instance.volumeOutside     = mods[i].package.audioOutdoorVolume;
                            
                            MG_Manager.instance.backgroundSource.loop   = true;
                            MG_Manager.instance.backgroundSource.volume = 0f;
                            MG_Manager.instance.backgroundSource.clip   = mods[i].package.backgroundAudio;
                            MG_Manager.instance.backgroundSource.Play();
                        }

                        // With loadThemes {A, B}, where A has no primaryTexture: at x = 0, A sets
                        // atlasMatDef unless it is _Air and moves mainTexture to 1; at x = 1, B
                        // matches and its textures go onto the landscape material.
                        if (mainTexture == x)
                        {
                            if (mods[i].package.AtlasMatDef != MG_Package.MatDefEnum._Air)
                                MG_Manager.instance.atlasMatDef = mods[i].package.AtlasMatDef;
                                
                            if (mods[i].package.primaryTexture != null)
                            {
                                TerrainManager.instance.landscapeMaterial.SetTexture(
                                    "_Splat0",
                                    mods[i].package.primaryTexture);
                                
                                TerrainManager.instance.landscapeMaterial.SetTextureScale(
                                    "_Splat0",
                                    Vector2.one * mods[i].package.primaryScale);
                                    
                                    
                                if (mods[i].package.primaryNormal != null)
                                    TerrainManager.instance.landscapeMaterial.SetTexture(
                                        "_Normal0",
                                        mods[i].package.primaryNormal);
                                        
                                        
                                // The secondary and tertiary slots fall back to the primary
                                // texture but still use their own scale; a missing normal map
                                // leaves that slot's normal unchanged.
                                if (mods[i].package.secondaryTexture != null)
                                    TerrainManager.instance.landscapeMaterial.SetTexture(
                                        "_Splat1",
                                        mods[i].package.secondaryTexture);
                                else
                                    TerrainManager.instance.landscapeMaterial.SetTexture(
                                        "_Splat1",
                                        mods[i].package.primaryTexture);
                                        
                                TerrainManager.instance.landscapeMaterial.SetTextureScale(
                                    "_Splat1",
                                    Vector2.one * mods[i].package.secondaryScale);
                                    
                                    
                                if (mods[i].package.secondaryNormal != null)
                                    TerrainManager.instance.landscapeMaterial.SetTexture(
                                        "_Normal1",
                                        mods[i].package.secondaryNormal);
                               
                                
                                if (mods[i].package.tertiaryTexture != null)
                                    TerrainManager.instance.landscapeMaterial.SetTexture(
                                        "_Splat2",
                                        mods[i].package.tertiaryTexture);
                                else
                                    TerrainManager.instance.landscapeMaterial.SetTexture(
                                        "_Splat2",
                                        mods[i].package.primaryTexture);
                                        
                                TerrainManager.instance.landscapeMaterial.SetTextureScale(
                                    "_Splat2",
                                    Vector2.one * mods[i].package.tertiaryScale);
                                    
                                    
                                if (mods[i].package.tertiaryNormal != null)
                                    TerrainManager.instance.landscapeMaterial.SetTexture(
                                        "_Normal2",
                                        mods[i].package.tertiaryNormal);
                            }
                            else
                            {
                                mainTexture++;
                            }
                        }

                        // The theme that supplies the terrain textures also textures its own
                        // terrain materials.
                        if (mainTexture == x && mods[i].package.primaryTexture != null && mods[i].package.terrainMaterials != null)
                        {
                            for (var z = 0; z < mods[i].package.terrainMaterials.Length; z++)
                            {
                                mods[i].package.terrainMaterials[z].SetTexture(
                                    "_MainTex",
                                    mods[i].package.primaryTexture);
                                
                                mods[i].package.terrainMaterials[z].SetTextureScale(
                                    "_MainTex",
                                    Vector2.one * mods[i].package.primaryScale);


                                if (mods[i].package.primaryNormal != null)
                                    mods[i].package.terrainMaterials[z].SetTexture(
                                        "_BumpMap",
                                        mods[i].package.primaryNormal);
                            }
                        }
                        
                        // Waits one frame per matched theme before moving on to the next requested
                        // name.
                        yield return null;
                        break;
                    }
                }
            }
            
            yield return null;
        }

        /// <summary>
        /// Returns the first landscape whose title matches across all mods, or null if none does.
        /// Mods without a package are skipped.
        /// </summary>
        public static TerrainLandscape GetLandscape(string title)
        {
            for (var i = 0; i < mods.Count; i++)
            {
                if (mods[i].package == null)
                    continue;
                for (var z = 0; z < mods[i].package.landscapes.Length; z++)
                {
                    if (mods[i].package.landscapes[z].title == title)
                        return mods[i].package.landscapes[z];
                }
            }

            return null;
        }
      
        /// <summary>
        /// Unload(false) frees each bundle's own data, while objects already loaded from it stay
        /// usable; the entries remain in mods.
        /// </summary>
        public void SoftUnloadAllMods()
        {
            for (var i = 0; i < mods.Count; i++)
            {
                mods[i].bundle.Unload(false);
            }
        }

        /// <summary>
        /// Passing true also destroys every object loaded from the bundles; false does the same as
        /// SoftUnloadAllMods.
        /// </summary>
        public void UnloadMods(bool unloadAllLoadedObjects)
        {
            for (var i = 0; i < mods.Count; i++)
            {
                mods[i].bundle.Unload(unloadAllLoadedObjects);
            }
        }

        // Unload
        private void OnDestroy()
        {
            for (var i = 0; i < mods.Count; i++)
            {
                // Destroys everything loaded from each bundle, then empties the static list so
                // that a later loader instance scans and loads every file again.
                mods[i].bundle.Unload(true);
            }
            
            mods.Clear();
        }
    }
}
