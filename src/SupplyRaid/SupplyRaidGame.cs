/*
 * Creates the supply points for a generated map: one per section, plus one on the hub at index 0
 * when the profile has a hub. SetupSupplyPoints destroys points from an earlier run, instantiates
 * new ones, registers them with the manager, then places each one, reseeding per point and
 * yielding a frame after each. Placement drops markers onto the environment by raycast. Where the
 * ground belongs to an MG_Structure, the capture zone, spawns, stations and AI markers snap to
 * transforms authored on that structure.
 */
using BepInEx;
using MapGenerator;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SupplyRaid
{
    public class SupplyRaidGame : MonoBehaviour
    {
        public SR_Manager manager;
        public SR_SupplyPoint[] supplyPoints;
        public GameObject supplyPointPrefab;

        public IEnumerator SetupSupplyPoints()
        {

            // Precalculate
            Debug.Log("Map Generator: Generating Supply Raid Points " + MG_Manager.sections.Length);

            // Setup values
            Random.InitState(MG_Manager.profile.seed);
            Section[] sections = MG_Manager.sections;
            bool hub = MG_Manager.profile.hub;
            // With a hub, 4 sections give 5 points: index 0 is the hub and index i uses sections[i
            // - 1].
            int supplyPointCount = sections.Length;
            if (hub) { supplyPointCount++; }

            // Destroy current points
            if (supplyPoints != null)
            {
                for (int i = 0; i < supplyPoints.Length; i++)
                {
                    // Removes points from an earlier run, here and in the manager, before the array
                    // is replaced.
                    manager.supplyPoints.Remove(supplyPoints[i]);
                    Destroy(supplyPoints[i].gameObject);
                }
            }

            // Create new point
            supplyPoints = new SR_SupplyPoint[supplyPointCount];
            for (int i = 0; i < supplyPointCount; i++)
            {
                // Create point
                SR_SupplyPoint point = Instantiate(supplyPointPrefab).GetComponent<SR_SupplyPoint>();
                point.gameObject.SetActive(true);
                supplyPoints[i] = point;

                // Add to manager supply points
                manager.supplyPoints.Add(point);
            }

            // Setup points
            for (int i = 0; i < supplyPointCount; i++)
            {
                // Seeding with seed + i ties each point's placement to its index alone, so one
                // point's draws never shift the next.
                Random.InitState(MG_Manager.profile.seed + i);
                if (i == 0 && hub) // Hub
                {
                    // Bounds of (0.5, 0.5) map to world (0, 0), and passing the hub structure
                    // skips the random capture-zone cast.
                    SetupSupplyPoint(supplyPoints[i],
                        new Vector2(0.5f, 0.5f),
                        new Vector2(0.5f, 0.5f),
                        MG_Manager.instance.hubStructure.GetComponent<MG_Structure>()
                        );
                }
                else if (hub) // Sections
                {
                    SetupSupplyPoint(supplyPoints[i],
                        new Vector2(sections[i - 1].minX, sections[i - 1].minZ),
                        new Vector2(sections[i - 1].maxX, sections[i - 1].maxZ)
                        );
                }
                else // No Hub
                {
                    SetupSupplyPoint(supplyPoints[i],
                        new Vector2(sections[i].minX, sections[i].minZ),
                        new Vector2(sections[i].maxX, sections[i].maxZ)
                        );
                }
                yield return null;
            }

            // Set manager settings
            if (manager != null)
            {
                manager.forceStaticPlayerSupplyPoint = MG_Manager.profile.staticSRPoint;
                Debug.Log("Map Generator: Supply Raid Supply Point Static");
            }
            yield return null;
        }

        private void AddLoot()
        {

        }

        /// <summary>
        /// Casts down from raycastHeight at start's X and Z, ignoring start.y, reaching one unit
        /// below y = 0. On a hit it moves the marker there and returns the hit GameObject's
        /// MG_Structure, if any. On a miss it logs an error and returns null, leaving the marker in
        /// place.
        /// </summary>
        private MG_Structure SupplyPointCast(Transform marker, Vector3 start)
        {
            // Setup cast
            RaycastHit hit;
            Ray ray = new Ray
            {
                direction = Vector3.down
            };
            Vector3 newStart = new Vector3(start.x, MG_Manager.instance.raycastHeight, start.z);
            ray.origin = newStart;

            // Cast
            if (Physics.Raycast(ray, out hit, MG_Manager.instance.raycastHeight + 1f, MG_Manager.instance.enviromentMask))
            {
                marker.position = hit.point;

                MG_Structure structure = hit.collider.GetComponent<MG_Structure>();
                if (structure)
                {
                    return structure;
                }
            }
            else
            {
                Debug.LogError("Map Generator: Could not find surface to place object on - " + marker.name);
            }

            return null;
        }

        /// <summary>
        /// Casts from start exactly as given, so the reach is measured from start.y. The marker
        /// sits at the origin during the cast and returns to its old position on a miss.
        /// </summary>
        private void PointCast(Transform marker, Vector3 start)
        {
            // Setup cast
            RaycastHit hit;
            Ray ray = new Ray
            {
                direction = Vector3.down
            };
            Vector3 newStart = new Vector3(start.x, start.y, start.z);
            Vector3 origin = marker.position;
            marker.position = Vector3.zero;
            ray.origin = newStart;
            // Cast
            if (Physics.Raycast(ray, out hit, MG_Manager.instance.raycastHeight + 1f, MG_Manager.instance.enviromentMask))
            {
                marker.position = hit.point;
            }
            else
            {
                marker.position = origin;
            }
        }

        /// <summary>
        /// True when any environment collider overlaps a one-unit cube centred one unit above the
        /// marker and rotated with it.
        /// </summary>
        private bool HasCollisionInMarker(Transform marker)
        {
            Collider[] cols = Physics.OverlapBox(marker.position + Vector3.up, Vector3.one * 0.5f, marker.rotation, MG_Manager.instance.enviromentMask);
            if (cols.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// X and Z are each drawn from -range to range, so points fall in a square around the
        /// centre.
        /// </summary>
        private Vector3 GetRandomXZVector(float range)
        {
            return new Vector3(Random.Range(-range, range), 0, Random.Range(-range, range));
        }

        /// <summary>
        /// min and max are section bounds as fractions of the map. The structure used is the hub if
        /// given, else the one under the capture zone, else the first found under a station. Each
        /// element copies that structure's matching transform, falling back to a raycast.
        /// </summary>
        private void SetupSupplyPoint(SR_SupplyPoint sr, Vector2 min, Vector2 max, MG_Structure hubStructure = null)
        {
            // Precalculate
            GenerationProfile profile = MG_Manager.profile;
            // Maps fractions onto -mapSize to +mapSize: with mapSize 100, a min.x of 0.25 gives
            // 200 × 0.25 − 100 = −50.
            float mapSize = profile.mapSize * 2;
            Vector3 smin = new Vector3(mapSize * min.x - profile.mapSize, 0, mapSize * min.y - profile.mapSize);
            Vector3 smax = new Vector3(mapSize * max.x - profile.mapSize, 0, mapSize * max.y - profile.mapSize);

            // Cast captureZone
            MG_Structure structure = hubStructure;
            if (!structure)
            {
                structure = SupplyPointCast(sr.captureZone, new Vector3(Random.Range(smin.x, smax.x), 0, Random.Range(smin.z, smax.z)));
                // Lifts the buy menu's parent 0.1 above the captured ground. Its height later sets
                // p.
                sr.buyMenu.parent.position = sr.captureZone.position + (Vector3.up * 0.1f);
            }
            Vector3 point = sr.captureZone.position;

            // Cast menu items
            if (!structure)
            {
                // Each station's localPosition serves as its offset from the capture zone. The
                // chain stops at the first station that lands on a structure, and later stations
                // are not cast.
                structure = SupplyPointCast(sr.buyMenu, point + sr.buyMenu.localPosition);
                if (!structure) structure = SupplyPointCast(sr.recycler, point + sr.recycler.localPosition);
                if (!structure) structure = SupplyPointCast(sr.ammoStation, point + sr.ammoStation.localPosition);
                if (!structure) structure = SupplyPointCast(sr.duplicator, point + sr.duplicator.localPosition);
                if (!structure) structure = SupplyPointCast(sr.attachmentStation, point + sr.attachmentStation.localPosition);
            }
            // Restores the hub even though hub points never run the casts above.
            if (hubStructure) structure = hubStructure;

            // Setup from every structure
            if (structure && structure.captureZone) sr.captureZone.SetPositionAndRotation(structure.captureZone.position, structure.captureZone.rotation);

            if (structure && structure.playerSpawn)
            {
                sr.respawn.position = structure.playerSpawn.position;
                sr.respawn.rotation = structure.playerSpawn.rotation;
            }
            else
            {
                SupplyPointCast(sr.respawn, sr.captureZone.position + GetRandomXZVector(2));
            }

            if (structure && structure.squadPoint)
            {
                sr.squadPoint.position = structure.squadPoint.position;
                sr.squadPoint.rotation = structure.squadPoint.rotation;
            }
            else
            {
                SupplyPointCast(sr.squadPoint, sr.captureZone.position + GetRandomXZVector(2));
            }

            Vector3 p = Vector3.up;
            // p carries only height, the buy menu parent's Y plus 5. It is added to each station's
            // position to start its PointCast.
            p.y = sr.buyMenu.parent.position.y + 5;
            if (structure && structure.buyMenu)
            {
                sr.buyMenu.SetPositionAndRotation(structure.buyMenu.position, structure.buyMenu.rotation);
            }
            else
            {
                PointCast(sr.buyMenu, sr.buyMenu.position + p);
            }

            if (structure && structure.recyclerMenu)
            {
                sr.recycler.SetPositionAndRotation(structure.recyclerMenu.position, structure.recyclerMenu.rotation);
            }
            else
            {
                PointCast(sr.recycler, sr.recycler.position + p);
            }

            if (structure && structure.ammoMenu)
            {
                sr.ammoStation.SetPositionAndRotation(structure.ammoMenu.position, structure.ammoMenu.rotation);
            }
            else
            {
                PointCast(sr.ammoStation, sr.ammoStation.position + p);
            }

            if (structure && structure.magazineMenu)
            {
                sr.duplicator.SetPositionAndRotation(structure.magazineMenu.position, structure.magazineMenu.rotation);
            }
            else
            {
                PointCast(sr.duplicator, sr.duplicator.position + p);
            }

            if (structure && structure.attachmentMenu)
            {
                sr.attachmentStation.SetPositionAndRotation(structure.attachmentMenu.position, structure.attachmentMenu.rotation);
            }
            else
            {
                PointCast(sr.attachmentStation, sr.attachmentStation.position + p);
            }

            // Setup Points
            SetupList(sr, sr.sosigSpawns, StructureMarkerEnum.SosigSpawn, 20);
            // ToArray keeps the same Transform references, so the real markers move. The numbers
            // are search radii around the capture zone.
            SetupList(sr, sr.guardPoints.ToArray(), StructureMarkerEnum.GuardPoint, 20);
            SetupList(sr, sr.sniperPoints.ToArray(), StructureMarkerEnum.SniperPoint, 45);
            for (int i = 0; i < sr.patrolPaths.Length; i++)
            {
                SetupList(sr, sr.patrolPaths[i].patrolPoints.ToArray(), StructureMarkerEnum.PatrolPath, 15);
            }
        }

        /// <summary>
        /// Casts each marker at a random spot within randomRange of the capture zone. On a
        /// structure with markers of that type, the marker takes a random one's pose. Otherwise it
        /// keeps the cast result and gets a random yaw.
        /// </summary>
        private void SetupList(SR_SupplyPoint sr, Transform[] srList, StructureMarkerEnum type, float randomRange)
        {
            for (int i = 0; i < srList.Length; i++)
            {
                Transform[] list = new Transform[0];

                // Cast to structure
                MG_Structure structure = SupplyPointCast(srList[i], sr.captureZone.position + GetRandomXZVector(randomRange));

                // Get point to spawn at
                if (structure)
                {
                    switch (type)
                    {
                        case StructureMarkerEnum.GuardPoint:
                            list = structure.guardPoints;
                            break;
                        case StructureMarkerEnum.SniperPoint:
                            list = structure.sniperPoints;
                            break;
                        case StructureMarkerEnum.PatrolPath:
                            list = structure.patrolPaths;
                            break;
                        case StructureMarkerEnum.SosigSpawn:
                            list = structure.sosigSpawns;
                            break;
                        case StructureMarkerEnum.Encryptions:
                            list = structure.encryptions;
                            break;
                    }
                }

                // Set this transform at that position, random if error
                if (list != null && list.Length > 0)
                {
                    Transform thisList = list[Random.Range(0, list.Length)];
                    srList[i].position = thisList.position;
                    srList[i].rotation = thisList.rotation;
                }
                else
                {
                    srList[i].rotation = Quaternion.Euler(Vector3.up * Random.Range(-180, 180));
                }
            }
        }
    }
}
