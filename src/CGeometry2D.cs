/*
 * Plane geometry on double points and lines (segments from a to b): cross and dot products,
 * distances of a point to a line or a segment, the foot of a perpendicular, line intersection and
 * the point-in-convex-polygon test. Block proxies use it to raster rotated boxes, the scene to test
 * unit collisions and transfer doors. Values within BlockDefine.zero of 0 count as 0.
 */
using System;

namespace OBBENOR
{
    public struct point
    {
        public double x;
        public double y;

        public point(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct line
    {
        public point a;
        public point b;
    }

    public static class CGeometry2D
    {
        /// <summary>
        /// Cross product (p1 - p0) x (p2 - p0): positive when p2 lies left of p0->p1.
        /// </summary>
        private static double xmult(point p1, point p2, point p0)
        {
            return (p1.x - p0.x) * (p2.y - p0.y) - (p2.x - p0.x) * (p1.y - p0.y);
        }

        /// <summary>
        /// Dot product (p1 - p0) . (p2 - p0).
        /// </summary>
        public static double dmult(point p1, point p2, point p0)
        {
            return (p1.x - p0.x) * (p2.x - p0.x) + (p1.y - p0.y) * (p2.y - p0.y);
        }

        public static double distance(point p1, point p2)
        {
            return Math.Sqrt(distance2(p1, p2));
        }

        public static double distance2(point p1, point p2)
        {
            return (p1.x - p2.x) * (p1.x - p2.x) + (p1.y - p2.y) * (p1.y - p2.y);
        }

        public static bool dots_inline(point p1, point p2, point p3)
        {
            return BlockDefine.zero(xmult(p1, p2, p3));
        }

        public static bool parallel(line u, line v)
        {
            return BlockDefine.zero((u.a.x - u.b.x) * (v.a.y - v.b.y) - (v.a.x - v.b.x) * (u.a.y - u.b.y));
        }

        /// <summary>
        /// Whether segments u and v meet, their ends included.
        /// </summary>
        public static bool intersect_in(line u, line v)
        {
            if (!dots_inline(u.a, u.b, v.a) || !dots_inline(u.a, u.b, v.b))
            {
                return xmult(u.a, v.a, u.b) * xmult(u.a, v.b, u.b) <= 0 && xmult(v.a, u.a, v.b) * xmult(v.a, u.b, v.b) <= 0;
            }
            return _dot_online_in(u.a, v) || _dot_online_in(u.b, v) || _dot_online_in(v.a, u) || _dot_online_in(v.b, u);
        }

        /// <summary>
        /// The point where the lines through u and v cross; they must not be parallel.
        /// </summary>
        public static point intersection(line u, line v)
        {
            point ret = u.a;
            double t = ((u.a.x - v.a.x) * (v.a.y - v.b.y) - (u.a.y - v.a.y) * (v.a.x - v.b.x))
                / ((u.a.x - u.b.x) * (v.a.y - v.b.y) - (u.a.y - u.b.y) * (v.a.x - v.b.x));
            ret.x += (u.b.x - u.a.x) * t;
            ret.y += (u.b.y - u.a.y) * t;
            return ret;
        }

        /// <summary>
        /// Foot of the perpendicular from p onto the line through l.
        /// </summary>
        public static point ptoline(point p, line l)
        {
            line perpendicular;
            perpendicular.a = p;
            perpendicular.b = new point(p.x + l.a.y - l.b.y, p.y + l.b.x - l.a.x);
            return intersection(perpendicular, l);
        }

        public static double disptoline(point p, line l)
        {
            return Math.Abs(xmult(p, l.a, l.b)) / distance(l.a, l.b);
        }

        /// <summary>
        /// Distance from p to the segment l, whose length is dLineLength.
        /// </summary>
        public static double disptoseg(point p, line l, double dLineLength)
        {
            if (BlockDefine.zero(dLineLength) || dmult(p, l.b, l.a) < 0 || dmult(p, l.a, l.b) < 0)
            {
                return Math.Sqrt(Math.Min(distance2(p, l.a), distance2(p, l.b)));
            }
            return Math.Abs(xmult(p, l.a, l.b)) / dLineLength;
        }

        /// <summary>
        /// Whether q lies inside the convex polygon of the first n points of p (either turning
        /// sense), its border included.
        /// </summary>
        public static bool inside_convex(point q, int n, point[] p)
        {
            bool bLeft = false;
            bool bRight = false;
            for (int i = 0; i < n; i++)
            {
                int nSign = BlockDefine._sign(xmult(p[(i + 1) % n], q, p[i]));
                bLeft |= nSign == 1;
                bRight |= nSign == 2;
            }
            return !(bLeft && bRight);
        }

        private static bool _dot_online_in(point p, line l)
        {
            return BlockDefine.zero(xmult(p, l.a, l.b)) && (l.a.x - p.x) * (l.b.x - p.x) < 0.01 && (l.a.y - p.y) * (l.b.y - p.y) < 0.01;
        }
    }
}
