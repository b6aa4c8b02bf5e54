using System;
using Autodesk.AutoCAD.DatabaseServices;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.Services;

/// <summary>Front-end validation of the plan layer names a run writes onto, before any document work.
///
/// <para>PickMath.LayerNameProblem is checked first; AutoCAD's own symbol-name rules are applied on top.</para>
/// </summary>
internal static class HostLayerNames
{
    /// <summary>
    /// Returns why <paramref name="name"/> cannot be used as an AutoCAD layer name (trimmed), or null when it can. <paramref name="label"/> names
    /// the setting in the message.
    /// </summary>
    public static string Problem(string name, string label)
    {
        // Null is treated as an empty name, and the trimmed text is what both checks and the
        // message see, so surrounding spaces never reach AutoCAD.
        string n = (name ?? string.Empty).Trim();
        string restricted = PickMath.LayerNameProblem(n);
        if (restricted != null)
        {
            return label + " name '" + n + "' " + restricted + ".";
        }
        try
        {
            // The second argument (false) disallows vertical bars; any rule violation surfaces as
            // an exception rather than a return value.
            SymbolUtilityServices.ValidateSymbolName(n, false);
            return null;
        }
        catch (Exception ex)
        {
            // AutoCAD's wording already names the specific violation, so it is not re-stated.
            return label + " name '" + n + "' is not a valid AutoCAD name (" + ex.Message + ").";
        }
    }
}
