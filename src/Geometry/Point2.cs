/*
 * An immutable 2D value type that serves as both point and vector, with Euclidean length, a
 * finiteness test, distance, dot product, addition, subtraction and scaling. Sample-line geometry
 * is built on it, and PlanPoint projects into it by dropping elevation.
 */
using System;
using System.Globalization;

namespace Sect_Prof_On_Plan.Geometry
{
    // Minimal 2D point/vector with value equality. A struct, so equality is field-wise.
    // Arithmetic is exposed for the couple of places that genuinely need vector algebra.
    public readonly struct Point2
    {
        public readonly double X;
        public readonly double Y;

        public Point2(double x, double y) { X = x; Y = y; }

        /// <summary>
        /// Euclidean norm from the origin, so (3, 4) gives 5.
        /// </summary>
        public double Length { get { return Math.Sqrt(X * X + Y * Y); } }

        /// <summary>
        /// False if either coordinate is NaN or ±infinity; SampleLineMapper uses this to reject a
        /// crossing and to skip vertices.
        /// </summary>
        public bool IsFinite { get { return !double.IsNaN(X) && !double.IsInfinity(X) && !double.IsNaN(Y) && !double.IsInfinity(Y); } }

        public static double Distance(Point2 a, Point2 b) { double dx = b.X - a.X; double dy = b.Y - a.Y; return Math.Sqrt(dx * dx + dy * dy); }
        public static double Dot(Point2 a, Point2 b) { return a.X * b.X + a.Y * b.Y; }

        public static Point2 operator +(Point2 a, Point2 b) { return new Point2(a.X + b.X, a.Y + b.Y); }
        public static Point2 operator -(Point2 a, Point2 b) { return new Point2(a.X - b.X, a.Y - b.Y); }
        public static Point2 operator *(Point2 a, double s) { return new Point2(a.X * s, a.Y * s); }
        public static Point2 operator *(double s, Point2 a) { return new Point2(a.X * s, a.Y * s); }

        public override string ToString()
        {
            // "R" with the invariant culture prints each double so it parses back to the same
            // value in any locale.
            return string.Format(CultureInfo.InvariantCulture, "({0:R}, {1:R})", X, Y);
        }
    }
}
