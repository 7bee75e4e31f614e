// Stand-in for the BricsCAD Civil .NET API (Bricscad.Civil points, point groups, style managers and
// Bricscad.CivilExtensions): only what SmartSM calls, not the real product. Every class is partial.
// The managers are objects of the drawing; they own their point groups / styles. A point group's points
// are the drawing's civil points that pass its filter, read when asked.
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.Civil
{
    public partial class Point : Entity
    {
        public uint PointNumber { get; set; }
        public double Easting { get; set; }
        public double Northing { get; set; }
        public double Elevation { get; set; }
        public string Name { get; set; } = "";
        public string RawDescription { get; set; } = "";
        /// <summary>The processed description; the raw one until a description is set.</summary>
        public string Description { get; set; } = "";
        public string FullDescription => string.IsNullOrEmpty(Description) ? RawDescription : Description;
        public double LabelRotation { get; set; }
        public Point3d LabelPosition { get; set; }
        public ObjectId SymbolStyle { get; set; }
        public ObjectId LabelStyle { get; set; }
        public Point3d Position => new Point3d(Easting, Northing, Elevation);
        public override string DxfName => "BsysCvDbPoint";
        public void Update() { }
        /// <summary>Puts the label back at the point, unrotated.</summary>
        public void ResetLabel() { LabelPosition = Position; LabelRotation = 0; }
    }

    /// <summary>A point group: every point (IncludeAll) or the points whose numbers are in IncludeNumbers ("1-20,25").</summary>
    public partial class PointGroup : DBObject
    {
        public string Name { get; set; } = "";
        public bool IncludeAll { get; set; }
        public string IncludeNumbers { get; set; } = "";

        private bool Includes(uint n) => IncludeAll || IncludeNumbers.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Any(r =>
        {
            string[] ab = r.Split('-');
            return uint.TryParse(ab[0], out uint a) && uint.TryParse(ab[ab.Length - 1], out uint b) && a <= n && n <= b;
        });
        private List<Point> Members() => Database.Objects.Values.OfType<Point>().Where(p => !p.IsErased && Includes(p.PointNumber)).OrderBy(p => p.PointNumber).ToList();
        public uint PointCount => (uint)Members().Count;
        public ObjectIdCollection Points => new ObjectIdCollection(Members().Select(p => p.ObjectId).ToArray());
        public ObjectId FindPoint(uint number) => Members().FirstOrDefault(p => p.PointNumber == number)?.ObjectId ?? ObjectId.Null;
    }

    public partial class PointGroupManager : DBObject
    {
        internal readonly List<ObjectId> Groups = new List<ObjectId>();
        public uint NextPointNumberSetting { get; set; } = 1;
        private IEnumerable<PointGroup> All => Groups.Select(i => (PointGroup)Database.TransactionManager.GetObject(i, OpenMode.ForRead)).Where(g => !g.IsErased);
        public uint ElementCount => (uint)All.Count();
        public IEnumerable<string> Names => All.Select(g => g.Name).ToList();
        public ObjectIdCollection Ids => new ObjectIdCollection(All.Select(g => g.ObjectId).ToArray());
        public ObjectId Find(string name) => All.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase))?.ObjectId ?? ObjectId.Null;
        public ObjectId Create(string name)
        {
            var g = new PointGroup { Name = name };
            Database.AddObject(g, ObjectId);
            Groups.Add(g.ObjectId);
            return g.ObjectId;
        }
        /// <summary>The set number, or the first number above it that no point uses.</summary>
        public uint NextPointNumber
        {
            get
            {
                var used = new HashSet<uint>(Database.Objects.Values.OfType<Point>().Where(p => !p.IsErased).Select(p => p.PointNumber));
                uint n = NextPointNumberSetting;
                while (used.Contains(n)) n++;
                return n;
            }
            set => NextPointNumberSetting = value;
        }
        internal override IEnumerable<KeyValuePair<string, ObjectId>> Owned => Groups.Select(i => new KeyValuePair<string, ObjectId>(null, i));
        internal override void Adopt(DBObject child, string key) => Groups.Add(child.ObjectId);
    }

    /// <summary>A named style (point symbol or point label).</summary>
    public partial class CivilStyle : DBObject
    {
        public string Name { get; set; } = "";
    }

    public partial class StyleManager : DBObject
    {
        internal readonly List<ObjectId> Styles = new List<ObjectId>();
        private IEnumerable<CivilStyle> All => Styles.Select(i => (CivilStyle)Database.TransactionManager.GetObject(i, OpenMode.ForRead)).Where(s => !s.IsErased);
        public IEnumerable<string> Names => All.Select(s => s.Name).ToList();
        public bool Has(string name) => Find(name) != ObjectId.Null;
        public ObjectId Find(string name) => All.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))?.ObjectId ?? ObjectId.Null;
        internal override IEnumerable<KeyValuePair<string, ObjectId>> Owned => Styles.Select(i => new KeyValuePair<string, ObjectId>(null, i));
        internal override void Adopt(DBObject child, string key) => Styles.Add(child.ObjectId);
    }

    public partial class SymbolStyleManager : StyleManager { }
    public partial class PointLabelStyleManager : StyleManager { }
}

namespace Bricscad.CivilExtensions
{
    using Bricscad.Civil;

    public static partial class DatabaseExtensions
    {
        /// <summary>The drawing's manager of type T; a new one (set up by make) when there is none and create is true.</summary>
        private static ObjectId Manager<T>(Database db, bool create, Action<T> make) where T : DBObject, new()
        {
            T m = db.Objects.Values.OfType<T>().FirstOrDefault(o => !o.IsErased);
            if (m == null && create) { m = new T(); db.AddObject(m, ObjectId.Null); make(m); }
            return m?.ObjectId ?? ObjectId.Null;
        }
        public static ObjectId GetCivilPointGroupManager(this Database db, bool create) =>
            Manager<PointGroupManager>(db, create, m => { ObjectId all = m.Create("_All points"); ((PointGroup)db.TransactionManager.GetObject(all, OpenMode.ForRead)).IncludeAll = true; });
        public static ObjectId GetCivilSymbolStylesManager(this Database db, bool create) => Manager<SymbolStyleManager>(db, create, m => { });
        public static ObjectId GetCivilPointLabelStylesManager(this Database db, bool create) => Manager<PointLabelStyleManager>(db, create, m => { });
    }
}
