/*
 * Cube coordinates of a hex cell: only X and Z are stored, and Y is derived so the three sum to
 * zero. Includes conversion from a world position and serialization as two ints.
 */
using GServer.Containers;
using UnityEngine;

namespace BattleGrid
{
    public struct HexCoordinates
    {
        public int X { get; private set; }
        public int Z { get; private set; }
        public int Y { get { return -X - Z; } }

        public HexCoordinates(int x, int z)
        {
            X = x;
            Z = z;
        }

        public static HexCoordinates FromPosition(Vector3 position)
        {
            float x = position.x / (HexMetrics.innerRadius * 2f);
            float y = -x;
            float offset = position.z / (HexMetrics.outerRadius * 3f);
            x -= offset;
            y -= offset;

            int iX = Mathf.RoundToInt(x);
            int iY = Mathf.RoundToInt(y);
            int iZ = Mathf.RoundToInt(-x - y);

            // Rounding each axis alone can break the zero sum, so the axis with the largest error
            // is rebuilt from the other two. For example, x 0.45, y 0.3, z -0.75 rounds to 0, 0,
            // -1; X errs most, so iX becomes 1. When Y errs most nothing changes, because Y is
            // derived anyway.
            if (iX + iY + iZ != 0)
            {
                float dX = Mathf.Abs(x - iX);
                float dY = Mathf.Abs(y - iY);
                float dZ = Mathf.Abs(-x - y - iZ);

                if (dX > dY && dX > dZ)
                    iX = -iY - iZ;
                else if (dZ > dY)
                    iZ = -iX - iY;
            }
            return new HexCoordinates(iX, iZ);
        }

        public void PushToDs(DataStorage ds)
        {
            ds.Push(X);
            ds.Push(Z);
        }

        public void ReadFromDs(DataStorage ds)
        {
            X = ds.ReadInt32();
            Z = ds.ReadInt32();
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ", " + Z + ")";
        }
    }
}
