using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Sect_Prof_On_Plan.Core;
using Sect_Prof_On_Plan.Geometry;

namespace Sect_Prof_On_Plan.Services;

/// <summary>The shared session: pick a Section View or Profile View, map every pick back to plan along the alignment, let
/// the user choose an output, create it. The section and profile commands differ only in the view kind they ask for.</summary>
internal static class CivilFlow
{
    /// <summary>Station offsets within this distance of the alignment (model units) count as "on" it rather than to a side.</summary>
    private const double SideTolerance = 1e-6;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void Run(Document doc, UserSettings cfg, ViewKind kind)
    {
        Database db = doc.Database;
        var target = SelectView(doc, kind);
        if (target == null)
        {
            return;
        }

        // The mapper closes over db and the resolved target, so every pick is mapped against the
        // same view and alignment chosen up front.
        var mapPick = new PickMapper((Point3d wcs, out Point3d plan, out string reason, out string note) => MapPick(db, target, wcs, out plan, out reason, out note));
        List<PickRecord> records = PickSession.Run(doc, cfg, mapPick);
        // Null means the pick session ended without a usable result; nothing is written and no
        // graphics release is attempted here.
        if (records == null)
        {
            return;
        }

        bool written = false;
        try
        {
            var plan = new List<Point3d>(records.Count);
            foreach (PickRecord r in records)
            {
                plan.Add(r.Plan);
            }

            // Plan points keep pick order, which is also the vertex order of any 3D polyline.
            written = OutputWriter.Write(doc, cfg, plan);
        }
        finally
        {
            // Runs even when writing throws. Temporary graphics are kept only if the output
            // committed and the user asked to keep them; otherwise they are always released.
            PickSession.ReleaseViewGraphics(doc, records, written && cfg.KeepTempGraphics);
        }
    }

    /// <summary>Prompts for the view, then resolves it and its references inside one transaction.</summary>
    private static ViewTarget SelectView(Document doc, ViewKind kind)
    {
        Editor ed = doc.Editor;
        bool wantSection = kind == ViewKind.Section;

        var opts = new PromptEntityOptions(wantSection ? "\nSelect Section View:" : "\nSelect Profile View:");
        if (wantSection)
        {
            opts.SetRejectMessage("\nMust be a Section View!");
            opts.AddAllowedClass(typeof(SectionView), true);
        }
        else
        {
            opts.SetRejectMessage("\nMust be a Profile View!");
            opts.AddAllowedClass(typeof(ProfileView), true);
        }

        PromptEntityResult pick = ed.GetEntity(opts);
        if (pick.Status != PromptStatus.OK)
        {
            return null;
        }

        // The transaction is committed even though it only reads, so the lookups end cleanly; the
        // target holds ids and values, not open objects.
        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
        {
            ViewTarget target = wantSection
                ? ResolveSection(tr, pick.ObjectId, ed)
                : ResolveProfile(tr, pick.ObjectId, ed);
            tr.Commit();
            return target;
        }
    }

    /// <summary>View -> sample line -> sample line group -> alignment. Fails with a clear message on any dangling link.</summary>
    private static ViewTarget ResolveSection(Transaction tr, ObjectId viewId, Editor ed)
    {
        if (tr.GetObject(viewId, OpenMode.ForRead) is not SectionView view)
        {
            ed.WriteMessage("\nThe selected object is not a Section View.");
            return null;
        }

        ObjectId sampleLineId = view.SampleLineId;
        if (!Usable(sampleLineId) || tr.GetObject(sampleLineId, OpenMode.ForRead) is not SampleLine sampleLine)
        {
            ed.WriteMessage("\nThe Section View has no sample line - it cannot be mapped to plan.");
            return null;
        }

        ObjectId groupId = sampleLine.GroupId;
        if (!Usable(groupId) || tr.GetObject(groupId, OpenMode.ForRead) is not SampleLineGroup group)
        {
            ed.WriteMessage("\nThe sample line has no sample line group - it cannot be mapped to plan.");
            return null;
        }

        ObjectId alignmentId = group.ParentAlignmentId;
        if (!Usable(alignmentId) || tr.GetObject(alignmentId, OpenMode.ForRead) is not Alignment alignment)
        {
            ed.WriteMessage("\nThe sample line group has no alignment - it cannot be mapped to plan.");
            return null;
        }

        // A non-finite station would poison every later PointLocation call, so the view is
        // rejected before any pick.
        double station = sampleLine.Station;
        if (!PickMath.AllFinite(station))
        {
            ed.WriteMessage("\nThe sample line station is not a valid number.");
            return null;
        }

        SampleLineMapper mapper = BuildMapper(sampleLine, alignment, station, ed);
        return new ViewTarget(ViewKind.Section, viewId, alignmentId, station, mapper);
    }

    /// <summary>
    /// Profile View -> alignment directly. The station of each pick comes from the view itself, so no sample-line mapper is needed.
    /// </summary>
    private static ViewTarget ResolveProfile(Transaction tr, ObjectId viewId, Editor ed)
    {
        if (tr.GetObject(viewId, OpenMode.ForRead) is not ProfileView view)
        {
            ed.WriteMessage("\nThe selected object is not a Profile View.");
            return null;
        }

        ObjectId alignmentId = view.AlignmentId;
        if (!Usable(alignmentId) || tr.GetObject(alignmentId, OpenMode.ForRead) is not Alignment)
        {
            ed.WriteMessage("\nThe Profile View has no alignment - it cannot be mapped to plan.");
            return null;
        }

        return new ViewTarget(ViewKind.Profile, viewId, alignmentId, 0.0, null);
    }

    private static bool Usable(ObjectId id) => !id.IsNull && id.IsValid && !id.IsErased;

    /// <summary>
    /// Sample-line mapper: the sample line's vertices, each tagged with its side of the alignment, and the alignment point at the
    /// sample-line station. Any trouble means the whole run falls back to right-angle mapping with one plain-language warning.
    /// </summary>
    private static SampleLineMapper BuildMapper(SampleLine sl, Alignment align, double station, Editor ed)
    {
        try
        {
            double crossX = 0, crossY = 0;
            // Offset 0 gives the point where the sample line crosses the alignment centreline; the
            // mapper uses it as its origin.
            align.PointLocation(station, 0.0, ref crossX, ref crossY);

            SampleLineVertexCollection verts = sl.Vertices;
            if (verts == null || verts.Count < 2)
            {
                ed.WriteMessage("\n[Warning] The sample line has fewer than 2 vertices - offsets are placed at a right angle to the alignment (1.0.0 method) for this run.");
                return null;
            }

            var pts = new List<(Point2 Point, int Side)>(verts.Count);
            for (int i = 0; i < verts.Count; i++)
            {
                Point3d loc = verts[i].Location;
                // A vertex whose side cannot be computed defaults to the left (SampleSide.Left) and
                // is logged rather than failing the whole mapper.
                int side = SampleSide.Left;
                try
                {
                    double s = 0, off = 0;
                    bool fwd = false;
                    align.StationOffsetAcceptOutOfRange(loc.X, loc.Y, ref s, ref off, ref fwd);
                    // Sign of the offset gives the side: below -1e-6 is left, above 1e-6 is right,
                    // anything between counts as on the alignment (SampleSide.Center).
                    side = off < -SideTolerance ? SampleSide.Left : off > SideTolerance ? SampleSide.Right : SampleSide.Center;
                }
                catch (Exception ex)
                {
                    side = SampleSide.Left;
                    Log.Write("Sample-line vertex side could not be computed", ex);
                }

                pts.Add((new Point2(loc.X, loc.Y), side));
            }

            // The mapper checks the sample line against its default crossing tolerance, in model
            // units.
            var mapper = new SampleLineMapper(pts, new Point2(crossX, crossY), SampleLineMapper.DefaultCrossingTolerance);
            if (!mapper.IsValid)
            {
                ed.WriteMessage("\n[Warning] The sample line is degenerate (" + FirstIssue(mapper) + ") - offsets are placed at a right angle to the alignment (1.0.0 method) for this run.");
                return null;
            }

            foreach (GeometryIssue issue in mapper.Issues)
            {
                // A crossing that is not on the sample line makes sample-line mapping meaningless,
                // so this issue alone forces the right-angle fallback; other issues are only
                // reported.
                if (issue.Code == GeometryIssue.CodeCrossingOffLine)
                {
                    ed.WriteMessage("\n[Warning] Sample line at station " + Station(station) + ": " + issue.Message.TrimEnd('.') + " - offsets are placed at a right angle to the alignment (1.0.0 method) for this run.");
                    return null;
                }
            }

            foreach (GeometryIssue issue in mapper.Issues)
            {
                ed.WriteMessage("\n[Warning] Sample line at station " + Station(station) + ": " + issue.Message);
            }

            return mapper;
        }
        catch (Exception ex)
        {
            Log.Write("Building the sample-line mapper failed - right-angle fallback", ex);
            ed.WriteMessage("\n[Warning] The sample line could not be read (" + ex.Message + ") - offsets are placed at a right angle to the alignment (1.0.0 method) for this run.");
            return null;
        }
    }

    private static string FirstIssue(SampleLineMapper mapper)
        => mapper.Issues.Count > 0 ? mapper.Issues[0].Message.TrimEnd('.') : "no usable geometry";

    private static string Station(double station)
        => station.ToString("0.000", CultureInfo.InvariantCulture);

    /// <summary>(sheet position, sheet elevation) -> plan XY, carrying the picked elevation.</summary>
    private static bool MapPick(Database db, ViewTarget target, Point3d wcs, out Point3d plan, out string reason, out string note)
    {
        // Each pick opens its own short transaction, so objects erased between picks are detected
        // per pick instead of failing the session.
        using (Transaction tran = db.TransactionManager.StartTransaction())
        {
            bool ok = MapPickIn(tran, target, wcs, out plan, out reason, out note);
            tran.Commit();
            return ok;
        }
    }

    private static bool MapPickIn(Transaction tr, ViewTarget target, Point3d wcs, out Point3d plan, out string reason, out string note)
    {
        plan = Point3d.Origin;
        reason = null;
        note = null;

        if (tr.GetObject(target.AlignmentId, OpenMode.ForRead) is not Alignment align)
        {
            reason = "the alignment is no longer available";
            return false;
        }

        double station = target.Station;
        double offset = 0.0;
        double elevation = 0.0;
        bool found;
        if (target.Kind == ViewKind.Section)
        {
            if (tr.GetObject(target.ViewId, OpenMode.ForRead) is not SectionView sectionView)
            {
                reason = "the Section View is no longer available";
                return false;
            }

            // Section views give offset and elevation; the station stays the sample-line station
            // fixed at resolve time.
            found = sectionView.FindOffsetAndElevationAtXY(wcs.X, wcs.Y, ref offset, ref elevation);
        }
        else
        {
            if (tr.GetObject(target.ViewId, OpenMode.ForRead) is not ProfileView profileView)
            {
                reason = "the Profile View is no longer available";
                return false;
            }

            // Profile views give station and elevation; offset stays 0, so the pick lands on the
            // alignment itself.
            found = profileView.FindStationAndElevationAtXY(wcs.X, wcs.Y, ref station, ref elevation);
        }

        if (!found || !PickMath.AllFinite(station, offset, elevation))
        {
            // Returning false with reason still null marks a pick that missed the view or produced
            // non-finite numbers, as distinct from a vanished object.
            return false;
        }

        if (target.Mapper != null)
        {
            PlanPoint p = target.Mapper.Map(offset, elevation, out bool extended);
            if (!PickMath.AllFinite(p.X, p.Y))
            {
                return false;
            }

            if (extended)
            {
                note = "beyond the sample line end - extended along its end segment.";
            }

            // Z carries the picked elevation, not the alignment's, so output points are true 3D
            // positions.
            plan = new Point3d(p.X, p.Y, elevation);
            return true;
        }

        // Right-angle fallback: the offset is placed at a right angle to the alignment at the station.
        double x = 0.0, y = 0.0;
        align.PointLocation(station, offset, ref x, ref y);
        if (!PickMath.AllFinite(x, y))
        {
            return false;
        }

        plan = new Point3d(x, y, elevation);
        return true;
    }
}
