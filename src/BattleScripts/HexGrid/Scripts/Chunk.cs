/*
 * A group of hex cells, full at HexMetrics.ChunkSize, that can give a random cell and passes all
 * its cells to its child HexMesh for triangulation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BattleGrid
{
    public class Chunk : MonoBehaviour
    {
        public List<HexCell> cells;

        void Awake()
        {
            cells = new List<HexCell>();
        }

        public bool IsFull
        {
            get { return cells.Count >= HexMetrics.ChunkSize; }
        }

        public HexCell GetRandomCell()
        {
            return cells[Random.Range(0, cells.Count)];
        }

        public void Triangulate()
        {
            GetComponentInChildren<HexMesh>().Triangulate(cells);
        }
    }
}
