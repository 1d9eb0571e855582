// Stand-in for Unity's NavMeshSurface (the AI Navigation package): it records that a navmesh was
// built over its size; no navigation data is computed.
namespace UnityEngine.AI
{
    public class NavMeshData : Object { }

    public class NavMeshSurface : MonoBehaviour
    {
        public Vector3 size = new Vector3(10f, 10f, 10f);
        public NavMeshData navMeshData;

        public void RemoveData() { navMeshData = null; }

        public void BuildNavMesh() { navMeshData = new NavMeshData(); }
    }
}
