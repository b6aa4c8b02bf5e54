/*
 * Runs the plugin's commands end to end on a Drawing fixture that is built with the answers for
 * the command prompts, then checks the entities, layers, output text and transient markers that
 * are left behind. Each test disposes its Drawing when it ends. The settings test saves settings
 * through SettingsManager before its run. The marker test compares
 * TransientManager.CurrentTransientManager.Shown before and after commands, regens and plugin
 * termination.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil.DatabaseServices;
using Sect_Prof_On_Plan.Core;
using Xunit;

namespace Sect_Prof_On_Plan.Tests
{
    /// <summary>The commands as a user runs them, with the default settings unless saved otherwise.</summary>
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
                // The step (along, 2·along) has length along·√5 = 10, so the two points sit 10
                // units either side of 1050,2000 on a slope of −2, at elevations 100 and 105.
                double along = 10 / System.Math.Sqrt(5);
                Drawing.Near(1050 - along, 2000 + 2 * along, 100, cogo[0].Location);
                Drawing.Near(1050 + along, 2000 - 2 * along, 105, cogo[1].Location);
                Polyline3d polyline = Assert.Single(drawing.All<Polyline3d>());
                // The polyline's vertices must match the CogoPoint locations in the same order, so
                // it joins the points as they were created.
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
                // With default settings the points go on C-SCT-POINTS and the polyline on
                // C-SCT-LINE.
                Assert.All(cogo, c => Assert.Equal("C-SCT-POINTS", c.Layer));
                Polyline3d polyline = Assert.Single(drawing.All<Polyline3d>());
                Assert.Equal("C-SCT-LINE", polyline.Layer);
                var vertices = drawing.Vertices(polyline);
                Assert.Equal(cogo.Select(c => c.Location), vertices);
                // All three points lie on Y = 2000: the middle point is at 1150,2000,105 and the
                // last vertex at 1170,2000,110.
                Drawing.Near(1170, 2000, 110, vertices[2]);
            }
        }

        [Fact]
        public void SavedSettingsLoadBackAndTheNextRunWritesWithThem()
        {
            using (var drawing = new Drawing("100,-90", "50,-95", "150,-85", ""))
            {
                // PointLine mode writes DBPoints rather than CogoPoints, plus a polyline, and
                // colours 3 and 5 go to the two named layers.
                var saved = new UserSettings("PLAN PTS", "PLAN-LINE", 3, 5, 6, 1, "Circle", "Continuous", "PointLine", false);
                Assert.True(SettingsManager.Save(saved));
                // SameAs compares every loaded field with the saved one, so a setting that fails
                // the round trip fails here before any run.
                Assert.True(SettingsManager.Load().SameAs(saved));

                new Commands().ProfileToPlanNet();

                Assert.Empty(drawing.All<CogoPoint>());
                DBPoint[] points = drawing.All<DBPoint>();
                Assert.Equal(2, points.Length);
                Assert.All(points, p => Assert.Equal("PLAN PTS", p.Layer));
                Assert.Equal("PLAN-LINE", Assert.Single(drawing.All<Polyline3d>()).Layer);
                Assert.Equal(3, drawing.Layer("PLAN PTS").Color.ColorIndex);
                Assert.Equal(5, drawing.Layer("PLAN-LINE").Color.ColorIndex);
                Assert.DoesNotContain("Temp geometry maintained", drawing.Output);
            }
        }

        [Fact]
        public void KeptMarkersStayUntilRegenAndTerminateReleasesTheRest()
        {
            // Shown is shared across the process, so counts are compared with the value taken
            // before the test, not with zero.
            var shown = TransientManager.CurrentTransientManager.Shown;
            int before = shown.Count;
            using (var drawing = new Drawing("100,-90", "50,-95", "150,-85", ""))
            {
                new Commands().ProfileToPlanNet();
                int kept = shown.Count;
                Assert.True(kept > before);

                // LINE does not clear markers, so the kept ones stay; REGEN then removes exactly
                // those this run added.
                drawing.Doc.RaiseCommandWillStart("LINE");
                Assert.Equal(kept, shown.Count);
                drawing.Doc.RaiseCommandWillStart("REGEN");
                Assert.Equal(before, shown.Count);
                Assert.Contains("Temp geometry cleared.", drawing.Output);

                // New answers are queued on the same drawing so a second run can add markers
                // again.
                drawing.Answer("100,-90", "50,-95", "");
                new Commands().ProfileToPlanNet();
                Assert.True(shown.Count > before);
                // Terminate must release the markers still shown, bringing the count back to where
                // it started.
                new PluginEntryPoint().Terminate();
                Assert.Equal(before, shown.Count);
            }
        }
    }
}
