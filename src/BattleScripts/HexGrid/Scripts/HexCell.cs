/*
 * A battle grid cell. GetNeighbor adds the direction's X and Z step to its coordinates and asks
 * HexGrid for the cell there.
 */
using UnityEngine;

namespace BattleGrid
{
    public class HexCell
    {
        public HexCoordinates coordinates;
        public Vector3 position;
        public Color color;
        public int shotsCount;

        public HexCell GetNeighbor(HexDirection direction)
        {
            int[] d = HexMetrics.coordinateDirections[(int)direction];
            return HexGrid.GetCellByCoord(new HexCoordinates(coordinates.X + d[0], coordinates.Z + d[1]));
        }
    }
}
