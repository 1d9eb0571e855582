// Stand-in for Unity's meshes, materials, textures and audio (UnityEngine.CoreModule and
// UnityEngine.AudioModule). Nothing is drawn or heard: meshes hold their arrays for colliders and
// painters, materials remember their textures, and textures, sprites and clips are blank placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private int[] m_Triangles = new int[0];
        [SerializeField] private Vector2[] m_UV = new Vector2[0];
        [SerializeField] private Color[] m_Colors = new Color[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];

        // Like Unity, the properties hand out and take copies.
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        /// <summary>
        /// Indices are not checked against the vertex count here. Unity rejects triangles that
        /// point past the vertices.
        /// </summary>
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = (Color[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }

        internal Vector3[] rawVertices { get { return m_Vertices; } }
        internal int[] rawTriangles { get { return m_Triangles; } }

        internal void Bounds(out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
        }

        /// <summary>Each vertex gets the area-weighted sum of its faces' normals.</summary>
        public void RecalculateNormals()
        {
            Vector3[] sum = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                Vector3 v0 = m_Vertices[m_Triangles[i]];
                Vector3 face = Vector3.Cross(m_Vertices[m_Triangles[i + 1]] - v0, m_Vertices[m_Triangles[i + 2]] - v0);
                for (int k = 0; k < 3; k++) sum[m_Triangles[i + k]] += face;
            }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            m_Normals = sum;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial;
    }

    public class Material : Object
    {
        [SerializeField] private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        [SerializeField] private Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

        /// <summary>
        /// Any property name is accepted and kept here. Unity's materials only have the properties
        /// their shader declares.
        /// </summary>
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

        public Texture GetTexture(string name)
        {
            Texture texture;
            return m_Textures.TryGetValue(name, out texture) ? texture : null;
        }

        public void SetTextureScale(string name, Vector2 value) { m_Scales[name] = value; }

        public Vector2 GetTextureScale(string name)
        {
            Vector2 scale;
            return m_Scales.TryGetValue(name, out scale) ? scale : Vector2.one;
        }
    }

    public class Texture : Object { }

    /// <summary>A blank placeholder.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }

        private Texture2D() { }
    }

    /// <summary>A blank placeholder.</summary>
    public class Sprite : Object { }

    /// <summary>A blank placeholder.</summary>
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Play runs again with no clip. In Unity it turns false when a
        /// non-looping clip ends. volume and loop have no effect here.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
    }
}
