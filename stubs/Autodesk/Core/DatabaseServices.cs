// Stand-in for the AutoCAD / BricsCAD .NET API (DatabaseServices): a plain drawing database that holds
// objects by handle, written from SmartSM's calls; not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
#if BRICSCAD
using Teigha.Geometry;
using Teigha.Runtime;
using Runtime = Teigha.Runtime;
namespace Teigha.DatabaseServices
#else
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Runtime = Autodesk.AutoCAD.Runtime;
namespace Autodesk.AutoCAD.DatabaseServices
#endif
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }
    public enum FileOpenMode { OpenForReadAndReadShare = 1, OpenForReadAndWriteNoShare = 2, OpenForReadAndAllShare = 3, OpenTryForReadShare = 4 }
    public enum DwgVersion { Current = 0, Newest = 1, AC1032 = 2 }
    public enum FindFileHint { Default = 0, FontFile = 1, XRefDrawing = 5 }
    public enum AnnotativeStates { NotApplicable = 0, False = 1, True = 2 }

    public enum DxfCode
    {
        Invalid = -9999, Operator = -4, Start = 0, Text = 1, BlockName = 2, XRefPath = 1, ShapeName = 2, LayerName = 8,
        XCoordinate = 10, Real = 40, Int16 = 70, Int32 = 90, Int8 = 280, Bool = 290, ExtendedDataAsciiString = 1000, Handle = 5, SoftPointerId = 330, HardPointerId = 340
    }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X");
        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;
        public override bool Equals(object o) => o is Handle h && h.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    public struct ObjectId : IComparable<ObjectId>
    {
        internal ObjectId(Database db, long handle) { Db = db; H = handle; }
        internal readonly Database Db;
        internal readonly long H;
        public static ObjectId Null => new ObjectId();
        public bool IsNull => Db == null || H == 0;
        public bool IsValid => !IsNull && Db.Objects.ContainsKey(H);
        public bool IsErased => IsValid && Db.Objects[H].IsErased;
        public Handle Handle => new Handle(H);
        public Database Database => Db;
        public RXClass ObjectClass => IsValid ? RXClass.GetClass(Db.Objects[H].GetType()) : null;
        public DBObject GetObject(OpenMode mode) => Db.Open(this, mode);
        public DBObject Open(OpenMode mode) => Db.Open(this, mode);
        public static bool operator ==(ObjectId a, ObjectId b) => a.H == b.H && (a.H == 0 || a.Db == b.Db);
        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);
        public override bool Equals(object o) => o is ObjectId i && i == this;
        public override int GetHashCode() => H.GetHashCode();
        public int CompareTo(ObjectId o) => H.CompareTo(o.H);
        public override string ToString() => "(" + H + ")";
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) : base(ids) { }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode) { TypeCode = (short)typeCode; Value = null; }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public class ResultBuffer : IDisposable, IEnumerable<TypedValue>
    {
        private readonly List<TypedValue> items = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { items.AddRange(values); }
        public void Add(TypedValue value) => items.Add(value);
        public void Add(object value) => items.Add((TypedValue)value);
        public TypedValue[] AsArray() => items.ToArray();
        public void Dispose() { }
        public IEnumerator<TypedValue> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class DBObject : RXObject
    {
        internal Database Db;
        internal long H;
        public ObjectId ObjectId => Db == null ? ObjectId.Null : new ObjectId(Db, H);
        public ObjectId Id => ObjectId;
        public Handle Handle => new Handle(H);
        public Database Database => Db;
        public ObjectId OwnerId { get; set; }
        public bool IsErased { get; set; }
        internal bool ReadOnly;
        public void UpgradeOpen() { ReadOnly = false; }
        public virtual void Erase() { IsErased = true; }
        public void Erase(bool erasing) { IsErased = erasing; }
        public override void Dispose() { }
        /// <summary>Objects owned by this one, written nested under it in the drawing file (with their keys).</summary>
        internal virtual IEnumerable<KeyValuePair<string, ObjectId>> Owned => Enumerable.Empty<KeyValuePair<string, ObjectId>>();
        /// <summary>Takes a nested object back when a drawing file is read.</summary>
        internal virtual void Adopt(DBObject child, string key) { }
    }

    public class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        public ObjectId LayerId
        {
            get { var lt = Db?.LayerTable; return lt != null && lt.Has(Layer) ? lt[Layer] : ObjectId.Null; }
            set { if (value.IsValid) Layer = ((LayerTableRecord)value.Db.Resolve(value)).Name; }
        }
        public int ColorIndex { get; set; } = 256;
#if BRICSCAD
        public Teigha.Colors.Color Color { get => Teigha.Colors.Color.FromColorIndex(Teigha.Colors.ColorMethod.ByAci, (short)ColorIndex); set => ColorIndex = value.ColorIndex; }
#else
        public Autodesk.AutoCAD.Colors.Color Color { get => Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, (short)ColorIndex); set => ColorIndex = value.ColorIndex; }
#endif
        public bool Visible { get; set; } = true;
        /// <summary>The DXF entity name that selection filters (code 0) compare.</summary>
        public virtual string DxfName => GetType().Name.ToUpperInvariant();
        public void SetDatabaseDefaults() { }
        public void SetDatabaseDefaults(Database db) { }
        public virtual void TransformBy(Matrix3d m) { }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        /// <summary>An entity that has no pieces of its own cannot be exploded.</summary>
        public virtual void Explode(DBObjectCollection entitySet) => throw new Runtime.Exception(ErrorStatus.NotApplicable, "eNotApplicable");
        public virtual Extents3d GeometricExtents => throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidExtents");
    }

    /// <summary>A curve made of line and arc pieces in plan, with Z taken along each piece.</summary>
    public abstract class Curve : Entity
    {
        protected internal struct Piece
        {
            public Point3d A, B;       // start and end
            public Point3d C;          // arc centre (plan)
            public double R, A0, Sweep; // arc radius, start angle, signed sweep; R == 0 for a line
            public double Length => R == 0 ? Math.Sqrt((B.X - A.X) * (B.X - A.X) + (B.Y - A.Y) * (B.Y - A.Y) + (B.Z - A.Z) * (B.Z - A.Z)) : Math.Abs(Sweep) * R;
            public Point3d At(double f)
            {
                if (R == 0) return new Point3d(A.X + (B.X - A.X) * f, A.Y + (B.Y - A.Y) * f, A.Z + (B.Z - A.Z) * f);
                double a = A0 + Sweep * f;
                return new Point3d(C.X + R * Math.Cos(a), C.Y + R * Math.Sin(a), A.Z + (B.Z - A.Z) * f);
            }
            public double Closest(Point3d p)
            {
                if (R == 0)
                {
                    double dx = B.X - A.X, dy = B.Y - A.Y, l2 = dx * dx + dy * dy;
                    return l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - A.X) * dx + (p.Y - A.Y) * dy) / l2));
                }
                double ang = Math.Atan2(p.Y - C.Y, p.X - C.X) - A0;
                double f = NormSigned(ang, Sweep) / Sweep;
                if (f < 0 || f > 1) return At(0).DistanceTo(p) <= At(1).DistanceTo(p) ? 0 : 1;
                return f;
            }
            static double NormSigned(double ang, double sweep)
            {
                while (sweep > 0 && ang < -1e-12) ang += 2 * Math.PI;
                while (sweep < 0 && ang > 1e-12) ang -= 2 * Math.PI;
                if (sweep > 0 && ang > sweep && ang - 2 * Math.PI > -2 * Math.PI + sweep) { }
                return ang;
            }
            public static Piece Line(Point3d a, Point3d b) => new Piece { A = a, B = b };
            public static Piece Arc(Point3d c, double r, double a0, double sweep, double z0, double z1)
            {
                var p = new Piece { C = c, R = r, A0 = a0, Sweep = sweep };
                p.A = new Point3d(c.X + r * Math.Cos(a0), c.Y + r * Math.Sin(a0), z0);
                p.B = new Point3d(c.X + r * Math.Cos(a0 + sweep), c.Y + r * Math.Sin(a0 + sweep), z1);
                return p;
            }
        }
        protected internal abstract List<Piece> Pieces();
        /// <summary>Parameter at the start of piece i; the curve's parameter runs linearly along each piece.</summary>
        protected virtual double ParamAt(int piece, double f) => piece + f;
        public virtual Point3d StartPoint { get => Pieces().First().A; set { } }
        public virtual Point3d EndPoint { get => Pieces().Last().B; set { } }
        public virtual double StartParam => 0;
        public virtual double EndParam { get { var p = Pieces(); return ParamAt(p.Count - 1, 1); } }
        public virtual bool Closed { get; set; }
        public virtual double Length2d => Pieces().Sum(p => p.Length);
        public double GetDistanceAtParameter(double param) { var ps = Pieces(); double d = 0; for (int i = 0; i < ps.Count; i++) { double s = ParamAt(i, 0), e = ParamAt(i, 1); if (param <= e || i == ps.Count - 1) return d + ps[i].Length * (e == s ? 0 : (param - s) / (e - s)); d += ps[i].Length; } return d; }
        public Point3d GetPointAtParameter(double param) => GetPointAtDist(GetDistanceAtParameter(param));
        public Point3d GetPointAtDist(double dist) { var ps = Pieces(); double d = 0; for (int i = 0; i < ps.Count; i++) { double l = ps[i].Length; if (dist <= d + l || i == ps.Count - 1) return ps[i].At(l == 0 ? 0 : (dist - d) / l); d += l; } return StartPoint; }
        public double GetDistAtPoint(Point3d p) => GetDistanceAtParameter(GetParameterAtPoint(p));
        public double GetParameterAtPoint(Point3d p)
        {
            var ps = Pieces(); int best = 0; double bf = 0, bd = double.MaxValue;
            for (int i = 0; i < ps.Count; i++) { double f = ps[i].Closest(p); Point3d q = ps[i].At(f); double d = Math.Sqrt((q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y)); if (d < bd - 1e-12) { bd = d; best = i; bf = f; } }
            return ParamAt(best, bf);
        }
        public Point3d GetClosestPointTo(Point3d p, bool extend) => GetPointAtParameter(GetParameterAtPoint(p));
        public Point3d GetClosestPointTo(Point3d p, Vector3d dir, bool extend) => GetClosestPointTo(p, extend);
        public Vector3d GetFirstDerivative(double param)
        {
            double e = Math.Max(1e-6, (EndParam - StartParam) * 1e-6);
            double a = Math.Max(StartParam, param - e), b = Math.Min(EndParam, param + e);
            return (GetPointAtParameter(b) - GetPointAtParameter(a)) * (1.0 / (b - a));
        }
        public Vector3d GetFirstDerivative(Point3d p) => GetFirstDerivative(GetParameterAtPoint(p));
        /// <summary>The box around the curve's pieces (each sampled at its ends and in between).</summary>
        public override Extents3d GeometricExtents
        {
            get
            {
                var pts = Pieces().SelectMany(p => Enumerable.Range(0, 33).Select(i => p.At(i / 32.0))).ToList();
                return new Extents3d(new Point3d(pts.Min(q => q.X), pts.Min(q => q.Y), pts.Min(q => q.Z)), new Point3d(pts.Max(q => q.X), pts.Max(q => q.Y), pts.Max(q => q.Z)));
            }
        }
    }

    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        private Point3d s, e;
        public override Point3d StartPoint { get => s; set => s = value; }
        public override Point3d EndPoint { get => e; set => e = value; }
        public double Length => s.DistanceTo(e);
        public double Angle => SmAngle(s, e);
        public Vector3d Normal => Vector3d.ZAxis;
        internal static double SmAngle(Point3d a, Point3d b) { double r = Math.Atan2(b.Y - a.Y, b.X - a.X); return r < 0 ? r + 2 * Math.PI : r; }
        protected internal override List<Piece> Pieces() => new List<Piece> { Piece.Line(s, e) };
        protected override double ParamAt(int piece, double f) => f * Length;
    }

    public class Arc : Curve
    {
        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle) { Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle) : this(center, radius, startAngle, endAngle) { }
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public Vector3d Normal => Vector3d.ZAxis;
        public double TotalAngle { get { double s = EndAngle - StartAngle; while (s <= 0) s += 2 * Math.PI; return s; } }
        public double Length => TotalAngle * Radius;
        public override double StartParam => StartAngle;
        public override double EndParam => StartAngle + TotalAngle;
        protected internal override List<Piece> Pieces() => new List<Piece> { Piece.Arc(Center, Radius, StartAngle, TotalAngle, Center.Z, Center.Z) };
        protected override double ParamAt(int piece, double f) => StartAngle + f * TotalAngle;
    }

    public class PolylineVertex
    {
        public Point2d Point { get; set; }
        public double Bulge { get; set; }
    }

    public class Polyline : Curve
    {
        public List<PolylineVertex> Vertices { get; set; } = new List<PolylineVertex>();
        public double Elevation { get; set; }
        public override string DxfName => "LWPOLYLINE";
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) => Vertices.Insert(index, new PolylineVertex { Point = pt, Bulge = bulge });
        public Point3d GetPoint3dAt(int i) => new Point3d(Vertices[i].Point.X, Vertices[i].Point.Y, Elevation);
        public double Length => Length2d;
        protected internal override List<Piece> Pieces()
        {
            var ps = new List<Piece>();
            int n = Closed ? Vertices.Count : Vertices.Count - 1;
            for (int i = 0; i < n; i++)
            {
                Point3d a = GetPoint3dAt(i), b = GetPoint3dAt((i + 1) % Vertices.Count);
                double bulge = Vertices[i].Bulge;
                if (Math.Abs(bulge) < 1e-12) { ps.Add(Piece.Line(a, b)); continue; }
                double sweep = 4 * Math.Atan(bulge), chord = a.DistanceTo(b), r = chord / (2 * Math.Sin(Math.Abs(sweep) / 2));
                double off = chord * (1 - bulge * bulge) / (4 * bulge), ux = (b.X - a.X) / chord, uy = (b.Y - a.Y) / chord;
                var c = new Point3d((a.X + b.X) / 2 - uy * off, (a.Y + b.Y) / 2 + ux * off, Elevation);
                double a0 = Math.Atan2(a.Y - c.Y, a.X - c.X);
                ps.Add(Piece.Arc(c, r, a0, sweep, a.Z, b.Z));
            }
            if (ps.Count == 0 && Vertices.Count > 0) ps.Add(Piece.Line(GetPoint3dAt(0), GetPoint3dAt(0)));
            return ps;
        }
        internal override IEnumerable<KeyValuePair<string, ObjectId>> Owned => base.Owned;
    }

    public enum Poly3dType { SimplePoly = 0, QuadSplinePoly = 1, CubicSplinePoly = 2 }

    public class Polyline3d : Curve
    {
        public Polyline3d() { }
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            foreach (Point3d p in vertices) Points.Add(p);
            Closed = closed;
        }
        /// <summary>The vertices, kept on the polyline itself.</summary>
        public List<Point3d> Points { get; set; } = new List<Point3d>();
        public override string DxfName => "POLYLINE";
        public double Length => Length2d;
        protected internal override List<Piece> Pieces()
        {
            var ps = new List<Piece>();
            for (int i = 0; i + 1 < Points.Count; i++) ps.Add(Piece.Line(Points[i], Points[i + 1]));
            if (Closed && Points.Count > 1) ps.Add(Piece.Line(Points[Points.Count - 1], Points[0]));
            if (ps.Count == 0 && Points.Count > 0) ps.Add(Piece.Line(Points[0], Points[0]));
            return ps;
        }
    }

    public class DBText : Entity
    {
        public string TextString { get; set; } = "";
        public Point3d Position { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public override string DxfName => "TEXT";
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; } = "";
        public override string DxfName => "ATTRIB";
    }

    public class AttributeCollection : IEnumerable
    {
        internal readonly List<ObjectId> Ids = new List<ObjectId>();
        public int Count => Ids.Count;
        public IEnumerator GetEnumerator() => Ids.Select(i => (object)i).GetEnumerator();
    }

    public class BlockReference : Entity
    {
        public BlockReference() { }
        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; if (blockTableRecord.IsValid) Name = ((BlockTableRecord)blockTableRecord.Db.Resolve(blockTableRecord)).Name; }
        public string Name { get; set; } = "";
        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public AttributeCollection AttributeCollection { get; } = new AttributeCollection();
        public override string DxfName => "INSERT";
        public ObjectId BlockTableRecord => Db?.BlockTable != null && Db.BlockTable.Has(Name) ? Db.BlockTable[Name] : ObjectId.Null;
        internal override IEnumerable<KeyValuePair<string, ObjectId>> Owned => AttributeCollection.Ids.Select(i => new KeyValuePair<string, ObjectId>(null, i));
        internal override void Adopt(DBObject child, string key) => AttributeCollection.Ids.Add(child.ObjectId);
    }

    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";
    }

    public class SymbolTable : DBObject, IEnumerable
    {
        internal readonly List<ObjectId> Records = new List<ObjectId>();
        public bool Has(string name) => Find(name) != null;
        public bool Has(ObjectId id) => Records.Contains(id);
        internal SymbolTableRecord Find(string name) => Records.Select(i => (SymbolTableRecord)Db.Resolve(i)).FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        public ObjectId this[string name] { get { var r = Find(name); if (r == null) throw new Runtime.Exception(ErrorStatus.KeyNotFound, name); return r.ObjectId; } }
        public ObjectId Add(SymbolTableRecord record) { Db.AddObject(record, ObjectId); Records.Add(record.ObjectId); return record.ObjectId; }
        public IEnumerator GetEnumerator() => Records.Where(i => !Db.Resolve(i).IsErased).Select(i => (object)i).ToList().GetEnumerator();
        internal override IEnumerable<KeyValuePair<string, ObjectId>> Owned => Records.Select(i => new KeyValuePair<string, ObjectId>(null, i));
        internal override void Adopt(DBObject child, string key) => Records.Add(child.ObjectId);
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public static string ModelSpace => "*Model_Space";
        public static string PaperSpace => "*Paper_Space";
        internal readonly List<ObjectId> Entities = new List<ObjectId>();
        public bool IsLayout => Name.StartsWith("*");
        public ObjectId AppendEntity(Entity entity) { Db.AddObject(entity, ObjectId); Entities.Add(entity.ObjectId); return entity.ObjectId; }
        public IEnumerator GetEnumerator() => Entities.Where(i => !Db.Resolve(i).IsErased).Select(i => (object)i).ToList().GetEnumerator();
        internal override IEnumerable<KeyValuePair<string, ObjectId>> Owned => Entities.Select(i => new KeyValuePair<string, ObjectId>(null, i));
        internal override void Adopt(DBObject child, string key) => Entities.Add(child.ObjectId);
    }

    public class BlockTable : SymbolTable { }
    public class TextStyleTable : SymbolTable { }
    public class LayerTable : SymbolTable { }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get; set; } = "txt";
        public double TextSize { get; set; }
        public double XScale { get; set; } = 1.0;
        public double ObliquingAngle { get; set; }
        public AnnotativeStates Annotative { get; set; } = AnnotativeStates.False;
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public int ColorIndex { get; set; } = 7;
    }

    public class DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        internal readonly List<KeyValuePair<string, ObjectId>> Entries = new List<KeyValuePair<string, ObjectId>>();
        private int IndexOf(string key) => Entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase) && !Db.Resolve(e.Value).IsErased);
        public bool Contains(string key) => IndexOf(key) >= 0;
        public bool Contains(ObjectId id) => Entries.Any(e => e.Value == id);
        public int Count => Entries.Count(e => !Db.Resolve(e.Value).IsErased);
        /// <summary>Throws when the key is absent, as the real API does.</summary>
        public ObjectId GetAt(string key) { int i = IndexOf(key); if (i < 0) throw new Runtime.Exception(ErrorStatus.KeyNotFound, key); return Entries[i].Value; }
        public ObjectId SetAt(string key, DBObject value)
        {
            if (value.Db == null) Db.AddObject(value, ObjectId);
            int i = IndexOf(key);
            if (i >= 0) Entries[i] = new KeyValuePair<string, ObjectId>(key, value.ObjectId); else Entries.Add(new KeyValuePair<string, ObjectId>(key, value.ObjectId));
            return value.ObjectId;
        }
        public void Remove(string key) { int i = IndexOf(key); if (i < 0) throw new Runtime.Exception(ErrorStatus.KeyNotFound, key); Entries.RemoveAt(i); }
        public ObjectId this[string key] => GetAt(key);
        public IEnumerator<DBDictionaryEntry> GetEnumerator() => Entries.Where(e => !Db.Resolve(e.Value).IsErased).Select(e => new DBDictionaryEntry(e.Key, e.Value)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal override IEnumerable<KeyValuePair<string, ObjectId>> Owned => Entries;
        internal override void Adopt(DBObject child, string key) => Entries.Add(new KeyValuePair<string, ObjectId>(key, child.ObjectId));
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
    }

    public class ViewTableRecord : SymbolTableRecord
    {
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public Point3d Target { get; set; }
        public double ViewTwist { get; set; }
    }

    public class HostApplicationServices
    {
        internal static Database Working;
        public static Database WorkingDatabase { get => Working; set => Working = value; }
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        /// <summary>Looks the file up as given, then beside the working drawing and in the current folder.</summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            var dirs = new List<string> { "", Environment.CurrentDirectory };
            if (!string.IsNullOrEmpty(database?.Filename)) dirs.Add(System.IO.Path.GetDirectoryName(database.Filename));
            foreach (string d in dirs)
            {
                string p = d == "" ? fileName : System.IO.Path.Combine(d, fileName);
                if (System.IO.File.Exists(p)) return System.IO.Path.GetFullPath(p);
            }
            throw new Runtime.Exception(ErrorStatus.FilerError, fileName);
        }
    }

    public class TransactionManager
    {
        internal TransactionManager(Database db) { Db = db; }
        internal readonly Database Db;
        internal Transaction Top;
        public Transaction StartTransaction() { Top = new Transaction(this); return Top; }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { if (add && obj.Db == null) Db.AddObject(obj, ObjectId.Null); }
        public DBObject GetObject(ObjectId id, OpenMode mode) => Db.Open(id, mode);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => Db.Open(id, mode);
    }

    public class Transaction : IDisposable
    {
        internal Transaction(TransactionManager tm) { TransactionManager = tm; }
        public TransactionManager TransactionManager { get; }
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.Db == null ? throw new Runtime.Exception(ErrorStatus.NullObjectId) : id.Db.Open(id, mode);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) => GetObject(id, mode);
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) => TransactionManager.AddNewlyCreatedDBObject(obj, add);
        public void Commit() { }
        public void Abort() { }
        public void Dispose() { if (TransactionManager.Top == this) TransactionManager.Top = null; }
    }

    public partial class Database : IDisposable
    {
        internal readonly Dictionary<long, DBObject> Objects = new Dictionary<long, DBObject>();
        internal readonly Dictionary<string, object> SysVars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal long NextHandle = 1;
        internal BlockTable BlockTable;
        internal TextStyleTable TextStyles;
        internal LayerTable LayerTable;
        internal DBDictionary Nod;

        public Database() : this(true, false) { }
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (buildDefaultDrawing) BuildDefault();
        }

        /// <summary>Makes the tables, dictionaries and records every drawing has (those it lacks).</summary>
        internal void BuildDefault()
        {
            if (BlockTable == null) BlockTable = (BlockTable)AddObject(new BlockTable(), ObjectId.Null);
            if (LayerTable == null) LayerTable = (LayerTable)AddObject(new LayerTable(), ObjectId.Null);
            if (TextStyles == null) TextStyles = (TextStyleTable)AddObject(new TextStyleTable(), ObjectId.Null);
            if (Nod == null) Nod = (DBDictionary)AddObject(new DBDictionary(), ObjectId.Null);
            if (!BlockTable.Has(BlockTableRecord.ModelSpace)) BlockTable.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            if (!BlockTable.Has(BlockTableRecord.PaperSpace)) BlockTable.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            if (!LayerTable.Has("0")) LayerTable.Add(new LayerTableRecord { Name = "0" });
            if (!TextStyles.Has("Standard")) TextStyles.Add(new TextStyleTableRecord { Name = "Standard", TextSize = 0 });
            if (Textstyle.IsNull) Textstyle = TextStyles["Standard"];
            InitDefault();
        }
        partial void InitDefault();

        internal DBObject AddObject(DBObject obj, ObjectId owner)
        {
            obj.Db = this;
            obj.H = NextHandle++;
            obj.OwnerId = owner;
            Objects[obj.H] = obj;
            return obj;
        }

        internal DBObject Resolve(ObjectId id)
        {
            if (id.Db == null || id.H == 0) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (!id.Db.Objects.TryGetValue(id.H, out DBObject o)) throw new Runtime.Exception(ErrorStatus.InvalidInput, "Invalid object id " + id.H);
            return o;
        }

        /// <summary>Resolves an id as a transaction opens it: an object opened for read is marked so until opened for write (a Civil description then refuses a change).</summary>
        internal DBObject Open(ObjectId id, OpenMode mode)
        {
            DBObject o = Resolve(id);
            o.ReadOnly = mode == OpenMode.ForRead;
            return o;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle handle, int identifier) =>
            Objects.ContainsKey(handle.Value) ? new ObjectId(this, handle.Value) : throw new Runtime.Exception(ErrorStatus.KeyNotFound, handle.ToString());

        public TransactionManager TransactionManager { get; }
        public string Filename { get; internal set; } = "";
        public ObjectId BlockTableId => BlockTable.ObjectId;
        public ObjectId TextStyleTableId => TextStyles.ObjectId;
        public ObjectId NamedObjectsDictionaryId => Nod.ObjectId;
        public ObjectId Textstyle { get; set; }
        public bool TileMode { get => Convert.ToInt16(GetVar("TILEMODE")) != 0; set => SysVars["TILEMODE"] = (short)(value ? 1 : 0); }
        public ObjectId ModelSpaceId => BlockTable[BlockTableRecord.ModelSpace];
        public ObjectId PaperSpaceVportId => BlockTable[BlockTableRecord.PaperSpace];
        public ObjectId CurrentSpaceId => TileMode ? ModelSpaceId : BlockTable[BlockTableRecord.PaperSpace];

        internal object GetVar(string name) => SysVars.TryGetValue(name, out object v) ? v : StubHost.SysVarDefaults.Get(name);

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) => ReadDwgFile(fileName, System.IO.FileShare.Read, allowCPConversion, password);
        public void ReadDwgFile(string fileName, System.IO.FileShare share, bool allowCPConversion, string password)
        {
            if (!System.IO.File.Exists(fileName)) throw new Runtime.Exception(ErrorStatus.FilerError, "Cannot read " + fileName);
            Objects.Clear();
            SysVars.Clear();
            StubHost.DrawingFile.Read(this, fileName);
            Filename = System.IO.Path.GetFullPath(fileName);
        }
        public void CloseInput(bool closeInput) { }
        public void SaveAs(string fileName, DwgVersion version) { StubHost.DrawingFile.Write(this, fileName); Filename = System.IO.Path.GetFullPath(fileName); }
        public void Dispose() { }
    }

    public enum LineWeight { ByLayer = -1, ByBlock = -2, ByLineWeightDefault = -3 }

    public class DBObjectCollection : List<DBObject>
    {
        public DBObjectCollection() { }
    }
}
