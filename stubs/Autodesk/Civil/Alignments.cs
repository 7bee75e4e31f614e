// Stand-in for the Civil 3D .NET API (alignments, profiles, profile views, section views, sample lines):
// only what SmartSM calls, not the real product. An alignment is a chain of lines and arcs in plan; its
// stations run along that chain from StartingStation; a profile is a list of PVIs along an alignment; a
// profile view maps station/elevation to drawing XY from its origin, vertical exaggeration and datums.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Civil.ApplicationServices
{
    public partial class CivilDocument
    {
        /// <summary>All alignments of the drawing, in sites or siteless.</summary>
        public ObjectIdCollection GetAlignmentIds() => IdsOf<Alignment>();
        public ObjectIdCollection GetSitelessAlignmentIds() =>
            new ObjectIdCollection(All<Alignment>().Where(a => a.SiteId.IsNull).Select(a => a.ObjectId).ToArray());
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>Places new Civil objects in model space, as the real API does.</summary>
    internal static class CivilModelSpace
    {
        internal static ObjectId Append(Database db, Autodesk.AutoCAD.DatabaseServices.Entity e)
        {
            var ms = (BlockTableRecord)db.Resolve(db.BlockTable[BlockTableRecord.ModelSpace]);
            return ms.AppendEntity(e);
        }
        internal static IEnumerable<T> Live<T>(Database db) where T : DBObject =>
            db == null ? Enumerable.Empty<T>() : db.Objects.Values.OfType<T>().Where(o => !o.IsErased).OrderBy(o => o.H);
        internal static ObjectIdCollection Ids(IEnumerable<DBObject> objs) => new ObjectIdCollection(objs.Select(o => o.ObjectId).ToArray());
    }

    /// <summary>A read-only view on a list of items, as the API's collections give them.</summary>
    public abstract class CivilItems<T> : IEnumerable
    {
        internal readonly List<T> Items;
        internal CivilItems(List<T> items) { Items = items; }
        public int Count => Items.Count;
        public T this[int i] => Items[i];
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public enum AlignmentEntityType { Line = 257, Arc = 258, Spiral = 259 }

    /// <summary>One piece of an alignment; its stations come from its place in the alignment.</summary>
    public abstract class AlignmentEntity
    {
        public int EntityId { get; set; }
        public Point2d StartPoint { get; set; }
        public Point2d EndPoint { get; set; }
        public abstract AlignmentEntityType EntityType { get; }
        internal double Start, End;
        public double StartStation => Start;
        public double EndStation => End;
        public double Length => End - Start;
        internal abstract Curve.Piece Piece();
        internal static Point3d P3(Point2d p) => new Point3d(p.X, p.Y, 0);
    }

    public class AlignmentLine : AlignmentEntity
    {
        public override AlignmentEntityType EntityType => AlignmentEntityType.Line;
        internal override Curve.Piece Piece() => Curve.Piece.Line(P3(StartPoint), P3(EndPoint));
    }

    public class AlignmentArc : AlignmentEntity
    {
        public Point2d CenterPoint { get; set; }
        public bool Clockwise { get; set; }
        public override AlignmentEntityType EntityType => AlignmentEntityType.Arc;
        public double Radius => CenterPoint.GetDistanceTo(StartPoint);
        internal override Curve.Piece Piece()
        {
            double a0 = Math.Atan2(StartPoint.Y - CenterPoint.Y, StartPoint.X - CenterPoint.X);
            double a1 = Math.Atan2(EndPoint.Y - CenterPoint.Y, EndPoint.X - CenterPoint.X);
            double sweep = a1 - a0;
            if (Clockwise) { while (sweep >= 0) sweep -= 2 * Math.PI; }
            else { while (sweep <= 0) sweep += 2 * Math.PI; }
            return Curve.Piece.Arc(P3(CenterPoint), Radius, a0, sweep, 0, 0);
        }
    }

    /// <summary>A spiral; the stand-in runs it along its chord.</summary>
    public class AlignmentSpiral : AlignmentEntity
    {
        public override AlignmentEntityType EntityType => AlignmentEntityType.Spiral;
        internal override Curve.Piece Piece() => Curve.Piece.Line(P3(StartPoint), P3(EndPoint));
    }

    /// <summary>The entities of an alignment, enumerated by entity id (creation order), not by station.</summary>
    public class AlignmentEntityCollection : CivilItems<AlignmentEntity>
    {
        internal AlignmentEntityCollection(List<AlignmentEntity> items) : base(items.OrderBy(e => e.EntityId).ToList()) { }
    }

    public enum StationEquationType { Increasing = 0, Decreasing = 1 }

    public class StationEquation
    {
        public double RawStationBack { get; set; }
        public double StationAhead { get; set; }
        public StationEquationType EquationType { get; set; }
        internal double Back;
        /// <summary>The station back, in the stationing in force before this equation.</summary>
        public double StationBack => Back;
    }

    public class StationEquationCollection : CivilItems<StationEquation> { internal StationEquationCollection(List<StationEquation> items) : base(items) { } }

    public partial class Alignment : Entity
    {
        public ObjectId SiteId { get; set; }
        /// <summary>The name of the alignment's site; "" when it is siteless.</summary>
        public string SiteName => SiteId.IsNull ? "" : ((Site)Db.Resolve(SiteId)).Name;
        public double StartingStation { get; set; }
        /// <summary>The lines and arcs, in the order they follow each other along the alignment.</summary>
        public List<AlignmentEntity> Geometry { get; set; } = new List<AlignmentEntity>();
        public List<StationEquation> Equations { get; set; } = new List<StationEquation>();

        public double EndingStation => StartingStation + Pieces().Sum(p => p.Length);
        public double Length => EndingStation - StartingStation;

        public AlignmentEntityCollection Entities
        {
            get
            {
                double s = StartingStation;
                foreach (AlignmentEntity e in Geometry) { e.Start = s; s += e.Piece().Length; e.End = s; }
                return new AlignmentEntityCollection(Geometry);
            }
        }

        public StationEquationCollection StationEquations
        {
            get
            {
                List<StationEquation> eqs = Equations.OrderBy(q => q.RawStationBack).ToList();
                foreach (StationEquation q in eqs) q.Back = WithEquations(q.RawStationBack, eqs.TakeWhile(x => x != q));
                return new StationEquationCollection(eqs);
            }
        }

        protected internal override List<Piece> Pieces()
        {
            var ps = Geometry.Select(e => e.Piece()).ToList();
            if (ps.Count == 0) ps.Add(Piece.Line(Point3d.Origin, Point3d.Origin));
            return ps;
        }

        public ObjectIdCollection GetProfileIds() => CivilModelSpace.Ids(CivilModelSpace.Live<Profile>(Db).Where(p => p.AlignmentId == ObjectId));
        public ObjectIdCollection GetProfileViewIds() => CivilModelSpace.Ids(CivilModelSpace.Live<ProfileView>(Db).Where(p => p.AlignmentId == ObjectId));
        public ObjectIdCollection GetSampleLineGroupIds() => CivilModelSpace.Ids(CivilModelSpace.Live<SampleLineGroup>(Db).Where(p => p.ParentAlignmentId == ObjectId));

        /// <summary>Station and offset (right of the alignment positive) of the point's perpendicular foot;
        /// throws when the point lies beyond the alignment's ends.</summary>
        public void StationOffset(double easting, double northing, ref double station, ref double offset)
        {
            var p = new Point3d(easting, northing, 0);
            List<Piece> ps = Pieces();
            double before = 0, best = double.MaxValue, bestDist = 0, bestSide = 0;
            foreach (Piece pc in ps)
            {
                double f = Foot(pc, p);
                if (f >= -1e-9 && f <= 1 + 1e-9)
                {
                    f = Math.Max(0, Math.Min(1, f));
                    Point3d q = pc.At(f);
                    double d = Math.Sqrt((q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y));
                    if (d < best) { best = d; bestDist = before + pc.Length * f; bestSide = Side(pc, f, p); }
                }
                before += pc.Length;
            }
            if (best == double.MaxValue)
            {
                // between two pieces that meet at an angle: the shared vertex is the foot
                for (int i = 1; i < ps.Count; i++)
                {
                    double d = ps[i].A.DistanceTo(p), at = ps.Take(i).Sum(x => x.Length);
                    if (Foot(ps[i - 1], p) > 1 && Foot(ps[i], p) < 0 && d < best) { best = d; bestDist = at; bestSide = Side(ps[i], 0, p); }
                }
                if (best == double.MaxValue) throw new ArgumentException("The point is not within the alignment's station range.");
            }
            station = StartingStation + bestDist;
            offset = bestSide < 0 ? best : -best;
        }

        /// <summary>Easting and northing at a station and offset (right positive); throws off the alignment's station range.</summary>
        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            double dist = station - StartingStation;
            if (dist < -1e-8 || dist > Length + 1e-8) throw new ArgumentException("Station " + station + " is outside the alignment.");
            Point3d q = GetPointAtDist(dist);
            Vector3d t = Tangent(dist);
            easting = q.X + t.Y * offset;
            northing = q.Y - t.X * offset;
        }

        /// <summary>Unit direction of the alignment at a distance from its start.</summary>
        internal Vector3d Tangent(double dist)
        {
            double d = 0;
            foreach (Piece pc in Pieces())
            {
                if (dist <= d + pc.Length || pc.Equals(Pieces().Last()))
                {
                    double f = pc.Length == 0 ? 0 : Math.Max(0, Math.Min(1, (dist - d) / pc.Length));
                    if (pc.R == 0) return new Vector3d(pc.B.X - pc.A.X, pc.B.Y - pc.A.Y, 0).GetNormal();
                    double a = pc.A0 + pc.Sweep * f, sgn = Math.Sign(pc.Sweep);
                    return new Vector3d(-Math.Sin(a) * sgn, Math.Cos(a) * sgn, 0);
                }
                d += pc.Length;
            }
            return Vector3d.XAxis;
        }

        /// <summary>The station as the drawing's alignment settings format it (a dot as decimal mark, whatever the system's
        /// culture), with the station equations applied.</summary>
        public string GetStationStringWithEquations(double rawStation)
        {
            double s = WithEquations(rawStation, Equations.OrderBy(q => q.RawStationBack));
            Settings.SettingsAmbient.SettingsStation fmt = ApplicationServices.CivilApplication.GetCivilDocument(Db).Settings.GetSettings<Settings.SettingsAlignment>().Station;
            int prec = Math.Max(0, fmt.Precision.Value);
            if (fmt.Format.Value == StationFormatType.Decimal) return s.ToString("F" + prec, CultureInfo.InvariantCulture);
            double a = Math.Abs(s);
            string dec = (a % 100).ToString((prec == 0 ? "00" : "00." + new string('0', prec)), CultureInfo.InvariantCulture);
            return (s < 0 ? "-" : "") + Math.Floor(a / 100).ToString(CultureInfo.InvariantCulture) + "+" + dec;
        }

        private static double WithEquations(double raw, IEnumerable<StationEquation> eqs)
        {
            StationEquation last = eqs.LastOrDefault(q => q.RawStationBack <= raw);
            if (last == null) return raw;
            return last.StationAhead + (last.EquationType == StationEquationType.Increasing ? 1 : -1) * (raw - last.RawStationBack);
        }

        private static double Foot(Piece pc, Point3d p)
        {
            if (pc.R == 0)
            {
                double dx = pc.B.X - pc.A.X, dy = pc.B.Y - pc.A.Y, l2 = dx * dx + dy * dy;
                return l2 == 0 ? 0 : ((p.X - pc.A.X) * dx + (p.Y - pc.A.Y) * dy) / l2;
            }
            double ang = Math.Atan2(p.Y - pc.C.Y, p.X - pc.C.X) - pc.A0;
            if (pc.Sweep > 0) { while (ang < -1e-12) ang += 2 * Math.PI; }
            else { while (ang > 1e-12) ang -= 2 * Math.PI; }
            return ang / pc.Sweep;
        }

        /// <summary>Positive when the point lies left of the direction of travel.</summary>
        private static double Side(Piece pc, double f, Point3d p)
        {
            Point3d q = pc.At(f);
            Vector3d t;
            if (pc.R == 0) t = new Vector3d(pc.B.X - pc.A.X, pc.B.Y - pc.A.Y, 0);
            else { double a = pc.A0 + pc.Sweep * f; t = new Vector3d(-Math.Sin(a) * Math.Sign(pc.Sweep), Math.Cos(a) * Math.Sign(pc.Sweep), 0); }
            return t.X * (p.Y - q.Y) - t.Y * (p.X - q.X);
        }
    }

    public enum ProfileType { EG = 0, FG = 1, OffsetProfile = 2, File = 3 }

    public class ProfilePVI
    {
        public double Station { get; set; }
        public double Elevation { get; set; }
    }

    /// <summary>The PVIs of a profile, kept in station order.</summary>
    public class ProfilePVICollection : IEnumerable
    {
        private readonly Profile profile;
        internal ProfilePVICollection(Profile profile) { this.profile = profile; }
        private List<ProfilePVI> Items => profile.Points;
        public int Count => Items.Count;
        public ProfilePVI this[int i] => Items[i];
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
        /// <summary>Adds a PVI; throws when one stands at that station already.</summary>
        public ProfilePVI AddPVI(double station, double elevation)
        {
            if (Items.Any(p => Math.Abs(p.Station - station) < 1e-6)) throw new ArgumentException("A PVI exists at station " + station + ".");
            var pvi = new ProfilePVI { Station = station, Elevation = elevation };
            int i = Items.FindIndex(p => p.Station > station);
            if (i < 0) Items.Add(pvi); else Items.Insert(i, pvi);
            return pvi;
        }
        public void Remove(ProfilePVI pvi) { if (!Items.Remove(pvi)) throw new ArgumentException("The PVI is not in this profile."); }
        /// <summary>Removes the PVI nearest that station and elevation; throws when there is none.</summary>
        public void RemoveAt(double station, double elevation)
        {
            ProfilePVI pvi = Items.OrderBy(p => Math.Pow(p.Station - station, 2) + Math.Pow(p.Elevation - elevation, 2)).FirstOrDefault();
            if (pvi == null) throw new ArgumentException("The profile has no PVI.");
            Items.Remove(pvi);
        }
    }

    public partial class Profile : Entity
    {
        public ObjectId AlignmentId { get; set; }
        public double Offset { get; set; }
        public ProfileType ProfileType { get; set; } = ProfileType.FG;
        /// <summary>The PVIs in station order.</summary>
        public List<ProfilePVI> Points { get; set; } = new List<ProfilePVI>();
        public ProfilePVICollection PVIs => new ProfilePVICollection(this);
        public double StartingStation => Points.Count == 0 ? 0 : Points.First().Station;
        public double EndingStation => Points.Count == 0 ? 0 : Points.Last().Station;

        /// <summary>Elevation at a station, straight between the PVIs; throws outside the profile.</summary>
        public double ElevationAt(double station)
        {
            List<ProfilePVI> pts = Points.OrderBy(p => p.Station).ToList();
            if (pts.Count == 0 || station < pts[0].Station - 1e-8 || station > pts[pts.Count - 1].Station + 1e-8)
                throw new ArgumentException("Station " + station + " is outside the profile " + Name + ".");
            // Vertical curves are not modelled: between PVIs the elevation is always linear, while
            // Civil 3D's ElevationAt follows the parabolic curves at PVIs that have them.
            for (int i = 1; i < pts.Count; i++)
                if (station <= pts[i].Station)
                {
                    double l = pts[i].Station - pts[i - 1].Station;
                    return l == 0 ? pts[i].Elevation : pts[i - 1].Elevation + (pts[i].Elevation - pts[i - 1].Elevation) * (station - pts[i - 1].Station) / l;
                }
            return pts[pts.Count - 1].Elevation;
        }

        /// <summary>A new layout profile (no PVIs) of the alignment of that name; throws when there is none.</summary>
        public static ObjectId CreateByLayout(string profileName, ApplicationServices.CivilDocument civilDocument, string alignmentName,
            string layerName, string styleName, string labelSetName)
        {
            Alignment a = Find(civilDocument, alignmentName);
            var prof = new Profile { Name = profileName, AlignmentId = a.ObjectId, Layer = layerName, StyleName = styleName, ProfileType = ProfileType.FG };
            prof.LabelSetName = labelSetName;
            return CivilModelSpace.Append(a.Db, prof);
        }

        public string LabelSetName { get; set; } = "";

        internal static Alignment Find(ApplicationServices.CivilDocument doc, string name) =>
            doc.All<Alignment>().FirstOrDefault(a => a.Name == name) ?? throw new ArgumentException("Alignment " + name + " not found.");
    }

    public class ProfileViewSplitData
    {
        public double SplitStation { get; set; }
        public double AdjustedDatum { get; set; }
    }

    public class ProfileViewSplitDataCollection : CivilItems<ProfileViewSplitData> { internal ProfileViewSplitDataCollection(List<ProfileViewSplitData> items) : base(items) { } }

    /// <summary>A profile view: station runs along X from Location (at StationStart), elevation up Y from the datum of
    /// the segment the station falls in (ElevationMin, or the adjusted datum of a split), times the vertical exaggeration.</summary>
    public partial class ProfileView : Entity
    {
        public ObjectId AlignmentId { get; set; }
        public Point3d Location { get; set; }
        public double StationStart { get; set; }
        public double StationEnd { get; set; }
        public double ElevationMin { get; set; }
        public double ElevationMax { get; set; }
        public double VerticalExaggeration { get; set; } = 10.0;
        /// <summary>Split (staggered) view: the station where each further datum starts.</summary>
        public List<ProfileViewSplitData> Splits { get; set; } = new List<ProfileViewSplitData>();

        /// <summary>One line per datum: the first at StationStart on ElevationMin, then the splits.</summary>
        public ProfileViewSplitDataCollection SplitDataLines
        {
            get
            {
                var lst = new List<ProfileViewSplitData> { new ProfileViewSplitData { SplitStation = StationStart, AdjustedDatum = ElevationMin } };
                lst.AddRange(Splits.Where(s => s.SplitStation > StationStart).OrderBy(s => s.SplitStation));
                return new ProfileViewSplitDataCollection(lst);
            }
        }

        private double DatumAt(double station) =>
            SplitDataLines.Cast<ProfileViewSplitData>().Where((s, i) => i == 0 || s.SplitStation <= station).Last().AdjustedDatum;

        public bool FindXYAtStationAndElevation(double station, double elevation, ref double x, ref double y)
        {
            x = Location.X + (station - StationStart);
            y = Location.Y + (elevation - DatumAt(station)) * VerticalExaggeration;
            return true;
        }

        public bool FindStationAndElevationAtXY(double x, double y, ref double station, ref double elevation)
        {
            station = StationStart + (x - Location.X);
            elevation = DatumAt(station) + (y - Location.Y) / VerticalExaggeration;
            return true;
        }

        protected internal override List<Piece> Pieces()
        {
            var a = Location; var b = new Point3d(a.X + StationEnd - StationStart, a.Y + (ElevationMax - ElevationMin) * VerticalExaggeration, 0);
            return new List<Piece> { Piece.Line(a, new Point3d(b.X, a.Y, 0)), Piece.Line(new Point3d(b.X, a.Y, 0), b), Piece.Line(b, new Point3d(a.X, b.Y, 0)), Piece.Line(new Point3d(a.X, b.Y, 0), a) };
        }
    }

    /// <summary>A section view. While its elevation range is automatic, or when the new value would put the
    /// minimum above the maximum, setting ElevationMin / ElevationMax throws.</summary>
    public partial class SectionView : Entity
    {
        public Point3d Location { get; set; }
        private double min, max = 10;
        private bool? automatic;
        public double ElevationMax
        {
            get => max;
            set { Check(); if (value < min) throw new ArgumentException("ElevationMax below ElevationMin."); max = value; }
        }
        public double ElevationMin
        {
            get => min;
            set { Check(); if (value > max) throw new ArgumentException("ElevationMin above ElevationMax."); min = value; }
        }
        /// <summary>Automatic unless set otherwise (the drawing file sets it after the range).</summary>
        public bool IsElevationRangeAutomatic { get => automatic ?? true; set => automatic = value; }
        private void Check() { if (automatic == true) throw new InvalidOperationException("The elevation range of the section view is automatic."); }
    }

    public partial class SampleLineGroup : Entity
    {
        public ObjectId ParentAlignmentId { get; set; }
    }

    public partial class SampleLine : Entity
    {
        public ObjectId GroupId { get; set; }
        public List<Point2d> Vertices { get; set; } = new List<Point2d>();
        /// <summary>Station where the sample line crosses its group's alignment (from its first vertex).</summary>
        public double Station
        {
            get
            {
                var g = (SampleLineGroup)Db.Resolve(GroupId);
                var a = (Alignment)Db.Resolve(g.ParentAlignmentId);
                double s = 0, o = 0;
                a.StationOffset(Vertices[0].X, Vertices[0].Y, ref s, ref o);
                return s;
            }
        }

        /// <summary>A sample line of the given vertices in the group; throws when the group id is not a sample line group.</summary>
        public static ObjectId Create(string name, ObjectId groupId, Point2dCollection points)
        {
            if (!groupId.IsValid || !(groupId.Db.Resolve(groupId) is SampleLineGroup)) throw new ArgumentException("Not a sample line group.");
            if (points == null || points.Count < 2) throw new ArgumentException("A sample line needs two points.");
            var sl = new SampleLine { Name = name, GroupId = groupId, Vertices = points.ToList() };
            return CivilModelSpace.Append(groupId.Db, sl);
        }

        protected internal override List<Piece> Pieces()
        {
            var ps = new List<Piece>();
            for (int i = 0; i + 1 < Vertices.Count; i++) ps.Add(Piece.Line(new Point3d(Vertices[i].X, Vertices[i].Y, 0), new Point3d(Vertices[i + 1].X, Vertices[i + 1].Y, 0)));
            return ps.Count == 0 ? base.Pieces() : ps;
        }
    }
}

namespace Autodesk.Civil
{
    public enum StationFormatType { PlusSign = 0, Decimal = 1 }
}

namespace Autodesk.Civil.Settings
{
    public class PropertyEnum<T> where T : struct
    {
        public T Value { get; set; }
        public bool Locked { get; set; }
    }

    public class PropertyInt
    {
        public int Value { get; set; }
        public bool Locked { get; set; }
    }

    public partial class SettingsAmbient
    {
        public class SettingsStation
        {
            public PropertyEnum<StationFormatType> Format { get; } = new PropertyEnum<StationFormatType> { Value = StationFormatType.PlusSign };
            public PropertyInt Precision { get; } = new PropertyInt { Value = 2 };
        }
        public SettingsStation Station { get; } = new SettingsStation();
    }

    /// <summary>The alignment settings of a drawing.</summary>
    public partial class SettingsAlignment : SettingsAmbient { }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public partial class StylesRoot
    {
        public ProfileStyleCollection ProfileStyles => new ProfileStyleCollection(Doc);
        public LabelSetStylesRoot LabelSetStyles => new LabelSetStylesRoot(Doc);
    }

    public partial class ProfileStyle : StyleBase { }
    public partial class ProfileStyleCollection : StyleCollectionBase<ProfileStyle> { internal ProfileStyleCollection(ApplicationServices.CivilDocument doc) : base(doc) { } }

    public partial class LabelSetStylesRoot
    {
        internal LabelSetStylesRoot(ApplicationServices.CivilDocument doc) { Doc = doc; }
        internal readonly ApplicationServices.CivilDocument Doc;
        public ProfileLabelSetStyleCollection ProfileLabelSetStyles => new ProfileLabelSetStyleCollection(Doc);
    }

    public partial class ProfileLabelSetStyle : StyleBase { }
    public partial class ProfileLabelSetStyleCollection : StyleCollectionBase<ProfileLabelSetStyle> { internal ProfileLabelSetStyleCollection(ApplicationServices.CivilDocument doc) : base(doc) { } }
}
