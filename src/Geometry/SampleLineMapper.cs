using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sect_Prof_On_Plan.Geometry
{
    // A stable reason a mapping could not be produced or fully trusted.
    public sealed class GeometryIssue
    {
        public const string CodeDegenerateSampleLine   = "SampleLineDegenerate";
        public const string CodeCrossingOffLine        = "CrossingNotOnSampleLine";
        public const string CodeOrientationUnknown     = "SampleLineOrientationUnknown";
        public const string CodeSidesInconsistent      = "SampleLineSidesInconsistent";
        public const string CodeInvalidInput           = "InvalidInput";

        public GeometryIssue(string code, string message)
        {
            // Null is stored as empty, so Code and Message are never null.
            Code = code ?? string.Empty;
            Message = message ?? string.Empty;
        }

        public string Code { get; }
        public string Message { get; }

        public override string ToString() { return Code + ": " + Message; }
    }

    // Maps section offsets onto the sample line in plan.
    //
    // The vertices are oriented Left -> Right from their side attributes where those are usable.
    // Offset zero is the point of the sample line closest to the alignment crossing; an offset is
    // walked along the sample line from there, and beyond either end the first or last segment is
    // extended (the result is then flagged as extrapolated).
    public sealed class SampleLineMapper
    {
        // Consecutive sample-line vertices closer than this are one vertex.
        public const double DuplicateVertexTolerance = 1e-8;

        // How far the crossing may lie off the sample line before an issue is reported.
        public const double DefaultCrossingTolerance = 0.001;

        // Slack at the sample-line ends, relative to its length, before a point counts as extrapolated.
        private const double EndSlackRelative = 1e-9;

        // Sample-line vertex side values.
        private const int SideLeft = SampleSide.Left;
        /// <summary>
        /// Values outside 0 to 2 count as no side at all.
        /// </summary>
        private const int SideRight = SampleSide.Right;
        private const int SideCenter = SampleSide.Center;

        private readonly double[] _cum;        // cumulative along-sample-line distance at each vertex
        private readonly Point2[] _dir;        // unit direction of each segment
        private readonly Point2 _crossing;     // the alignment crossing as given
        private readonly Point2 _foot;         // closest point of the sample line to the crossing
        /// <summary>
        /// Stays 0 if no segment gets closer than double.MaxValue, which can happen only with
        /// non-finite geometry that is rejected earlier.
        /// </summary>
        private readonly int _footSegment;     // segment holding _foot
        private readonly double _total;

        private readonly List<Point2> _vertices = new List<Point2>();
        private readonly List<GeometryIssue> _issues = new List<GeometryIssue>();

        public SampleLineMapper(IList<(Point2 Point, int Side)> vertices,
                                Point2 crossing,
                                double crossingTolerance = DefaultCrossingTolerance)
        {
            _crossing = crossing;
            _foot = crossing;
            // Left empty on early returns; Map checks IsValid before it indexes them.
            _cum = new double[0];
            _dir = new Point2[0];

            if (!crossing.IsFinite)
            {
                AddIssue(GeometryIssue.CodeInvalidInput, "alignment crossing point is not a finite coordinate.");
                // Without a finite crossing nothing can be measured, so IsValid stays false.
                return;
            }

            // Bank the vertices in SDK order, folding a point that coincides with its neighbour into one
            // vertex and skipping non-finite points.
            List<int> sides = new List<int>();
            int discardedNonFinite = 0;
            if (vertices != null)
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    Point2 p = vertices[i].Point;
                    int side = vertices[i].Side;
                    if (!p.IsFinite) { discardedNonFinite++; continue; }
                    int last = _vertices.Count - 1;
                    // Only neighbouring vertices are merged; a path that comes back to an earlier
                    // point keeps both.
                    if (last >= 0 && Point2.Distance(_vertices[last], p) < DuplicateVertexTolerance)
                    {
                        // One vertex reported twice: keep a Left or Right side in preference to any other.
                        if (!IsLeftOrRight(sides[last]) && IsLeftOrRight(side)) sides[last] = side;
                        continue;
                    }
                    _vertices.Add(p);
                    sides.Add(side);
                }
            }

            if (discardedNonFinite > 0)
            {
                AddIssue(GeometryIssue.CodeInvalidInput, string.Format(CultureInfo.InvariantCulture,
                    "{0} sample-line vertex/vertices with non-finite coordinates ignored.", discardedNonFinite));
            }

            // One distinct point has no direction; Map then moves along +X from the crossing.
            if (_vertices.Count < 2)
            {
                AddIssue(GeometryIssue.CodeDegenerateSampleLine, "sample line has fewer than 2 distinct vertices; offsets are mapped along +X as a fallback.");
                return;
            }

            bool reverse;
            bool consistent;
            OrientationKnown = DetermineOrientation(sides, out reverse, out consistent);
            if (reverse)
            {
                // Sides are reversed too, so they stay aligned with their vertices.
                _vertices.Reverse();
                sides.Reverse();
            }

            if (!OrientationKnown)
            {
                // Still valid: the mapping runs in the vertex order as given.
                AddIssue(GeometryIssue.CodeOrientationUnknown, "sample-line vertices carry no usable Left/Right side; SDK vertex order assumed to run Left -> Right.");
            }
            else if (!consistent)
            {
                AddIssue(GeometryIssue.CodeSidesInconsistent, "sample-line vertex sides are not ordered Left -> Center -> Right; orientation taken from the overall trend.");
            }

            int n = _vertices.Count;
            _cum = new double[n];
            _dir = new Point2[n - 1];
            for (int i = 0; i < n - 1; i++)
            {
                // Never zero, because vertices closer than the duplicate tolerance were merged.
                Point2 d = _vertices[i + 1] - _vertices[i];
                double len = d.Length;
                _dir[i] = d * (1.0 / len);
                _cum[i + 1] = _cum[i] + len;
            }
            _total = _cum[n - 1];

            // The foot of the crossing: the closest point over all segments, each clamped to its ends.
            double closest = double.MaxValue;
            for (int i = 0; i < n - 1; i++)
            {
                double segmentLength = _cum[i + 1] - _cum[i];
                double along = Point2.Dot(crossing - _vertices[i], _dir[i]);
                // Clamped to the segment, so a crossing beyond a bend lands at the vertex. With
                // segment length 10 and projection -3, along becomes 0.
                if (along < 0.0) along = 0.0;
                else if (along > segmentLength) along = segmentLength;

                Point2 candidate = _vertices[i] + _dir[i] * along;
                double distance = Point2.Distance(candidate, crossing);
                // A strict less-than keeps the earlier segment on a tie, such as a crossing
                // exactly at a shared vertex.
                if (distance < closest)
                {
                    closest = distance;
                    _foot = candidate;
                    _footSegment = i;
                    ChainageAtCrossing = _cum[i] + along;
                }
            }
            CrossingDistance = closest;

            // A tolerance that is zero, negative, NaN or infinite falls back to the default.
            double tolerance = crossingTolerance > 0.0 && !double.IsNaN(crossingTolerance) && !double.IsInfinity(crossingTolerance)
                ? crossingTolerance
                : DefaultCrossingTolerance;
            // Only reported; the foot is still used, so IsValid stays true.
            if (closest > tolerance)
            {
                AddIssue(GeometryIssue.CodeCrossingOffLine, string.Format(CultureInfo.InvariantCulture,
                    "alignment crossing is {0:0.######} from the sample line (tolerance {1:0.######}); the closest point is used.",
                    closest, tolerance));
            }

            IsValid = true;
        }

        public bool IsValid { get; }

        public bool OrientationKnown { get; }

        // Along-sample-line distance from the first (Left) vertex to the foot of the crossing.
        public double ChainageAtCrossing { get; }

        // Plan distance between the crossing and its foot on the sample line.
        public double CrossingDistance { get; }

        public double Length { get { return _total; } }

        // The geometry, in the orientation the mapping actually uses (Left -> Right).
        public IReadOnlyList<Point2> OrientedVertices { get { return _vertices; } }

        public IReadOnlyList<GeometryIssue> Issues { get { return _issues; } }

        // Plan point for an offset from the crossing, at the given elevation. A non-finite offset
        // gives the crossing itself; an invalid sample line maps the offset along +X.
        public PlanPoint Map(double offset, double elevation, out bool extrapolated)
        {
            if (double.IsNaN(offset) || double.IsInfinity(offset))
            {
                extrapolated = true;
                // Flagged as extrapolated so callers treat it as an untrusted position.
                return new PlanPoint(_crossing.X, _crossing.Y, elevation);
            }

            if (!IsValid)
            {
                extrapolated = true;
                return new PlanPoint(_crossing.X + offset, _crossing.Y, elevation);
            }

            double chainage = ChainageAtCrossing + offset;
            // Never smaller than 1e-9 absolute. With length 500 the slack is 5e-7, so points that
            // close to an end still count as on the line.
            double slack = EndSlackRelative * Math.Max(1.0, _total);
            int lastSegment = _dir.Length - 1;
            Point2 plan;

            if (chainage < -slack)
            {
                extrapolated = true;
                // Chainage is negative here, so the point lies back along the first segment's
                // direction, before vertex 0.
                plan = _vertices[0] + _dir[0] * chainage;
            }
            else if (chainage > _total + slack)
            {
                extrapolated = true;
                // Runs on past the last vertex along the final segment's direction. At chainage
                // total+2 the point is 2 units past the end.
                plan = _vertices[lastSegment + 1] + _dir[lastSegment] * (chainage - _total);
            }
            else
            {
                extrapolated = false;
                if (chainage >= _cum[_footSegment] - slack && chainage <= _cum[_footSegment + 1] + slack)
                {
                    // Still on the foot's own segment: walk straight from the foot.
                    plan = _foot + _dir[_footSegment] * offset;
                }
                else
                {
                    int segment = FindSegment(chainage);
                    plan = _vertices[segment] + _dir[segment] * (chainage - _cum[segment]);
                }
            }

            return new PlanPoint(plan.X, plan.Y, elevation);
        }

        // First segment whose end lies at or beyond the chainage; the last segment otherwise.
        private int FindSegment(double chainage)
        {
            int lastSegment = _dir.Length - 1;
            for (int i = 0; i < lastSegment; i++)
            {
                // A linear scan; on a tie at a vertex the earlier segment wins.
                if (chainage <= _cum[i + 1]) return i;
            }
            return lastSegment;
        }

        private static bool IsLeftOrRight(int side)
        {
            return side == SideLeft || side == SideRight;
        }

        // Fits the trend of the side rank (Left 0, Center 1, Right 2) against the vertex index.
        // Returns false when fewer than two vertices carry a side or there is no trend; reverse is
        // set when the sides run Right -> Left, consistent is cleared when the ranks are not monotone.
        private static bool DetermineOrientation(List<int> sides, out bool reverse, out bool consistent)
        {
            reverse = false;
            consistent = true;

            List<double> indexes = new List<double>();
            List<double> ranks = new List<double>();
            for (int i = 0; i < sides.Count; i++)
            {
                int rank = sides[i] == SideLeft ? 0
                         : sides[i] == SideCenter ? 1
                         : sides[i] == SideRight ? 2
                         : -1;
                if (rank >= 0)
                {
                    indexes.Add(i);
                    ranks.Add(rank);
                }
            }

            // At least two ranked vertices are needed before a trend can exist.
            if (indexes.Count < 2) return false;

            double meanIndex = 0.0;
            double meanRank = 0.0;
            for (int i = 0; i < indexes.Count; i++)
            {
                meanIndex += indexes[i];
                meanRank += ranks[i];
            }
            meanIndex /= indexes.Count;
            meanRank /= indexes.Count;

            double covariance = 0.0;
            for (int i = 0; i < indexes.Count; i++)
            {
                covariance += (indexes[i] - meanIndex) * (ranks[i] - meanRank);
            }

            // A flat trend, for example all Center, or Left and Right in balance, gives no
            // orientation.
            if (covariance == 0.0) return false;

            // Example: sides Right, Center, Left at indexes 0 to 2 give a negative covariance, so
            // the vertices get reversed.
            reverse = covariance < 0.0;
            for (int i = 1; i < indexes.Count; i++)
            {
                double step = ranks[i] - ranks[i - 1];
                // Steps are taken between ranked vertices only; unranked vertices in between are
                // skipped.
                if (reverse ? step > 0.0 : step < 0.0)
                {
                    consistent = false;
                    break;
                }
            }
            return true;
        }

        private void AddIssue(string code, string message)
        {
            _issues.Add(new GeometryIssue(code, message));
        }
    }
}
