// Stand-in for Unity's physics queries (UnityEngine.PhysicsModule): raycasts and box overlaps
// against the box and mesh colliders of active scene objects on the masked layers. No simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] names = { "", "", "", "", "", "", "", "", "Environment" };

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        /// <summary>
        /// Only "Environment" (layer 8) is known here, so built-in names such as "Default" give -1,
        /// unlike Unity, which maps them to their layers.
        /// </summary>
        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 barycentricCoordinate;
        public int triangleIndex;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>Local-space bounds, as min and max corners.</summary>
        internal abstract bool LocalBounds(out Vector3 min, out Vector3 max);

        /// <summary>Casts a local-space ray (direction not normalized); t is in units of that direction.</summary>
        internal abstract bool LocalRaycast(Vector3 origin, Vector3 direction, ref RaycastHit hit, ref float t);

        internal void WorldBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 lmin, lmax;
            LocalBounds(out lmin, out lmax);
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = transform.TransformPoint(new Vector3((i & 1) == 0 ? lmin.x : lmax.x, (i & 2) == 0 ? lmin.y : lmax.y, (i & 4) == 0 ? lmin.z : lmax.z));
                min = new Vector3(Math.Min(min.x, corner.x), Math.Min(min.y, corner.y), Math.Min(min.z, corner.z));
                max = new Vector3(Math.Max(max.x, corner.x), Math.Max(max.y, corner.y), Math.Max(max.z, corner.z));
            }
        }

        /// <summary>Slab test: the entry parameter of the ray into the box, if it enters within maxT.</summary>
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxT, out float t)
        {
            float tMin = 0f, tMax = maxT;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) { t = 0; return false; }
                    continue;
                }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) { t = 0; return false; }
            }
            t = tMin;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool LocalBounds(out Vector3 min, out Vector3 max)
        {
            min = center - size * 0.5f;
            max = center + size * 0.5f;
            return true;
        }

        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, ref RaycastHit hit, ref float t)
        {
            Vector3 min, max;
            LocalBounds(out min, out max);
            float entry;
            // A ray whose origin lies inside the box hits it here at entry 0. Unity does not
            // report a box collider that the ray starts inside.
            if (!RayBox(origin, direction, min, max, t, out entry)) return false;
            t = entry;
            hit.triangleIndex = -1;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override bool LocalBounds(out Vector3 min, out Vector3 max)
        {
            min = max = Vector3.zero;
            if (sharedMesh == null) return false;
            sharedMesh.Bounds(out min, out max);
            return true;
        }

        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, ref RaycastHit hit, ref float t)
        {
            Vector3 min, max;
            float entry;
            if (!LocalBounds(out min, out max) || !RayBox(origin, direction, min, max, t, out entry)) return false;
            Vector3[] v = sharedMesh.rawVertices;
            int[] tris = sharedMesh.rawTriangles;
            bool found = false;
            // Both faces count here. Unity's mesh-collider raycasts miss back faces unless
            // Physics.queriesHitBackfaces is on.
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                // Moller-Trumbore, both faces.
                Vector3 v0 = v[tris[i]], e1 = v[tris[i + 1]] - v0, e2 = v[tris[i + 2]] - v0;
                Vector3 p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                float inv = 1f / det;
                Vector3 s = origin - v0;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(direction, q) * inv;
                if (w < 0f || u + w > 1f) continue;
                float d = Vector3.Dot(e2, q) * inv;
                if (d < 0f || d > t) continue;
                t = d;
                found = true;
                hit.triangleIndex = i / 3;
                hit.barycentricCoordinate = new Vector3(1f - u - w, u, w);
            }
            return found;
        }
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Colliders(int layerMask)
        {
            return EngineLoop.scene
                .Where(go => go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                .SelectMany(go => go.Components.OfType<Collider>())
                .Where(c => c.enabled && !c.destroyed);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float nearest = maxDistance;
            bool any = false;
            foreach (Collider collider in Colliders(layerMask).ToArray())
            {
                Transform t = collider.transform;
                Vector3 origin = t.InverseTransformPoint(ray.origin);
                Vector3 direction = t.InverseTransformPoint(ray.origin + ray.direction) - origin;
                RaycastHit hit = new RaycastHit();
                float param = nearest;
                if (!collider.LocalRaycast(origin, direction, ref hit, ref param) || param > nearest) continue;
                nearest = param;
                hit.point = ray.origin + ray.direction * param;
                hit.collider = collider;
                hitInfo = hit;
                any = true;
            }
            return any;
        }

        /// <summary>Colliders whose world bounds meet the world bounds of the turned box.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 c = center + orientation * Vector3.Scale(halfExtents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                min = new Vector3(Math.Min(min.x, c.x), Math.Min(min.y, c.y), Math.Min(min.z, c.z));
                max = new Vector3(Math.Max(max.x, c.x), Math.Max(max.y, c.y), Math.Max(max.z, c.z));
            }
            // Only axis-aligned world bounds are compared, so a turned box, or a collider's loose
            // bounds, can report colliders the shapes never touch. Unity tests the oriented box
            // against each collider's real shape.
            return Colliders(layerMask).Where(collider =>
            {
                Vector3 cmin, cmax;
                collider.WorldBounds(out cmin, out cmax);
                return cmin.x <= max.x && cmax.x >= min.x && cmin.y <= max.y && cmax.y >= min.y && cmin.z <= max.z && cmax.z >= min.z;
            }).ToArray();
        }
    }
}
