namespace VellaVo.BCTools
{
    using System;
    using Teigha.Geometry;

    // The math helpers the BricsCAD alignment functions call (as VellaVo.ACADTools.SMMath on the AutoCAD side).
    public class SMMath {
        // rounds to precision decimals; a negative precision rounds to tens, hundreds...
        public static double Round(double number, int precision) {
            double d = Math.Pow(10, Math.Abs(precision));
            // Example: Round(1234.5, -2) gives 1200. Math.Round rounds midpoints to even, so
            // Round(250, -2) gives 200.
            return precision < 0 ? Math.Round(number / d, 0) * d : Math.Round(number, precision);
        }

        // true when the arc from start through mid to end runs clockwise
        public static bool smArc3cw(Point3d start, Point3d mid, Point3d end) {
            // Negative Z of the cross product of (mid - start) and (end - mid) means a clockwise
            // turn. Collinear points give false.
            return (mid.X - start.X) * (end.Y - mid.Y) - (mid.Y - start.Y) * (end.X - mid.X) < 0;
        }
    }
}
