// Stand-in for the Civil 3D .NET API (pressure pipe networks: networks, pipes, fittings, their parts in
// profile views): only what SmartSM calls, not the real product. A pressure pipe is a line or, with a
// radius, a minor arc from its start to its end point in plan (as a gravity pipe, see Pipes.cs); exploded
// it gives a polyline (straight) or an arc (curved).
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A pressure pipe network; its parts name it by NetworkId.</summary>
    public partial class PressurePipeNetwork : DBObject
    {
        public string Name { get; set; } = "";
    }

    /// <summary>A part of a pressure network (pipe or fitting).</summary>
    public partial class PressurePart : Entity
    {
        public ObjectId NetworkId { get; set; }
        public string NetworkName => NetworkId.IsValid ? ((PressurePipeNetwork)NetworkId.GetObject(OpenMode.ForRead)).Name : "";
    }

    public partial class PressurePipe : PressurePart
    {
        private Point3d start, end;
        public override Point3d StartPoint { get => start; set => start = value; }
        public override Point3d EndPoint { get => end; set => end = value; }
        /// <summary>0 for a straight pipe; else the radius of the curved pipe, which turns left unless Clockwise.</summary>
        public double Radius { get; set; }
        public bool Clockwise { get; set; }
        public string Material { get; set; } = "";
        public double InnerDiameter { get; set; }
        public double WallThickness { get; set; }
        public ObjectId StartPartId { get; set; }
        public ObjectId EndPartId { get; set; }

        public double OuterDiameter => InnerDiameter + 2 * WallThickness;
        public double StartElevation => start.Z;
        public double EndElevation => end.Z;
        public double Slope => (end.Z - start.Z) / PipeGeometry.PlanLength(Pieces()[0]);

        protected internal override List<Piece> Pieces() => new List<Piece> { PipeGeometry.Piece(start, end, Radius, Clockwise) };

        /// <summary>A straight pipe gives a two-vertex polyline at its start elevation, a curved one a counter-clockwise arc.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            Piece p = Pieces()[0];
            if (p.R == 0)
            {
                var pl = new Polyline { Elevation = start.Z, Layer = Layer };
                pl.AddVertexAt(0, new Point2d(start.X, start.Y), 0, 0, 0);
                pl.AddVertexAt(1, new Point2d(end.X, end.Y), 0, 0, 0);
                entitySet.Add(pl);
                return;
            }
            double a = p.Sweep > 0 ? p.A0 : p.A0 + p.Sweep, twoPi = 2 * Math.PI;
            a = (a % twoPi + twoPi) % twoPi;
            entitySet.Add(new Arc(p.C, p.R, a, (a + Math.Abs(p.Sweep)) % twoPi) { Layer = Layer });
        }
    }

    public partial class PressureFitting : PressurePart
    {
        public Point3d Position { get; set; }
        protected internal override List<Piece> Pieces() => new List<Piece> { Piece.Line(Position, Position) };
    }

    /// <summary>A pressure part drawn in a profile view.</summary>
    public partial class ProfileViewPressurePart : Entity
    {
        public ObjectId ModelPartId { get; set; }
        public ObjectId ProfileViewId { get; set; }
    }
}
