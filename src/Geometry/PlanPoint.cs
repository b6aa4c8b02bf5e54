using System.Globalization;

namespace Sect_Prof_On_Plan.Geometry
{
    // A plan (map) 3D point: X, Y and elevation.
    public readonly struct PlanPoint
    {
        public readonly double X;
        public readonly double Y;
        /// <summary>
        /// Carries the elevation through unchanged; ToPoint2 discards it.
        /// </summary>
        public readonly double Z;   // elevation

        public PlanPoint(double x, double y, double z) { X = x; Y = y; Z = z; }

        // Planar projection; Z is dropped.
        public Point2 ToPoint2() { return new Point2(X, Y); }

        public override string ToString()
        {
            // Round-trip R format with the invariant culture, so logged coordinates read back
            // exactly on any locale.
            return string.Format(CultureInfo.InvariantCulture, "({0:R}, {1:R}, {2:R})", X, Y, Z);
        }
    }
}
