// Stand-in for the BricsCAD Civil .NET API (Bricscad.Civil: alignments, vertical alignment views,
// surfaces): only what SmartSM calls, not the real product. Every class is partial.
// A horizontal alignment is a chain of line, arc and spiral elements laid out from its start point and
// direction; a vertical alignment is a list of PVIs (station, elevation) with an arc or parabola of a
// given length at each inner PVI; elements, stations, points and elevations are computed from them.
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Bricscad.Civil
{
    public enum HAElementType { Line = 1, Arc = 2, Spiral = 3 }
    public enum ArcDirection { Clockwise = 0, CounterClockwise = 1 }
    public enum HAVisualStyle
    {
        DetailLineOfCircularCurve = 0, DetailLineOfCircularCurveWithStations = 1, DoubleSolidLine = 2, DoubleSolidLineWithStations = 3,
        UrbanAsphalt = 4, SuburbanAsphalt = 5, RuralAsphalt = 6, RusticDirt = 7
    }
    public enum VAVisualStyle { DetailLineOfCircularCurve = 1, DoubleSolidLine = 3 }
    public enum VAType { Simple = 0, Compound = 1, Reversed = 2 }
    public enum VAElementType { Tangent = 1, Arc = 2, Parabola = 3 }
    public enum StationEquationType { Increasing = 0, Decreasing = 1 }

    internal static class CivilDb
    {
        /// <summary>The live objects of type T in the drawing whose link (read by key) is the given id, in handle order.</summary>
        internal static List<ObjectId> Linked<T>(DBObject owner, Func<T, ObjectId> key) where T : DBObject =>
            owner.Database.Objects.Values.OfType<T>().Where(o => !o.IsErased && key(o) == owner.ObjectId).OrderBy(o => o.Handle.Value).Select(o => o.ObjectId).ToList();
        internal static ObjectId At(List<ObjectId> ids, uint i) => i < ids.Count ? ids[(int)i] : throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput, "Index out of range");
    }

    /// <summary>One element of a horizontal alignment; its place (start point, direction, distance) comes from the chain.</summary>
    public abstract partial class AlignmentHorizontalElement
    {
        public ulong ElementId { get; set; }
        public double Length { get; set; }
        internal AlignmentHorizontal Alignment;
        internal int Index;
        internal double StartDistance, StartDirection;
        internal Point2d Start;
        public abstract HAElementType ElementType { get; }
        public ulong NextElementId => Index + 1 < Alignment.Elements.Count ? Alignment.Elements[Index + 1].ElementId : 0;
        public ulong PreviousElementId => Index > 0 ? Alignment.Elements[Index - 1].ElementId : 0;
        public double StartStation => Alignment.StartingStation + StartDistance;
        public double EndStation => StartStation + Length;
        public Point2d StartPoint => Start;
        public Point2d EndPoint => PointAt(Length);
        /// <summary>Curvature at a distance from the element's start (positive to the left).</summary>
        internal abstract double CurvatureAt(double d);
        internal double DirectionAt(double d) => StartDirection + Integrate(CurvatureAt, d, 64);
        internal virtual Point2d PointAt(double d) =>
            new Point2d(Start.X + Integrate(t => Math.Cos(DirectionAt(t)), d, 64), Start.Y + Integrate(t => Math.Sin(DirectionAt(t)), d, 64));
        /// <summary>Simpson's rule from 0 to d.</summary>
        internal static double Integrate(Func<double, double> f, double d, int n)
        {
            double h = d / n, s = f(0) + f(d);
            for (int i = 1; i < n; i++) s += f(i * h) * (i % 2 == 1 ? 4 : 2);
            return s * h / 3;
        }
    }

    /// <summary>An element of constant curvature: a line or an arc.</summary>
    public abstract partial class AlignmentHorizontalCurve : AlignmentHorizontalElement
    {
        public Point2d ThroughPoint1 => StartPoint;
        public Point2d ThroughPoint2 => EndPoint;
    }

    public partial class AlignmentHorizontalLine : AlignmentHorizontalCurve
    {
        public override HAElementType ElementType => HAElementType.Line;
        internal override double CurvatureAt(double d) => 0;
        internal override Point2d PointAt(double d) => new Point2d(Start.X + d * Math.Cos(StartDirection), Start.Y + d * Math.Sin(StartDirection));
    }

    public partial class AlignmentHorizontalArc : AlignmentHorizontalCurve
    {
        public double Radius { get; set; }
        public ArcDirection Direction { get; set; }
        public override HAElementType ElementType => HAElementType.Arc;
        internal override double CurvatureAt(double d) => (Direction == ArcDirection.Clockwise ? -1 : 1) / Radius;
        internal override Point2d PointAt(double d)
        {
            double k = CurvatureAt(0), a = StartDirection;
            return new Point2d(Start.X + (Math.Sin(a + k * d) - Math.Sin(a)) / k, Start.Y - (Math.Cos(a + k * d) - Math.Cos(a)) / k);
        }
    }

    /// <summary>A clothoid: the curvature runs linearly from 1/StartRadius to 1/EndRadius (0 = straight).</summary>
    public partial class AlignmentHorizontalSpiral : AlignmentHorizontalElement
    {
        public double StartRadius { get; set; }
        public double EndRadius { get; set; }
        public ArcDirection Direction { get; set; }
        public override HAElementType ElementType => HAElementType.Spiral;
        internal override double CurvatureAt(double d)
        {
            double k0 = StartRadius == 0 ? 0 : 1 / StartRadius, k1 = EndRadius == 0 ? 0 : 1 / EndRadius;
            return (Direction == ArcDirection.Clockwise ? -1 : 1) * (k0 + (k1 - k0) * d / Length);
        }
    }

    public partial class StationEquation
    {
        public double RawStation { get; set; }
        public double StationForward { get; set; }
        public StationEquationType EquationType { get; set; }
    }

    /// <summary>A copy of an alignment's station data; set it back on the alignment to keep changes.</summary>
    public partial class StationEquationCollection
    {
        internal List<StationEquation> Equations = new List<StationEquation>();
        public ulong Count => (ulong)Equations.Count;
        public StationEquation get_Equation(ulong i) => Equations[(int)i];
        public double RefStartingLength { get; set; }
        public double RefRawStartingStation { get; set; }
        /// <summary>The station at the alignment's start: the reference station less the reference distance.</summary>
        public double StartingStation => RefRawStartingStation - RefStartingLength;
    }

    /// <summary>What horizontal and vertical alignments share: name, description, element colours.</summary>
    public abstract partial class AlignmentBase : Entity
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public short CurveColor { get; set; } = 256;
        public short LineColor { get; set; } = 256;
        public short TangentExtColor { get; set; } = 256;
        public EntityColor CurveElementColor { get => new EntityColor(ColorMethod.ByAci, CurveColor); set => CurveColor = value.ColorIndex; }
        public EntityColor LineElementColor { get => new EntityColor(ColorMethod.ByAci, LineColor); set => LineColor = value.ColorIndex; }
        public EntityColor TangentExtensionColor { get => new EntityColor(ColorMethod.ByAci, TangentExtColor); set => TangentExtColor = value.ColorIndex; }
        public void Update(bool updateDependencies) { }
    }

    public partial class AlignmentHorizontal : AlignmentBase
    {
        /// <summary>Start point and start direction (radians from the X axis) of the first element.</summary>
        public Point2d Origin { get; set; }
        public double Direction { get; set; }
        public List<AlignmentHorizontalElement> Elements { get; set; } = new List<AlignmentHorizontalElement>();
        public double RefStartingLength { get; set; }
        public double RefRawStartingStation { get; set; }
        public List<StationEquation> Equations { get; set; } = new List<StationEquation>();
        public HAVisualStyle Style { get; set; }
        public short ElementExtColor { get; set; } = 256;
        public EntityColor ElementExtensionColor { get => new EntityColor(ColorMethod.ByAci, ElementExtColor); set => ElementExtColor = value.ColorIndex; }

        public StationEquationCollection StationEquations
        {
            get => new StationEquationCollection { RefStartingLength = RefStartingLength, RefRawStartingStation = RefRawStartingStation, Equations = Equations.ToList() };
            set { RefStartingLength = value.RefStartingLength; RefRawStartingStation = value.RefRawStartingStation; Equations = value.Equations.ToList(); }
        }
        internal double StartingStation => RefRawStartingStation - RefStartingLength;

        /// <summary>Chains the elements: each starts where the one before ends, in its end direction.</summary>
        private List<AlignmentHorizontalElement> Layout()
        {
            Point2d p = Origin; double a = Direction, d = 0;
            for (int i = 0; i < Elements.Count; i++)
            {
                AlignmentHorizontalElement e = Elements[i];
                e.Alignment = this; e.Index = i; e.Start = p; e.StartDirection = a; e.StartDistance = d;
                p = e.PointAt(e.Length); a = e.DirectionAt(e.Length); d += e.Length;
            }
            return Elements;
        }

        public uint HAElementCount => (uint)Elements.Count;
        public ulong FirstHAElementId => Elements.Count == 0 ? 0 : Elements[0].ElementId;
        public ulong LastHAElementId => Elements.Count == 0 ? 0 : Elements[Elements.Count - 1].ElementId;
        public AlignmentHorizontalElement get_HAElement(ulong id) => id == 0 ? null : Layout().FirstOrDefault(e => e.ElementId == id);
        public double Length => Elements.Sum(e => e.Length);
        public Point3d StartPoint => new Point3d(Origin.X, Origin.Y, 0);

        public Point2d GetPointAtStation(double station)
        {
            double d = station - StartingStation;
            if (Elements.Count == 0 || d < -1e-9 || d > Length + 1e-9) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput, "Station out of range");
            AlignmentHorizontalElement e = Layout().FirstOrDefault(x => d <= x.StartDistance + x.Length) ?? Elements.Last();
            return e.PointAt(d - e.StartDistance);
        }

        /// <summary>Station and offset (left positive) of the nearest point of the alignment.</summary>
        public void GetStationOffsetAtPoint(Point2d p, ref double station, ref double offset)
        {
            double best = double.MaxValue;
            foreach (AlignmentHorizontalElement e in Layout())
                for (int i = 0; i <= 200; i++)
                {
                    double d = e.Length * i / 200;
                    Point2d q = e.PointAt(d);
                    double dist = q.DistanceTo(p);
                    if (dist >= best) continue;
                    double a = e.DirectionAt(d);
                    best = dist; station = e.StartStation + d;
                    offset = Math.Cos(a) * (p.Y - q.Y) - Math.Sin(a) * (p.X - q.X);
                }
        }

        public uint VerticalAlignmentCount => (uint)CivilDb.Linked<AlignmentVertical>(this, v => v.BaseHorizontalAlignment).Count;
        public uint VerticalAlignmentViewCount => (uint)CivilDb.Linked<AlignmentViewVertical>(this, v => v.BaseHorizontalAlignment).Count;
        public ObjectId get_VerticalAlignmentView(uint i) => CivilDb.At(CivilDb.Linked<AlignmentViewVertical>(this, v => v.BaseHorizontalAlignment), i);
        public uint Alignment3dCount => (uint)CivilDb.Linked<Alignment3d>(this, v => v.BaseHorizontalAlignment).Count;
        public ObjectId get_Alignment3d(uint i) => CivilDb.At(CivilDb.Linked<Alignment3d>(this, v => v.BaseHorizontalAlignment), i);
        public ObjectId this[uint i] => get_Alignment3d(i);
    }

    public abstract partial class AlignmentVerticalElement
    {
        internal AlignmentVertical Alignment;
        internal int Index;
        internal AlignmentVerticalPVI Pvi;
        public ulong ElementId => (ulong)Index + 1;
        public ulong PreviousElementId => (ulong)Index;
        public ulong NextElementId => Index + 1 < Alignment.Layout().Count ? (ulong)Index + 2 : 0;
        public Point2d StartPoint { get; internal set; }
        public Point2d EndPoint { get; internal set; }
        public abstract VAElementType ElementType { get; }
        internal abstract double ElevationAt(double station);
    }

    public partial class AlignmentVerticalTangent : AlignmentVerticalElement
    {
        public Point2d ThroughPoint1 => StartPoint;
        public Point2d ThroughPoint2 => EndPoint;
        public override VAElementType ElementType => VAElementType.Tangent;
        internal override double ElevationAt(double x) => StartPoint.Y + (EndPoint.Y - StartPoint.Y) * (x - StartPoint.X) / (EndPoint.X - StartPoint.X);
    }

    /// <summary>A parabolic vertical curve of horizontal length L centred on its PVI.</summary>
    public partial class AlignmentVerticalParabola : AlignmentVerticalElement
    {
        public double GradeIn { get; internal set; }
        public double GradeOut { get; internal set; }
        public override VAElementType ElementType => VAElementType.Parabola;
        internal override double ElevationAt(double x)
        {
            double dx = x - StartPoint.X;
            return StartPoint.Y + GradeIn * dx + (GradeOut - GradeIn) * dx * dx / (2 * (EndPoint.X - StartPoint.X));
        }
    }

    /// <summary>A circular vertical curve tangent to both grades, spanning the given horizontal length.</summary>
    public partial class AlignmentVerticalArc : AlignmentVerticalElement
    {
        public double GradeIn { get; internal set; }
        public double GradeOut { get; internal set; }
        internal Point2d Center;
        internal double Radius;
        public override VAElementType ElementType => VAElementType.Arc;
        internal override double ElevationAt(double x)
        {
            double r = Math.Sqrt(Math.Max(0, Radius * Radius - (x - Center.X) * (x - Center.X)));
            return GradeOut > GradeIn ? Center.Y - r : Center.Y + r;
        }
    }

    /// <summary>A point of vertical intersection; CurveLength > 0 puts a vertical curve of CurveType on it.</summary>
    public partial class AlignmentVerticalPVI
    {
        public Point2d Location { get; set; }
        public double CurveLength { get; set; }
        public VAElementType CurveType { get; set; } = VAElementType.Parabola;
    }

    public partial class AlignmentVertical : AlignmentBase
    {
        public ObjectId BaseHorizontalAlignment { get; set; }
        public ObjectId BaseSurface { get; set; }
        public VAType Type { get; set; }
        public List<AlignmentVerticalPVI> PVIs { get; set; } = new List<AlignmentVerticalPVI>();
        public VAVisualStyle Style { get; set; } = VAVisualStyle.DetailLineOfCircularCurve;

        /// <summary>The elements from the PVIs: tangents between the vertical curves of the inner PVIs.</summary>
        internal List<AlignmentVerticalElement> Layout()
        {
            var list = new List<AlignmentVerticalElement>();
            Point2d from = PVIs.Count > 0 ? PVIs[0].Location : Point2d.Origin;
            for (int i = 1; i < PVIs.Count; i++)
            {
                AlignmentVerticalPVI v = PVIs[i];
                AlignmentVerticalElement curve = i < PVIs.Count - 1 && v.CurveLength > 0 ? Curve(PVIs[i - 1].Location, v, PVIs[i + 1].Location) : null;
                list.Add(new AlignmentVerticalTangent { StartPoint = from, EndPoint = curve?.StartPoint ?? v.Location });
                if (curve != null) list.Add(curve);
                from = curve?.EndPoint ?? v.Location;
            }
            for (int i = 0; i < list.Count; i++) { list[i].Alignment = this; list[i].Index = i; }
            return list;
        }

        private static AlignmentVerticalElement Curve(Point2d back, AlignmentVerticalPVI v, Point2d ahead)
        {
            Point2d p = v.Location;
            double g1 = (p.Y - back.Y) / (p.X - back.X), g2 = (ahead.Y - p.Y) / (ahead.X - p.X), l = v.CurveLength;
            if (v.CurveType != VAElementType.Arc)
                return new AlignmentVerticalParabola { Pvi = v, GradeIn = g1, GradeOut = g2, StartPoint = new Point2d(p.X - l / 2, p.Y - g1 * l / 2), EndPoint = new Point2d(p.X + l / 2, p.Y + g2 * l / 2) };
            // tangent points at the same distance t from the PVI along both grades, l apart horizontally
            double c1 = 1 / Math.Sqrt(1 + g1 * g1), c2 = 1 / Math.Sqrt(1 + g2 * g2), t = l / (c1 + c2);
            double r = t / Math.Tan(Math.Abs(Math.Atan(g2) - Math.Atan(g1)) / 2), side = g2 > g1 ? 1 : -1;
            var s = new Point2d(p.X - t * c1, p.Y - t * g1 * c1);
            return new AlignmentVerticalArc
            {
                Pvi = v, GradeIn = g1, GradeOut = g2, Radius = r, StartPoint = s, EndPoint = new Point2d(p.X + t * c2, p.Y + t * g2 * c2),
                Center = new Point2d(s.X - side * r * g1 * c1, s.Y + side * r * c1)
            };
        }

        public uint VAElementCount => (uint)Layout().Count;
        public ulong FirstVAElementId => Layout().Count == 0 ? 0 : 1UL;
        public ulong LastVAElementId => (ulong)Layout().Count;
        public AlignmentVerticalElement get_VAElement(ulong id) { var l = Layout(); return id == 0 || id > (ulong)l.Count ? null : l[(int)id - 1]; }
        public AlignmentVerticalPVI GetPVIAtCurve(AlignmentVerticalElement curve) => curve.Pvi;
        public double StartParam => PVIs.Count == 0 ? 0 : PVIs[0].Location.X;
        public double EndParam => PVIs.Count == 0 ? 0 : PVIs[PVIs.Count - 1].Location.X;

        public double GetElevationAt(double station)
        {
            AlignmentVerticalElement e = Layout().FirstOrDefault(x => x.StartPoint.X <= station && station <= x.EndPoint.X);
            if (e == null) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput, "Station out of range");
            return e.ElevationAt(station);
        }

        /// <summary>Elevations at the element ends and at the high or low point inside a vertical curve.</summary>
        private IEnumerable<double> Elevations()
        {
            foreach (AlignmentVerticalElement e in Layout())
            {
                yield return e.StartPoint.Y;
                yield return e.EndPoint.Y;
                double g1 = (e as AlignmentVerticalArc)?.GradeIn ?? (e as AlignmentVerticalParabola)?.GradeIn ?? 0;
                double g2 = (e as AlignmentVerticalArc)?.GradeOut ?? (e as AlignmentVerticalParabola)?.GradeOut ?? 0;
                if (g1 * g2 < 0)
                {
                    double x = e is AlignmentVerticalArc a ? a.Center.X : e.StartPoint.X - g1 * (e.EndPoint.X - e.StartPoint.X) / (g2 - g1);
                    yield return e.ElevationAt(x);
                }
            }
        }
        public double MaximumElevation => Elevations().DefaultIfEmpty().Max();
        public double MinimumElevation => Elevations().DefaultIfEmpty().Min();
    }

    public partial class Alignment3d : Entity
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public ObjectId BaseHorizontalAlignment { get; set; }
        public ObjectId VerticalAlignment { get; set; }
    }

    public partial class AlignmentView : Entity { }

    /// <summary>A profile view of a horizontal alignment, drawn from Origin: stations across, elevations up.</summary>
    public partial class AlignmentViewVertical : AlignmentView
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public ObjectId BaseHorizontalAlignment { get; set; }
        public Point3d Origin { get; set; }
        public double HorizontalScale { get; set; } = 1;
        public double VerticalScale { get; set; } = 1;
        /// <summary>Length of alignment shown; 0 shows the whole alignment.</summary>
        public double Length { get; set; }
        public double BaseElevation { get; set; }
        public double Height { get; set; }

        public Extents3d? Bounds
        {
            get
            {
                double l = Length != 0 ? Length : ((AlignmentHorizontal)Database.TransactionManager.GetObject(BaseHorizontalAlignment, OpenMode.ForRead)).Length;
                return new Extents3d(Origin, new Point3d(Origin.X + l * HorizontalScale, Origin.Y + Height, Origin.Z));
            }
        }
    }

    public partial class TinSurface : Entity { public string Name { get; set; } = ""; }
    public partial class TinSurfaceStatic : TinSurface { }
    public partial class TinVolumeSurface : Entity { public string Name { get; set; } = ""; }
    public partial class Grading : Entity { }
}
