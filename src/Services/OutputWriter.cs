/*
 * Turns the mapped plan points into model-space objects: a 3D polyline through the points in pick
 * order, AutoCAD points, and COGO points, each only when the settings ask for it. All writes run
 * in one transaction under a document lock. Write ensures the layers exist through EnsureLayer and
 * adds every new object through AppendNew or AppendVertex, so an object never handed to the
 * transaction is disposed. Any exception aborts everything and returns false. COGO add and layer
 * failures are instead counted per point, then logged and reported as warnings after the commit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Sect_Prof_On_Plan.Core;

namespace Sect_Prof_On_Plan.Services;

/// <summary>Creates the chosen plan output in one document-locked transaction - only after the whole pick session succeeded. Layer names and ACI colours come from
/// UserSettings: AutoCAD and COGO points go on the point layer, the 3D polyline on the line layer.</summary>
internal static class OutputWriter
{
    /// <summary>Fixed point description for COGO points.</summary>
    private const string CogoDescription = "V2P";

    /// <summary>
    /// True only when the transaction committed; on any write failure the whole transaction aborts (no half-built output) and false is returned.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static bool Write(Document doc, UserSettings cfg, IList<Point3d> planPoints)
    {
        Editor ed = doc.Editor;
        // Empty or null input returns false before any lock or transaction is taken, so
        // CivilFlow.Run releases the temporary graphics exactly as it would after a failed write.
        if (planPoints == null || planPoints.Count == 0)
        {
            ed.WriteMessage("\nNo points picked - nothing was created.");
            return false;
        }

        // A polyline needs a chosen line option AND at least two mapped points.
        bool writePolyline = PickMath.ShouldCreatePolyline(cfg.Mode, planPoints.Count);

        // These counters are read only after a successful commit; on an exception the method
        // returns before they are used.
        int dbPoints = 0;
        int cogoPoints = 0;
        int cogoFailed = 0;            // COGO points that could not be added
        int cogoLayerFailed = 0;       // COGO points whose layer could not be set, reported separately
        int vertices = 0;
        Exception firstCogoProblem = null;

        try
        {
            Database db = doc.Database;
            // The using statements are nested, so the lock is taken before the transaction starts
            // and released only after the transaction is disposed.
            using (doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    var model = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);

                    // The point layer is ensured on every run, so a run that writes only a
                    // polyline still creates it if it is missing.
                    ObjectId pointLayer = EnsureLayer(db, tr, cfg.PointLayer, cfg.PointColor);
                    ObjectId lineLayer = writePolyline ? EnsureLayer(db, tr, cfg.LineLayer, cfg.LineColor) : ObjectId.Null;

                    if (writePolyline)
                    {
                        var pl = new Polyline3d();
                        // The polyline is in model space before any vertex is added.
                        // SetDatabaseDefaults runs next so that the layer and colour set
                        // afterwards replace the defaults.
                        AppendNew(tr, model, pl);
                        pl.SetDatabaseDefaults(db);
                        pl.LayerId = lineLayer;

                        // Explicit BYLAYER.
                        pl.ColorIndex = 256;

                        // Vertices follow the list order, so the polyline traces the picks in
                        // sequence and ends with one vertex per mapped point.
                        foreach (Point3d p in planPoints)
                        {
                            AppendVertex(tr, pl, new PolylineVertex3d(p));
                            vertices++;
                        }
                    }

                    if (cfg.HasPoint)
                    {
                        foreach (Point3d p in planPoints)
                        {
                            // Each point keeps the mapped XY and uses the picked elevation carried
                            // in Z.
                            var dbPoint = new DBPoint(p);
                            AppendNew(tr, model, dbPoint);
                            dbPoint.SetDatabaseDefaults(db);
                            dbPoint.LayerId = pointLayer;
                            dbPoint.ColorIndex = 256;
                            dbPoints++;
                        }
                    }

                    if (cfg.HasCogo)
                    {
                        // CivilGate.Check has already confirmed a Civil document for this database
                        // before the flow reached this writer.
                        CogoPointCollection cogos = CivilDocument.GetCivilDocument(db).CogoPoints;
                        foreach (Point3d p in planPoints)
                        {
                            ObjectId cogoId;
                            try
                            {
                                cogoId = cogos.Add(p, CogoDescription, true);
                            }
                            catch (Exception ex)
                            {
                                cogoFailed++;
                                // Only the first exception is kept for the message; later failures
                                // are only counted.
                                firstCogoProblem ??= ex;
                                continue;
                            }

                            // A null id counts as an add failure but records no exception, so the
                            // warning below may have no reason in parentheses.
                            if (cogoId.IsNull)
                            {
                                cogoFailed++;
                                continue;
                            }

                            cogoPoints++;

                            // Layer only. A failure here is counted and reported, never hidden, never aborts.
                            try
                            {
                                // Any object other than a CogoPoint counts as a layer failure. The
                                // point still counts as created and keeps whatever layer the add
                                // gave it.
                                if (tr.GetObject(cogoId, OpenMode.ForWrite) is CogoPoint cogo)
                                {
                                    cogo.LayerId = pointLayer;
                                }
                                else
                                {
                                    cogoLayerFailed++;
                                }
                            }
                            catch (Exception ex)
                            {
                                cogoLayerFailed++;
                                firstCogoProblem ??= ex;
                            }
                        }
                    }

                    // The commit is reached only after all selected outputs are built; counted
                    // COGO failures do not block it.
                    tr.Commit();
                }
                catch
                {
                    // The abort runs before the rethrow, so the outer catch logs the error,
                    // reports that nothing was created and returns false.
                    tr.Abort();
                    throw;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Write("Writing the plan objects failed - transaction aborted", ex);
            ed.WriteMessage("\nError: " + ex.Message + " - nothing was created. (details: " + Log.LogPath + ")");
            return false;
        }

        // One log entry holds both counts and the first exception, if there was one.
        if (cogoFailed > 0 || cogoLayerFailed > 0)
        {
            Log.Write($"COGO points: {cogoFailed} add failure(s), {cogoLayerFailed} layer failure(s)", firstCogoProblem);
        }

        ed.WriteMessage("\n" + Summary(cfg, planPoints.Count, dbPoints, cogoPoints, vertices, writePolyline));

        if (cogoFailed > 0)
        {
            ed.WriteMessage("\n[Warning] " + cogoFailed.ToString(CultureInfo.InvariantCulture) + " COGO point(s) could not be created" + (firstCogoProblem != null ? " (" + firstCogoProblem.Message + ")" : string.Empty) + ".");
        }

        if (cogoLayerFailed > 0)
        {
            ed.WriteMessage("\n[Warning] " + cogoLayerFailed.ToString(CultureInfo.InvariantCulture) + " COGO point(s) could not be moved to layer " + cfg.PointLayer + ".");
        }

        // This explains why no polyline appears when the line option is chosen but only one point
        // was mapped.
        if (cfg.HasLine && planPoints.Count == 1)
        {
            ed.WriteMessage("\nOnly one point was picked - a 3D polyline needs at least two, so none was created.");
        }

        // True means the transaction committed, even if some or all COGO points failed.
        return true;
    }

    /// <summary>
    /// Example: 3 picks with COGO and line output, one COGO add failing, gives "Done. 3 pick(s)
    /// mapped; created 2 COGO point(s), 1 3D polyline (3 vertices)."
    /// </summary>
    private static string Summary(UserSettings cfg, int picked, int dbPoints, int cogoPoints, int vertices, bool polyline)
    {
        var parts = new List<string>();
        if (cfg.HasCogo)
        {
            parts.Add(cogoPoints.ToString(CultureInfo.InvariantCulture) + " COGO point(s)");
        }

        if (cfg.HasPoint)
        {
            parts.Add(dbPoints.ToString(CultureInfo.InvariantCulture) + " AutoCAD point(s)");
        }

        if (polyline)
        {
            parts.Add("1 3D polyline (" + vertices.ToString(CultureInfo.InvariantCulture) + " vertices)");
        }

        // "nothing" appears only when no output type is included.
        return "Done. " + picked.ToString(CultureInfo.InvariantCulture) + " pick(s) mapped; created " + (parts.Count == 0 ? "nothing" : string.Join(", ", parts)) + ".";
    }

    /// <summary>Appends an entity to its owner and hands it to the transaction; if that does not complete, the entity is disposed.</summary>
    private static void AppendNew(Transaction tr, BlockTableRecord owner, Entity entity)
    {
        // The flag becomes true only after both calls succeed. If either call throws, the entity
        // is disposed here and the exception keeps propagating.
        bool handedOver = false;
        try
        {
            owner.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
            handedOver = true;
        }
        finally
        {
            if (!handedOver)
            {
                DisposeUnowned(entity, "entity");
            }
        }
    }

    /// <summary>AppendEntity cannot take a PolylineVertex3d, so vertices go in through the polyline itself and are handed to the transaction
    /// the same way.</summary>
    private static void AppendVertex(Transaction tr, Polyline3d pl, PolylineVertex3d vertex)
    {
        bool handedOver = false;
        try
        {
            pl.AppendVertex(vertex);
            tr.AddNewlyCreatedDBObject(vertex, true);
            handedOver = true;
        }
        finally
        {
            if (!handedOver)
            {
                DisposeUnowned(vertex, "polyline vertex");
            }
        }
    }

    private static void DisposeUnowned(DBObject obj, string what)
    {
        try
        {
            // A failing Dispose is logged and swallowed, so the exception that caused the cleanup
            // still reaches the caller.
            obj.Dispose();
        }
        catch (Exception ex)
        {
            Log.Write("Disposing a " + what + " that was not handed to the transaction failed", ex);
        }
    }

    /// <summary>The layer table is upgraded to write only when the layer actually has to be added.</summary>
    private static ObjectId EnsureLayer(Database db, Transaction tr, string name, short aci)
    {
        var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        // An existing layer is returned unchanged; its colour is not reset to the configured ACI.
        if (layers.Has(name))
        {
            return layers[name];
        }

        var record = new LayerTableRecord();
        bool recordOwned = false;
        ObjectId id;

        try
        {
            record.Name = name;
            layers.UpgradeOpen();
            id = layers.Add(record);
            tr.AddNewlyCreatedDBObject(record, true);
            recordOwned = true;
        }
        finally
        {
            if (!recordOwned)
            {
                DisposeUnowned(record, "layer record");
            }
        }

        // This line is reached only when the add succeeded, because any failure above propagates
        // after the finally block. The colour is therefore set only on a record the transaction
        // owns.
        record.Color = Color.FromColorIndex(ColorMethod.ByAci, aci);
        return id;
    }
}
