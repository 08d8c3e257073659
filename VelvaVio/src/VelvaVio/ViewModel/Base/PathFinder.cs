using System;
using System.Collections.Generic;
using System.Windows;

namespace VelvaVio.ViewModel.Base
{
    /// <summary>
    /// Routes a connection as right-angled segments: out of the source connector by a margin in
    /// the direction it faces, across, and into the sink connector from the side it faces. A
    /// route that would double back through an item goes round it instead.
    /// </summary>
    public static class PathFinder
    {
        const double margin = 20;

        public static List<Point> GetConnectionLine(ConnectorInfo source, ConnectorInfo sink, bool showLastLine)
        {
            return GetConnectionLineWithDetours(source, new List<Point>(), sink, showLastLine);
        }

        /// <summary>
        /// Route to a free point, as while a connection is being drawn; the point is entered as
        /// if it were a connector facing preferredOrientation.
        /// </summary>
        public static List<Point> GetConnectionLine(ConnectorInfo source, Point sinkPoint, ConnectorOrientation preferredOrientation)
        {
            ConnectorInfo sink = new ConnectorInfo()
            {
                DesignerItemLeft = sinkPoint.X,
                DesignerItemTop = sinkPoint.Y,
                DesignerItemSize = new Size(0, 0),
                Position = sinkPoint,
                Orientation = preferredOrientation
            };
            return GetConnectionLine(source, sink, true);
        }

        public static List<Point> GetConnectionLineWithDetours(ConnectorInfo source, List<Point> detours, ConnectorInfo sink, ConnectorOrientation preferredOrientation)
        {
            ConnectorInfo end = new ConnectorInfo()
            {
                DesignerItemLeft = sink.DesignerItemLeft,
                DesignerItemTop = sink.DesignerItemTop,
                DesignerItemSize = sink.DesignerItemSize,
                Position = sink.Position,
                Orientation = preferredOrientation,
                Symbol = sink.Symbol
            };
            return GetConnectionLineWithDetours(source, detours, end, true);
        }

        /// <summary>
        /// The route passes through every detour point in order. Without showLastLine it stops at
        /// the point just outside the sink connector.
        /// </summary>
        public static List<Point> GetConnectionLineWithDetours(ConnectorInfo source, List<Point> detours, ConnectorInfo sink, bool showLastLine)
        {
            List<Point> points = new List<Point>();
            Point start = source.Position;
            Point end = sink.Position;
            Point a = Offset(start, source.Orientation);
            Point b = Offset(end, sink.Orientation);

            // Directions of travel: out of the source, and into the sink (opposite to the side
            // the sink faces). A connector facing nowhere takes the direction of the other end.
            Vector dirS = Direction(source.Orientation);
            Vector dirE = -Direction(sink.Orientation);
            if (dirS.Length == 0) dirS = Dominant(b - a);
            if (dirE.Length == 0) dirE = Dominant(b - a);

            points.Add(start);
            points.Add(a);
            if (detours == null || detours.Count == 0)
            {
                Route(points, a, b, dirS, dirE, source, sink);
            }
            else
            {
                Point current = a;
                bool horizontal = dirS.X != 0;
                foreach (Point d in detours)
                {
                    // Turn at the detour's row or column, so each leg stays square.
                    points.Add(horizontal ? new Point(d.X, current.Y) : new Point(current.X, d.Y));
                    points.Add(d);
                    horizontal = !horizontal;
                    current = d;
                }
                points.Add(dirE.X != 0 ? new Point(current.X, b.Y) : new Point(b.X, current.Y));
            }
            points.Add(b);
            if (showLastLine)
            {
                points.Add(end);
            }
            return Simplify(points);
        }

        static void Route(List<Point> points, Point a, Point b, Vector dirS, Vector dirE, ConnectorInfo source, ConnectorInfo sink)
        {
            bool sH = dirS.X != 0;
            bool eH = dirE.X != 0;
            if (sH && eH)
            {
                if (dirS.X == dirE.X)
                {
                    if ((b.X - a.X) * dirS.X >= 0)
                    {
                        double mx = (a.X + b.X) / 2;
                        points.Add(new Point(mx, a.Y));
                        points.Add(new Point(mx, b.Y));
                    }
                    else
                    {
                        double y = RoundY(source, sink);
                        points.Add(new Point(a.X, y));
                        points.Add(new Point(b.X, y));
                    }
                }
                else
                {
                    double x = dirS.X > 0 ? Math.Max(a.X, b.X) : Math.Min(a.X, b.X);
                    points.Add(new Point(x, a.Y));
                    points.Add(new Point(x, b.Y));
                }
            }
            else if (!sH && !eH)
            {
                if (dirS.Y == dirE.Y)
                {
                    if ((b.Y - a.Y) * dirS.Y >= 0)
                    {
                        double my = (a.Y + b.Y) / 2;
                        points.Add(new Point(a.X, my));
                        points.Add(new Point(b.X, my));
                    }
                    else
                    {
                        double x = RoundX(source, sink);
                        points.Add(new Point(x, a.Y));
                        points.Add(new Point(x, b.Y));
                    }
                }
                else
                {
                    double y = dirS.Y > 0 ? Math.Max(a.Y, b.Y) : Math.Min(a.Y, b.Y);
                    points.Add(new Point(a.X, y));
                    points.Add(new Point(b.X, y));
                }
            }
            else if (sH)
            {
                // Out sideways, into the sink from above or below: one corner when both legs
                // run forwards, else the other corner.
                if ((b.X - a.X) * dirS.X >= 0 && (b.Y - a.Y) * dirE.Y >= 0)
                    points.Add(new Point(b.X, a.Y));
                else
                    points.Add(new Point(a.X, b.Y));
            }
            else
            {
                if ((b.Y - a.Y) * dirS.Y >= 0 && (b.X - a.X) * dirE.X >= 0)
                    points.Add(new Point(a.X, b.Y));
                else
                    points.Add(new Point(b.X, a.Y));
            }
        }

        /// <summary>
        /// A row clear of both items: the gap between them when one is above the other, else
        /// below the lower one.
        /// </summary>
        static double RoundY(ConnectorInfo source, ConnectorInfo sink)
        {
            double sTop = source.DesignerItemTop, sBottom = sTop + source.DesignerItemSize.Height;
            double eTop = sink.DesignerItemTop, eBottom = eTop + sink.DesignerItemSize.Height;
            if (sBottom < eTop) return (sBottom + eTop) / 2;
            if (eBottom < sTop) return (eBottom + sTop) / 2;
            return Math.Max(sBottom, eBottom) + margin;
        }

        static double RoundX(ConnectorInfo source, ConnectorInfo sink)
        {
            double sLeft = source.DesignerItemLeft, sRight = sLeft + source.DesignerItemSize.Width;
            double eLeft = sink.DesignerItemLeft, eRight = eLeft + sink.DesignerItemSize.Width;
            if (sRight < eLeft) return (sRight + eLeft) / 2;
            if (eRight < sLeft) return (eRight + sLeft) / 2;
            return Math.Max(sRight, eRight) + margin;
        }

        static Point Offset(Point p, ConnectorOrientation orientation)
        {
            return p + Direction(orientation) * margin;
        }

        static Vector Direction(ConnectorOrientation orientation)
        {
            switch (orientation)
            {
                case ConnectorOrientation.Left: return new Vector(-1, 0);
                case ConnectorOrientation.Right: return new Vector(1, 0);
                case ConnectorOrientation.Top: return new Vector(0, -1);
                case ConnectorOrientation.Bottom: return new Vector(0, 1);
                default: return new Vector(0, 0);
            }
        }

        static Vector Dominant(Vector v)
        {
            if (Math.Abs(v.X) >= Math.Abs(v.Y))
                return new Vector(v.X < 0 ? -1 : 1, 0);
            return new Vector(0, v.Y < 0 ? -1 : 1);
        }

        /// <summary>
        /// Drops repeated points and the middle one of three on the same row or column.
        /// </summary>
        static List<Point> Simplify(List<Point> points)
        {
            List<Point> result = new List<Point>();
            foreach (Point p in points)
            {
                if (result.Count > 0 && result[result.Count - 1] == p)
                    continue;
                if (result.Count > 1)
                {
                    Point p1 = result[result.Count - 2];
                    Point p2 = result[result.Count - 1];
                    if ((p1.X == p2.X && p2.X == p.X) || (p1.Y == p2.Y && p2.Y == p.Y))
                        result.RemoveAt(result.Count - 1);
                }
                result.Add(p);
            }
            return result;
        }
    }
}
