/*
 * Builds the settings panel, attaches a PanelHost, loads the saved settings into it and hosts it
 * in a PaletteSet. The two static fields are assigned only after the palette has been made
 * visible. A failure at any step therefore leaves both null, disposes any palette already created
 * and reports the failure on the command line.
 */
using System;
using System.Drawing;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Windows;
using Sect_Prof_On_Plan.Core;
using AcadWindow = Autodesk.AutoCAD.Windows.Window;

namespace Sect_Prof_On_Plan.UI
{
    /// <summary>
    /// The single owner of the settings PaletteSet: once built, later calls show the same
    /// instance again. If building fails, the half-built palette is discarded and the next
    /// call tries again.
    /// </summary>
    internal static class SettingsPalette
    {
        /// <summary>
        /// The identifier is fixed so that AutoCAD can associate the palette set's stored layout
        /// with it from one session to the next.
        /// </summary>
        private const string PaletteGuid = "D9C8B7A6-5E4F-3210-6789-CBA987654321";

        private static PaletteSet _ps;
        private static MainSettingsPanel _panel;

        /// <summary>
        /// Both fields are checked because they are set and cleared together; if either is null, no
        /// build has finished yet.
        /// </summary>
        public static void Show()
        {
            if (_ps != null && _panel != null)
            {
                _ps.Visible = true;
                return;
            }

            MainSettingsPanel panel = null;
            PaletteSet ps = null;
            try
            {
                panel = new MainSettingsPanel();
                panel.Attach(new PanelHost());
                panel.ApplySettings(SettingsManager.Load());

                ps = new PaletteSet("View2Plan", new Guid(PaletteGuid));
                ps.Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton;
                ps.MinimumSize = new Size(320, 550);
                ps.AddVisual("Settings", panel);

                // The palette is shown before the fields are stored, so one that fails to appear
                // is disposed and rebuilt on the next call.
                ps.Visible = true;

                _panel = panel;
                _ps = ps;
            }
            catch (System.Exception ex)
            {
                Log.Write("SPPMAPPER: the settings palette could not be built", ex);
                if (ps != null)
                {
                    try { ps.Dispose(); }
                    catch (System.Exception disposeEx) { Log.Write("SPPMAPPER: disposing the half-built palette failed", disposeEx); }
                }
                _ps = null;
                _panel = null;
                // The failure is reported here instead of being rethrown, so the SPPMAPPER
                // command's own handler never receives it.
                Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    doc.Editor.WriteMessage("\nView2Plan: the settings palette could not be opened (" + ex.Message + "). Details: " + Log.LogPath + "\n");
                }
            }
        }
    }
}
