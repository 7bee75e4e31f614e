using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.ApplicationServices;

namespace VellaVo.ACADTools
{
    public class SMPoints
    {
        public static Point3d OSnap(Point3d pnt, string type)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            try
            {
                Point3d tmp = ed.Snap(type, pnt);
                return tmp;
            }
            catch
            {
                return pnt;
            }

        }
        public static Point3d Polar(Point3d point, double angle, double distance)
        {
            return new Point3d(point.X + distance * Math.Cos(angle),
                               point.Y + distance * Math.Sin(angle),
                               point.Z
                              );
        }
        public static Point2d Polar(Point2d point, double angle, double distance)
        {
            return new Point2d(point.X + distance * Math.Cos(angle),
                               point.Y + distance * Math.Sin(angle)
                              );
        }
        public static double Angle(Point3d spoint, Point3d epoint)
        {
            double dx = epoint.X - spoint.X;
            double dy = epoint.Y - spoint.Y;
            double tmpAng = Math.Atan(dy / dx);
            if ((dx < 0) && (dy < 0))
            {
                return Math.PI + tmpAng;
            }
            else if (dx < 0)
            {
                return Math.PI + tmpAng;
            }
            else if (dy < 0)
            {
                return (2 * Math.PI) + tmpAng;
            }
            else
            {
                return tmpAng;
            }
        }
        public static double Angle(Point2d spoint, Point2d epoint)
        {
            double dx = epoint.X - spoint.X;
            double dy = epoint.Y - spoint.Y;
            double tmpAng = Math.Atan(dy / dx);
            if ((dx < 0) && (dy < 0))
            {
                return Math.PI + tmpAng;
            }
            else if (dx < 0)
            {
                return Math.PI + tmpAng;
            }
            else if (dy < 0)
            {
                return (2 * Math.PI) + tmpAng;
            }
            else
            {
                return tmpAng;
            }
        }
        public static Point3d XYZ2XY(Point3d point)
        {
            return new Point3d(point.X, point.Y, 0.0);
        }
        public static Point3d XY2XYZ(Point3d point, double Z)
        {
            return new Point3d(point.X, point.Y, Z);
        }
        public static bool Inters(Point3d pnt1, Point3d pnt2, Point3d pnt3, Point3d pnt4, out Point3d pntInt)
        {
            double X1 = pnt1.X;
            double Y1 = pnt1.Y;
            double X2 = pnt2.X;
            double Y2 = pnt2.Y;
            double X3 = pnt3.X;
            double Y3 = pnt3.Y;
            double X4 = pnt4.X;
            double Y4 = pnt4.Y;

            double denominator = (X1 - X2) * (Y3 - Y4) - (Y1 - Y2) * (X3 - X4);
            if (denominator == 0.0)
            {
                pntInt = new Point3d();
                return false;
            }
            double X = ((X3 - X4) * (X1 * Y2 - Y1 * X2) - (X1 - X2) * (X3 * Y4 - Y3 * X4)) / denominator;
            double Y = ((Y3 - Y4) * (X1 * Y2 - Y1 * X2) - (Y1 - Y2) * (X3 * Y4 - Y3 * X4)) / denominator;
            pntInt = new Point3d(X, Y, 0.0);
            return true;
        }
        public static bool Inters(Point2d pnt1, Point2d pnt2, Point2d pnt3, Point2d pnt4, out Point2d pntInt)
        {
            double X1 = pnt1.X;
            double Y1 = pnt1.Y;
            double X2 = pnt2.X;
            double Y2 = pnt2.Y;
            double X3 = pnt3.X;
            double Y3 = pnt3.Y;
            double X4 = pnt4.X;
            double Y4 = pnt4.Y;

            double denominator = (X1 - X2) * (Y3 - Y4) - (Y1 - Y2) * (X3 - X4);
            if (denominator == 0.0)
            {
                pntInt = new Point2d();
                return false;
            }
            double X = ((X3 - X4) * (X1 * Y2 - Y1 * X2) - (X1 - X2) * (X3 * Y4 - Y3 * X4)) / denominator;
            double Y = ((Y3 - Y4) * (X1 * Y2 - Y1 * X2) - (Y1 - Y2) * (X3 * Y4 - Y3 * X4)) / denominator;
            pntInt = new Point2d(X,Y);
            return true;
        }
        public static Point3d profilePoint(Point3d basePt, double verticalEx, double fromStation, double toStation, double fromElevation, double toElevation, double ang)
        {
            Point3d tmpPnt1 = new Point3d();
            double VIEWTWIST = (double)Application.GetSystemVariable("VIEWTWIST");
            double VIEWANG = SMMath.NormR(Math.PI / 2 - VIEWTWIST);
            tmpPnt1 = SMPoints.Polar(basePt, ang, toStation - fromStation);
            tmpPnt1 = SMPoints.Polar(tmpPnt1, VIEWANG, (toElevation - fromElevation) * verticalEx);
            return tmpPnt1;
        }
    }
}
