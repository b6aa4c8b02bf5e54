using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.Services
{
    // Transient feedback for the pick loop: every entity is added to the TransientManager (view
    // graphics, so nothing lands in the drawing) and pooled here until it is cleared or detached.
    internal sealed class TransientSet
    {
        /// <summary>
        /// Replaced, not cleared, by Detach, so a list already handed out is never changed by this
        /// set afterwards.
        /// </summary>
        private List<Drawable> _items = new List<Drawable>();
        private static readonly object OrphanSync = new object();
        /// <summary>
        /// Drawables the manager did not release are held here for the life of the process and are
        /// never disposed, because the manager may still reference them.
        /// </summary>
        private static readonly List<Drawable> Orphans = new List<Drawable>();

        private const TransientDrawingMode Mode = TransientDrawingMode.DirectShortTerm;
        /// <summary>
        /// Passed as the subdrawing mode to both AddTransient and EraseTransient calls; the empty
        /// IntegerCollection targets all viewports.
        /// </summary>
        private const int SubDrawingMode = 128;

        /// <summary>
        /// Static, so one refusal logged from any set silences the message until the next BeginRun.
        /// </summary>
        private static bool _addRefusalLogged;

        // Marks the start of a pick session; a refused add is logged again once per run.
        public static void BeginRun()
        {
            _addRefusalLogged = false;
        }

        public int Count { get { return _items.Count; } }

        // Diagnostic: how many drawables are parked because EraseTransient did not release them.
        public static int OrphanCount
        {
            get { lock (OrphanSync) { return Orphans.Count; } }
        }

        // ---------- add ----------
        // IsUsableAci keeps unusable colour indexes off transient entities; those fall back to 7.
        public void Add(Entity entity, short aci)
        {
            bool added;
            try
            {
                // Set before AddTransient so the first display already uses the chosen colour.
                entity.ColorIndex = PickMath.IsUsableAci(aci) ? aci : 7;
                added = TransientManager.CurrentTransientManager.AddTransient(
                    entity, Mode, SubDrawingMode, new IntegerCollection());
            }
            catch (Exception)
            {
                // The manager never took the entity, so it is disposed here before rethrowing.
                DisposeNeverShown(entity);
                // The entity is disposed first, so the caller gets the original exception and
                // nothing is left to clean up.
                throw;
            }

            if (!added)
            {
                if (!_addRefusalLogged)
                {
                    _addRefusalLogged = true;
                    Log.Write("TransientManager.AddTransient returned false - that feedback graphic is not shown (logged once per run)", null);
                }
                // A refused entity is never pooled, so Clear will not try to erase something the
                // manager never shows.
                DisposeNeverShown(entity);
                return;
            }
            _items.Add(entity);
        }

        // Disposes a transient that was never handed to the TransientManager (add refused or threw).
        // A failure here leaks that one never-shown entity at worst, so it is logged and swallowed
        // rather than allowed to replace the caller's real exception.
        private static void DisposeNeverShown(Entity entity)
        {
            try { entity.Dispose(); }
            catch (Exception ex) { Log.Write("Disposing a transient that was never shown failed", ex); }
        }

        public void AddMarker(Point3d p, string style, double size, short aci)
        {
            // Node draws a plain point that ignores size; Circle uses size as its radius.
            if (style == PickMath.PointStyleNode)
            {
                Add(new DBPoint(p), aci);
            }
            else if (style == PickMath.PointStyleCircle)
            {
                Add(new Circle(p, Vector3d.ZAxis, size), aci);
            }
            else
            {
                // X (default) - diagonal pair forming a cross.
                Add(new Line(new Point3d(p.X - size, p.Y - size, p.Z), new Point3d(p.X + size, p.Y + size, p.Z)), aci);
                // Each arm runs from -size to +size, so with size 2 the cross is 4 units wide on
                // each diagonal.
                Add(new Line(new Point3d(p.X - size, p.Y + size, p.Z), new Point3d(p.X + size, p.Y - size, p.Z)), aci);
            }
        }

        public void AddLine(Point3d a, Point3d b, bool dashed, double marker, short aci)
        {
            if (!dashed)
            {
                // A zero-length solid line, such as two picks at the same spot, is skipped instead
                // of drawn.
                if (a.DistanceTo(b) > 0.0) Add(new Line(a, b), aci);
                return;
            }

            // Dashed: one short line per dash, sized from the marker.
            foreach (Segment3 dash in PickMath.DashSegments(
                new P3(a.X, a.Y, a.Z), new P3(b.X, b.Y, b.Z), marker))
            {
                Add(new Line(new Point3d(dash.Start.X, dash.Start.Y, dash.Start.Z),
                             new Point3d(dash.End.X, dash.End.Y, dash.End.Z)), aci);
            }
        }

        // ---------- erase + dispose ----------
        // Size of the temp feedback markers: tracks the view size (VIEWSIZE); a fallback size is used
        // when the variable cannot be read.
        public static double CurrentMarkerSize()
        {
            object viewSize = null;
            try { viewSize = Application.GetSystemVariable("VIEWSIZE"); }
            catch (Exception ex) { Log.Write("Reading VIEWSIZE failed - fallback marker size used", ex); }
            // PickMath turns the raw value, which may be null after a failed read, into the size.
            return PickMath.MarkerSize(viewSize);
        }

        public void Clear()
        {
            // Detach first, so the set is already empty even if erasing throws partway.
            EraseAndDispose(Detach(), "transient set");
        }

        // Detaches the pooled entities so they can be handed on; the set keeps working afterwards
        // (new Adds start a fresh pool).
        public List<Drawable> Detach()
        {
            List<Drawable> detached = _items;
            _items = new List<Drawable>();
            return detached;
        }

        // Erases each drawable from the transient domain and disposes only those the manager
        // released, swallowing per-entity exceptions so the caller's cleanup never throws.
        // A drawable the manager did not release (refused or threw) may still be referenced by it,
        // so it is parked in the orphan pool instead of being disposed.
        public static void EraseAndDispose(List<Drawable> items, string context)
        {
            if (items == null || items.Count == 0) return;

            TransientManager tm = null;
            Exception firstFailure = null;
            int refused = 0;
            int threw = 0;
            int parked = 0;
            int disposeFailures = 0;
            List<Drawable> toPark = new List<Drawable>();

            // Without a manager no entity counts as erased, so every one is parked rather than
            // disposed.
            try { tm = TransientManager.CurrentTransientManager; }
            catch (Exception ex) { firstFailure = ex; }

            foreach (Drawable entity in items)
            {
                bool erased = false;

                if (tm != null)
                {
                    try
                    {
                        // Must be given the same drawable instance that was added; any other
                        // instance is not released.
                        erased = tm.EraseTransient(entity, new IntegerCollection());
                        if (!erased) refused++;
                    }
                    catch (Exception ex)
                    {
                        threw++;
                        if (firstFailure == null) firstFailure = ex;
                    }
                }

                // Both a refusal and a throw end up here, so an entity is disposed only after a
                // confirmed erase.
                if (!erased)
                {
                    // The manager did not release this drawable: park it without disposing.
                    toPark.Add(entity);
                    parked++;
                    continue;
                }

                // Manager released it: safe to dispose.
                try { entity.Dispose(); }
                catch (Exception ex)
                {
                    disposeFailures++;
                    if (firstFailure == null) firstFailure = ex;
                }
            }

            if (toPark.Count > 0)
            {
                lock (OrphanSync)
                {
                    Orphans.AddRange(toPark);
                }
            }

            // A fully successful pass writes nothing to the log.
            if (parked > 0 || disposeFailures > 0)
            {
                Log.Write("Transients (" + context + "): " + items.Count + " item(s); EraseTransient returned false for "
                    + refused + ", threw for " + threw + (tm == null ? ", no TransientManager" : string.Empty)
                    + "; " + parked + " parked (not disposed); " + disposeFailures + " dispose failure(s)", firstFailure);
            }
        }
    }
}
