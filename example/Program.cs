using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace HostExample
{
    /// <summary>
    /// Does AutoCAD's part: opens the example drawing, loads the plug-in, runs the commands typed on
    /// standard input (one a line; QUIT or end of input stops), then lists what the drawing holds.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string pluginPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sect_Prof_On_Plan.dll");
            Document doc = Application.DocumentManager.Open(ExampleDrawing.Create(ExampleDrawing.SampleLine));
            Console.WriteLine("Section view (sample line at station 50): grid from (0,0) to (40,20), offsets -20 to 20, elevations 90 to 110.");
            Console.WriteLine("Profile view: grid from (0,-100) to (200,-80), stations 0 to 200, elevations 90 to 110.");

            var apps = new List<IExtensionApplication>();
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (Type type in LoadTypes(pluginPath))
            {
                try
                {
                    if (typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        apps.Add((IExtensionApplication)Activator.CreateInstance(type));
                    }
                    foreach (MethodInfo method in type.GetMethods())
                    {
                        foreach (CommandMethodAttribute attribute in method.GetCustomAttributes<CommandMethodAttribute>())
                        {
                            commands[attribute.GlobalName] = method;
                        }
                    }
                }
                catch (System.Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException)
                {
                    // A type built on WPF, which Mono does not have.
                }
            }
            apps.ForEach(a => a.Initialize());

            var instances = new Dictionary<Type, object>();
            var pending = new Queue<string>();
            while (true)
            {
                string sent = doc.TakeSentString();
                foreach (string typed in (sent ?? string.Empty).Replace("\u001B", string.Empty).Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    pending.Enqueue(typed);
                }
                string line = pending.Count > 0 ? pending.Dequeue() : Prompt();
                if (line == null)
                {
                    break;
                }
                string name = line.Trim().TrimStart('_', '.').ToUpperInvariant();
                if (name.Length == 0)
                {
                    continue;
                }
                if (name == "QUIT")
                {
                    break;
                }
                doc.RaiseCommandWillStart(name);
                if (commands.TryGetValue(name, out MethodInfo command))
                {
                    Run(command, instances);
                }
                else
                {
                    Console.Write("\n(" + name + " is not a plug-in command: only its start was announced.)");
                }
                Application.RaiseIdle();
            }

            Application.DocumentManager.Close(doc);
            apps.ForEach(a => a.Terminate());
            List(doc.Database);
            return 0;
        }

        /// <summary>The plug-in's types, but those that cannot load here.</summary>
        private static Type[] LoadTypes(string path)
        {
            try
            {
                return Assembly.LoadFrom(path).GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null).ToArray();
            }
        }

        private static string Prompt()
        {
            Console.Write("\nCommand: ");
            string line = Console.In.ReadLine();
            if (line != null && Console.IsInputRedirected)
            {
                Console.Write(line);
            }
            return line;
        }

        private static void Run(MethodInfo command, Dictionary<Type, object> instances)
        {
            try
            {
                object target = null;
                if (!command.IsStatic && !instances.TryGetValue(command.DeclaringType, out target))
                {
                    target = Activator.CreateInstance(command.DeclaringType);
                    instances[command.DeclaringType] = target;
                }
                command.Invoke(target, null);
            }
            catch (System.Exception ex)
            {
                System.Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.Write("\nThe command failed: " + cause.GetType().Name + ": " + cause.Message);
            }
        }

        private static void List(Database db)
        {
            Console.WriteLine();
            Console.WriteLine("Layers:");
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))
                {
                    var layer = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
                    Console.WriteLine("  " + layer.Name + ", colour " + layer.Color.ColorIndex);
                }
                Console.WriteLine("Drawing:");
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                {
                    DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                    if (obj is CogoPoint cogo)
                    {
                        Console.WriteLine("  COGO point " + cogo.PointNumber + " '" + cogo.RawDescription + "' on " + cogo.Layer + " at " + cogo.Location);
                    }
                    else if (obj is DBPoint point)
                    {
                        Console.WriteLine("  Point on " + point.Layer + " at " + point.Position);
                    }
                    else if (obj is Polyline3d polyline)
                    {
                        IEnumerable<string> vertices = polyline.Cast<ObjectId>().Select(v => ((PolylineVertex3d)tr.GetObject(v, OpenMode.ForRead)).Position.ToString());
                        Console.WriteLine("  3D polyline on " + polyline.Layer + ": " + string.Join(" ", vertices));
                    }
                }
                tr.Commit();
            }
        }
    }
}
