using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.Services
{
    // Picks points on the view one click at a time until the user ends the sequence, and keeps
    // each pick's view and plan coordinates together with their feedback graphics.
    internal static class PickSession
    {
        /// <summary>
        /// Enter or a right click ends the sequence only because the prompt below sets AllowNone;
        /// the Undo keyword is offered on every prompt.
        /// </summary>
        private const string Prompt = "\nPick point on view [Undo] (Press Enter or RMC to finish):";
        private const string UndoKeyword = "Undo";

        // Returns the kept picks once the user ends the sequence (Enter, RMC or Esc), including zero
        // picks. Any failure in this stage returns null after messaging the user and clearing the
        // feedback, so a broken pick can never fall through to a macro.
        public static List<PickRecord> Run(Document doc, UserSettings cfg, PickMapper map)
        {
            var editor = doc.Editor;
            var picks = new List<PickRecord>();
            // Set only when the user ends the sequence; it decides both whether the view feedback
            // survives and whether the picks are returned.
            bool completed = false;
            // Keeps one run from flooding the log when every pick fails to draw the same way.
            bool drawFailureLogged = false;
            // Entering a session resets the once-per-run logging of the transient feedback.
            TransientSet.BeginRun();

            try
            {
                while (true)
                {
                    var options = new PromptPointOptions(Prompt)
                    {
                        // AllowNone is what turns Enter/RMC on a point prompt into "finish" rather than an error.
                        AllowNone = true
                    };
                    // A fresh options object per prompt, so the keyword list never accumulates
                    // entries across iterations.
                    options.Keywords.Add(UndoKeyword, "U", UndoKeyword);

                    PromptPointResult result = editor.GetPoint(options);

                    if (result.Status == PromptStatus.Keyword)
                    {
                        if (string.Equals(result.StringResult, UndoKeyword, StringComparison.OrdinalIgnoreCase))
                        {
                            if (picks.Count > 0)
                            {
                                // Drop the last pick together with its feedback.
                                var last = picks[picks.Count - 1];
                                picks.RemoveAt(picks.Count - 1);
                                last.ViewGraphics.Clear();
                                last.PlanGraphics.Clear();
                                editor.WriteMessage("\nLast point removed.");
                            }
                            else
                            {
                                editor.WriteMessage("\nNothing to undo.");
                            }
                        }
                        // Undo, and any other keyword, re-prompts without adding a pick.
                        continue;
                    }

                    // None (Enter or RMC), Cancel (Esc) and any other non-OK status all end the
                    // run normally; none of them is treated as an error.
                    if (result.Status != PromptStatus.OK)
                    {
                        completed = true;
                        break;
                    }

                    // GetPoint returns UCS coordinates; bring the point into WCS before mapping it.
                    Point3d pick = result.Value.TransformBy(editor.CurrentUserCoordinateSystem);

                    // These are assigned on both paths below, the mapper's out parameters or the
                    // catch block, so the compiler sees them definitely assigned.
                    Point3d plan;
                    string reason;
                    string note;
                    bool mapped;
                    try
                    {
                        mapped = map(pick, out plan, out reason, out note);
                    }
                    catch (Exception ex)
                    {
                        // A failing probe rejects the click; its message is shown as the reason and the
                        // exception itself is logged for support.
                        mapped = false;
                        plan = Point3d.Origin;
                        reason = ex.Message;
                        note = null;
                        Log.Write("Pick mapping threw - click rejected", ex);
                    }

                    // A rejected click adds no record and draws nothing; the loop simply asks
                    // again.
                    if (!mapped)
                    {
                        editor.WriteMessage("\n[Warning] Invalid click location. Please click inside the grid boundaries."
                            + (string.IsNullOrEmpty(reason) ? string.Empty : " (" + reason + ")"));
                        continue;
                    }

                    if (!string.IsNullOrEmpty(note))
                    {
                        editor.WriteMessage("\n[Note] Point " + note);
                    }

                    var record = new PickRecord(pick, plan);
                    // Captured before the Add, so the join line runs from the pick made just
                    // before this one and is absent for the first pick.
                    PickRecord previous = picks.Count > 0 ? picks[picks.Count - 1] : null;
                    // The record is kept before drawing, so a drawing failure still leaves the
                    // pick in the result.
                    picks.Add(record);

                    // Drawing feedback is cosmetic and must never cost the user the pick they just made:
                    // a failure here is logged once and the run carries on without that graphic.
                    try
                    {
                        Draw(record, previous, cfg);
                    }
                    catch (Exception ex)
                    {
                        if (!drawFailureLogged)
                        {
                            Log.Write("Drawing pick feedback failed (logged once per run)", ex);
                            drawFailureLogged = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Resets the flag even if the break had already set it, so a failure after the
                // loop ends still returns null and clears the view graphics.
                completed = false;
                Log.Write("Pick loop failed - nothing is written", ex);
                try { editor.WriteMessage("\nError: " + ex.Message + " - nothing was created."); }
                catch (Exception reportEx) { Log.Write("Pick loop: reporting the failure failed", reportEx); }
            }
            finally
            {
                // Plan feedback is never meant to linger, whatever happened. View feedback survives only a
                // completed run, where the caller decides whether to keep it or release it; on an error it
                // is cleared like the rest.
                foreach (var record in picks) record.PlanGraphics.Clear();
                if (!completed)
                {
                    foreach (var record in picks) record.ViewGraphics.Clear();
                }
            }

            // Null means failure; an empty list means the user finished without picking anything.
            return completed ? picks : null;
        }

        // Settles the view-space feedback once a run has ended. Keep detaches it from the sets and
        // hands it to the keeper; otherwise it is cleared at once.
        public static void ReleaseViewGraphics(Document doc, List<PickRecord> picks, bool keep)
        {
            // Null (a failed run) and an empty run have nothing to release.
            if (picks == null || picks.Count == 0) return;
            try
            {
                if (keep)
                {
                    var drawables = new List<Drawable>();
                    // Detach empties each set, so the Clear in the catch below cannot erase
                    // drawables that the keeper now owns.
                    foreach (var record in picks) drawables.AddRange(record.ViewGraphics.Detach());
                    TransientKeeper.Keep(doc, drawables);
                    doc.Editor.WriteMessage("\n[ObvaRia] Temp geometry maintained. Type REGEN to clear.");
                }
                else
                {
                    foreach (var record in picks) record.ViewGraphics.Clear();
                }
            }
            catch (Exception ex)
            {
                Log.Write("Releasing the view markers failed", ex);
                // Clears whatever was not yet detached; drawables the keeper already holds stay
                // with it.
                foreach (var record in picks) record.ViewGraphics.Clear();
            }
        }

        // Builds the geometry for one pick: the clicked point and, when a previous pick exists and
        // the user asked for a line, the joining segment.
        //
        // The view takes the temporary line style and colours; the plan takes the permanent
        // colours and is always drawn with a solid line.
        private static void Draw(PickRecord record, PickRecord previous, UserSettings cfg)
        {
            // One size for markers, dash lengths and the point cross, so every graphic of a pick
            // scales with the current view.
            double marker = TransientSet.CurrentMarkerSize();
            bool dashed = cfg.TempLineStyle == PickMath.LineStyleDashed;

            record.ViewGraphics.AddMarker(record.View, cfg.TempPointStyle, marker, cfg.TempPointColor);
            if (previous != null && cfg.HasLine)
            {
                record.ViewGraphics.AddLine(previous.View, record.View, dashed, marker, cfg.TempLineColor);
            }

            // Plan: the marker in the permanent point colour, plus the join line (when the user wants
            // one) in the permanent line colour.
            record.PlanGraphics.AddMarker(record.Plan, cfg.TempPointStyle, marker, cfg.PointColor);
            if (previous != null && cfg.HasLine)
            {
                // The plan join ignores TempLineStyle and is always solid.
                record.PlanGraphics.AddLine(previous.Plan, record.Plan, false, marker, cfg.LineColor);
            }
        }
    }
}
