/*
 * Checks how SampleLineMapper turns a section offset and elevation into a plan point, along a
 * sample line given as side-tagged vertices and a crossing point. Mapper builds a mapper from
 * tuples with the crossing on Y = 0. Maps checks the plan X and Y, checks that Z keeps the
 * elevation of 100, and checks whether the point was extended past the line's ends.
 */
using System.Collections.Generic;
using Sect_Prof_On_Plan.Geometry;
using Xunit;

namespace Sect_Prof_On_Plan.Tests
{
    public class SampleLineMapperTests
    {
        private static SampleLineMapper Mapper(double crossX, params (double X, double Y, int Side)[] vertices)
        {
            var list = new List<(Point2, int)>();
            foreach (var v in vertices)
            {
                list.Add((new Point2(v.X, v.Y), v.Side));
            }
            return new SampleLineMapper(list, new Point2(crossX, 0));
        }

        private static void Maps(SampleLineMapper mapper, double offset, double x, double y, bool extrapolated)
        {
            PlanPoint p = mapper.Map(offset, 100, out bool extended);
            Assert.Equal(x, p.X, 9);
            Assert.Equal(y, p.Y, 9);
            Assert.Equal(100, p.Z);
            Assert.Equal(extrapolated, extended);
        }

        [Fact]
        public void SidesListedRightToLeftAreReversedAndEitherEndExtends()
        {
            // Once reordered Left to Right, offsets run toward −Y, so −5 lands at Y 5. −15 and 12
            // fall past the ends at ±10 and are extended.
            SampleLineMapper mapper = Mapper(0, (0, -10, SampleSide.Right), (0, 10, SampleSide.Left));

            Assert.True(mapper.OrientationKnown);
            Assert.Empty(mapper.Issues);
            Maps(mapper, -5, 0, 5, false);
            Maps(mapper, -15, 0, 15, true);
            Maps(mapper, 12, 0, -12, true);
        }

        [Fact]
        public void SidesOutOfOrderFollowTheTrendWithAnIssue()
        {
            // Left is above Right but Center lies below both, so the sides disagree; the mapper
            // still follows the downward Left-to-Right trend, and offset 5 reaches Y −5.
            SampleLineMapper mapper = Mapper(0, (0, 10, SampleSide.Left), (0, 5, SampleSide.Right), (0, -10, SampleSide.Center));

            Assert.True(mapper.OrientationKnown);
            Assert.Equal(GeometryIssue.CodeSidesInconsistent, Assert.Single(mapper.Issues).Code);
            Maps(mapper, 5, 0, -5, false);
        }

        [Fact]
        public void NoUsableSideKeepsTheGivenOrderWithAnIssue()
        {
            // Center and the unknown side −1 give no direction, so the listed order from Y −10
            // upward is kept and offset 5 lands at Y 5.
            SampleLineMapper mapper = Mapper(0, (0, -10, SampleSide.Center), (0, 10, -1));

            Assert.True(mapper.IsValid);
            Assert.False(mapper.OrientationKnown);
            Assert.Equal(GeometryIssue.CodeOrientationUnknown, Assert.Single(mapper.Issues).Code);
            Maps(mapper, 5, 0, 5, false);
        }

        [Fact]
        public void ACrossingOffTheLineIsMeasuredFromItsFoot()
        {
            // The crossing 5,0 is 5 units off the line X = 0, so offsets are measured from its
            // foot at 0,0 and offset 2 lands at 0,−2.
            SampleLineMapper mapper = Mapper(5, (0, 10, SampleSide.Left), (0, -10, SampleSide.Right));

            Assert.Equal(GeometryIssue.CodeCrossingOffLine, Assert.Single(mapper.Issues).Code);
            Assert.Equal(5, mapper.CrossingDistance, 9);
            Maps(mapper, 2, 0, -2, false);
        }

        [Fact]
        public void ALineOfOneDistinctPointMapsAlongX()
        {
            // Both vertices are 1,1, so offsets step along X from the crossing: offset 3 gives
            // 3,0, and the point is flagged as extended.
            SampleLineMapper mapper = Mapper(0, (1, 1, SampleSide.Left), (1, 1, SampleSide.Right));

            Assert.False(mapper.IsValid);
            Assert.Equal(GeometryIssue.CodeDegenerateSampleLine, Assert.Single(mapper.Issues).Code);
            Maps(mapper, 3, 3, 0, true);

            // A NaN crossing makes the input invalid even though the line itself is usable.
            SampleLineMapper crossing = Mapper(double.NaN, (0, 10, SampleSide.Left), (0, -10, SampleSide.Right));
            Assert.False(crossing.IsValid);
            Assert.Equal(GeometryIssue.CodeInvalidInput, Assert.Single(crossing.Issues).Code);
        }

        [Fact]
        public void AnOffsetPastABendFollowsTheNextSegment()
        {
            // The line runs 20 down and then 10 across, so Length is 30. Offset 15 goes 10 down to
            // the bend at 0,−10, then 5 along the next segment to 5,−10.
            SampleLineMapper mapper = Mapper(0, (0, 10, SampleSide.Left), (0, -10, SampleSide.Center), (10, -10, SampleSide.Right));

            Assert.Equal(30, mapper.Length, 9);
            Maps(mapper, 15, 5, -10, false);
        }
    }
}
