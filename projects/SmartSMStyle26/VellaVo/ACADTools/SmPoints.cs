using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using ACAD2024 = Autodesk.AutoCAD.ApplicationServices.Application;

namespace VellaVo.ACADTools
{
    public class SMPoints
    {
        /// <summary>
        /// Modify a 3d point with AutoCAD Osnap Settings
        /// </summary>
        /// <param name="pnt">The 3d point to change</param>
        /// <param name="type">The snap type, if a string calls Osnap(pnt, type) where "ENDpoint", "MIDpoint", etc</param>
        /// <returns>A 3d point</returns> 
        public static Point3d OSnap(Point3d pnt, string type)
        {

            // Needs an active document. Only the snap itself is inside the try, and any failure
            // there returns the point unchanged.
            Editor ed = ACAD2024.DocumentManager.MdiActiveDocument.Editor;
            try
            {
                return ed.Snap(type, pnt);
            }
            catch
            {
                return pnt;
            }
        }
        /// <summary>
        /// Calculate the polar of a predefined 3d point, angle in radians and distance 
        /// </summary>
        /// <param name="point">The base 3d point</param>
        /// <param name="angle">Angle (radians)</param>
        /// <param name="distance">An distance</param>
        /// <returns>A 3d point</returns>
        public static Point3d Polar(Point3d point, double angle, double distance)
        {
            // Keeps the base Z. The angle runs counterclockwise from world X.
            return new Point3d(point.X + distance * Math.Cos(angle),
                               point.Y + distance * Math.Sin(angle), point.Z);
        }

        public static Point2d Polar(Point2d point, double angle, double distance)
        {
            return new Point2d(point.X + distance * Math.Cos(angle),
                                point.Y + distance * Math.Sin(angle));
        }

        /// <summary>
        /// Get the angle between two 3d points
        /// </summary>
        /// <param name="spoint">The start 3d point</param>
        /// <param name="epoint">The end 3d point</param>
        /// <returns>An angle in radians</returns>
        public static double Angle(Point3d spoint, Point3d epoint)
        {
            //break the points into their X and Y values
            double x1 = epoint.X - spoint.X;
            // The result is in [0, 2pi), measured counterclockwise from world X. Z is ignored and
            // coincident points give 0. A zero x makes y / x infinite, so straight up gives pi/2
            // and straight down gives 3pi/2.
            double y1 = epoint.Y - spoint.Y;

            //calculate the Angle from the components
            double angEnd = x1 == 0 && y1 == 0 ? 0 : System.Math.Atan(y1 / x1);

            //did we get an angle in quadrant #2 or #3
            if (x1 < 0 && y1 < 0)
            {
                // Both left-hand quadrants add pi, e.g. (-1, -1) gives pi/4 + pi = 5pi/4. In the
                // fourth quadrant, (1, -1) gives -pi/4 + 2pi = 7pi/4.
                angEnd += System.Math.PI;
            }
            else if (x1 < 0)
            {
                angEnd += System.Math.PI;
            }
            else if (y1 < 0)
            {
                angEnd += 2 * System.Math.PI;
            }

            return angEnd;
        }

        /// <summary>
        /// Get the angle between two 2d points
        /// </summary>
        /// <param name="spoint">The start 2d point</param>
        /// <param name="epoint">The end 2d point</param>
        /// <returns>An angle in radians</returns>
        public static double Angle(Point2d spoint, Point2d epoint)
        {
            //break the points into their X and Y values
            double x1 = epoint.X - spoint.X;
            // Same rules as the 3d overload.
            double y1 = epoint.Y - spoint.Y;

            //calculate the Angle from the components
            double angEnd = x1 == 0 && y1 == 0 ? 0 : System.Math.Atan(y1 / x1);

            //did we get an angle in quadrant #2 or #3
            if (x1 < 0 && y1 < 0)
            {
                angEnd += System.Math.PI;
            }
            else if (x1 < 0)
            {
                angEnd += System.Math.PI;
            }
            else if (y1 < 0)
            {
                angEnd += 2 * System.Math.PI;
            }

            return angEnd;
        }
        /// <summary>
        /// Convert a 3d point which is flattened or 0 / savechecked
        /// </summary>
        /// <param name="point">A 3d point</param>
        /// <returns>A 3d point</returns>
        public static Point3d XYZ2XY(Point3d point)
        {
            return new Point3d(point.X, point.Y, 0);
        }

        /// <summary>
        /// Raigse or elevate a 3d point by a z length
        /// </summary>
        /// <param name="point">A 3d point</param>
        /// <param name="Z">A z position / length of depth</param>
        /// <returns>A 3d point</returns>
        public static Point3d XY2XYZ(Point3d point, double Z)
        {
            return new Point3d(point.X, point.Y, Z);
        }

        /// <summary>
        /// Calculate the intersection of two lines defined by four 3d points representated as a 2d point / missed point checked
        /// </summary>
        /// <param name="pnt1">The first point of the first line</param>
        /// <param name="pnt2">The second point of the first line</param>
        /// <param name="pnt3">The first point of the second line</param>
        /// <param name="pnt4">The second point of the second line</param>
        /// <param name="pntInt">The point where the two lines intersect</param>
        /// <returns>A bool, true is lines intersect, false otherwise</returns>
        public static bool Inters(Point3d pnt1, Point3d pnt2, Point3d pnt3, Point3d pnt4, out Point3d pntInt)
        {
            double x1 = pnt1.X, y1 = pnt1.Y;
            double x2 = pnt2.X, y2 = pnt2.Y;
            double x3 = pnt3.X, y3 = pnt3.Y;
            double x4 = pnt4.X, y4 = pnt4.Y;

            // m1 is the cross product of the two line directions. Exactly zero means parallel or
            // coincident lines, reported as false with the origin. Nearly parallel lines still
            // succeed, with very distant points.
            double m1 = ((x1 - x2) * (y3 - y4)) - ((y1 - y2) * (x3 - x4));
            if (m1 == 0d)
            {
                pntInt = new Point3d();
                return false;
            }
            // The lines are unbounded, so the point can lie beyond either pair of points. Only X
            // and Y are used, and Z is 0.
            double x = (((x3 - x4) * ((x1 * y2) - (y1 * x2))) - ((x1 - x2) * ((x3 * y4) - (y3 * x4)))) / m1;
            double y = (((y3 - y4) * ((x1 * y2) - (y1 * x2))) - ((y1 - y2) * ((x3 * y4) - (y3 * x4)))) / m1;
            pntInt = new Point3d(x, y, 0);
            return true;
        }
        /// <summary>
        /// Calculate the intersection of two lines defined by four 2d points / missed point checked
        /// </summary>
        /// <param name="pnt1">The first point of the first line</param>
        /// <param name="pnt2">The second point of the first line</param>
        /// <param name="pnt3">The first point of the second line</param>
        /// <param name="pnt4">The second point of the second line</param>
        /// <param name="pntInt">The point where the two lines intersect</param>
        /// <returns>A bool, true is lines intersect, false otherwise</returns>
        public static bool Inters(Point2d pnt1, Point2d pnt2, Point2d pnt3, Point2d pnt4, out Point2d pntInt)
        {
            double x1 = pnt1.X, y1 = pnt1.Y;
            double x2 = pnt2.X, y2 = pnt2.Y;
            double x3 = pnt3.X, y3 = pnt3.Y;
            double x4 = pnt4.X, y4 = pnt4.Y;

            // Same rules as the 3d overload, without Z.
            double m1 = ((x1 - x2) * (y3 - y4)) - ((y1 - y2) * (x3 - x4));
            if (m1 == 0d)
            {
                pntInt = new Point2d();
                return false;
            }
            double x = (((x3 - x4) * ((x1 * y2) - (y1 * x2))) - ((x1 - x2) * ((x3 * y4) - (y3 * x4)))) / m1;
            double y = (((y3 - y4) * ((x1 * y2) - (y1 * x2))) - ((y1 - y2) * ((x3 * y4) - (y3 * x4)))) / m1;
            pntInt = new Point2d(x, y);
            return true;
        }


        /// <summary>
        /// Calculate the profile of offset point off of profile string or point base by a start and end station and elevation
        /// </summary>
        /// <param name="basePt">The starting 3d profile point</param>
        /// <param name="verticalEx">Vertical Exaggeration, similar to vscale system variable</param>
        /// <param name="fromStation">The startiing from station</param>
        /// <param name="toStation">The ending to station</param>
        /// <param name="fromElevation">The from station's elevation</param>
        /// <param name="toElevation">The to station's elevation</param>
        /// <param name="ang">The angle of a point off of a profile</param>
        /// <returns>A 3d point</returns>
        public static Point3d ProfilePoint(Point3d basePt, double verticalEx, double fromStation, double toStation, double fromElevation, double toElevation, double ang)
        {


            Point3d offPnt;
            double viewTwist = (double)ACAD2024.GetSystemVariable("VIEWTWIST");
            // The rise is applied along pi/2 minus VIEWTWIST, which is world +Y when the view has
            // no twist.
            double twist = SMMath.NormR(Math.PI / 2 - viewTwist);

            // Example: base (0, 0), ang 0, stations 100 to 150, elevations 10 to 12 and
            // exaggeration 10 give (50, 20).
            offPnt = Polar(basePt, ang, toStation - fromStation);  //use angle which is option passed
            offPnt = Polar(offPnt, twist, ((toElevation - fromElevation) * verticalEx));
            return offPnt;
        }
    }
}
