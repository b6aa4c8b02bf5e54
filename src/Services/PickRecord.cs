using Autodesk.AutoCAD.Geometry;

namespace Sect_Prof_On_Plan.Services;

/// <summary>One mapped pick: the view-space pick, the mapped plan position, and a separate transient graphics set for each.</summary>
internal sealed class PickRecord
{
    /// <summary>
    /// View and Plan are fixed at construction; only the graphics sets change afterwards.
    /// </summary>
    public PickRecord(Point3d view, Point3d plan)
    {
        View = view;
        Plan = plan;
    }

    public Point3d View { get; }

    public Point3d Plan { get; }

    /// <summary>The view marker.</summary>
    public TransientSet ViewGraphics { get; } = new();

    /// <summary>The plan-view marker.</summary>
    public TransientSet PlanGraphics { get; } = new();
}
