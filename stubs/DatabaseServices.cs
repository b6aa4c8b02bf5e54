// Stand-in of the host's Autodesk.AutoCAD.DatabaseServices API: only what the plug-in uses, plus the
// few members a host needs to open a drawing. A drawing lives in memory; objects are the open objects.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    /// <summary>A reference to a database-resident object.</summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }

        public static ObjectId Null => default(ObjectId);

        public bool IsNull => Target == null;

        public bool IsValid => Target != null;

        public bool IsErased => Target != null && Target.IsErased;

        public bool Equals(ObjectId other) => ReferenceEquals(Target, other.Target);

        public override bool Equals(object obj) => obj is ObjectId other && Equals(other);

        public override int GetHashCode() => Target == null ? 0 : Target.GetHashCode();

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    }

    /// <summary>
    /// One drawing: model space and a layer table holding layer "0". A Civil 3D drawing also has
    /// a CivilDocument.
    /// </summary>
    public sealed class Database
    {
        public Database(bool civil3D)
        {
            TransactionManager = new TransactionManager();
            var model = new BlockTableRecord();
            ModelSpaceId = Register(model, null);
            var layers = new LayerTable();
            LayerTableId = Register(layers, null);
            var zero = new LayerTableRecord { Name = "0" };
            layers.Insert(zero, Register(zero, null));
            if (civil3D)
            {
                Civil = new CivilDocument(this);
            }
        }

        public TransactionManager TransactionManager { get; }

        public ObjectId LayerTableId { get; }

        internal ObjectId ModelSpaceId { get; }

        internal CivilDocument Civil { get; }

        internal BlockTableRecord ModelSpace => (BlockTableRecord)ModelSpaceId.Target;

        /// <summary>Makes the object resident; the running transaction takes it back on abort.</summary>
        internal ObjectId Register(DBObject obj, Action unlink)
        {
            if (obj.Database != null)
            {
                throw new InvalidOperationException("The object is already in a database.");
            }
            obj.Database = this;
            obj.Unlink = unlink;
            TransactionManager.Top?.Added.Add(obj);
            return obj.ObjectId;
        }
    }

    public sealed class TransactionManager
    {
        private readonly Stack<Transaction> _open = new Stack<Transaction>();

        internal Transaction Top => _open.Count > 0 ? _open.Peek() : null;

        public Transaction StartTransaction()
        {
            var tr = new Transaction(this);
            _open.Push(tr);
            return tr;
        }

        internal void End(Transaction tr)
        {
            if (Top != tr)
            {
                throw new InvalidOperationException("Transactions must end innermost first.");
            }
            _open.Pop();
        }
    }

    /// <summary>
    /// What a transaction added leaves the drawing again when it is aborted, or disposed without
    /// Commit. Objects added inside a nested transaction pass to the outer one on Commit.
    /// </summary>
    public sealed class Transaction : IDisposable
    {
        private readonly TransactionManager _manager;
        private bool _ended;

        internal Transaction(TransactionManager manager)
        {
            _manager = manager;
        }

        internal List<DBObject> Added { get; } = new List<DBObject>();

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.IsNull)
            {
                throw new ArgumentException("Null object id.", nameof(id));
            }
            if (id.IsErased)
            {
                throw new InvalidOperationException("The object was erased.");
            }
            id.Target.IsWriteEnabled = mode == OpenMode.ForWrite;
            return id.Target;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj == null || obj.Database == null)
            {
                throw new InvalidOperationException("The object is not in a database.");
            }
        }

        public void Commit()
        {
            End();
            _manager.Top?.Added.AddRange(Added);
        }

        public void Abort()
        {
            End();
            for (int i = Added.Count - 1; i >= 0; i--)
            {
                Added[i].Unlink?.Invoke();
                Added[i].IsErased = true;
            }
        }

        public void Dispose()
        {
            if (!_ended)
            {
                Abort();
            }
        }

        private void End()
        {
            if (_ended)
            {
                throw new InvalidOperationException("The transaction has ended.");
            }
            _manager.End(this);
            _ended = true;
        }
    }

    public abstract class DBObject : Drawable
    {
        public Database Database { get; internal set; }

        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);

        public bool IsErased { get; internal set; }

        public bool IsWriteEnabled { get; internal set; }

        internal Action Unlink { get; set; }

        public void UpgradeOpen()
        {
            IsWriteEnabled = true;
        }

        internal void CheckWrite()
        {
            if (!IsWriteEnabled)
            {
                throw new InvalidOperationException("The object is not open for write.");
            }
        }
    }

    public abstract class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }

        /// <summary>The layer's name.</summary>
        public string Layer => (LayerId.Target as LayerTableRecord)?.Name;

        /// <summary>1-255, 0 ByBlock, 256 ByLayer.</summary>
        public int ColorIndex { get; set; } = 256;

        public void SetDatabaseDefaults(Database db)
        {
            var layers = (LayerTable)db.LayerTableId.Target;
            LayerId = layers["0"];
            ColorIndex = 256;
        }

        /// <summary>Whether a pick at the plan point selects this entity.</summary>
        internal virtual bool HoldsPoint(double x, double y) => false;
    }

    /// <summary>Model space: the entities in drawing order.</summary>
    public sealed class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<Entity> _entities = new List<Entity>();

        public ObjectId AppendEntity(Entity entity)
        {
            CheckWrite();
            return Append(entity);
        }

        internal ObjectId Append(Entity entity)
        {
            ObjectId id = Database.Register(entity, () => _entities.Remove(entity));
            _entities.Add(entity);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            foreach (Entity entity in _entities.ToArray())
            {
                yield return entity.ObjectId;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Layers by name, any case.</summary>
    public sealed class LayerTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly Dictionary<string, ObjectId> _byName = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        private readonly List<ObjectId> _order = new List<ObjectId>();

        public bool Has(string name) => name != null && _byName.ContainsKey(name);

        public ObjectId this[string name]
        {
            get
            {
                if (!Has(name))
                {
                    throw new KeyNotFoundException("No layer named '" + name + "'.");
                }
                return _byName[name];
            }
        }

        public ObjectId Add(LayerTableRecord record)
        {
            CheckWrite();
            SymbolUtilityServices.ValidateSymbolName(record.Name, false);
            if (Has(record.Name))
            {
                throw new ArgumentException("Layer '" + record.Name + "' exists already.");
            }
            ObjectId id = Database.Register(record, () => { _byName.Remove(record.Name); _order.Remove(record.ObjectId); });
            Insert(record, id);
            return id;
        }

        internal void Insert(LayerTableRecord record, ObjectId id)
        {
            _byName[record.Name] = id;
            _order.Add(id);
        }

        public IEnumerator<ObjectId> GetEnumerator() => _order.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class LayerTableRecord : DBObject
    {
        public string Name { get; set; }

        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
    }

    public sealed class DBPoint : Entity
    {
        public DBPoint(Point3d position)
        {
            Position = position;
        }

        public Point3d Position { get; }
    }

    public sealed class Line : Entity
    {
        public Line(Point3d start, Point3d end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Point3d StartPoint { get; }

        public Point3d EndPoint { get; }
    }

    public sealed class Circle : Entity
    {
        public Circle(Point3d center, Vector3d normal, double radius)
        {
            Center = center;
            Normal = normal;
            Radius = radius;
        }

        public Point3d Center { get; }

        public Vector3d Normal { get; }

        public double Radius { get; }
    }

    /// <summary>A 3D polyline; its vertices go in once it is in a database.</summary>
    public sealed class Polyline3d : Entity, IEnumerable<ObjectId>
    {
        private readonly List<PolylineVertex3d> _vertices = new List<PolylineVertex3d>();

        public ObjectId AppendVertex(PolylineVertex3d vertex)
        {
            if (Database == null)
            {
                throw new InvalidOperationException("The polyline is not in a database.");
            }
            ObjectId id = Database.Register(vertex, () => _vertices.Remove(vertex));
            _vertices.Add(vertex);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            foreach (PolylineVertex3d vertex in _vertices)
            {
                yield return vertex.ObjectId;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class PolylineVertex3d : Entity
    {
        public PolylineVertex3d(Point3d position)
        {
            Position = position;
        }

        public Point3d Position { get; }
    }

    public sealed class IntegerCollection : System.Collections.ObjectModel.Collection<int>
    {
    }

    public static class SymbolUtilityServices
    {
        private const string Refused = "<>/\\\":;?*,=`";

        public static ObjectId GetBlockModelSpaceId(Database db) => db.ModelSpaceId;

        /// <summary>Throws for a name a symbol table refuses.</summary>
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("the name is empty");
            }
            if (name.Length > 255)
            {
                throw new ArgumentException("the name is longer than 255 characters");
            }
            foreach (char c in name)
            {
                if (char.IsControl(c) || Refused.IndexOf(c) >= 0 || (c == '|' && !allowVerticalBar))
                {
                    throw new ArgumentException("the name contains an invalid character");
                }
            }
        }
    }
}
