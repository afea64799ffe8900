// Stand-in for the host CAD program's Autodesk.AutoCAD.DatabaseServices types (the host is not rebuilt
// here): a plain in-memory drawing with only the members that mw_CLFile, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; } = new Database(true, true);
    }

    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }
    }

    public abstract class DBObject
    {
        internal ObjectId ObjectId
        {
            get { return new ObjectId(this); }
        }
    }

    public class Database
    {
        private readonly BlockTable _blockTable = new BlockTable();

        /// <summary>
        /// Both arguments are ignored and the block table starts empty, unlike AutoCAD, where
        /// buildDefaultDrawing true creates a default drawing with model space.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager();
        }

        public ObjectId BlockTableId
        {
            get { return _blockTable.ObjectId; }
        }

        public TransactionManager TransactionManager { get; }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    // The drawing is changed in place: there is nothing to commit or roll back.
    public class Transaction : IDisposable
    {
        /// <summary>
        /// The mode is ignored, so an object opened ForRead can be changed here, while AutoCAD
        /// throws when such an object is modified.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.Target;
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public class BlockTable : DBObject
    {
        private readonly Dictionary<string, BlockTableRecord> _records = new Dictionary<string, BlockTableRecord>(StringComparer.OrdinalIgnoreCase);

        public bool Has(string name)
        {
            return _records.ContainsKey(name);
        }

        public ObjectId this[string name]
        {
            get { return _records[name].ObjectId; }
        }

        public ObjectId Add(BlockTableRecord record)
        {
            _records.Add(record.Name, record);
            return record.ObjectId;
        }
    }

    public class BlockTableRecord : DBObject, IEnumerable
    {
        private readonly List<Entity> _entities = new List<Entity>();

        public string Name { get; set; }

        public ObjectId AppendEntity(Entity entity)
        {
            _entities.Add(entity);
            return entity.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (Entity entity in _entities)
                yield return entity.ObjectId;
        }
    }

    public abstract class Entity : DBObject
    {
        public abstract Extents3d GeometricExtents { get; }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddExtents(Extents3d src)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, src.MinPoint.X), Math.Min(MinPoint.Y, src.MinPoint.Y), Math.Min(MinPoint.Z, src.MinPoint.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, src.MaxPoint.X), Math.Max(MaxPoint.Y, src.MaxPoint.Y), Math.Max(MaxPoint.Z, src.MaxPoint.Z));
        }
    }

    public class Line : Entity
    {
        private readonly Point3d _start;
        private readonly Point3d _end;

        public Line(Point3d start, Point3d end)
        {
            _start = start;
            _end = end;
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                var extents = new Extents3d(_start, _start);
                extents.AddExtents(new Extents3d(_end, _end));
                return extents;
            }
        }
    }
}
