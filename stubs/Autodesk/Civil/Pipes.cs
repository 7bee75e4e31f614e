// Stand-in for the Civil 3D .NET API (gravity pipe networks: networks, pipes, structures, their parts in
// profile views): only what SmartSM calls, not the real product. A pipe is a line or, with a radius, a
// minor arc from its start to its end point in plan, its elevation running evenly along it; a structure
// is a point at its location. What connects to what is read from the pipes' start and end structures.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.ApplicationServices
{
    public partial class CivilDocument
    {
        public ObjectIdCollection GetPipeNetworkIds() => IdsOf<Autodesk.Civil.DatabaseServices.Network>();
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public enum PipeSubEntityType { Straight = 0, Curved = 1 }
    public enum StructureControlSumpType { ByDepth = 0, ByElevation = 1 }
    public enum BoundingShapeType { Cylinder = 0, Box = 1, Sphere = 2, Cone = 3 }

    /// <summary>The plan geometry shared by gravity and pressure pipes.</summary>
    internal static class PipeGeometry
    {
        /// <summary>A line from start to end, or (radius &gt; 0) the minor arc of that radius turning left, or right when clockwise.</summary>
        internal static Curve.Piece Piece(Point3d s, Point3d e, double radius, bool clockwise)
        {
            if (radius == 0) return Curve.Piece.Line(s, e);
            double dx = e.X - s.X, dy = e.Y - s.Y, c = Math.Sqrt(dx * dx + dy * dy);
            double half = Math.Asin(Math.Min(1.0, c / (2 * radius))), d = Math.Sqrt(Math.Max(0.0, radius * radius - c * c / 4));
            double side = clockwise ? -1 : 1;
            var centre = new Point3d((s.X + e.X) / 2 - side * dy / c * d, (s.Y + e.Y) / 2 + side * dx / c * d, s.Z);
            return Curve.Piece.Arc(centre, radius, Math.Atan2(s.Y - centre.Y, s.X - centre.X), side * 2 * half, s.Z, e.Z);
        }

        /// <summary>Length in plan: the chord of a straight pipe, the arc of a curved one.</summary>
        internal static double PlanLength(Curve.Piece p) => p.R == 0 ? Math.Sqrt((p.B.X - p.A.X) * (p.B.X - p.A.X) + (p.B.Y - p.A.Y) * (p.B.Y - p.A.Y)) : p.R * Math.Abs(p.Sweep);

        internal static string NameOf(ObjectId id) => id.IsValid ? (id.GetObject(OpenMode.ForRead) as Entity)?.Name ?? (id.GetObject(OpenMode.ForRead) as Network)?.Name ?? "" : "";
    }

    /// <summary>A gravity pipe network; its parts name it by NetworkId.</summary>
    public partial class Network : DBObject
    {
        public string Name { get; set; } = "";

        public ObjectIdCollection GetPipeIds() =>
            new ObjectIdCollection(CivilApplication.GetCivilDocument(Db).All<Pipe>().Where(p => p.NetworkId == ObjectId).Select(p => p.ObjectId).ToArray());

        /// <summary>
        /// The parts on the shortest way (by the pipes' plan lengths) from the start part to the end part, through
        /// the pipes and structures of the drawing: the start part first, the end part left out. Throws when no
        /// way joins them.
        /// </summary>
        public static ObjectIdCollection FindShortestNetworkPath(ObjectId startPartId, ObjectId endPartId, ref double minLength)
        {
            if (!startPartId.IsValid || !(startPartId.GetObject(OpenMode.ForRead) is Part) || !endPartId.IsValid || !(endPartId.GetObject(OpenMode.ForRead) is Part))
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            List<Pipe> pipes = CivilApplication.GetCivilDocument(startPartId.Database).All<Pipe>().ToList();
            double Cost(ObjectId id) => id.GetObject(OpenMode.ForRead) is Pipe p ? p.Length2DCenterToCenter : 0.0;
            IEnumerable<ObjectId> Next(ObjectId id) => id.GetObject(OpenMode.ForRead) is Pipe p
                ? new[] { p.StartStructureId, p.EndStructureId }.Where(s => s.IsValid)
                : pipes.Where(p => p.StartStructureId == id || p.EndStructureId == id).Select(p => p.ObjectId);

            var dist = new Dictionary<ObjectId, double> { [startPartId] = Cost(startPartId) };
            var from = new Dictionary<ObjectId, ObjectId>();
            var open = new List<ObjectId> { startPartId };
            var done = new HashSet<ObjectId>();
            while (open.Count > 0)
            {
                ObjectId cur = open.OrderBy(i => dist[i]).First();
                open.Remove(cur);
                if (!done.Add(cur)) continue;
                if (cur == endPartId) break;
                foreach (ObjectId n in Next(cur))
                {
                    double d = dist[cur] + Cost(n);
                    if (done.Contains(n) || (dist.TryGetValue(n, out double old) && old <= d)) continue;
                    dist[n] = d;
                    from[n] = cur;
                    open.Add(n);
                }
            }
            if (!done.Contains(endPartId))
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "No path between the parts");
            minLength = dist[endPartId];
            var path = new List<ObjectId>();
            for (ObjectId id = endPartId; id != startPartId; id = from[id]) path.Insert(0, from[id]);
            return new ObjectIdCollection(path.ToArray());
        }
    }

    /// <summary>A part of a gravity network (pipe or structure).</summary>
    public partial class Part : Entity
    {
        public ObjectId NetworkId { get; set; }
        public string NetworkName => PipeGeometry.NameOf(NetworkId);
        public string PartSizeName { get; set; } = "";
        public string Material { get; set; } = "";
        public double InnerDiameterOrWidth { get; set; }
        public double WallThickness { get; set; }
        /// <summary>The alignment that stations and offsets refer to.</summary>
        public ObjectId RefAlignmentId { get; set; }

        /// <summary>The profile views in which a profile-view part shows this part.</summary>
        public ObjectIdCollection GetProfileViewsDisplayingMe() =>
            new ObjectIdCollection(CivilApplication.GetCivilDocument(Db).All<ProfileViewPart>().Where(p => p.ModelPartId == ObjectId).Select(p => p.ProfileViewId).Distinct().ToArray());

        /// <summary>Station and offset of a point on the reference alignment (throws without one).</summary>
        internal void StationOffsetOf(Point3d p, out double station, out double offset)
        {
            if (!RefAlignmentId.IsValid) throw new InvalidOperationException("The part has no reference alignment.");
            station = offset = 0.0;
            ((Alignment)RefAlignmentId.GetObject(OpenMode.ForRead)).StationOffset(p.X, p.Y, ref station, ref offset);
        }
    }

    public partial class Pipe : Part
    {
        private Point3d start, end;
        public override Point3d StartPoint { get => start; set => start = value; }
        public override Point3d EndPoint { get => end; set => end = value; }
        /// <summary>0 for a straight pipe; else the radius of the curved pipe, which turns left unless Clockwise.</summary>
        public double Radius { get; set; }
        public bool Clockwise { get; set; }
        public double InnerHeight { get; set; }
        public ObjectId StartStructureId { get; set; }
        public ObjectId EndStructureId { get; set; }

        public PipeSubEntityType SubEntityType => Radius == 0 ? PipeSubEntityType.Straight : PipeSubEntityType.Curved;
        public double OuterDiameterOrWidth => InnerDiameterOrWidth + 2 * WallThickness;
        public double OuterHeight => InnerHeight + 2 * WallThickness;
        public double Length2DCenterToCenter => PipeGeometry.PlanLength(Pieces()[0]);
        public double Length3DCenterToCenter => Math.Sqrt(Length2DCenterToCenter * Length2DCenterToCenter + (end.Z - start.Z) * (end.Z - start.Z));
        /// <summary>Plan length less the inner half widths of the structures at its ends.</summary>
        public double Length2DToInsideEdge => Length2DCenterToCenter - InnerHalf(StartStructureId) - InnerHalf(EndStructureId);
        public double Length3DToInsideEdge => Length2DCenterToCenter == 0 ? 0 : Length3DCenterToCenter * Length2DToInsideEdge / Length2DCenterToCenter;
        public double Slope => (end.Z - start.Z) / Length2DCenterToCenter;
        /// <summary>Direction from start to end point in plan (radians from the X axis).</summary>
        public double Bearing { get { double a = Math.Atan2(end.Y - start.Y, end.X - start.X); return a < 0 ? a + 2 * Math.PI : a; } }
        public double EndStation { get { StationOffsetOf(end, out double s, out double o); return s; } }
        public double EndOffset { get { StationOffsetOf(end, out double s, out double o); return o; } }
        public Point3d GetPointAtParam(double param) => GetPointAtParameter(param);

        private static double InnerHalf(ObjectId structureId) => structureId.IsValid && structureId.GetObject(OpenMode.ForRead) is Structure s ? s.InnerDiameterOrWidth / 2 : 0.0;
        protected internal override List<Piece> Pieces() => new List<Piece> { PipeGeometry.Piece(start, end, Radius, Clockwise) };
    }

    public partial class Structure : Part
    {
        public Point3d Location { get; set; }
        public double RimElevation { get; set; }
        public double SumpElevation { get; set; }
        public double SumpDepth { get; set; }
        public StructureControlSumpType ControlSumpBy { get; set; }
        public double InnerLength { get; set; }
        public double FloorThickness { get; set; }
        public double Rotation { get; set; }
        public BoundingShapeType BoundingShape { get; set; }

        public double DiameterOrWidth => InnerDiameterOrWidth + 2 * WallThickness;
        public double Station { get { StationOffsetOf(Location, out double s, out double o); return s; } }
        public double Offset { get { StationOffsetOf(Location, out double s, out double o); return o; } }

        /// <summary>The pipes that start or end at this structure, in handle order.</summary>
        private List<Pipe> Connected() => CivilApplication.GetCivilDocument(Db).All<Pipe>().Where(p => p.StartStructureId == ObjectId || p.EndStructureId == ObjectId).ToList();
        /// <summary>Invert (centre less half the inner height) of a connected pipe at its end on this structure.</summary>
        private double InvertOf(Pipe p) => (p.StartStructureId == ObjectId ? p.StartPoint.Z : p.EndPoint.Z) - p.InnerHeight / 2;

        public int ConnectedPipesCount => Connected().Count;
        public ObjectId get_ConnectedPipe(int index) => Connected()[index].ObjectId;
        public double get_PipeInvertDepth(int index) => RimElevation - InvertOf(Connected()[index]);

        /// <summary>Controlled by depth: the sump goes to the sump depth below the lowest connected invert.</summary>
        public void ResizeByPipeDepths()
        {
            List<Pipe> pipes = Connected();
            if (ControlSumpBy == StructureControlSumpType.ByDepth && pipes.Count > 0)
                SumpElevation = pipes.Min(InvertOf) - SumpDepth;
        }

        protected internal override List<Piece> Pieces() => new List<Piece> { Piece.Line(Location, Location) };
    }

    /// <summary>A gravity part drawn in a profile view.</summary>
    public partial class ProfileViewPart : Entity
    {
        public ObjectId ModelPartId { get; set; }
        public ObjectId ProfileViewId { get; set; }

        /// <summary>A pipe is drawn from its start to its end by station on the view's alignment and elevation.</summary>
        protected internal override List<Piece> Pieces()
        {
            if (!(ModelPartId.IsValid && ModelPartId.GetObject(OpenMode.ForRead) is Pipe pipe && ProfileViewId.IsValid)) return base.Pieces();
            var view = (ProfileView)ProfileViewId.GetObject(OpenMode.ForRead);
            var alignment = (Alignment)view.AlignmentId.GetObject(OpenMode.ForRead);
            Point3d InView(Point3d p)
            {
                double station = 0, offset = 0, x = 0, y = 0;
                alignment.StationOffset(p.X, p.Y, ref station, ref offset);
                view.FindXYAtStationAndElevation(station, p.Z, ref x, ref y);
                return new Point3d(x, y, 0);
            }
            return new List<Piece> { Piece.Line(InView(pipe.StartPoint), InView(pipe.EndPoint)) };
        }
    }
}
