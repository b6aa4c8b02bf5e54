using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Xunit;

namespace Sect_Prof_On_Plan.Tests
{
    /// <summary>The commands as a user runs them, with the default settings.</summary>
    public class JobTests
    {
        [Fact]
        public void SectionToPlanPutsEachOffsetOnItsSideOfTheAlignment()
        {
            // The sample line's vertices are listed right side first.
            using (var drawing = new Drawing("20,10", "10,10", "30,15", ""))
            {
                new Commands().SectionToPlanNet();

                CogoPoint[] cogo = drawing.All<CogoPoint>();
                Assert.Equal(2, cogo.Length);
                double along = 10 / System.Math.Sqrt(5);
                Drawing.Near(1050 - along, 2000 + 2 * along, 100, cogo[0].Location);
                Drawing.Near(1050 + along, 2000 - 2 * along, 105, cogo[1].Location);
                Polyline3d polyline = Assert.Single(drawing.All<Polyline3d>());
                Assert.Equal(cogo.Select(c => c.Location), drawing.Vertices(polyline));
                Assert.DoesNotContain("[Warning]", drawing.Output);
            }
        }

        [Fact]
        public void ProfileToPlanCreatesCogoPointsAndPolylineAtThePickedStations()
        {
            using (var drawing = new Drawing("100,-90", "50,-90", "150,-85", "170,-80", ""))
            {
                new Commands().ProfileToPlanNet();

                CogoPoint[] cogo = drawing.All<CogoPoint>();
                Assert.Equal(3, cogo.Length);
                Drawing.Near(1150, 2000, 105, cogo[1].Location);
                Assert.All(cogo, c => Assert.Equal("C-SCT-POINTS", c.Layer));
                Polyline3d polyline = Assert.Single(drawing.All<Polyline3d>());
                Assert.Equal("C-SCT-LINE", polyline.Layer);
                var vertices = drawing.Vertices(polyline);
                Assert.Equal(cogo.Select(c => c.Location), vertices);
                Drawing.Near(1170, 2000, 110, vertices[2]);
            }
        }
    }
}
