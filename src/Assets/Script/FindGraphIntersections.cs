/*
 * Given a cell, finds the empty cells that border every group of occupied cells around it.
 * Occupied neighbors are split into runs around the neighbor ring, and each run seeds a group. Dfs
 * grows each group over occupied cells without crossing the given cell. FindGraphSurroundingPoints
 * collects each group's empty border, and FindIntersections keeps the border cells the groups
 * share. All working state is static and reused between calls.
 */
using System;
using System.Collections.Generic;
using stationGrid;

public class FindGraphIntersections
{
    /// <summary>
    /// One border list per group slot, reused across calls; six neighbors can form at most three
    /// separate runs.
    /// </summary>
    private static List<HexHolder>[] surroundingPoints = new List<HexHolder>[3];
    private static List<HexHolder> intersections = new List<HexHolder>();
    private static HexHolder hex;

    public static List<HexHolder> FindGraphsIntersections(HexHolder cell)
    {
        hex = cell;
        List<HexHolder> grid = GridBuilder.Current.GetGrid();
        Dictionary<int, bool> visited = new Dictionary<int, bool>();

        intersections.Clear();

        List<HexHolder>[] graphs = new List<HexHolder>[3];
        int graphsCount = 0;

        //находим сосседние клетки от средннего и определяем имеют ли они общие ребра

        //проверка на то, имеет ли смысл находить 3 графа (если общих ребер нет, то и графов должно быть не 3)
        if (cell.neighbors[0] != null && !cell.neighbors[0].IsEmpty)
        {
            // Neighbor 5 precedes neighbor 0 on the wrapping ring, so 0 starts a run only when 5
            // is empty.
            if (cell.neighbors[5] == null || cell.neighbors[5].IsEmpty)
            {
                graphs[graphsCount] = new List<HexHolder>();
                graphs[graphsCount++].Add(cell.neighbors[0]);
            }
        }

        //поиск общих ребер
        for (int i = 1; i < cell.neighbors.Count; i++)
        {
            if (cell.neighbors[i] != null && !cell.neighbors[i].IsEmpty)
            {
                if (cell.neighbors[i - 1] != null && !cell.neighbors[i - 1].IsEmpty)
                    continue;
                graphs[graphsCount] = new List<HexHolder>();
                graphs[graphsCount++].Add(cell.neighbors[i]);
            }
        }

        //поиск графов 
        for (int i = 0; i < graphsCount; i++)
        {
            Dfs(graphs[i][0], visited, graphs[i]);
            FindGraphSurroundingPoints(i, graphs[i]);
            visited.Clear();
        }

        //находим пересечения графов
        FindIntersections(graphsCount);

        // This is the shared static list, so the next call clears or replaces it.
        return intersections;
    }

    static void Dfs(HexHolder u, Dictionary<int, bool> visited, List<HexHolder> graph)
    {
        // Each Dfs frame has its own try, so an IndexOutOfRangeException ends only the call where
        // it is raised; the caller goes on with its remaining neighbors, and cells already added
        // stay in the group.
        try
        {
            visited.Add(ShipGridCreator.XYToIndex(u.GetX(), u.GetY()), true);

            // The given cell is marked visited and acts as a wall, so groups that meet only
            // through it stay apart.
            if (u == hex)
                return;

            // The seed is already the list's first entry, so it is not added twice.
            if (u != graph[0])
                graph.Add(u);

            for (int i = 0; i < u.neighbors.Count; i++)
            {
                if (u.neighbors[i] != null && !u.neighbors[i].IsEmpty && !visited.ContainsKey(ShipGridCreator.XYToIndex(u.neighbors[i].GetX(), u.neighbors[i].GetY())))
                    Dfs(u.neighbors[i], visited, graph);
            }
        }
        catch (IndexOutOfRangeException)
        {

        }
    }

    static void FindGraphSurroundingPoints(int i, List<HexHolder> graph)
    {
        if (surroundingPoints[i] == null)
            surroundingPoints[i] = new List<HexHolder>();
        else
            surroundingPoints[i].Clear();

        foreach (var f in graph)
        {
            foreach (var n in f.neighbors)
            {
                // Only empty neighbors count as border, and each is stored once per group.
                if (n != null && n.IsEmpty && !surroundingPoints[i].Contains(n))
                {
                    surroundingPoints[i].Add(n);
                }
            }
        }

    }

    static void FindIntersections(int graphsCount)
    {
        List<HexHolder> tmpIntersections = new List<HexHolder>();
        // fewer than two groups around the cell: nothing to intersect
        if (graphsCount < 2)
            return;

        foreach (var f in surroundingPoints[0])
        {
            if (surroundingPoints[1].Contains(f))
            {
                tmpIntersections.Add(f);
            }
        }
        // Example: borders {A, B, C} and {B, C, D} give {B, C}; a third border {C, E} narrows that
        // to {C}.
        if (graphsCount == 3)
        {
            foreach (var f in tmpIntersections)
            {
                if (surroundingPoints[2].Contains(f))
                {
                    intersections.Add(f);
                }
            }
        }
        else
            intersections = tmpIntersections;
    }
}
