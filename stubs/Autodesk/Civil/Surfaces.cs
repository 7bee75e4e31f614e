// Stand-in for the Civil 3D .NET API (surfaces): only what SmartSM calls, not the real product. A TIN
// surface is the Delaunay triangulation (in plan) of its points and of the vertices of the contours added
// to it; its elevation at a point comes from the triangle under it, inside its boundaries. A TIN volume
// surface is the comparison surface minus the base surface; a grid surface interpolates a grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Civil
{
    public enum SurfaceBoundaryType { Outer = 0, Hide = 1, Show = 2, DataClip = 3 }
}

namespace Autodesk.Civil.ApplicationServices
{
    public partial class CivilDocument
    {
        public ObjectIdCollection GetSurfaceIds() => IdsOf<Surface>();
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A boundary added to a surface: the plan polygon of the curve it was made from.</summary>
    public class SurfaceBoundary
    {
        public SurfaceBoundaryType BoundaryType { get; set; }
        public double MidOrdinateDistance { get; set; }
        public bool NonDestructiveBreakline { get; set; }
        public ObjectId SourceId { get; set; }
        public List<Point3d> Vertices { get; set; } = new List<Point3d>();

        internal bool Contains(double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
            {
                Point3d a = Vertices[i], b = Vertices[j];
                if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
            }
            return inside;
        }
    }

    public class SurfaceDefinitionBoundaries : CivilItems<SurfaceBoundary>
    {
        internal SurfaceDefinitionBoundaries(List<SurfaceBoundary> items) : base(items) { }

        /// <summary>Adds each curve (polyline, 3D polyline, line, arc …) as a boundary; arcs are cut into chords
        /// no farther than midOrdinateDistance from the arc.</summary>
        public void AddBoundaries(ObjectIdCollection boundaryEntities, double midOrdinateDistance, SurfaceBoundaryType boundaryType, bool useNonDestructiveBreakline)
        {
            foreach (ObjectId id in boundaryEntities)
            {
                if (!(id.Db?.Resolve(id) is Curve c)) throw new ArgumentException("A boundary must be a curve.");
                Items.Add(new SurfaceBoundary
                {
                    BoundaryType = boundaryType, MidOrdinateDistance = midOrdinateDistance, NonDestructiveBreakline = useNonDestructiveBreakline,
                    SourceId = id, Vertices = Surface.Vertices(c, midOrdinateDistance, 0)
                });
            }
        }
    }

    /// <summary>Contour data added to a TIN surface.</summary>
    public class SurfaceContour
    {
        public ObjectId SourceId { get; set; }
        public double WeedingDistance { get; set; }
        public double WeedingAngle { get; set; }
        public double SupplementingDistance { get; set; }
        public double MidOrdinateDistance { get; set; }
        public List<Point3d> Vertices { get; set; } = new List<Point3d>();
    }

    public class SurfaceDefinitionContours : CivilItems<SurfaceContour>
    {
        internal SurfaceDefinitionContours(List<SurfaceContour> items) : base(items) { }

        /// <summary>Adds each curve as contour data: its vertices (arcs cut by the mid-ordinate distance, long
        /// segments supplemented every <paramref name="distance"/>) become points of the TIN.</summary>
        public void AddContours(ObjectIdCollection contourEntities, double weedingDistance, double weedingAngle, double distance, double midOrdinateDistance)
        {
            foreach (ObjectId id in contourEntities)
            {
                if (!(id.Db?.Resolve(id) is Curve c)) throw new ArgumentException("A contour must be a curve.");
                Items.Add(new SurfaceContour
                {
                    SourceId = id, WeedingDistance = weedingDistance, WeedingAngle = weedingAngle, SupplementingDistance = distance,
                    MidOrdinateDistance = midOrdinateDistance, Vertices = Surface.Vertices(c, midOrdinateDistance, distance)
                });
            }
        }
    }

    public abstract partial class Surface : Entity
    {
        public List<SurfaceBoundary> Boundaries { get; set; } = new List<SurfaceBoundary>();
        public abstract bool IsVolumeSurface { get; }
        public SurfaceDefinitionBoundaries BoundariesDefinition => new SurfaceDefinitionBoundaries(Boundaries);

        /// <summary>Elevation of the surface data at a plan point, NaN where there is none.</summary>
        internal abstract double DataAt(double x, double y);
        /// <summary>Plan edges where the surface changes slope (sampling stops there).</summary>
        internal abstract IEnumerable<Point3d[]> Edges();

        /// <summary>Elevation at the point; throws when the point is outside the surface or its boundaries.</summary>
        public double FindElevationAtXY(double x, double y)
        {
            double z = Inside(x, y) ? DataAt(x, y) : double.NaN;
            if (double.IsNaN(z)) throw new ArgumentException("The point is not within the surface " + Name + ".");
            return z;
        }

        private bool Inside(double x, double y) =>
            Boundaries.Where(b => b.BoundaryType == SurfaceBoundaryType.Outer || b.BoundaryType == SurfaceBoundaryType.DataClip).All(b => b.Contains(x, y))
            && !Boundaries.Any(b => b.BoundaryType == SurfaceBoundaryType.Hide && b.Contains(x, y));

        /// <summary>Points of the surface along the curve: at its ends and where it crosses the surface's edges.</summary>
        public Point3dCollection SampleElevations(ObjectId curveId)
        {
            var c = (Curve)curveId.Db.Resolve(curveId);
            List<Point3d> path = Vertices(c, 0.001, 0);
            var res = new Point3dCollection();
            List<Point3d[]> edges = Edges().ToList();
            for (int i = 0; i + 1 < path.Count; i++)
            {
                Point3d a = path[i], b = path[i + 1];
                var ts = new List<double> { 0, 1 };
                foreach (Point3d[] e in edges)
                {
                    double dx = b.X - a.X, dy = b.Y - a.Y, ex = e[1].X - e[0].X, ey = e[1].Y - e[0].Y, den = dx * ey - dy * ex;
                    if (Math.Abs(den) < 1e-12) continue;
                    double t = ((e[0].X - a.X) * ey - (e[0].Y - a.Y) * ex) / den, u = ((e[0].X - a.X) * dy - (e[0].Y - a.Y) * dx) / den;
                    if (t > 0 && t < 1 && u >= -1e-12 && u <= 1 + 1e-12) ts.Add(t);
                }
                foreach (double t in ts.OrderBy(t => t))
                {
                    if (i > 0 && t == 0) continue;
                    double x = a.X + (b.X - a.X) * t, y = a.Y + (b.Y - a.Y) * t;
                    double z = Inside(x, y) ? DataAt(x, y) : double.NaN;
                    if (!double.IsNaN(z) && (res.Count == 0 || Math.Abs(res[res.Count - 1].X - x) + Math.Abs(res[res.Count - 1].Y - y) > 1e-9)) res.Add(new Point3d(x, y, z));
                }
            }
            return res;
        }

        /// <summary>The curve's vertices: arcs cut into chords within midOrdinate of the arc, segments
        /// supplemented so that no two vertices are farther apart than maxDistance (0 = no supplement).</summary>
        internal static List<Point3d> Vertices(Curve c, double midOrdinate, double maxDistance)
        {
            var pts = new List<Point3d>();
            foreach (Curve.Piece p in c.Pieces())
            {
                int n = 1;
                if (p.R > 0)
                {
                    double step = midOrdinate > 0 && midOrdinate < p.R ? 2 * Math.Acos(1 - midOrdinate / p.R) : Math.PI / 8;
                    n = Math.Max(1, (int)Math.Ceiling(Math.Abs(p.Sweep) / step));
                }
                if (maxDistance > 0) n = Math.Max(n, (int)Math.Ceiling(p.Length / maxDistance));
                for (int i = pts.Count == 0 ? 0 : 1; i <= n; i++) pts.Add(p.At((double)i / n));
            }
            return pts;
        }

        /// <summary>Elevation on the plane of triangle (a, b, c) at (x, y); NaN when the point is outside it.</summary>
        internal static double OnTriangle(Point3d a, Point3d b, Point3d c, double x, double y)
        {
            double d = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
            if (Math.Abs(d) < 1e-12) return double.NaN;
            double l1 = ((b.Y - c.Y) * (x - c.X) + (c.X - b.X) * (y - c.Y)) / d;
            double l2 = ((c.Y - a.Y) * (x - c.X) + (a.X - c.X) * (y - c.Y)) / d, l3 = 1 - l1 - l2;
            const double eps = -1e-9;
            return l1 < eps || l2 < eps || l3 < eps ? double.NaN : l1 * a.Z + l2 * b.Z + l3 * c.Z;
        }
    }

    public partial class TinSurface : Surface
    {
        /// <summary>The surface's point data.</summary>
        public List<Point3d> Points { get; set; } = new List<Point3d>();
        public List<SurfaceContour> Contours { get; set; } = new List<SurfaceContour>();
        public override bool IsVolumeSurface => false;
        public SurfaceDefinitionContours ContoursDefinition => new SurfaceDefinitionContours(Contours);

        /// <summary>The triangles (Delaunay, in plan) of the points and the contour vertices.</summary>
        public List<Point3d[]> Triangles
        {
            get
            {
                var pts = new List<Point3d>();
                foreach (Point3d p in Points.Concat(Contours.SelectMany(c => c.Vertices)))
                    if (!pts.Any(q => Math.Abs(q.X - p.X) < 1e-9 && Math.Abs(q.Y - p.Y) < 1e-9)) pts.Add(p);
                return Delaunay(pts);
            }
        }

        internal override double DataAt(double x, double y)
        {
            foreach (Point3d[] t in Triangles) { double z = OnTriangle(t[0], t[1], t[2], x, y); if (!double.IsNaN(z)) return z; }
            return double.NaN;
        }

        internal override IEnumerable<Point3d[]> Edges() => Triangles.SelectMany(t => new[] { new[] { t[0], t[1] }, new[] { t[1], t[2] }, new[] { t[2], t[0] } });

        /// <summary>Bowyer–Watson triangulation in plan.</summary>
        private static List<Point3d[]> Delaunay(List<Point3d> pts)
        {
            if (pts.Count < 3) return new List<Point3d[]>();
            double minX = pts.Min(p => p.X), minY = pts.Min(p => p.Y), size = Math.Max(pts.Max(p => p.X) - minX, pts.Max(p => p.Y) - minY) + 1;
            var all = new List<Point3d>(pts)
            {
                new Point3d(minX - 20 * size, minY - 20 * size, 0), new Point3d(minX + 40 * size, minY - 20 * size, 0), new Point3d(minX - 20 * size, minY + 40 * size, 0)
            };
            int n = pts.Count;
            var tris = new List<int[]> { new[] { n, n + 1, n + 2 } };
            for (int i = 0; i < n; i++)
            {
                Point3d p = all[i];
                List<int[]> bad = tris.Where(t => InCircle(all[t[0]], all[t[1]], all[t[2]], p)).ToList();
                var edges = bad.SelectMany(t => new[] { new[] { t[0], t[1] }, new[] { t[1], t[2] }, new[] { t[2], t[0] } }).ToList();
                var border = edges.Where(e => edges.Count(f => f[0] == e[1] && f[1] == e[0] || f[0] == e[0] && f[1] == e[1]) == 1).ToList();
                tris.RemoveAll(t => bad.Contains(t));
                foreach (int[] e in border) tris.Add(new[] { e[0], e[1], i });
            }
            return tris.Where(t => t.All(v => v < n)).Select(t => new[] { all[t[0]], all[t[1]], all[t[2]] })
                       .Where(t => Math.Abs((t[1].X - t[0].X) * (t[2].Y - t[0].Y) - (t[1].Y - t[0].Y) * (t[2].X - t[0].X)) > 1e-12).ToList();
        }

        private static bool InCircle(Point3d a, Point3d b, Point3d c, Point3d p)
        {
            double ax = a.X - p.X, ay = a.Y - p.Y, bx = b.X - p.X, by = b.Y - p.Y, cx = c.X - p.X, cy = c.Y - p.Y;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
            double orient = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
            return orient > 0 ? det > 1e-12 : det < -1e-12;
        }
    }

    /// <summary>A grid surface: Columns × (Elevations.Count / Columns) nodes Spacing apart from Origin, row by row.</summary>
    public partial class GridSurface : Surface
    {
        public Point3d Origin { get; set; }
        public double Spacing { get; set; } = 1;
        public int Columns { get; set; } = 2;
        public List<double> Elevations { get; set; } = new List<double>();
        public override bool IsVolumeSurface => false;
        private int Rows => Columns == 0 ? 0 : Elevations.Count / Columns;

        internal override double DataAt(double x, double y)
        {
            double u = (x - Origin.X) / Spacing, v = (y - Origin.Y) / Spacing;
            if (u < -1e-9 || v < -1e-9 || u > Columns - 1 + 1e-9 || v > Rows - 1 + 1e-9) return double.NaN;
            int i = Math.Min((int)Math.Floor(Math.Max(0, u)), Columns - 2), j = Math.Min((int)Math.Floor(Math.Max(0, v)), Rows - 2);
            double fu = u - i, fv = v - j;
            double z00 = Elevations[j * Columns + i], z10 = Elevations[j * Columns + i + 1], z01 = Elevations[(j + 1) * Columns + i], z11 = Elevations[(j + 1) * Columns + i + 1];
            return z00 * (1 - fu) * (1 - fv) + z10 * fu * (1 - fv) + z01 * (1 - fu) * fv + z11 * fu * fv;
        }

        internal override IEnumerable<Point3d[]> Edges()
        {
            for (int i = 0; i < Columns; i++) yield return new[] { new Point3d(Origin.X + i * Spacing, Origin.Y, 0), new Point3d(Origin.X + i * Spacing, Origin.Y + (Rows - 1) * Spacing, 0) };
            for (int j = 0; j < Rows; j++) yield return new[] { new Point3d(Origin.X, Origin.Y + j * Spacing, 0), new Point3d(Origin.X + (Columns - 1) * Spacing, Origin.Y + j * Spacing, 0) };
        }
    }

    /// <summary>A TIN volume surface: the comparison surface's elevation minus the base surface's.</summary>
    public partial class TinVolumeSurface : Surface
    {
        public ObjectId BaseSurfaceId { get; set; }
        public ObjectId ComparisonSurfaceId { get; set; }
        public override bool IsVolumeSurface => true;
        private Surface Of(ObjectId id) => (Surface)Db.Resolve(id);

        internal override double DataAt(double x, double y)
        {
            Surface b = Of(BaseSurfaceId), c = Of(ComparisonSurfaceId);
            try { return c.FindElevationAtXY(x, y) - b.FindElevationAtXY(x, y); }
            catch (ArgumentException) { return double.NaN; }
        }

        internal override IEnumerable<Point3d[]> Edges() => Of(BaseSurfaceId).Edges().Concat(Of(ComparisonSurfaceId).Edges());

        /// <summary>A new volume surface in model space; throws unless both ids are surfaces and a style is given.</summary>
        public static ObjectId Create(string surfaceName, ObjectId baseId, ObjectId comparisonId, ObjectId styleId)
        {
            if (!baseId.IsValid || !(baseId.Db.Resolve(baseId) is Surface) || !comparisonId.IsValid || !(comparisonId.Db.Resolve(comparisonId) is Surface))
                throw new ArgumentException("The base and comparison surfaces must be surfaces.");
            if (styleId.IsNull) throw new ArgumentException("A surface style is needed.");
            var s = new TinVolumeSurface { Name = surfaceName, BaseSurfaceId = baseId, ComparisonSurfaceId = comparisonId, StyleId = styleId };
            return CivilModelSpace.Append(baseId.Db, s);
        }
    }

    public partial class Profile
    {
        /// <summary>A surface profile (EG) of the alignment at the offset: the surface sampled every half unit of
        /// station, keeping the points where the grade changes.</summary>
        public static ObjectId CreateFromSurface(string profileName, ApplicationServices.CivilDocument civilDocument, string alignmentName, string surfaceName,
            string layerName, string styleName, string labelSetName, double offset, double sampleStart, double sampleEnd)
        {
            Alignment a = Find(civilDocument, alignmentName);
            Surface s = civilDocument.All<Surface>().FirstOrDefault(x => x.Name == surfaceName) ?? throw new ArgumentException("Surface " + surfaceName + " not found.");
            var prof = new Profile { Name = profileName, AlignmentId = a.ObjectId, Layer = layerName, StyleName = styleName, LabelSetName = labelSetName, Offset = offset, ProfileType = ProfileType.EG };
            var stations = new List<double>();
            int n = Math.Max(1, (int)Math.Ceiling((sampleEnd - sampleStart) / 0.5));
            for (int i = 0; i <= n; i++) stations.Add(sampleStart + (sampleEnd - sampleStart) * i / n);
            double prev = double.NaN;
            foreach (double st in stations)
            {
                double x = 0, y = 0;
                a.PointLocation(st, offset, ref x, ref y);
                double z;
                try { z = s.FindElevationAtXY(x, y); } catch (ArgumentException) { prev = double.NaN; continue; }
                // keep the points where the grade changes (and the ends of each stretch on the surface)
                int k = prof.Points.Count;
                if (k >= 2 && !double.IsNaN(prev) && Math.Abs((z - prof.Points[k - 1].Elevation) / (st - prof.Points[k - 1].Station) - (prof.Points[k - 1].Elevation - prof.Points[k - 2].Elevation) / (prof.Points[k - 1].Station - prof.Points[k - 2].Station)) < 1e-9)
                    prof.Points[k - 1] = new ProfilePVI { Station = st, Elevation = z };
                else prof.Points.Add(new ProfilePVI { Station = st, Elevation = z });
                prev = z;
            }
            return CivilModelSpace.Append(a.Db, prof);
        }
    }
}
