// Stand-in for the maker's math library (zalleLixMath): connected areas of a pixel grid, written from its callers.
using System;
using System.Collections.Generic;

namespace zalleLixMath
{
    /// <summary>
    /// Splits the valid cells of a width × height grid into areas of 4-neighbours that the caller
    /// says are connected.
    /// </summary>
    public sealed class ConnectedAreas2d
    {
        public sealed class Area
        {
            internal readonly List<Point2d> Points = new List<Point2d>();

            public int Size => Points.Count;
        }

        private readonly int width;
        private readonly int height;
        private readonly List<Area> areas = new List<Area>();

        public ConnectedAreas2d(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public IReadOnlyList<Area> Areas => areas;

        /// <summary>
        /// Replaces the areas by those of the valid cells, joining two valid neighbours when
        /// areConnected(p, neighbour) is true.
        /// </summary>
        public void CalculateFor(Func<Point2d, Point2d, bool> areConnected, Func<Point2d, bool> isValid)
        {
            areas.Clear();
            var visited = new bool[width * height];
            var queue = new Queue<Point2d>();
            var steps = new[] { new Point2d(1, 0), new Point2d(-1, 0), new Point2d(0, 1), new Point2d(0, -1) };
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var start = new Point2d(x, y);
                    if (visited[y * width + x] || !isValid(start))
                        continue;
                    var area = new Area();
                    visited[y * width + x] = true;
                    queue.Enqueue(start);
                    while (queue.Count > 0)
                    {
                        var p = queue.Dequeue();
                        area.Points.Add(p);
                        foreach (var step in steps)
                        {
                            var q = p + step;
                            if (q.X < 0 || q.Y < 0 || q.X >= width || q.Y >= height || visited[q.Y * width + q.X])
                                continue;
                            if (isValid(q) && areConnected(p, q))
                            {
                                visited[q.Y * width + q.X] = true;
                                queue.Enqueue(q);
                            }
                        }
                    }
                    areas.Add(area);
                }
        }

        public IEnumerable<Point2d> GetAreaPoints(Area area) => area.Points;
    }
}
