/*
 * Builds a single Unity mesh for a list of hex cells and uses it for both rendering and ray hits.
 * Each cell becomes six triangles fanned from its center, with corner positions and UVs from
 * HexMetrics and the cell's color on every vertex. No vertices are shared, so each triangle
 * carries its own colors, and repainted cells show only after the list is triangulated again.
 * Awake must run first to create the mesh, collider and buffers.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Battlefield.Scripts;

namespace BattleGrid
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class HexMesh : MonoBehaviour
    {
        Mesh hexMesh;

        List<Vector3> vertices;
        List<Vector2> uvs;
        List<int> triangles;
        List<Color> colors;

        MeshCollider meshCollider;

        void Awake()
        {
            GetComponent<MeshFilter>().mesh = hexMesh = new Mesh();
            meshCollider = gameObject.AddComponent<MeshCollider>();
            hexMesh.name = "Hex Mesh";

            vertices = new List<Vector3>();
            uvs = new List<Vector2>();
            colors = new List<Color>();
            triangles = new List<int>();
        }

        /// <summary>
        /// Rebuilds from scratch each call. Vertices are assigned before triangles so the indices
        /// refer to existing vertices. The three-per-triangle lists grow in step, giving arrays of
        /// equal length.
        /// </summary>
        public void Triangulate(List<HexCell> cells)
        {
            hexMesh.Clear();
            vertices.Clear();
            uvs.Clear();
            colors.Clear();
            triangles.Clear();

            for (int i = 0; i < cells.Count; i++)
                Triangulate(cells[i]);

            hexMesh.vertices = vertices.ToArray();
            hexMesh.uv = uvs.ToArray();
            hexMesh.colors = colors.ToArray();
            hexMesh.triangles = triangles.ToArray();
            hexMesh.RecalculateNormals();

            // Reassigning the collider mesh is what lets raycasts, such as tap handling, hit the
            // new shape.
            meshCollider.sharedMesh = hexMesh;
        }

        void AddTriangle(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            // Indices start after the vertices already added, so triangles of earlier cells keep
            // their own vertices.
            int vertexIndex = vertices.Count;
            vertices.Add(v1);
            vertices.Add(v2);
            vertices.Add(v3);

            triangles.Add(vertexIndex);
            triangles.Add(vertexIndex + 1);
            triangles.Add(vertexIndex + 2);
        }

        void Triangulate(HexCell cell)
        {
            // One triangle per direction from NE through NW, six per cell.
            for (HexDirection dir = HexDirection.NE; dir <= HexDirection.NW; dir++)
                Triangulate(dir, cell);
        }

        void AddTriangleColor(Color c1, Color c2, Color c3)
        {
            colors.Add(c1);
            colors.Add(c2);
            colors.Add(c3);
        }

        void AddTriangleUV(Vector2 uv1, Vector2 uv2, Vector2 uv3)
        {
            uvs.Add(uv1);
            uvs.Add(uv2);
            uvs.Add(uv3);
        }

        /// <summary>
        /// A fan triangle from the cell center to the two corners bordering this direction, with
        /// the same winding order for every side.
        /// </summary>
        void Triangulate(HexDirection direction, HexCell cell)
        {
            Vector3 center = cell.position;

            Vector3 v1 = center + HexMetrics.GetFirstCorner(direction);
            Vector3 v2 = center + HexMetrics.GetSecondCorner(direction);

            var center_uv = HexMetrics.UVCenter;
            var uv1 = center_uv + HexMetrics.GetFirstCornerUV(direction);
            var uv2 = center_uv + HexMetrics.GetSecondCornerUV(direction);

            AddTriangle(center, v1, v2);
            AddTriangleUV(center_uv, uv1, uv2);
            AddTriangleColor(cell.color, cell.color, cell.color);
        }

        void AddQuadColor(Color c1, Color c2, Color c3, Color c4)
        {
            colors.Add(c1);
            colors.Add(c2);
            colors.Add(c3);
            colors.Add(c4);
        }
    }
}
