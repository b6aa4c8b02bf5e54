using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.Services
{
    // Keeps view-space feedback on screen until the user clears it, keyed by document.
    // It is released when a clearing command starts on the document, when the document is
    // about to be destroyed, or through ReleaseAll.
    internal static class TransientKeeper
    {
        private static readonly object Sync = new object();
        /// <summary>
        /// Shared by event handlers and commands, so every access goes through Sync.
        /// </summary>
        private static readonly Dictionary<Document, List<Drawable>> Kept = new Dictionary<Document, List<Drawable>>();
        /// <summary>
        /// Tracks which documents carry the CommandWillStart handler, so each document is
        /// subscribed once however many runs are kept.
        /// </summary>
        private static readonly HashSet<Document> Hooked = new HashSet<Document>();
        /// <summary>
        /// The DocumentToBeDestroyed handler is attached once for the whole collection, on the
        /// first Keep.
        /// </summary>
        private static bool _collectionHooked;

        // Adds a completed run's view-space drawables to the document's kept set, hooking the events
        // that will release them. Without a document, or when keeping fails, they are erased at once.
        public static void Keep(Document doc, List<Drawable> drawables)
        {
            if (drawables == null || drawables.Count == 0)
            {
                return;
            }
            if (doc == null)
            {
                TransientSet.EraseAndDispose(drawables, "keep without document");
                return;
            }

            try
            {
                lock (Sync)
                {
                    if (!_collectionHooked)
                    {
                        Application.DocumentManager.DocumentToBeDestroyed += OnDocumentToBeDestroyed;
                        _collectionHooked = true;
                    }
                    if (!Hooked.Contains(doc))
                    {
                        doc.CommandWillStart += OnCommandWillStart;
                        Hooked.Add(doc);
                    }
                    List<Drawable> list;
                    if (!Kept.TryGetValue(doc, out list))
                    {
                        list = new List<Drawable>();
                        Kept[doc] = list;
                    }
                    // Drawables from later runs are appended, so one release clears every run kept
                    // on that document.
                    list.AddRange(drawables);
                }
            }
            catch (Exception ex)
            {
                Log.Write("TransientKeeper.Keep failed - temp geometry erased at once", ex);
                // Undo the partial keep before the fallback erase, so a later release can never
                // dispose a drawable this call is about to erase itself.
                try
                {
                    lock (Sync)
                    {
                        List<Drawable> kept;
                        if (Kept.TryGetValue(doc, out kept))
                        {
                            // Only the drawables from this call are removed; earlier runs kept on
                            // the document stay.
                            foreach (Drawable d in drawables) kept.Remove(d);
                        }
                    }
                }
                catch (Exception undoEx)
                {
                    Log.Write("TransientKeeper.Keep: undoing the partial keep failed", undoEx);
                }
                TransientSet.EraseAndDispose(drawables, "keep fallback");
            }
        }

        // Erases and disposes a document's kept set. Returns true when something was released.
        public static bool Release(Document doc)
        {
            List<Drawable> items = null;
            try
            {
                lock (Sync)
                {
                    List<Drawable> list;
                    if (doc != null && Kept.TryGetValue(doc, out list))
                    {
                        items = list;
                        // Taken out under the lock but erased outside it, so erasing and logging
                        // never hold Sync.
                        Kept.Remove(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("TransientKeeper.Release failed", ex);
                items = null;
            }

            if (items == null || items.Count == 0) return false;
            TransientSet.EraseAndDispose(items, "release");
            return true;
        }

        // Erases and disposes every kept set and removes all event subscriptions.
        public static void ReleaseAll()
        {
            List<Document> documents;
            List<Document> hooked;
            try
            {
                lock (Sync)
                {
                    documents = new List<Document>(Kept.Keys);
                    hooked = new List<Document>(Hooked);
                    // Kept is not cleared here; each Release below removes its own entry.
                    Hooked.Clear();
                }
            }
            catch (Exception ex)
            {
                Log.Write("TransientKeeper.ReleaseAll failed", ex);
                return;
            }

            foreach (Document d in documents)
            {
                // Release takes the lock again for each document, which is why the key list was
                // copied first.
                Release(d);
            }

            foreach (Document d in hooked)
            {
                try { d.CommandWillStart -= OnCommandWillStart; }
                catch (Exception ex) { Log.Write("TransientKeeper: unhooking CommandWillStart failed", ex); }
            }

            try
            {
                if (_collectionHooked)
                {
                    Application.DocumentManager.DocumentToBeDestroyed -= OnDocumentToBeDestroyed;
                    _collectionHooked = false;
                }
            }
            catch (Exception ex) { Log.Write("TransientKeeper: unhooking DocumentToBeDestroyed failed", ex); }
        }

        // Releases the kept set when a clearing command starts on a hooked document.
        private static void OnCommandWillStart(object sender, CommandEventArgs e)
        {
            try
            {
                Document doc = sender as Document;
                if (doc == null) return;

                // Any other command leaves the kept graphics on screen.
                if (!PickMath.IsTransientClearingCommand(e?.GlobalCommandName)) return;

                if (Release(doc))
                {
                    doc.Editor.WriteMessage("\n[ObvaRia] Temp geometry cleared.");
                }
            }
            catch (Exception ex)
            {
                Log.Write("TransientKeeper.OnCommandWillStart failed", ex);
            }
        }

        // A closing document can run no clearing command, so before it goes away its drawables are
        // erased and disposed and its command subscription removed.
        private static void OnDocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                Document doc = e == null ? null : e.Document;
                if (doc == null) return;
                Release(doc);

                bool wasHooked;
                // Removed from Hooked before unsubscribing, so a later Keep on a document that is
                // reused subscribes again.
                lock (Sync) { wasHooked = Hooked.Remove(doc); }
                if (wasHooked) doc.CommandWillStart -= OnCommandWillStart;
            }
            catch (Exception ex)
            {
                Log.Write("TransientKeeper.OnDocumentToBeDestroyed failed", ex);
            }
        }
    }
}
