/*
 * Tests the terrain built from a landscape: its extent and colliders, how the noise, mountain and
 * detail layers add up, where chunks meet, and the slope and damage colours written into chunk
 * meshes. Most tests set a landscape directly on the TerrainManager and run its Setup coroutine
 * for some frames. The generate test goes through the full menu generate instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MapGenerator.Tests
{
    public class TerrainTests : SceneTest
    {
        private TerrainManager tm;

        private void Load()
        {
            LoadScene();
            tm = scene.terrainManager;
            // With mapSize 64 the ground is four chunks spanning -64 to 64 on x and z.
            MG_Manager.profile.mapSize = 64;
        }

        /// <summary>
        /// The mountain and detail layers are off, so heights come from the base noise curve alone;
        /// with low equal to high, every height is that value times heightScale.
        /// </summary>
        private static TerrainLandscape Land(float low, float high, float scale)
        {
            TerrainLandscape l = ScriptableObject.CreateInstance<TerrainLandscape>();
            l.noiseCurve = AnimationCurve.Linear(0f, low, 1f, high);
            l.mountainCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            l.noiseScale = scale;
            l.mountains = l.detailNoise = false;
            return l;
        }

        private float[] Heights()
        {
            // Local vertex heights of all chunks, in chunk order, so two builds can be compared
            // element by element.
            return tm.chunks.SelectMany(c => c.vertices.Select(v => v.y)).ToArray();
        }

        private float[] Build(TerrainLandscape l)
        {
            tm.selectedLandscape = l;
            tm.StartCoroutine(tm.Setup());
            // Runs one frame per chunk plus three spare frames for the coroutine to finish.
            EngineLoop.Run(tm.chunks.Count + 3, Frame);
            return Heights();
        }

        private Vector3 World(TerrainChunk c, int x, int z)
        {
            // Gives the world position of grid vertex (x, z) in a chunk, so seams between chunks
            // can be compared.
            return c.terrain.transform.position + c.vertices[tm.GetVertexAtCoordinates(x, z)];
        }

        [Fact]
        public void GenerateBuildsTheGroundFromTheSelectedLandscape()
        {
            Load();
            MG_Manager m = scene.manager;
            MG_Manager.profile.seed = 42;
            tm.defaultLandscape.noiseCurve = AnimationCurve.Linear(0f, .5f, 1f, .5f);
            tm.defaultLandscape.mountains = tm.defaultLandscape.detailNoise = false;
            Generate();
            // A flat 0.5 curve must give 0.5 times heightScale everywhere, to 3 decimals.
            Assert.All(Heights(), h => Assert.Equal(.5f * tm.heightScale, h, 3));
            List<TerrainChunk> old = tm.chunks.ToList();

            MG_Manager.profile.selectedLandscape = "Rolling Hills";
            Generate();
            // Regenerating destroys the previous chunks' terrain objects.
            Assert.All(old, c => Assert.True(c.terrain == null));
            Assert.Same(MG_ModLoader.GetLandscape("Rolling Hills"), tm.selectedLandscape);
            Assert.Equal(4, tm.chunks.Count);
            Assert.All(tm.chunks, c => Assert.Equal("Terrain", c.terrain.name));
            Vector3[] all = tm.chunks.SelectMany(c => c.vertices.Select(v => c.terrain.transform.position + v)).ToArray();
            Assert.Equal(new[] { -64f, 64f, -64f, 64f }, new[] { all.Min(v => v.x), all.Max(v => v.x), all.Min(v => v.z), all.Max(v => v.z) });
            float[] first = Heights();
            Assert.True(first.Max() - first.Min() > 1f);

            // Structures are hidden so each ray can only hit the ground.
            m.parentStructures.gameObject.SetActive(false);
            // Ten positions from -63 to 63 in steps of 14 on each axis give 100 rays, all of which
            // must hit the terrain.
            for (int x = -63; x <= 63; x += 14)
            {
                for (int z = -63; z <= 63; z += 14)
                {
                    RaycastHit hit;
                    Assert.True(Physics.Raycast(new Ray { origin = new Vector3(x, m.raycastHeight, z), direction = Vector3.down }, out hit, m.raycastHeight, m.enviromentMask));
                    Assert.Equal("Terrain", hit.collider.gameObject.name);
                }
            }

            MG_Manager.profile.seed = 7;
            Generate();
            Assert.NotEqual(first, Heights());
        }

        [Fact]
        public void HeightsFollowTheLandscapeLayersAndChunksMeet()
        {
            Load();
            tm.startPosition = new Vector2(300f, 300f);
            Assert.All(Build(Land(.5f, .5f, .05f)), h => Assert.Equal(.5f * tm.heightScale, h, 3));

            TerrainLandscape l = Land(0f, 1f, .05f);
            float[] one = Build(l);
            l.noiseStrength = 2f;
            float[] two = Build(l);
            // Doubling noiseStrength must double the height range, to 2 decimals.
            Assert.Equal(2f * (one.Max() - one.Min()), two.Max() - two.Min(), 2);

            l.mountainStrength = 5f;
            l.noiseDetailStrength = .5f;
            // These strengths change nothing while their layers are switched off.
            Assert.Equal(two, Build(l));
            l.mountains = true;
            float[] mountains = Build(l);
            l.detailNoise = true;
            float[] detail = Build(l);
            // Each added layer may only raise heights, and it must raise some vertex by more than
            // 1.
            foreach (float[][] pair in new[] { new[] { two, mountains }, new[] { mountains, detail } })
            {
                float[] added = pair[1].Zip(pair[0], (a, b) => a - b).ToArray();
                Assert.True(added.Min() >= 0f && added.Max() > 1f);
            }

            int n = tm.GetPolyX();
            TerrainChunk c00 = tm.chunks.Single(c => c.x == 0 && c.z == 0);
            TerrainChunk c10 = tm.chunks.Single(c => c.x == 1 && c.z == 0);
            TerrainChunk c01 = tm.chunks.Single(c => c.x == 0 && c.z == 1);
            // Index n is a chunk's last vertex column and row, so it must sit where the
            // neighbour's index 0 is.
            for (int i = 0; i <= n; i++)
            {
                Assert.Equal(World(c00, n, i), World(c10, 0, i));
                Assert.Equal(World(c00, i, n), World(c01, i, 0));
            }

            l.noiseStrength = 50f;
            // Even at strength 50 the ground stays below raycastHeight, so downward rays still
            // start above it.
            Assert.True(Build(l).Max() < scene.manager.raycastHeight);
        }

        [Fact]
        public void SlopePaintMarksSteepFacesBlueInTheMesh()
        {
            Load();
            Build(Land(0f, 1f, .1f));
            int steep = 0, flat = 0;
            foreach (TerrainChunk c in tm.chunks)
            {
                Vector3[] normals = c.mesh.normals;
                Color[] mesh = c.mesh.colors;
                for (int v = 0; v < normals.Length; v++)
                {
                    // A vertex counts as steep when its normal leans more than maxSlope from up;
                    // the blue channel must be 1 then and 0 otherwise, both in the chunk's array
                    // and in the mesh.
                    bool s = Vector3.Angle(normals[v], Vector3.up) > tm.maxSlope;
                    Assert.Equal(s ? 1f : 0f, c.colors[v].b);
                    Assert.Equal(c.colors[v].b, mesh[v].b);
                    if (s) steep++; else flat++;
                }
            }
            Assert.True(steep > 0 && flat > 0);
        }

        /// <summary>
        /// Takes triples of (z, first x, last x) and returns the vertex indices of those rows; for
        /// example (9,10,10, 10,9,11, 11,10,10) is the plus shape of radius 1 around (10,10).
        /// </summary>
        private SortedSet<int> Rows(params int[] zFromTo)
        {
            SortedSet<int> s = new SortedSet<int>();
            for (int i = 0; i < zFromTo.Length; i += 3)
                for (int x = zFromTo[i + 1]; x <= zFromTo[i + 2]; x++) s.Add(tm.GetVertexAtCoordinates(x, zFromTo[i]));
            return s;
        }

        private static SortedSet<int> Marked(TerrainChunk c)
        {
            // Vertices whose alpha is above zero count as damaged.
            return new SortedSet<int>(Enumerable.Range(0, c.colors.Length).Where(v => c.colors[v].a > 0f));
        }

        [Fact]
        public void DamagePaintMarksVerticesAndCirclesOnTheChunkOnly()
        {
            Load();
            Build(Land(.5f, .5f, .05f));
            TerrainChunk a = tm.chunks[0], b = tm.chunks[1], c = tm.chunks[2];
            tm.coat.PaintDamage(a, 20, 21);
            Assert.Equal(1f, a.colors[tm.GetVertexAtCoordinates(20, 21)].a);
            tm.coat.PaintRadiusDamage(a, 5, 5, 2);
            // Radius 2 at (5,5) marks rows 3 to 7 with x spans 4-6, 3-7, 3-7, 3-7 and 4-6, plus
            // the single vertex painted before.
            Assert.Equal(Rows(3, 4, 6, 4, 3, 7, 5, 3, 7, 6, 3, 7, 7, 4, 6, 21, 20, 20), Marked(a));
            tm.coat.PaintRadiusDamage(b, 10, 10, 1);
            Assert.Equal(Rows(9, 10, 10, 10, 9, 11, 11, 10, 10), Marked(b));
            tm.coat.PaintRadiusDamage(c, 0, 0, 2);
            // At the chunk's corner the circle is cut off: only x 0-2, 0-2 and 0-1 on rows 0 to 2,
            // with nothing outside the chunk.
            Assert.Equal(Rows(0, 0, 2, 1, 0, 2, 2, 0, 1), Marked(c));
            // The damage alpha must also be copied into each mesh's colours.
            foreach (TerrainChunk k in new[] { a, b, c })
                Assert.Equal(k.colors.Select(x => x.a), k.mesh.colors.Select(x => x.a));
        }
    }
}
