using UnityEngine;

namespace MapGenerator
{
    /// <summary>
    /// Marks terrain in vertex colours: blue for slopes steeper than the manager's maxSlope, alpha
    /// for damage.
    /// </summary>
    public class TerrainCoat
    {
        private TerrainManager manager = TerrainManager.instance;

        private float SetPaintSlope(TerrainChunk chunk, int vertex)
        {

            if (Vector3.Angle(chunk.mesh.normals[vertex], Vector3.up) > manager.maxSlope)
            {
                return 1f;
            }
            return 0f;
        }

        /// <summary>
        /// Reads normals from the mesh itself, so the mesh must already have normals for this
        /// chunk.
        /// </summary>
        public void PaintSlope(TerrainChunk chunk)
        {
            int vertex = 0;
            for (int z = 0; z <= manager.GetPolyZ(); z++)
            {
                for (int x = 0; x <= manager.GetPolyX(); x++)
                {
                    vertex = manager.GetVertexAtCoordinates(x, z);
                    // Only sets blue, never clears it, so repeated calls keep earlier slope marks.
                    if (Vector3.Angle(chunk.mesh.normals[vertex], Vector3.up) > manager.maxSlope)
                    {
                        chunk.colors[vertex].b = 1f;
                    }
                }
            }
            // Colours change only in the array until this coroutine copies them to the mesh.
            manager.StartCoroutine(manager.UpdateChunkMeshColors(chunk));
        }

        public void PaintRadiusDamage(TerrainChunk chunk, int x, int z, int radius)
        {
            drawFilledMidpointCircleSinglePixelVisit(chunk, x, z, radius);

            manager.StartCoroutine(manager.UpdateChunkMeshColors(chunk));
        }

        public void PaintDamage(TerrainChunk chunk, int x, int z)
        {
            chunk.colors[manager.GetVertexAtCoordinates(x, z)].a = 1f;

            manager.StartCoroutine(manager.UpdateChunkMeshColors(chunk));
        }

        /// <summary>
        /// Filled midpoint circle: each row is drawn once, so a radius of 2 at (5,5) fills rows 3
        /// to 7 without revisiting any.
        /// </summary>
        private void drawFilledMidpointCircleSinglePixelVisit(TerrainChunk chunk, int centerX, int centerY, int radius)
        {
            int x = radius;

            int y = 0;
            // Starts at 1 - radius, so a radius of 1 gives 0 and takes the else branch first.
            int decisionOver2 = 1 - x;  //midpoint circle decision

            while (x >= y)
            {
                int horizontalLineStart = -x + centerX;
                int horizontalLineEnd = x + centerX;

                // Reaching this line needs x >= y, so a negative radius draws nothing.
                drawHorizontalLine(chunk, horizontalLineStart, horizontalLineEnd, y + centerY); //Draw center slice

                if (y != 0)
                {
                    //Draw slice above the center, skip if y==0 as its same slice duplicating
                    //pixels and wasting a little bandwidth
                    drawHorizontalLine(chunk, horizontalLineStart, horizontalLineEnd, -y + centerY);
                }

                y++;

                //If decision =<0 then the midpoint in inside the circle and we
                //stay with the sam x value a x-1.  to compensate for this we
                //add +2y+1
                if (decisionOver2 < 0)
                {
                    decisionOver2 += 2 * y + 1;
                }
                else
                {
                    //if the decision parameter is positive then the midpoint is outside the circle
                    //so we fill in the last slices (when x>=y) and decrement x.

                    //only draw these when x>=y
                    if (x >= y)
                    {
                        // Narrower rows near the top and bottom; x == y is skipped there because
                        // the outer slice already covered it.
                        horizontalLineStart = -y + 1 + centerX; //+1 for the different start of the slice
                        horizontalLineEnd = y - 1 + centerX; //-1 for the different end of the slice

                        drawHorizontalLine(chunk, horizontalLineStart, horizontalLineEnd, x + centerY);
                        drawHorizontalLine(chunk, horizontalLineStart, horizontalLineEnd, -x + centerY);
                    }

                    x--;

                    //adjust the decision parameter and add +2(y-x+1)
                    decisionOver2 += 2 * (y - x + 1);
                }
            }
        }

        private void drawHorizontalLine(TerrainChunk chunk, int start, int end, int center)
        {
            int vertex = 0;
            for (int x = start; x <= end; x++)
            {
                vertex = manager.GetVertexAtCoordinates(x, center);
                // Only coordinates on the chunk are painted.
                if (x >= 0 && x <= manager.GetPolyX() && center >= 0 && center <= manager.GetPolyZ()) chunk.colors[vertex].a = UnityEngine.Random.Range(.5f, 1f);
            }
        }
    }
}
