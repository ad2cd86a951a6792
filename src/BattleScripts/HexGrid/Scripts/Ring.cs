/*
 * Groups the Chunk children of one ring object and fills them in order. A new chunk is created
 * only when every existing one is full. Init must be called first: CreateChunk, Find,
 * GetRandomCellofRandomChunk and TriangulateAllChunks use the list without a null check.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Battlefield.Scripts;

namespace BattleGrid
{
    public class Ring : MonoBehaviour
    {
        List<Chunk> chunks;

        public void Init()
        {
            chunks = new List<Chunk>();
        }

        public Chunk FindOrCreateChunk()
        {
            if (chunks != null)
            {
                foreach (var chunk in chunks)
                {
                    if (!chunk.IsFull)
                        return chunk;
                }
            }

            return CreateChunk();
        }

        private Chunk CreateChunk()
        {
            // The prefab comes from the editor singleton's grid, and the new chunk is parented
            // under this ring.
            var chunk = Instantiate(HexMapEditor.Current.hexGrid.chunkPrefab, transform);
            chunks.Add(chunk);
            return chunk;
        }
        
        public HexCell GetRandomCellofRandomChunk()
        {
            // Random.Range with ints excludes the upper bound, so every chunk can be picked; the
            // list must not be empty.
            return chunks[Random.Range(0, chunks.Count)].GetRandomCell();
        }

        /// <summary>
        /// Returns the first cell, in chunk order, that also appears in the given list, or null if
        /// none does.
        /// </summary>
        public HexCell Find(List<HexCell> cells)
        {
            HexCell cell;
            foreach (var chunk in chunks)
            {
                cell = chunk.cells.Find(s => cells.Contains(s));
                if (cell != null)
                    return cell;
            }
            return null;
        }

        public void TriangulateAllChunks()
        {
            foreach (var chunk in chunks)
            {
                chunk.Triangulate();
            }
        }

        public void DestroyAllChunks()
        {
            if (chunks != null)
            {
                for (int i = chunks.Count - 1; i >= 0; i--)
                {
                    // Destroy takes effect at the end of the frame, while the list is cleared
                    // right away.
                    Destroy(chunks[i].gameObject);
                }
                chunks.Clear();
            }
        }

        public bool IsEmpty()
        {
            if (chunks == null || chunks.Count == 0)
                return true;

            return false;
        }
    }
}
