/*
 * Serializable per-chunk record: its grid position, landscape settings, scene object, mesh and
 * splat texture, plus per-vertex arrays hidden from the inspector.
 */
using System;
using UnityEngine;

namespace MapGenerator
{
    [Serializable]
	public class TerrainChunk
    {
        public int x = 0;
        public int z = 0;
        public Vector3Int position;
		public TerrainLandscape landscape;
		public GameObject terrain;
        public Mesh mesh;

        public Texture2D splat;

        [HideInInspector]
        public Vector3[] vertices;
		[HideInInspector]
        public int[] triangles;
		[HideInInspector]
        public Vector2[] uvs;
		/// <summary>
		/// Colors double as paint masks: blue marks steep vertices and alpha marks damage.
		/// </summary>
		[HideInInspector]
        public Color[] colors;
        [HideInInspector]
        public Vector3[] normals;
        [HideInInspector]
        public Vector3 flexVector;
        [HideInInspector]
        public bool[] concrete;
    }
}
