/*
 * Defines small mutable integer pair and triple types inside MapGenerator. Because they are
 * classes, two variables can point to the same object, and a change through one shows through the
 * other.
 */
using UnityEngine;

namespace MapGenerator
{
    public class Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class Vector3Int
    {
        public int x;
        public int y;
        public int z;

        public Vector3Int(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
