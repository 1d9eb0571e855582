/*
 * Holds every setting for one map generation run as public fields, which is what Unity's
 * JsonUtility writes to and reads from .mappro files in SaveProfile and LoadProfiles. The Header
 * and Range attributes only group and bound the fields in the Unity Inspector. The name field
 * doubles as the saved file name, and SaveProfile refuses to save a profile still named "Profile".
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapGenerator
{
    /// <summary>
    /// Marks the class for Unity's serializer, which JsonUtility uses to turn these public fields
    /// into JSON and back.
    /// </summary>
    [System.Serializable]
    public class GenerationProfile
    {
        // Profile Properties
        public string name           = "Profile";
        
        
        // General Properties
        public int          seed   = 1;
        
        [Header("Settings")]
        public int          mapSize                       = 128;
        public float        allScale                      = 1;
        public int          generationSystem              = 0;

        [Header("Themes")]
        public List<string> loadedThemes = new List<string>();
        public string       selectedLandscape             = "";
        
        [Header("Terrain")]
        public int          terrainProps                  = 0;
        public float        enviromentScaleMin            = 1;
        public float        enviromentScaleMax            = 1;
        
        [Header("Enviroment")]
        public int          enviromentProps               = 64;
        
        /// <summary>
        /// Range only bounds the Inspector slider; a value read from a .mappro file through
        /// JsonUtility is not clamped to 0..1.
        /// </summary>
        [Header("Interior Props")]
        [Range(0f, 1f)]
        public float            interiorPropDensity           = 0.2f;

        [Header("Exterior Props")]
        public int              exteriorProps                 = 16;
        
        [Header("Structures")]
        public int              structureCount                = 8;
        public bool             hub                           = false;
        public bool             oneOfAKind                    = true;
        public bool             structureCityGrid             = false;
        public int              structureSpacing              = 16;
        public bool             structureSmooth               = false;
        
        [Header("Gamemodes")]
        // Gamemodes
        public int              sections = 5;
        public bool             extractionEdge                = true;
        
        // Supply Raid
        [Header("Supply Raid")]
        public bool             staticSRPoint                 = false;
        public int              srLootSpawns                  = 0;
    }
}
