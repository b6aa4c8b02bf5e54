// Stand-in of the host's Autodesk.AutoCAD.Geometry API: only what the plug-in uses.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>A point in 3D.</summary>
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static Point3d Origin => new Point3d(0.0, 0.0, 0.0);

        public double DistanceTo(Point3d other)
        {
            double dx = other.X - X, dy = other.Y - Y, dz = other.Z - Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>The point moved by the affine matrix.</summary>
        public Point3d TransformBy(Matrix3d m)
        {
            return new Point3d(
                m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3],
                m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3],
                m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3]);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.####},{1:0.####},{2:0.####})", X, Y, Z);
        }
    }

    /// <summary>A vector in 3D.</summary>
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public static Vector3d ZAxis => new Vector3d(0.0, 0.0, 1.0);
    }

    /// <summary>A 4x4 transformation matrix; the default value is the identity.</summary>
    public struct Matrix3d
    {
        private readonly double[] _cells;

        private Matrix3d(double[] cells)
        {
            _cells = cells;
        }

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public double this[int row, int column]
        {
            get { return _cells == null ? (row == column ? 1.0 : 0.0) : _cells[row * 4 + column]; }
        }
    }
}
