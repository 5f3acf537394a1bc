// Stand-in for the CAD host's Autodesk.AutoCAD.DatabaseServices API: only the members this project
// calls, with plain but real geometry. Written for this repository from its callers; it is not the
// host's library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// This stub lacks OpenMode.ForNotify, which AutoCAD also defines.
    /// </summary>
    public enum OpenMode { ForRead = 0, ForWrite = 1 }

    public struct Handle
    {
        internal Handle(long value) { Value = value; }
        public long Value { get; }
        /// <summary>Hexadecimal, as the host writes handles.</summary>
        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject target) { Target = target; }
        internal DBObject Target { get; }
        public RXClass ObjectClass => new RXClass(Target.DxfName);
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer
    {
        readonly TypedValue[] _values;
        public ResultBuffer(params TypedValue[] values) { _values = values; }
        public TypedValue[] AsArray() => (TypedValue[])_values.Clone();
    }

    public abstract class DBObject
    {
        readonly Dictionary<string, ResultBuffer> _xdata = new Dictionary<string, ResultBuffer>(StringComparer.OrdinalIgnoreCase);

        public ObjectId ObjectId => new ObjectId(this);
        public Handle Handle { get; internal set; }
        internal Database Database { get; set; }
        internal virtual string DxfName => GetType().Name.ToUpperInvariant();

        /// <summary>
        /// Does nothing in this stub; AutoCAD reopens an object opened for read so that it can be
        /// written.
        /// </summary>
        public void UpgradeOpen() { }

        /// <summary>Each 1001 value starts the data of the application it names, which replaces that application's earlier data.</summary>
        public ResultBuffer XData
        {
            // This stub takes data for any application name; AutoCAD throws when the name is not
            // in the table of registered applications.
            set
            {
                var groups = new List<List<TypedValue>>();
                foreach (var item in value.AsArray())
                {
                    if (item.TypeCode == 1001) groups.Add(new List<TypedValue>());
                    groups[groups.Count - 1].Add(item);
                }
                foreach (var group in groups) _xdata[(string)group[0].Value] = new ResultBuffer(group.ToArray());
            }
        }

        public ResultBuffer GetXDataForApplication(string applicationName) =>
            _xdata.TryGetValue(applicationName, out var data) ? data : null;
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        /// <summary>Points that a crossing selection tests.</summary>
        internal abstract IEnumerable<Point3d> SamplePoints { get; }
    }

    public abstract class Curve : Entity
    {
        public abstract double StartParam { get; }
        public abstract double EndParam { get; }
        public abstract Point3d GetPointAtParameter(double value);

        internal override IEnumerable<Point3d> SamplePoints =>
            Enumerable.Range(0, 33).Select(i => GetPointAtParameter(StartParam + (EndParam - StartParam) * i / 32));
    }

    public class Line : Curve
    {
        public Line(Point3d startPoint, Point3d endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public override double StartParam => 0;
        public override double EndParam => 1;
        public override Point3d GetPointAtParameter(double value) => new Point3d(
            StartPoint.X + (EndPoint.X - StartPoint.X) * value,
            StartPoint.Y + (EndPoint.Y - StartPoint.Y) * value,
            StartPoint.Z + (EndPoint.Z - StartPoint.Z) * value);
    }

    public class Circle : Curve
    {
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public override double StartParam => 0;
        public override double EndParam => 2 * Math.PI;
        public override Point3d GetPointAtParameter(double value) =>
            new Point3d(Center.X + Radius * Math.Cos(value), Center.Y + Radius * Math.Sin(value), Center.Z);
    }

    /// <summary>Counter-clockwise from StartAngle to EndAngle; the parameter is the angle.</summary>
    public class Arc : Curve
    {
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public override double StartParam => StartAngle;
        public override double EndParam => EndAngle > StartAngle ? EndAngle : EndAngle + 2 * Math.PI;
        public override Point3d GetPointAtParameter(double value) =>
            new Point3d(Center.X + Radius * Math.Cos(value), Center.Y + Radius * Math.Sin(value), Center.Z);
    }

    /// <summary>Stand-in simplification: the major axis lies along X.</summary>
    public class Ellipse : Curve
    {
        public Point3d Center { get; set; }
        public double MajorRadius { get; set; }
        public double RadiusRatio { get; set; } = 1;
        public override double StartParam => 0;
        public override double EndParam => 2 * Math.PI;
        /// <summary>
        /// Always true in this stub, since the parameters always run from 0 to 2π; an AutoCAD
        /// ellipse can be a partial arc, and then it is not closed.
        /// </summary>
        public bool Closed => EndParam - StartParam >= 2 * Math.PI;

        public override Point3d GetPointAtParameter(double value) => new Point3d(
            Center.X + MajorRadius * Math.Cos(value), Center.Y + MajorRadius * RadiusRatio * Math.Sin(value), Center.Z);

        public double GetParameterAtAngle(double angle)
        {
            double param = Math.Atan2(Math.Sin(angle), RadiusRatio * Math.Cos(angle));
            return param < 0 ? param + 2 * Math.PI : param;
        }
    }

    /// <summary>Stand-in simplification: one Bézier span over its control points, parameter 0 to 1.</summary>
    public class Spline : Curve
    {
        readonly Point3d[] _controlPoints;
        public Spline(Point3dCollection controlPoints) { _controlPoints = controlPoints.ToArray(); }
        public bool Closed => _controlPoints[0].Equals(_controlPoints[_controlPoints.Length - 1]);
        public override double StartParam => 0;
        public override double EndParam => 1;

        public override Point3d GetPointAtParameter(double value)
        {
            var points = (Point3d[])_controlPoints.Clone();
            for (int level = points.Length - 1; level > 0; level--)
                for (int i = 0; i < level; i++)
                    points[i] = new Point3d(
                        points[i].X + (points[i + 1].X - points[i].X) * value,
                        points[i].Y + (points[i + 1].Y - points[i].Y) * value,
                        points[i].Z + (points[i + 1].Z - points[i].Z) * value);
            return points[0];
        }
    }

    /// <summary>Lightweight polyline: 2D vertices at one elevation, each with the bulge of the segment it starts.</summary>
    public class Polyline : Entity
    {
        readonly List<Point2d> _points = new List<Point2d>();
        readonly List<double> _bulges = new List<double>();

        internal override string DxfName => "LWPOLYLINE";
        public bool Closed { get; set; }
        public double Elevation { get; set; }
        public int NumberOfVertices => _points.Count;

        /// <summary>
        /// The widths are ignored in this stub; AutoCAD keeps a start and an end width for each
        /// vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            _points.Insert(index, pt);
            _bulges.Insert(index, bulge);
        }

        public Point3d GetPoint3dAt(int index) => new Point3d(_points[index].X, _points[index].Y, Elevation);
        public double GetBulgeAt(int index) => _bulges[index];
        internal override IEnumerable<Point3d> SamplePoints => Enumerable.Range(0, _points.Count).Select(GetPoint3dAt);

        int SegmentCount => Closed ? _points.Count : _points.Count - 1;

        /// <summary>Arcs count by their length: chord / (2 sin(θ/2)) · θ, with θ = 4 atan(bulge).</summary>
        public double Length => Enumerable.Range(0, Math.Max(SegmentCount, 0)).Sum(i =>
        {
            double chord = Chord(i), angle = 4 * Math.Atan(_bulges[i]);
            return angle == 0 ? chord : chord / (2 * Math.Abs(Math.Sin(angle / 2))) * Math.Abs(angle);
        });

        /// <summary>Shoelace over the vertices (closed by a chord), plus or minus each arc's circular segment.</summary>
        public double Area
        {
            get
            {
                double area = 0;
                for (int i = 0; i < _points.Count; i++)
                {
                    var a = _points[i];
                    var b = _points[(i + 1) % _points.Count];
                    area += (a.X * b.Y - b.X * a.Y) / 2;
                }
                for (int i = 0; i < SegmentCount; i++)
                {
                    double angle = 4 * Math.Atan(_bulges[i]);
                    if (angle == 0) continue;
                    double radius = Chord(i) / (2 * Math.Sin(angle / 2));
                    area += radius * radius / 2 * (angle - Math.Sin(angle));
                }
                return Math.Abs(area);
            }
        }

        double Chord(int i)
        {
            var a = _points[i];
            var b = _points[(i + 1) % _points.Count];
            return Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
        }
    }

    public class MText : Entity
    {
        public Point3d Location { get; set; }
        public string Contents { get; set; }
        public double TextHeight { get; set; }
        public double Rotation { get; set; }
        public ObjectId TextStyleId { get; set; }
        internal override IEnumerable<Point3d> SamplePoints => new[] { Location };
    }

    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2, TextAlign = 3, TextMid = 4, TextFit = 5 }

    public enum TextVerticalMode { TextBase = 0, TextBottom = 1, TextVerticalMid = 2, TextTop = 3 }

    public class DBText : Entity
    {
        internal override string DxfName => "TEXT";
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public string TextString { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public TextHorizontalMode HorizontalMode { get; set; }
        public TextVerticalMode VerticalMode { get; set; }
        public ObjectId TextStyleId { get; set; }
        internal override IEnumerable<Point3d> SamplePoints => new[] { Position };
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    /// <summary>Names are compared without regard to case, as the host does.</summary>
    public abstract class SymbolTable : DBObject
    {
        readonly List<SymbolTableRecord> _records = new List<SymbolTableRecord>();

        public bool Has(string key) => Find(key) != null;

        /// <summary>
        /// A missing name throws KeyNotFoundException in this stub, whereas AutoCAD throws its own
        /// runtime exception with eKeyNotFound.
        /// </summary>
        public ObjectId this[string key] =>
            (Find(key) ?? throw new KeyNotFoundException("eKeyNotFound: " + key)).ObjectId;

        /// <summary>
        /// A duplicate name is added as a second record in this stub; AutoCAD throws
        /// eDuplicateRecordName.
        /// </summary>
        public ObjectId Add(SymbolTableRecord value)
        {
            _records.Add(value);
            return Database.Register(value);
        }

        SymbolTableRecord Find(string key) =>
            _records.Find(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class LinetypeTable : SymbolTable { }
    public class TextStyleTable : SymbolTable { }
    public class RegAppTable : SymbolTable { }
    public class LinetypeTableRecord : SymbolTableRecord { }
    public class TextStyleTableRecord : SymbolTableRecord { }
    public class RegAppTableRecord : SymbolTableRecord { }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public ObjectId LinetypeObjectId { get; set; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*MODEL_SPACE";
        readonly List<Entity> _entities = new List<Entity>();

        public ObjectId AppendEntity(Entity entity)
        {
            _entities.Add(entity);
            return Database.Register(entity);
        }

        public IEnumerator<ObjectId> GetEnumerator() => _entities.Select(e => e.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal IEnumerable<Entity> Entities => _entities;
    }

    /// <summary>
    /// A new drawing: model space, layer 0, linetype Continuous, text style Standard and an empty
    /// table of registered applications. Every object added gets the next handle.
    /// </summary>
    public class Database
    {
        readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        long _nextHandle = 1;

        public Database()
        {
            var blocks = new BlockTable();
            var layers = new LayerTable();
            var linetypes = new LinetypeTable();
            var styles = new TextStyleTable();
            BlockTableId = Register(blocks);
            LayerTableId = Register(layers);
            LinetypeTableId = Register(linetypes);
            TextStyleTableId = Register(styles);
            RegAppTableId = Register(new RegAppTable());
            ModelSpaceRecord = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
            blocks.Add(ModelSpaceRecord);
            var continuous = linetypes.Add(new LinetypeTableRecord { Name = "Continuous" });
            Clayer = layers.Add(new LayerTableRecord { Name = "0", LinetypeObjectId = continuous });
            Textstyle = styles.Add(new TextStyleTableRecord { Name = "Standard" });
        }

        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId LinetypeTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId RegAppTableId { get; }
        public ObjectId Clayer { get; set; }
        public ObjectId Textstyle { get; set; }

        internal BlockTableRecord ModelSpaceRecord { get; }

        internal ObjectId Register(DBObject value)
        {
            value.Handle = new Handle(_nextHandle++);
            value.Database = this;
            _objects[value.Handle.Value] = value;
            return value.ObjectId;
        }

        internal DBObject Find(long handle) => _objects.TryGetValue(handle, out var value) ? value : null;
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
        public Transaction StartOpenCloseTransaction() => new Transaction();
    }

    /// <summary>Gives back the objects it opens; the stand-in keeps no undo, so Commit and Dispose end it alike.</summary>
    public class Transaction : IDisposable
    {
        /// <summary>
        /// The mode is ignored in this stub, so every object comes back writable; AutoCAD throws
        /// eNotOpenForWrite when an object opened for read is changed.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.Target;
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        /// <summary>
        /// Commit and Dispose do nothing in this stub, so changes stay even without Commit; AutoCAD
        /// aborts a transaction that is disposed uncommitted and undoes its changes.
        /// </summary>
        public void Commit() { }
        public void Dispose() { }
    }
}
