/*
 * Fixed geometry for a pointy-top hex and its texture coordinates, plus the six axial steps
 * between neighbouring cells. Corner tables are indexed by HexDirection, and their seventh entry
 * repeats the first so the last direction's second corner wraps around.
 */
using UnityEngine;

namespace BattleGrid
{
    public class HexMetrics
    {
        private static Vector3[] corners = new Vector3[]
        {
                new Vector3(0f, 0f, outerRadius),
                new Vector3(innerRadius, 0f, 0.5f * outerRadius),
                new Vector3(innerRadius, 0f, -0.5f * outerRadius),
                new Vector3(0f, 0f, -outerRadius),
                new Vector3(-innerRadius, 0f, -0.5f * outerRadius),
                new Vector3(-innerRadius, 0f, 0.5f * outerRadius),
                new Vector3(0f, 0f, outerRadius)
        };

        /// <summary>
        /// Raw UV offsets; the getters scale them by 0.25 around UVCenter. Example: the top corner
        /// (0, 1.32) becomes (0, 0.33), and then (0.25, 0.83).
        /// </summary>
        private static Vector2[] cornersUV = new Vector2[]
        {
            new Vector2(0f, outerUV),
            new Vector2(1f, 0.66f),
            new Vector2(1f, -0.66f),
            new Vector2(0f, -outerUV),
            new Vector2(-1, -0.66f),
            new Vector2(-1, 0.66f),
            new Vector2(0f, outerUV)
        };

        /// <summary>
        /// Coordinate X and Z step for each HexDirection index, used by the ring walks in
        /// HexMapEditor.
        /// </summary>
        public static int[][] coordinateDirections = new int[][]
        {
            new int[] {0, 1},
            new int[] {1, 0},
            new int[] {1, -1},
            new int[] {0, -1},
            new int[] {-1, 0},
            new int[] {-1, 1}
        };



        public const float outerRadius = 10f;

        const float outerToInner = 0.866025404f;
        const float innerToOuter = 1f / outerToInner;
        const float outerUV = 1.32f;

        /// <summary>
        /// About 8.66, the distance from the center to the middle of an edge, as outerToInner is
        /// about sqrt(3)/2.
        /// </summary>
        public const float innerRadius = outerRadius * outerToInner;



        public static Vector3 GetFirstCorner(HexDirection direction)
        {
            return corners[(int)direction];
        }

        public static Vector3 GetSecondCorner(HexDirection direction)
        {
            // Index direction + 1 reaches the repeated seventh entry for the last direction.
            return corners[(int)direction + 1];
        }

        public static Vector2 UVCenter = new Vector2(0.25f, 0.5f);

        public static Vector2 GetFirstCornerUV(HexDirection direction)
        {
            return 0.25f * cornersUV[(int)direction];
        }

        public static Vector2 GetSecondCornerUV(HexDirection direction)
        {
            return 0.25f * cornersUV[(int)direction + 1];
        }



        public const int ChunkSize = 100;

        public const int ringSizeX = 5;

        public const int ringSizeZ = 4;
    }
}
