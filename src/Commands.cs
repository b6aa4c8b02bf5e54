/*
 * Registers three AutoCAD commands. One opens the settings palette, and the other two run the
 * mapping for a section view or a profile view. Each command body catches any exception and hands
 * it to Report. Report logs it and, when a drawing is active, echoes the message and the log path
 * on that drawing's command line.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Sect_Prof_On_Plan.Core;
using Sect_Prof_On_Plan.Services;
using Sect_Prof_On_Plan.UI;

namespace Sect_Prof_On_Plan
{
    public class Commands
    {
        [CommandMethod("SPPMAPPER")]
        public void ShowPaletteSet()
        {
            try
            {
                SettingsPalette.Show();
            }
            catch (System.Exception ex)
            {
                Report("SPPMAPPER", ex);
            }
        }

        [CommandMethod("GR_S2PL")]
        public void SectionToPlanNet()
        {
            try
            {
                MappingCommand.Run(ViewKind.Section);
            }
            catch (System.Exception ex)
            {
                Report("GR_S2PL", ex);
            }
        }

        [CommandMethod("GR_P2PL")]
        public void ProfileToPlanNet()
        {
            try
            {
                MappingCommand.Run(ViewKind.Profile);
            }
            catch (System.Exception ex)
            {
                Report("GR_P2PL", ex);
            }
        }

        /// <summary>
        /// Logging comes first so the failure is recorded even when no document is open or the
        /// command-line write throws. A failure of that write is logged as well, and it never
        /// escapes into AutoCAD.
        /// </summary>
        internal static void Report(string command, System.Exception ex)
        {
            Log.Write(command + " failed", ex);
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    doc.Editor.WriteMessage("\n" + command + ": " + ex.Message + " (details: " + Log.LogPath + ")\n");
                }
            }
            catch (System.Exception msgEx)
            {
                Log.Write(command + ": reporting the failure on the command line failed", msgEx);
            }
        }
    }
}
