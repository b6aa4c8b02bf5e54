// Stand-in of the host's Civil 3D API (Autodesk.Civil.*): only what the plug-in uses, plus the
// constructors a host needs to draw alignments, sample lines and views. Alignments are chains of
// straight tangents; views draw their grid at one drawing unit per unit.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Civil.ApplicationServices
{
    /// <summary>The Civil 3D part of a drawing.</summary>
    public sealed class CivilDocument
    {
        internal CivilDocument(Database db)
        {
            CogoPoints = new CogoPointCollection(db);
        }

        public CogoPointCollection CogoPoints { get; }

        /// <summary>Null for a drawing that is not a Civil 3D drawing.</summary>
        public static CivilDocument GetCivilDocument(Database db) => db?.Civil;
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>The drawing's COGO points, numbered from 1.</summary>
    public sealed class CogoPointCollection
    {
        private readonly Database _db;
        private uint _next = 1;

        internal CogoPointCollection(Database db)
        {
            _db = db;
        }

        /// <summary>Adds a COGO point in model space; its number is the next free one.</summary>
        public ObjectId Add(Point3d location, string description, bool useNextPointNumSetting)
        {
            var point = new CogoPoint(_next++, location, description);
            ObjectId id = _db.ModelSpace.Append(point);
            point.SetDatabaseDefaults(_db);
            return id;
        }
    }

    public sealed class CogoPoint : Entity
    {
        internal CogoPoint(uint number, Point3d location, string description)
        {
            PointNumber = number;
            Location = location;
            RawDescription = description;
        }

        public uint PointNumber { get; }

        public Point3d Location { get; }

        public string RawDescription { get; }
    }

    /// <summary>A chain of straight tangents through the given points; stations start at 0.</summary>
    public sealed class Alignment : Entity
    {
        private readonly Point3d[] _points;
        private readonly double[] _stations;

        public Alignment(params Point3d[] points)
        {
            if (points == null || points.Length < 2)
            {
                throw new ArgumentException("An alignment needs two points at least.", nameof(points));
            }
            _points = points;
            _stations = new double[points.Length];
            for (int i = 1; i < points.Length; i++)
            {
                double length = Distance2d(points[i - 1], points[i]);
                if (length <= 0.0)
                {
                    throw new ArgumentException("Consecutive alignment points coincide.", nameof(points));
                }
                _stations[i] = _stations[i - 1] + length;
            }
        }

        public double StartingStation => 0.0;

        public double EndingStation => _stations[_stations.Length - 1];

        /// <summary>The plan point at the station, the offset to the right of the direction of travel.</summary>
        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            if (!(station >= StartingStation - 1e-9 && station <= EndingStation + 1e-9))
            {
                throw new ArgumentOutOfRangeException(nameof(station), "The station is outside the alignment.");
            }
            int i = 0;
            while (i < _stations.Length - 2 && station > _stations[i + 1])
            {
                i++;
            }
            Direction(i, out double dx, out double dy);
            double along = station - _stations[i];
            easting = _points[i].X + dx * along + dy * offset;
            northing = _points[i].Y + dy * along - dx * offset;
        }

        /// <summary>
        /// Station and offset (positive to the right) of the plan point, the first and last tangents
        /// extended beyond the ends; outOfRange tells whether the station lies beyond them.
        /// </summary>
        public void StationOffsetAcceptOutOfRange(double x, double y, ref double station, ref double offset, ref bool outOfRange)
        {
            double best = double.MaxValue;
            int last = _points.Length - 2;
            for (int i = 0; i <= last; i++)
            {
                Direction(i, out double dx, out double dy);
                double length = _stations[i + 1] - _stations[i];
                double along = (x - _points[i].X) * dx + (y - _points[i].Y) * dy;
                if (i > 0 && along < 0.0) along = 0.0;
                if (i < last && along > length) along = length;
                double fx = _points[i].X + dx * along, fy = _points[i].Y + dy * along;
                double distance = Math.Sqrt((x - fx) * (x - fx) + (y - fy) * (y - fy));
                if (distance < best)
                {
                    best = distance;
                    station = _stations[i] + along;
                    offset = (x - fx) * dy - (y - fy) * dx;
                }
            }
            outOfRange = station < StartingStation || station > EndingStation;
        }

        private void Direction(int segment, out double dx, out double dy)
        {
            double length = _stations[segment + 1] - _stations[segment];
            dx = (_points[segment + 1].X - _points[segment].X) / length;
            dy = (_points[segment + 1].Y - _points[segment].Y) / length;
        }

        private static double Distance2d(Point3d a, Point3d b) => Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
    }

    public sealed class SampleLineGroup : Entity
    {
        public SampleLineGroup(ObjectId parentAlignmentId)
        {
            ParentAlignmentId = parentAlignmentId;
        }

        public ObjectId ParentAlignmentId { get; }
    }

    public sealed class SampleLine : Entity
    {
        public SampleLine(ObjectId groupId, double station, params Point3d[] vertices)
        {
            GroupId = groupId;
            Station = station;
            Vertices = new SampleLineVertexCollection(vertices);
        }

        public ObjectId GroupId { get; }

        public double Station { get; }

        public SampleLineVertexCollection Vertices { get; }
    }

    public sealed class SampleLineVertexCollection
    {
        private readonly List<SampleLineVertex> _vertices = new List<SampleLineVertex>();

        internal SampleLineVertexCollection(IEnumerable<Point3d> locations)
        {
            foreach (Point3d location in locations ?? new Point3d[0])
            {
                _vertices.Add(new SampleLineVertex(location));
            }
        }

        public int Count => _vertices.Count;

        public SampleLineVertex this[int index] => _vertices[index];
    }

    public sealed class SampleLineVertex
    {
        internal SampleLineVertex(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; }
    }

    /// <summary>A view's grid: lower-left corner, the horizontal and the elevation range.</summary>
    public abstract class GraphView : Entity
    {
        protected GraphView(Point3d lowerLeft, double fromX, double toX, double fromElevation, double toElevation)
        {
            LowerLeft = lowerLeft;
            FromX = fromX;
            ToX = toX;
            FromElevation = fromElevation;
            ToElevation = toElevation;
        }

        public Point3d LowerLeft { get; }

        public double FromX { get; }

        public double ToX { get; }

        public double FromElevation { get; }

        public double ToElevation { get; }

        internal override bool HoldsPoint(double x, double y)
        {
            double u = x - LowerLeft.X, v = y - LowerLeft.Y;
            return u >= 0.0 && u <= ToX - FromX && v >= 0.0 && v <= ToElevation - FromElevation;
        }

        /// <summary>The grid values at the plan point; false outside the grid.</summary>
        protected bool Find(double x, double y, ref double horizontal, ref double elevation)
        {
            if (!HoldsPoint(x, y))
            {
                return false;
            }
            horizontal = FromX + (x - LowerLeft.X);
            elevation = FromElevation + (y - LowerLeft.Y);
            return true;
        }
    }

    /// <summary>The cross section at one sample line: offsets across, elevations up.</summary>
    public sealed class SectionView : GraphView
    {
        public SectionView(ObjectId sampleLineId, Point3d lowerLeft, double fromOffset, double toOffset, double fromElevation, double toElevation)
            : base(lowerLeft, fromOffset, toOffset, fromElevation, toElevation)
        {
            SampleLineId = sampleLineId;
        }

        public ObjectId SampleLineId { get; }

        public bool FindOffsetAndElevationAtXY(double x, double y, ref double offset, ref double elevation)
            => Find(x, y, ref offset, ref elevation);
    }

    /// <summary>The profile along an alignment: stations across, elevations up.</summary>
    public sealed class ProfileView : GraphView
    {
        public ProfileView(ObjectId alignmentId, Point3d lowerLeft, double fromStation, double toStation, double fromElevation, double toElevation)
            : base(lowerLeft, fromStation, toStation, fromElevation, toElevation)
        {
            AlignmentId = alignmentId;
        }

        public ObjectId AlignmentId { get; }

        public bool FindStationAndElevationAtXY(double x, double y, ref double station, ref double elevation)
            => Find(x, y, ref station, ref elevation);
    }
}
