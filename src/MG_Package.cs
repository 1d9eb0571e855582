/*
 * Holds one theme's content for the generator: its name, description and preview, its landscapes,
 * prefab lists per placement kind, skybox and audio, and terrain textures. Every list and array
 * starts empty rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapGenerator
{
    /// <summary>
    /// A theme package, loaded from a *.mapgen bundle by the asset name "Package".
    /// </summary>
    [CreateAssetMenu(fileName = "Package", menuName = "Map Generator/New Package", order = 0)]
    public class MG_Package : ScriptableObject
    {
        /// <summary>
        /// Terrain material definitions; _Air means "no override".
        /// </summary>
        public enum MatDefEnum
        {
            _Air,
            Ground_Dirt,
        }

        [Header("Theme")]
        public string themeName = "";
        public string themeDescription = "";
        public Sprite themePreview;
        /// <summary>
        /// An empty array by default, so a package with no landscapes yields zero entries rather
        /// than null.
        /// </summary>
        public TerrainLandscape[] landscapes = new TerrainLandscape[0];

        [Header("Prefabs")]
        public List<GameObject> hubs = new List<GameObject>();
        public List<GameObject> interiorProps = new List<GameObject>();
        public List<GameObject> exteriorProps = new List<GameObject>();
        public List<GameObject> enviromental = new List<GameObject>();
        public List<GameObject> terrain = new List<GameObject>();
        public List<GameObject> structures = new List<GameObject>();
        public List<GameObject> oneOfAKind = new List<GameObject>();

        [Header("Atmosphere")]
        public GameObject skybox;
        public AudioClip backgroundAudio;
        /// <summary>
        /// Defaults when a package leaves them unset: half volume indoors, full volume outdoors.
        /// </summary>
        public float audioIndoorVolume = 0.5f;
        public float audioOutdoorVolume = 1f;

        [Header("Terrain Textures")]
        public MatDefEnum AtlasMatDef = MatDefEnum._Air;
        public Texture2D primaryTexture;
        public Texture2D primaryNormal;
        /// <summary>
        /// Each texture scale defaults to 1.
        /// </summary>
        public float primaryScale = 1f;
        public Texture2D secondaryTexture;
        public Texture2D secondaryNormal;
        public float secondaryScale = 1f;
        public Texture2D tertiaryTexture;
        public Texture2D tertiaryNormal;
        public float tertiaryScale = 1f;
        public Material[] terrainMaterials = new Material[0];
    }
}
