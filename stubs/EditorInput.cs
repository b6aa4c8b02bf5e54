// Stand-in of the host's Autodesk.AutoCAD.EditorInput API: only what the plug-in uses. The command
// line is the console: prompts go to standard output and the answers are read from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        None,
        Keyword,
        Cancel,
        Error
    }

    public sealed class Editor
    {
        private readonly Database _db;

        internal Editor(Database db)
        {
            _db = db;
        }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public void WriteMessage(string message)
        {
            Console.Out.Write(message);
        }

        /// <summary>Takes "x,y" or "x,y,z", a keyword, or an empty line where AllowNone.</summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string line = Ask(options.Message);
                if (line == null)
                {
                    return new PromptPointResult(PromptStatus.Cancel, null, Point3d.Origin);
                }
                if (line.Length == 0)
                {
                    if (options.AllowNone)
                    {
                        return new PromptPointResult(PromptStatus.None, null, Point3d.Origin);
                    }
                    continue;
                }
                Keyword keyword = options.Keywords.Find(line);
                if (keyword != null)
                {
                    return new PromptPointResult(PromptStatus.Keyword, keyword.GlobalName, Point3d.Origin);
                }
                if (TryParsePoint(line, out Point3d point))
                {
                    return new PromptPointResult(PromptStatus.OK, null, point);
                }
                WriteMessage("\nPoint or option keyword required.");
            }
        }

        /// <summary>Takes a point and selects the entity there; an empty line or end of input cancels.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string line = Ask(options.Message);
                if (string.IsNullOrEmpty(line))
                {
                    return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
                }
                if (!TryParsePoint(line, out Point3d point))
                {
                    WriteMessage("\nInvalid point.");
                    continue;
                }
                Entity hit = null;
                // Picking here takes the first model-space entity whose HoldsPoint accepts the
                // typed X and Y, ignoring Z. AutoCAD instead takes what lies under the pickbox on
                // screen.
                foreach (ObjectId id in _db.ModelSpace)
                {
                    if (((Entity)id.Target).HoldsPoint(point.X, point.Y))
                    {
                        hit = (Entity)id.Target;
                        break;
                    }
                }
                if (hit == null)
                {
                    WriteMessage("\nNothing selected.");
                }
                else if (!options.Allows(hit.GetType()))
                {
                    WriteMessage(options.RejectMessage);
                }
                else
                {
                    return new PromptEntityResult(PromptStatus.OK, hit.ObjectId);
                }
            }
        }

        private string Ask(string prompt)
        {
            Console.Out.Write(prompt + " ");
            string line = Console.In.ReadLine();
            if (line != null && Console.IsInputRedirected)
            {
                Console.Out.Write(line);
            }
            return line?.Trim();
        }

        private static bool TryParsePoint(string text, out Point3d point)
        {
            point = Point3d.Origin;
            string[] parts = text.Split(',');
            var values = new double[3];
            if (parts.Length < 2 || parts.Length > 3)
            {
                return false;
            }
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return false;
                }
            }
            point = new Point3d(values[0], values[1], values[2]);
            return true;
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public sealed class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message)
        {
        }

        public bool AllowNone { get; set; }

        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public sealed class PromptEntityOptions : PromptOptions
    {
        private readonly List<(Type Type, bool Exact)> _allowed = new List<(Type, bool)>();

        public PromptEntityOptions(string message) : base(message)
        {
        }

        internal string RejectMessage { get; private set; } = string.Empty;

        public void SetRejectMessage(string message)
        {
            RejectMessage = message ?? string.Empty;
        }

        /// <summary>
        /// This stub accepts AddAllowedClass before SetRejectMessage, whereas AutoCAD throws unless
        /// a reject message has been set first.
        /// </summary>
        public void AddAllowedClass(Type type, bool exactMatch)
        {
            _allowed.Add((type, exactMatch));
        }

        internal bool Allows(Type type)
        {
            return _allowed.Count == 0
                || _allowed.Exists(a => a.Exact ? a.Type == type : a.Type.IsAssignableFrom(type));
        }
    }

    public sealed class Keyword
    {
        internal Keyword(string globalName, string localName)
        {
            GlobalName = globalName;
            LocalName = localName;
        }

        public string GlobalName { get; }

        public string LocalName { get; }
    }

    public sealed class KeywordCollection
    {
        private readonly List<Keyword> _keywords = new List<Keyword>();

        /// <summary>
        /// displayName is ignored in this stub, whereas AutoCAD uses it as the keyword's text in
        /// the prompt.
        /// </summary>
        public void Add(string globalName, string localName, string displayName)
        {
            _keywords.Add(new Keyword(globalName, localName));
        }

        /// <summary>The keyword typed by its global or local name, any case; null if none.</summary>
        internal Keyword Find(string typed)
        {
            return _keywords.Find(k => string.Equals(k.GlobalName, typed, StringComparison.OrdinalIgnoreCase)
                || string.Equals(k.LocalName, typed, StringComparison.OrdinalIgnoreCase));
        }
    }

    public abstract class PromptResult
    {
        protected PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }

        public string StringResult { get; }
    }

    public sealed class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public sealed class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId) : base(status, null)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }
}
