/*
 * Test harness that opens a drawing as the active document, feeds queued answers to the console
 * prompts and captures all console output. All, Vertices and Layer read back what model space and
 * the layer table hold, and Dispose restores the console streams and closes the document. Console
 * streams, the settings registry key and the document manager are shared by the whole process,
 * which is why the assembly turns off parallel test runs.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using HostExample;
using Microsoft.Win32;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sect_Prof_On_Plan.Tests
{
    /// <summary>
    /// Opens a drawing as the active document with the given answers waiting on standard input,
    /// runs a command, and reads what the drawing then holds. Settings start at their defaults.
    /// </summary>
    internal sealed class Drawing : IDisposable
    {
        /// <summary>
        /// The streams in place before the test are kept so Dispose can put them back. Without
        /// that, later tests would read this test's answers and write into its buffer.
        /// </summary>
        private readonly TextReader _in = Console.In;
        private readonly TextWriter _out = Console.Out;
        private readonly StringWriter _written = new StringWriter();

        public Drawing(Database db, params string[] answers)
        {
            // Deletes the settings key so every test starts from defaults. The false argument
            // means a missing key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\MiteRio\View2Plan", false);
            Doc = Application.DocumentManager.Open(db);
            Answer(answers);
            // Output is redirected last, so Output holds only what is written after the document
            // is open and the answers are queued.
            Console.SetOut(_written);
        }

        /// <summary>
        /// Without a database, the example drawing is built around ExampleDrawing.SampleLine.
        /// </summary>
        public Drawing(params string[] answers) : this(ExampleDrawing.Create(ExampleDrawing.SampleLine), answers)
        {
        }

        public Document Doc { get; }

        public string Output => _written.ToString();

        /// <summary>What the next prompts read, one answer a line.</summary>
        public void Answer(params string[] answers)
        {
            // Each answer becomes one line, and the final newline completes the last one:
            // ("20,10", "") gives "20,10\n\n". Once all lines are read, ReadLine returns null,
            // which the stub prompts and colour dialog treat as cancel.
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
        }

        public LayerTableRecord Layer(string name)
        {
            using (Transaction tr = Doc.Database.TransactionManager.StartTransaction())
            {
                var layers = (LayerTable)tr.GetObject(Doc.Database.LayerTableId, OpenMode.ForRead);
                var layer = (LayerTableRecord)tr.GetObject(layers[name], OpenMode.ForRead);
                tr.Commit();
                return layer;
            }
        }

        /// <summary>
        /// Walks every entity in model space in a read-only transaction. It keeps those that are T
        /// or derive from it, since the match is an is-test.
        /// </summary>
        public T[] All<T>() where T : Entity
        {
            var found = new System.Collections.Generic.List<T>();
            using (Transaction tr = Doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Doc.Database), OpenMode.ForRead))
                {
                    if (tr.GetObject(id, OpenMode.ForRead) is T entity)
                    {
                        found.Add(entity);
                    }
                }
                tr.Commit();
            }
            return found.ToArray();
        }

        public Point3d[] Vertices(Polyline3d polyline)
        {
            var points = new System.Collections.Generic.List<Point3d>();
            using (Transaction tr = Doc.Database.TransactionManager.StartTransaction())
            {
                // Iterating a Polyline3d yields its vertex ids in order, so the positions come out
                // from the first vertex to the last.
                foreach (ObjectId id in polyline)
                {
                    points.Add(((PolylineVertex3d)tr.GetObject(id, OpenMode.ForRead)).Position);
                }
                tr.Commit();
            }
            return points.ToArray();
        }

        public static void Near(double x, double y, double z, Point3d actual)
        {
            // The tolerance is an absolute 3D distance of 1e-6 drawing units, so Z must match as
            // closely as X and Y.
            Assert.True(actual.DistanceTo(new Point3d(x, y, z)) < 1e-6, "expected (" + x + "," + y + "," + z + "), got " + actual);
        }

        public void Dispose()
        {
            // The console goes back first, so anything written while the document closes reaches
            // the real console, not this test's buffer.
            Console.SetIn(_in);
            Console.SetOut(_out);
            Application.DocumentManager.Close(Doc);
        }
    }
}
