/*
 * Runs the section-to-plan and profile-to-plan commands end to end. Each test opens a drawing
 * through Drawing with its console answers queued, calls one command on a new Commands instance,
 * and then checks the captured console text and the CogoPoint, DBPoint and Polyline3d entities
 * left in model space. The answers are used one per prompt, in the order given, and each sequence
 * ends with an empty line where the pick session is meant to finish.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using HostExample;
using Sect_Prof_On_Plan.Core;
using Xunit;

namespace Sect_Prof_On_Plan.Tests
{
    /// <summary>The branches of a run: the pick session, the checks before it, the output and the fallback mapping.</summary>
    public class CommandFlowTests
    {
        [Fact]
        public void UndoWithNothingAClickOutsideAndFinishingWithoutPicksCreateNothing()
        {
            // The first answer picks the view. "U" comes before any point exists, "500,500" is
            // expected to fall outside the view, and the empty line finishes with no picks. All
            // three messages must then appear in the output.
            using (var drawing = new Drawing("20,10", "U", "500,500", ""))
            {
                new Commands().SectionToPlanNet();

                Assert.Contains("Nothing to undo.", drawing.Output);
                Assert.Contains("[Warning] Invalid click location.", drawing.Output);
                Assert.Contains("No points picked - nothing was created.", drawing.Output);
                Assert.Empty(drawing.All<CogoPoint>());
                Assert.Empty(drawing.All<Polyline3d>());
            }
        }

        [Fact]
        public void UndoAfterPicksLeavesOnePointAndNoPolyline()
        {
            // After the view pick, two points are picked and "undo" removes the second.
            // KeywordCollection.Find ignores case, so "undo" works here as "U" does above. Only
            // the pick at 50,-95 should survive, expected at (1050,2000,95).
            using (var drawing = new Drawing("100,-90", "50,-95", "150,-85", "undo", ""))
            {
                new Commands().ProfileToPlanNet();

                Assert.Contains("Last point removed.", drawing.Output);
                Drawing.Near(1050, 2000, 95, Assert.Single(drawing.All<CogoPoint>()).Location);
                Assert.Empty(drawing.All<Polyline3d>());
                Assert.Contains("Only one point was picked - a 3D polyline needs at least two, so none was created.", drawing.Output);
            }
        }

        [Fact]
        public void PointModeCreatesAutoCadPointsOnly()
        {
            using (var drawing = new Drawing("100,-90", "50,-95", ""))
            {
                // This save comes after the Drawing constructor has deleted the settings key.
                // These values, with mode "Point", are therefore in place when the command runs,
                // and the next Drawing clears them again.
                SettingsManager.Save(new UserSettings("P", "L", 2, 4, 1, 1, "Node", "Dashed", "Point", true));

                new Commands().ProfileToPlanNet();

                // In this mode a single pick must give one DBPoint and no CogoPoint. The one-point
                // polyline warning must not appear.
                Drawing.Near(1050, 2000, 95, Assert.Single(drawing.All<DBPoint>()).Position);
                Assert.Empty(drawing.All<CogoPoint>());
                Assert.DoesNotContain("Only one point", drawing.Output);
            }
        }

        [Fact]
        public void APlainAutoCadDrawingGetsTheCivilMessageBeforeAnyPrompt()
        {
            // new Database(false) gives a drawing without the example's Civil objects. The Civil
            // 3D message must come first, and the section view prompt text must never reach the
            // output.
            using (var drawing = new Drawing(new Database(false), "20,10"))
            {
                new Commands().SectionToPlanNet();

                Assert.Contains("View2Plan needs Civil 3D", drawing.Output);
                Assert.DoesNotContain("Select Section View", drawing.Output);
            }
        }

        [Fact]
        public void ASampleLineOffTheAlignmentFallsBackToTheRightAngle()
        {
            // These two points are the ends of the sample line, placed off the alignment as the
            // test name states. The offset pick at 10,10 is then expected at (1050,2010,100)
            // through the right-angle fallback.
            Database db = ExampleDrawing.Create(new Point3d(1060, 2030, 0), new Point3d(1040, 2070, 0));
            using (var drawing = new Drawing(db, "20,10", "10,10", ""))
            {
                new Commands().SectionToPlanNet();

                Assert.Contains("offsets are placed at a right angle to the alignment", drawing.Output);
                Drawing.Near(1050, 2010, 100, Assert.Single(drawing.All<CogoPoint>()).Location);
            }
        }
    }
}
