using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MapGenerator
{
    /// <summary>
    /// Builds the map's ground as a grid of mesh chunks whose heights come from the selected
    /// landscape's noise layers, then paints steep faces through the TerrainCoat.
    /// </summary>
    public class TerrainManager : MonoBehaviour
    {
        public static TerrainManager instance;

        [Header("Terrain")]
        public Material landscapeMaterial;
        /// <summary>
        /// Used when no landscape is selected; made in Awake when none is assigned.
        /// </summary>
        public TerrainLandscape defaultLandscape;
        [HideInInspector] public TerrainLandscape selectedLandscape;
        /// <summary>
        /// Where the noise is sampled from, so each seed gives other ground.
        /// </summary>
        [HideInInspector] public Vector2 startPosition;
        /// <summary>
        /// Faces steeper than this many degrees are painted as slope.
        /// </summary>
        public float maxSlope = 35f;

        [Header("Chunks")]
        public int polyX = 32;
        public int polyZ = 32;
        public float quadSize = 2f;
        /// <summary>
        /// World height of a landscape value of 1, before the landscape's own y scale.
        /// </summary>
        public float heightScale = 20f;
        public List<TerrainChunk> chunks = new List<TerrainChunk>();
        public TerrainCoat coat;

        private void Awake()
        {
            instance = this;
            // The coat reads instance when it is made, so it comes after instance is set.
            coat = new TerrainCoat();

            if (defaultLandscape == null)
            {
                defaultLandscape = ScriptableObject.CreateInstance<TerrainLandscape>();
                defaultLandscape.title = "Default";
                defaultLandscape.noiseCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                defaultLandscape.mountainCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            }
        }

        public int GetPolyX()
        {
            return polyX;
        }

        public int GetPolyZ()
        {
            return polyZ;
        }

        public int GetVertexAtCoordinates(int x, int z)
        {
            return z * (polyX + 1) + x;
        }

        /// <summary>
        /// Replaces the earlier map's chunks with chunks covering -mapSize to +mapSize on x and z,
        /// then paints their slopes one chunk a frame.
        /// </summary>
        public IEnumerator Setup()
        {
            for (int i = 0; i < chunks.Count; i++)
            {
                if (chunks[i].terrain) Destroy(chunks[i].terrain);
            }
            chunks.Clear();

            TerrainLandscape landscape = selectedLandscape != null ? selectedLandscape : defaultLandscape;
            int mapSize = MG_Manager.profile.mapSize;
            int countX = Mathf.CeilToInt(mapSize * 2 / (polyX * quadSize));
            int countZ = Mathf.CeilToInt(mapSize * 2 / (polyZ * quadSize));
            // Centred, so a map size that is not a whole number of chunks overhangs evenly.
            Vector3 corner = new Vector3(-countX * polyX * quadSize / 2f, 0f, -countZ * polyZ * quadSize / 2f);

            for (int z = 0; z < countZ; z++)
            {
                for (int x = 0; x < countX; x++)
                {
                    chunks.Add(CreateChunk(landscape, x, z, corner + new Vector3(x * polyX * quadSize, 0f, z * polyZ * quadSize)));
                }
            }
            Debug.Log("Map Generator: " + chunks.Count + " terrain chunks built from " + landscape.title);
            yield return null;

            for (int i = 0; i < chunks.Count; i++)
            {
                coat.PaintSlope(chunks[i]);
                yield return null;
            }
        }

        private TerrainChunk CreateChunk(TerrainLandscape landscape, int x, int z, Vector3 origin)
        {
            TerrainChunk chunk = new TerrainChunk();
            chunk.x = x;
            chunk.z = z;

            int vertexCount = (polyX + 1) * (polyZ + 1);
            chunk.vertices = new Vector3[vertexCount];
            chunk.uvs = new Vector2[vertexCount];
            chunk.colors = new Color[vertexCount];
            chunk.triangles = new int[polyX * polyZ * 6];

            for (int vz = 0; vz <= polyZ; vz++)
            {
                for (int vx = 0; vx <= polyX; vx++)
                {
                    int vertex = GetVertexAtCoordinates(vx, vz);
                    float localX = vx * quadSize;
                    float localZ = vz * quadSize;
                    chunk.vertices[vertex] = new Vector3(localX, GetHeight(landscape, origin.x + localX, origin.z + localZ), localZ);
                    chunk.uvs[vertex] = new Vector2((float)vx / polyX, (float)vz / polyZ);
                    chunk.colors[vertex] = new Color(0f, 0f, 0f, 0f);
                }
            }

            // Two triangles a quad, wound so their faces point up.
            int t = 0;
            for (int vz = 0; vz < polyZ; vz++)
            {
                for (int vx = 0; vx < polyX; vx++)
                {
                    int vertex = GetVertexAtCoordinates(vx, vz);
                    int above = GetVertexAtCoordinates(vx, vz + 1);
                    chunk.triangles[t++] = vertex;
                    chunk.triangles[t++] = above;
                    chunk.triangles[t++] = vertex + 1;
                    chunk.triangles[t++] = vertex + 1;
                    chunk.triangles[t++] = above;
                    chunk.triangles[t++] = above + 1;
                }
            }

            chunk.mesh = new Mesh();
            chunk.mesh.name = "Terrain " + x + "," + z;
            chunk.mesh.vertices = chunk.vertices;
            chunk.mesh.triangles = chunk.triangles;
            chunk.mesh.uv = chunk.uvs;
            chunk.mesh.colors = chunk.colors;
            chunk.mesh.RecalculateNormals();

            // Props only accept environment casts that hit a collider named "Terrain".
            chunk.terrain = new GameObject("Terrain");
            chunk.terrain.layer = LayerMask.NameToLayer("Environment");
            chunk.terrain.transform.parent = MG_Manager.instance.parentTerrain;
            chunk.terrain.transform.position = origin;
            chunk.terrain.AddComponent<MeshFilter>().mesh = chunk.mesh;
            chunk.terrain.AddComponent<MeshRenderer>().sharedMaterial = landscapeMaterial;
            chunk.terrain.AddComponent<MeshCollider>().sharedMesh = chunk.mesh;
            return chunk;
        }

        /// <summary>
        /// The landscape's layers at a world point: base noise through its curve, then mountains and
        /// detail when switched on. Kept under the manager's raycast height, so casts from there
        /// always reach the ground.
        /// </summary>
        private float GetHeight(TerrainLandscape landscape, float worldX, float worldZ)
        {
            float sampleX = startPosition.x + worldX * landscape.scaleMultiplier.x;
            float sampleZ = startPosition.y + worldZ * landscape.scaleMultiplier.z;

            float height = landscape.noiseCurve.Evaluate(Mathf.PerlinNoise(sampleX * landscape.noiseScale, sampleZ * landscape.noiseScale)) * landscape.noiseStrength;
            if (landscape.mountains)
                height += landscape.mountainCurve.Evaluate(Mathf.PerlinNoise(sampleX * landscape.mountainScale, sampleZ * landscape.mountainScale)) * landscape.mountainStrength;
            if (landscape.detailNoise)
                height += Mathf.PerlinNoise(sampleX * landscape.noiseDetailScale, sampleZ * landscape.noiseDetailScale) * landscape.noiseDetailStrength;

            return Mathf.Clamp(height * landscape.scaleMultiplier.y * heightScale, 0f, MG_Manager.instance.raycastHeight - 1f);
        }

        public IEnumerator UpdateChunkMeshColors(TerrainChunk chunk)
        {
            chunk.mesh.colors = chunk.colors;
            yield return null;
        }
    }
}
