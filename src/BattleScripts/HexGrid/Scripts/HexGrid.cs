/*
 * Builds the battle grid as offset rows of hex cells and indexes them by coordinate in static
 * tables. It sorts cells into rings by distance from the border and triangulates each ring's
 * chunks once every cell is placed. Later calls look cells up, or count, find and clear rings.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Battlefield.Scripts.Grid;

namespace BattleGrid
{
    public class HexGrid : MonoBehaviour
    {
        public Chunk chunkPrefab;

        public static List<HexCell> cells = new List<HexCell>();
        static Dictionary<(int, int), HexCell> cellsByCoord = new Dictionary<(int, int), HexCell>();

        // rings[0] is the outermost
        List<Ring> rings = new List<Ring>();

        public void Init(int sizeX, int sizeZ)
        {
            foreach (var ring in rings)
                Destroy(ring.gameObject);
            rings.Clear();
            cells.Clear();
            cellsByCoord.Clear();

            for (int z = 0; z < sizeZ; z++)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    var cell = new HexCell();
                    // Shifting x by z/2 turns offset rows into axial coordinates: cell x 3 in row
                    // z 4 gets X 1, Z 4.
                    cell.coordinates = new HexCoordinates(x - z / 2, z);
                    // Odd rows are pushed half a cell right: z*0.5 - z/2 is 0.5 for odd z and 0
                    // for even z.
                    cell.position = new Vector3((x + z * 0.5f - z / 2) * HexMetrics.innerRadius * 2f, 0f, z * HexMetrics.outerRadius * 1.5f);
                    cell.color = HexMapEditor.Current.GetColor(EColors.invisible);
                    cells.Add(cell);
                    cellsByCoord[(cell.coordinates.X, cell.coordinates.Z)] = cell;

                    // With integer division, a cell's ring is its distance to the nearer side edge
                    // in ringSizeX steps or to the nearer top or bottom edge in ringSizeZ steps,
                    // whichever is smaller. Border cells get 0.
                    int depth = System.Math.Min(System.Math.Min(x, sizeX - 1 - x) / HexMetrics.ringSizeX, System.Math.Min(z, sizeZ - 1 - z) / HexMetrics.ringSizeZ);
                    while (rings.Count <= depth)
                    {
                        var ring = new GameObject().AddComponent<Ring>();
                        ring.Init();
                        rings.Add(ring);
                    }
                    rings[depth].FindOrCreateChunk().cells.Add(cell);
                }
            }

            foreach (var ring in rings)
                ring.TriangulateAllChunks();
        }

        public static HexCell GetCellByCoord(HexCoordinates coordinates)
        {
            HexCell cell;
            // A missing key leaves cell null, so unknown coordinates give null.
            cellsByCoord.TryGetValue((coordinates.X, coordinates.Z), out cell);
            return cell;
        }

        public HexCell GetCell(Vector3 position)
        {
            return GetCellByCoord(HexCoordinates.FromPosition(position));
        }

        public int GetRingsCount()
        {
            return rings.FindAll(r => !r.IsEmpty()).Count;
        }

        public Ring GetMinRing()
        {
            return rings.FindLast(r => !r.IsEmpty());
        }

        public void DeactivateRing()
        {
            rings.Find(r => !r.IsEmpty()).DestroyAllChunks();
        }
    }
}
