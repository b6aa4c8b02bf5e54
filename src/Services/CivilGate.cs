using System;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.Services;

/// <summary>Session gate: every command needs a document Civil 3D recognises. Checked up front so a plain AutoCAD document gets one plain
/// sentence instead of a Civil 3D error mid-command.</summary>
internal static class CivilGate
{
    /// <summary>Null when Civil 3D is available; otherwise one plain-language reason the matching mapping command should stop for.</summary>
    public static string Check(Database db)
    {
        try
        {
            // A null CivilDocument means the drawing is not a Civil 3D document; exceptions, such
            // as Civil 3D assemblies failing to load, are logged and reported with their message.
            return TouchCivil(db)
                ? null
                : "View2Plan needs Civil 3D: no Civil 3D document is available.";
        }
        catch (Exception ex)
        {
            Log.Write("Civil 3D check failed", ex);
            return "View2Plan needs Civil 3D (Civil 3D could not be found: " + ex.Message + ").";
        }
    }

    /// <summary>Own call frame for the CivilDocument local.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool TouchCivil(Database db)
        => CivilDocument.GetCivilDocument(db) != null;
}
