using Autodesk.AutoCAD.Geometry;
using Sect_Prof_On_Plan.Core;
using Sect_Prof_On_Plan.Geometry;

namespace Sect_Prof_On_Plan.Services
{
    /// <summary>
    /// Section and profile picks are told apart because each maps back to plan differently.
    /// </summary>
    internal enum ViewKind
    {
        Section,
        Profile
    }

    /// <summary>
    /// Maps a point picked in a section or profile view (WCS) to its plan
    /// position; false with a reason when the pick cannot be mapped.</summary>
    internal delegate bool PickMapper(Point3d viewWcs, out Point3d plan, out string reason, out string note);
}
