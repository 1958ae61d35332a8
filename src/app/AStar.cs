/*
 * Finds shortest four-neighbour paths on a width by height grid with A*. setStatus marks cells
 * blocked, and search runs from a start cell to a goal cell. Cells are stored row by row at index
 * x + y * width. The cost and parent arrays are allocated once and reset by each search, so one
 * instance runs one search at a time. The open set is a .NET PriorityQueue ordered by steps so far
 * plus the Manhattan distance to the goal.
 */
using System.Collections.Generic;
using UnityEngine;

namespace app
{
    /// <summary>
    /// 格子上の A* 探索（上下左右に進む）。setStatus で通れないマスを指定する。
    /// </summary>
    public class AStar
    {
        private readonly int width;
        private readonly int height;
        /// <summary>
        /// One flag per cell at x + y * width; every cell starts passable.
        /// </summary>
        private readonly bool[] blocked;
        private readonly int[] cost;
        /// <summary>
        /// The previous cell on the best route found so far, followed back from the goal to build
        /// the path; the start's entry is -1.
        /// </summary>
        private readonly int[] parent;

        public AStar(int width, int height)
        {
            this.width = width;
            this.height = height;
            blocked = new bool[width * height];
            cost = new int[width * height];
            parent = new int[width * height];
        }

        private bool inside(int x, int y) => x >= 0 && y >= 0 && x < width && y < height;

        /// <summary>(x, y) を通れなく（isDisable）／通れるようにする</summary>
        public void setStatus(int x, int y, bool isDisable)
        {
            // Coordinates outside the grid are ignored without error.
            if (inside(x, y))
            {
                blocked[x + y * width] = isDisable;
            }
        }

        /// <summary>
        /// (sx, sy) から (gx, gy) への最短経路を path に入れる（出発点を除き到着点を含む）。見つからなければ false。
        /// </summary>
        public bool search(List<Vector2Int> path, int sx, int sy, int gx, int gy)
        {
            path.Clear();
            // Only the goal is checked for being blocked. An out-of-grid start or goal, or a
            // blocked goal, returns false and leaves the path empty.
            if (!inside(sx, sy) || !inside(gx, gy) || blocked[gx + gy * width])
            {
                return false;
            }
            int start = sx + sy * width, goal = gx + gy * width;
            // Setting every cost to int.MaxValue makes the c >= cost[next] test treat cells not
            // reached in this search as reachable at any cost.
            for (int i = 0; i < cost.Length; i++)
            {
                cost[i] = int.MaxValue;
            }
            var open = new PriorityQueue<int, int>();
            cost[start] = 0;
            parent[start] = -1;
            open.Enqueue(start, 0);
            while (open.Count > 0)
            {
                // A cell can sit in the queue more than once with different priorities; an older
                // entry is expanded again, but its neighbours only change when a cheaper cost
                // turns up.
                var cur = open.Dequeue();
                if (cur == goal)
                {
                    // Example: from (1,1) to (3,1) on an open grid this adds (3,1) then (2,1), and
                    // the Reverse below turns it into (2,1), (3,1).
                    for (var n = goal; n != start; n = parent[n])
                    {
                        path.Add(new Vector2Int(n % width, n / width));
                    }
                    // When start equals goal the walk adds nothing, so the goal itself becomes the
                    // single entry.
                    if (path.Count == 0)
                    {
                        path.Add(new Vector2Int(gx, gy));
                    }
                    path.Reverse();
                    return true;
                }
                int cx = cur % width, cy = cur / width;
                for (int k = 0; k < 4; k++)
                {
                    // k = 0, 1, 2, 3 steps to +x, -x, +y and -y.
                    int nx = cx + (k == 0 ? 1 : k == 1 ? -1 : 0), ny = cy + (k == 2 ? 1 : k == 3 ? -1 : 0);
                    if (!inside(nx, ny))
                    {
                        continue;
                    }
                    var next = nx + ny * width;
                    var c = cost[cur] + 1;
                    if (blocked[next] || c >= cost[next])
                    {
                        continue;
                    }
                    cost[next] = c;
                    parent[next] = cur;
                    // Priority is steps plus Manhattan distance; e.g. a step to (2,1) costing 1
                    // with the goal at (3,1) is queued at 2.
                    open.Enqueue(next, c + System.Math.Abs(gx - nx) + System.Math.Abs(gy - ny));
                }
            }
            return false;
        }
    }
}
