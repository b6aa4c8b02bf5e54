/*
 * Implements the panel's host interface with AutoCAD services: index-colour to RGB conversion, the
 * AutoCAD colour dialog, symbol-name validation, saving settings and queuing a command on the
 * active drawing. Every method except SaveSettings and LogError catches its own exceptions and
 * turns them into a false result or a message text. The panel therefore gets failures from those
 * methods as values rather than as AutoCAD exceptions.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.UI
{
    /// <summary>The AutoCAD implementation of <see cref="IPanelHost"/>, handed to the panel.</summary>
    internal sealed class PanelHost : IPanelHost
    {
        /// <summary>
        /// The outputs are zeroed first, so callers see 0,0,0 on any false return. Indexes outside
        /// the usable range are refused before AutoCAD is asked.
        /// </summary>
        public bool TryGetAciRgb(short aci, out byte r, out byte g, out byte b)
        {
            r = g = b = 0;
            if (!PickMath.IsUsableAci(aci))
            {
                return false;
            }
            try
            {
                System.Drawing.Color color = Color.FromColorIndex(ColorMethod.ByAci, aci).ColorValue;
                r = color.R;
                g = color.G;
                b = color.B;
                return true;
            }
            catch (System.Exception ex)
            {
                Log.Write("PanelHost.TryGetAciRgb(" + aci + ") failed", ex);
                return false;
            }
        }

        /// <summary>
        /// picked starts as current, so a cancelled or rejected pick leaves the caller's colour as
        /// it was. The dialog offers only the index tab without ByBlock or ByLayer, and an unusable
        /// current value opens it on index 7. Cancel returns false with a null message, which the
        /// panel treats as silent. A pick that is not a usable index colour returns false with a
        /// message.
        /// </summary>
        public bool TryPickAci(short current, out short picked, out string message)
        {
            picked = current;
            message = null;
            try
            {
                ColorDialog dlg = new ColorDialog();
                dlg.Color = Color.FromColorIndex(ColorMethod.ByAci, PickMath.IsUsableAci(current) ? current : (short)7);
                dlg.IncludeByBlockByLayer = false;
                dlg.SetDialogTabs(ColorDialog.ColorTabs.ACITab);
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                Color pickedColor = dlg.Color;
                if (pickedColor == null
                    || pickedColor.ColorMethod != ColorMethod.ByAci
                    || !PickMath.IsUsableAci(pickedColor.ColorIndex))
                {
                    message = "Only index colours 1-255 can be used; the colour was not changed.";
                    return false;
                }
                picked = pickedColor.ColorIndex;
                return true;
            }
            catch (System.Exception ex)
            {
                Log.Write("PanelHost.TryPickAci failed", ex);
                message = "The colour dialog could not be opened.";
                return false;
            }
        }

        /// <summary>
        /// AutoCAD's validator throws for a bad name. Its exception message is passed on inside the
        /// returned text, and null means the name is acceptable.
        /// </summary>
        public string GetLayerNameProblem(string name)
        {
            try
            {
                SymbolUtilityServices.ValidateSymbolName(name, false);
                return null;
            }
            catch (System.Exception ex)
            {
                return "'" + name + "' is not a valid AutoCAD name (" + ex.Message + ").";
            }
        }

        public bool SaveSettings(UserSettings settings)
        {
            return SettingsManager.Save(settings);
        }

        /// <summary>
        /// The command text from PickMath.CancelPrefixedCommand is queued rather than run directly.
        /// The flags activate the drawing, do not wrap up an inactive document, and echo the
        /// command. The method returns null on success and a message when there is no drawing or
        /// the call fails.
        /// </summary>
        public string StartCommand(string commandName)
        {
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null)
                {
                    return "Open a drawing first.";
                }
                doc.SendStringToExecute(PickMath.CancelPrefixedCommand(commandName), true, false, true);
                return null;
            }
            catch (System.Exception ex)
            {
                Log.Write("PanelHost.StartCommand(" + commandName + ") failed", ex);
                return "The command could not be started.";
            }
        }

        public void LogError(string context, System.Exception ex)
        {
            Log.Write(context, ex);
        }
    }
}
