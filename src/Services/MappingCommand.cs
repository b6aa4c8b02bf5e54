using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.Services;

internal static class MappingCommand
{
    public static void Run(ViewKind kind)
    {
        // With no active drawing the command silently does nothing.
        Document doc = Application.DocumentManager.MdiActiveDocument;
        if (doc == null)
        {
            return;
        }

        Editor ed = doc.Editor;
        UserSettings cfg = SettingsManager.Load();

        // Layer names are checked first, before any pick session starts or any document work happens.
        string layerProblem = HostLayerNames.Problem(cfg.PointLayer, "Point layer") ?? HostLayerNames.Problem(cfg.LineLayer, "Line layer");
        if (layerProblem != null)
        {
            ed.WriteMessage("\n" + layerProblem + " Fix it in SPPMAPPER.");
            return;
        }

        // The Civil 3D check comes after layer validation, so a bad setting is reported even in a
        // plain AutoCAD document.
        string civilProblem = CivilGate.Check(doc.Database);
        if (civilProblem != null)
        {
            ed.WriteMessage("\n" + civilProblem);
            return;
        }

        // CivilFlow.Run owns the pick session, the mapping and the output, and releases the view graphics itself.
        CivilFlow.Run(doc, cfg, kind);
    }
}
