/*
 * Fills a generated map in fixed stages. Each stage casts rays straight down from random map
 * positions and spawns prefabs from the manager's lists at the hit points. GenerateProps is a
 * coroutine that runs the stages in order, reseeding Unity's random generator before each one and
 * yielding a frame between them. Every spawned object is added to the manager's generatedObjects
 * list. Structures also go into generatedStructures, which the interior prop stage reads, so
 * structures must be generated first.
 */
using H3MP.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MapGenerator
{
    /// <summary>
    /// Handles generation of props, including structures and terrain
    /// </summary>
    public class Generation_Generic : Generation_Core
    {
        /// <summary>
        /// Set in Start from the manager singleton. Every generation method reads its prefab lists,
        /// parents, ray settings and output lists through it, so GenerateProps must not run before
        /// Start.
        /// </summary>
        private MG_Manager mg;

        void Start()
        {
            mg = MG_Manager.instance;
        }

        public override IEnumerator GenerateProps()
        {           
            // Each stage is seeded with the profile seed plus its own offset. This keeps a stage's
            // draws reproducible for a given seed, however many numbers earlier stages used; for
            // example, more terrain props do not move the structures.
            UnityEngine.Random.InitState(MG_Manager.profile.seed);
            GenerateTerrainObjects();
            yield return null;

            // Without a hub, this seed+1 stream also serves the one-of-a-kind step. With a hub,
            // that step is reseeded with seed+2 instead.
            UnityEngine.Random.InitState(MG_Manager.profile.seed + 1);
            if (MG_Manager.profile.hub)
            {
                SetupHub();
                yield return null;

                UnityEngine.Random.InitState(MG_Manager.profile.seed + 2);
            }

            // Generate things that can only exist once
            if (MG_Manager.profile.oneOfAKind) GenerateOneOfAKind();
            yield return null;

            UnityEngine.Random.InitState(MG_Manager.profile.seed + 3);
            GenerateStructures();
            yield return null;

            UnityEngine.Random.InitState(MG_Manager.profile.seed + 4);
            GenerateInteriorProps();
            yield return null;

            UnityEngine.Random.InitState(MG_Manager.profile.seed + 5);
            GenerateEnviroment();
            yield return null;

            UnityEngine.Random.InitState(MG_Manager.profile.seed + 6);
            // Runs after structures, so the MG_Structure check in GenerateExteriorProps can reject
            // hits on structures placed earlier.
            GenerateExteriorProps();
            yield return null;

            UnityEngine.Random.InitState(MG_Manager.profile.seed + 7);
            // Scaling is applied last, to everything listed in generatedObjects except interior
            // props, which already take the scale of the structure they sit in.
            if (MG_Manager.profile.allScale != 1)
            {
                // GetComponentInParent searches the parent and its ancestors. An object is skipped
                // only when some ancestor holds an MG_Structure. Environment props get this on top
                // of their own random scale: 1.5 times an allScale of 2 gives 3.
                foreach (GameObject genObject in mg.generatedObjects) { if (!genObject.transform.parent || !genObject.transform.parent.GetComponentInParent<MG_Structure>()) genObject.transform.localScale *= MG_Manager.profile.allScale; }
            }
        }

        /// <summary>
        /// Drops the hub onto the first environment surface below the map origin. The ray starts at
        /// raycastHeight and reaches 5 units below y = 0. On a miss the hub keeps its position. No
        /// random numbers are drawn here.
        /// </summary>
        private void SetupHub()
        {
            RaycastHit hit;
            hit = new RaycastHit();
            Ray ray = new Ray()
            {
                direction = Vector3.down
            };
            Vector3 position = new Vector3(0f, mg.raycastHeight, 0);
            ray.origin = position;
            if (Physics.Raycast(ray, out hit, mg.raycastHeight + 5f, mg.enviromentMask))
            {
                mg.hubStructure.position = hit.point;
            }

        }

        /// <summary>
        /// Makes terrainProps attempts, and a ray that hits nothing is not retried, so fewer
        /// objects may appear. The early return avoids indexing an empty list.
        /// </summary>
        private void GenerateTerrainObjects()
        {
            if (mg.terrain.Count <= 0) return;

            RaycastHit hit;
            hit = new RaycastHit();
            Ray ray = new Ray()
            {
                direction = Vector3.down
            };

            for (int i = 0; i < MG_Manager.profile.terrainProps; i++)
            {
                ray.origin = mg.GetRandomMapPosition();
                if (Physics.Raycast(ray, out hit, mg.raycastHeight + 5f, mg.enviromentMask))
                {
                    // The int overload of Random.Range excludes its upper bound, so the yaw is a
                    // whole degree from -180 to 179.
                    GameObject generatedObject = Instantiate(mg.terrain[UnityEngine.Random.Range(0, mg.terrain.Count)],
                        hit.point,
                        Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(-180, 180)),
                        mg.parentTerrain);

                    mg.generatedObjects.Add(generatedObject);
                }
            }
        }

        /// <summary>
        /// Works in two passes: first collect distinct ground points, then spawn a random structure
        /// prefab at each one. New structures are spawned only after all rays are cast, so they
        /// cannot block each other's rays.
        /// </summary>
        private void GenerateStructures()
        {
            if (mg.structures.Count <= 0) return;

            GenerationProfile profile = MG_Manager.profile;
            List<Vector3> spawns = new List<Vector3>();
            List<Vector3> ones = new List<Vector3>();

            RaycastHit hit;
            hit = new RaycastHit();
            Ray ray = new Ray() { direction = Vector3.down };
            int test = 0;
            for (int i = 0; i < MG_Manager.profile.structureCount; i++)
            {
                if (profile.structureCityGrid)
                    ray.origin = mg.GetRandomMapPositionGrid(profile.structureSpacing);
                else
                    ray.origin = mg.GetRandomMapPosition();
                if (Physics.Raycast(ray, out hit, mg.raycastHeight + 5f, mg.enviromentMask))
                {
                    // A hit point identical to one already in the list is dropped without a retry,
                    // so the result can fall short of structureCount. The log reports the real
                    // count.
                    if (!spawns.Contains(hit.point))
                    {
                        // A hit on a collider whose GameObject holds an MG_Structure undoes the
                        // loop increment, so that attempt is repeated.
                        MG_Structure structure = hit.collider.GetComponent<MG_Structure>();
                        if (structure == null)
                        {
                            spawns.Add(hit.point);
                            test++;
                        }
                        else
                        {
                            i--;
                        }

                    }
                }
            }
            Debug.Log("Map Generator: " + test + " structures generated");

            for (int i = 0; i < spawns.Count; i++)
            {
                Vector3 spawnrot;

                // City Grid Rotation Rules
                if (profile.structureCityGrid)
                {
                    // Returns 0 to 3, which picks one of four quarter-turn yaws so grid structures
                    // stay square to the axes.
                    switch (UnityEngine.Random.Range(0, 4))
                    {
                        case 0:
                            spawnrot = Vector3.zero;
                            break;
                        case 1:
                            spawnrot = Vector3.up * 90;
                            break;
                        case 2:
                            spawnrot = Vector3.up * 180;
                            break;
                        case 3:
                            spawnrot = Vector3.up * 270;
                            break;
                        default:
                            spawnrot = Vector3.zero;
                            break;
                    }
                }
                else
                {
                    spawnrot = Vector3.up * UnityEngine.Random.Range(-180, 180);
                }
                GameObject generatedObject = Instantiate(mg.structures[UnityEngine.Random.Range(0, mg.structures.Count)],
                    spawns[i],
                    Quaternion.Euler(spawnrot),
                    mg.parentStructures);

                mg.generatedObjects.Add(generatedObject);
                MG_Structure structure = generatedObject.GetComponent<MG_Structure>();
                if (structure != null)
                {
                    mg.generatedStructures.Add(structure);
                }
            }
        }
        /// <summary>
        /// Keeps only hits on a collider named exactly Terrain and retries any other hit. Each prop
        /// gets a uniform scale from the float Random.Range, which includes both enviromentScaleMin
        /// and enviromentScaleMax.
        /// </summary>
        private void GenerateEnviroment()
        {
            if (mg.enviromental.Count <= 0) return;

            List<Vector3> spawns = new List<Vector3>();

            RaycastHit hit;
            hit = new RaycastHit();
            Ray ray = new Ray() { direction = Vector3.down };
            for (int i = 0; i < MG_Manager.profile.enviromentProps; i++)
            {
                ray.origin = mg.GetRandomMapPosition();
                if (Physics.Raycast(ray, out hit, mg.raycastHeight + 5f, mg.enviromentMask))
                {
                    if (hit.collider.name == "Terrain")
                    {
                        spawns.Add(hit.point);
                    }
                    else
                    {
                        i--;
                    }

                }
            }

            for (int i = 0; i < spawns.Count; i++)
            {
                GameObject generatedObject = Instantiate(mg.enviromental[UnityEngine.Random.Range(0, mg.enviromental.Count)],
                    spawns[i],
                    Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(-180, 180)),
                    mg.parentEnviroment);
                float scale = UnityEngine.Random.Range(MG_Manager.profile.enviromentScaleMin, MG_Manager.profile.enviromentScaleMax);
                generatedObject.transform.localScale = new Vector3(scale, scale, scale);
                mg.generatedObjects.Add(generatedObject);
            }
        }

        // Generate things that only show up once per map
        private void GenerateOneOfAKind()
        {
            // Places one prefab from a single ray, and a miss places nothing. The object is not
            // added to generatedStructures, so it gets no interior props.
            if (mg.oneOfAKind.Count == 0) return;

            RaycastHit hit;
            hit = new RaycastHit();
            Ray ray = new Ray() { direction = Vector3.down, origin = mg.GetRandomMapPosition() };

            if (Physics.Raycast(ray, out hit, mg.raycastHeight + 5f, mg.enviromentMask))
            {
                GameObject generatedObject = Instantiate(mg.oneOfAKind[UnityEngine.Random.Range(0, mg.oneOfAKind.Count)],
                    hit.point,
                    Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(-180, 180)),
                    mg.parentStructures);

                mg.generatedObjects.Add(generatedObject);
            }
        }

        /// <summary>
        /// Retries hits on colliders carrying MG_Structure, keeping props off those structures.
        /// Misses are not retried, and repeated points are allowed.
        /// </summary>
        private void GenerateExteriorProps()
        {
            if (mg.exteriorProps.Count <= 0) return;

            List<Vector3> spawns = new List<Vector3>();
            List<Vector3> ones = new List<Vector3>();
            RaycastHit hit;
            hit = new RaycastHit();
            Ray ray = new Ray() { direction = Vector3.down };
            for (int i = 0; i < MG_Manager.profile.exteriorProps; i++)
            {
                ray.origin = mg.GetRandomMapPosition();
                if (Physics.Raycast(ray, out hit, mg.raycastHeight + 5f, mg.enviromentMask))
                {
                    MG_Structure structure = hit.collider.GetComponent<MG_Structure>();
                    if (structure == null)
                    {
                        spawns.Add(hit.point);
                    }
                    else
                    {
                        i--;
                    }
                }
            }

            for (int i = 0; i < spawns.Count; i++)
            {
                GameObject generatedObject = Instantiate(mg.exteriorProps[UnityEngine.Random.Range(0, mg.exteriorProps.Count)],
                    spawns[i],
                    Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(-180, 180)),
                    mg.parentExteriorProps);

                mg.generatedObjects.Add(generatedObject);
            }
        }

        /// <summary>
        /// Returns the smooth normal at a mesh hit by blending the hit triangle's three vertex
        /// normals with the hit's barycentric weights. Any other collider gives world up.
        /// </summary>
        public Vector3 GetHitNormal(RaycastHit hit)
        {
            MeshCollider meshCollider = hit.collider as MeshCollider;
            if (meshCollider == null || meshCollider.sharedMesh == null)
            {
                return Vector3.up;
            }

            Mesh mesh = meshCollider.sharedMesh;
            // triangleIndex counts triangles, and each triangle uses three consecutive entries of
            // the triangles array, so triangle 5 reads entries 15, 16 and 17.
            Vector3[] normals = mesh.normals;
            int[] triangles = mesh.triangles;

            // Extract local space normals of the triangle we hit
            Vector3 n0 = normals[triangles[hit.triangleIndex * 3 + 0]];
            Vector3 n1 = normals[triangles[hit.triangleIndex * 3 + 1]];
            Vector3 n2 = normals[triangles[hit.triangleIndex * 3 + 2]];

            // interpolate using the barycentric coordinate of the hitpoint
            Vector3 baryCenter = hit.barycentricCoordinate;

            // Use barycentric coordinate to interpolate normal
            Vector3 interpolatedNormal = n0 * baryCenter.x + n1 * baryCenter.y + n2 * baryCenter.z;

            // normalize the interpolated normal
            interpolatedNormal = interpolatedNormal.normalized;

            // Transform local space normals to world space
            Transform hitTransform = hit.collider.transform;
            // TransformDirection applies only rotation, so the result stays unit length.
            interpolatedNormal = hitTransform.TransformDirection(interpolatedNormal);

            return interpolatedNormal;
        }

        /// <summary>
        /// For each recorded structure with anchors, fills part of its interiorProps anchors with
        /// random prefabs, each parented to an empty anchor. Null entries are skipped.
        /// </summary>
        private void GenerateInteriorProps()
        {
            if (mg.interiorProps.Count <= 0) return;

            for (int i = 0; i < mg.generatedStructures.Count; i++)
            {
                if (mg.generatedStructures[i] == null || mg.generatedStructures[i].interiorProps.Length == 0) continue;

                // The count is floored: 10 anchors at density 0.35 gives 3.5, so 3 props.
                int spawnAmount = Mathf.FloorToInt(mg.generatedStructures[i].interiorProps.Length * MG_Manager.profile.interiorPropDensity);
                int test = 0;
                while (spawnAmount > 0)
                {
                    int r = UnityEngine.Random.Range(0, mg.generatedStructures[i].interiorProps.Length);
                    if (mg.generatedStructures[i].interiorProps[r].childCount == 0)
                    {
                        int lootProp = UnityEngine.Random.Range(0, mg.interiorProps.Count);
                        GameObject generatedObject = Instantiate(mg.interiorProps[lootProp],
                        mg.generatedStructures[i].interiorProps[r].position,
                        mg.generatedStructures[i].interiorProps[r].rotation,
                        mg.generatedStructures[i].interiorProps[r]);

                        mg.generatedObjects.Add(generatedObject);

                        spawnAmount--;
                    }
                    else
                    {
                        test++;
                    }

                    // test counts picks of occupied anchors and is never reset, so the loop stops
                    // once misses reach the anchor count. Example: 4 anchors at density 1 target 4
                    // props, but 4 misses can end it with anchors still empty.
                    if (test >= mg.generatedStructures[i].interiorProps.Length)
                    {
                        break;
                    }
                }
            }
        }
    }
}
