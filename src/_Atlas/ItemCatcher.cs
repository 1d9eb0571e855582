using UnityEngine;

namespace MapGenerator._Atlas
{
    /// <summary>
    /// The floor under the map that catches dropped items; its collision is switched on once a map
    /// is generated.
    /// </summary>
    public class ItemCatcher : MonoBehaviour
    {
        public static ItemCatcher instance;
        public Collider floorCollision;

        private void Awake()
        {
            instance = this;
        }
    }
}
