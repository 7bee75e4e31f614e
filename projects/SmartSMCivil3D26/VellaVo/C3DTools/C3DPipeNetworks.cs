/*
 * Exposes Civil 3D pipe network queries and edits to AutoLISP through methods marked with
 * LispFunction, along with static plan-geometry helpers. Most entry points first check the
 * argument count and each argument's type code in the incoming ResultBuffer. On a mismatch they
 * print a LISP-style error and return null or false. They then parse a hexadecimal handle string
 * into an ObjectId of the active drawing and open the object inside a transaction. Results go back
 * as strings, bools, or ResultBuffers framed with ListBegin/ListEnd so LISP receives nested lists.
 * Curved pipes go through smArc3Pnts, which combines smAngle, smPolar, smInters, smAATR and
 * smEqual to find the arc center and put the ends in counterclockwise order. Exceptions inside a
 * transaction are caught and written to the command line, and the method then returns whatever
 * result it had built.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using VellaVo.ACADTools;

namespace VellaVo.C3DTools
{
    // Pipe Networks
    class C3DPipeNetworks
    {
        /// <summary>
        /// Result of smArc3Pnts: arc start, center (radPnt) and end, all flattened to Z = 0 and
        /// ordered so the arc runs counterclockwise from stPnt to edPnt. If no center can be found,
        /// all three stay at the origin from the constructor.
        /// </summary>
        public class Arc3Pnts                                                    // User Result
        {
            public Point3d stPnt;
            public Point3d radPnt;
            public Point3d edPnt;

            public Arc3Pnts()
            {
                stPnt = new Point3d();
                radPnt = new Point3d();
                edPnt = new Point3d();
            }
        }
        /// <summary>
        /// Finds the center of the circle through three plan points by intersecting the
        /// perpendicular bisectors of chords start→mid and mid→end. It then checks which way the
        /// arc turns. If the counterclockwise sweep start→mid plus mid→end equals the sweep
        /// start→end, the input order is already counterclockwise and is kept; otherwise start and
        /// end are swapped. Example: center (0,0), start (-1,0), mid (0,1), end (1,0) gives angles
        /// π, π/2, 0. The sweeps are 3π/2 + 3π/2 = 3π against π, so the result starts at (1,0) and
        /// ends at (-1,0).
        /// </summary>
        public static Arc3Pnts smArc3Pnts(Point3d stPnt, Point3d midPnt, Point3d edPnt)
        {
            // routine to swap pnt1 and pnt2 if arc is counterclockwise
            Arc3Pnts usrRes = new Arc3Pnts();
            // Tolerance in radians for comparing the summed sweeps with the direct sweep.
            double Fuzz = 0.0001;
            // Z is dropped so that DistanceTo, which is 3D, measures plan chord lengths. Otherwise
            // pipe ends at different elevations would shift the chord midpoints.
            stPnt = new Point3d(stPnt.X, stPnt.Y, 0.0);
            midPnt = new Point3d(midPnt.X, midPnt.Y, 0.0);
            edPnt = new Point3d(edPnt.X, edPnt.Y, 0.0);
            double chordAngle1 = smAngle(stPnt, midPnt);
            double chordAngle2 = smAngle(midPnt, edPnt);
            double endAngle = 0;
            // Each bisector is built as a segment from the chord midpoint, turned 90° from the
            // chord. The 100-unit length only sets the direction, because smInters treats both
            // segments as infinite lines.
            Point3d midpnt1 = smPolar(stPnt, chordAngle1, stPnt.DistanceTo(midPnt) / 2);
            Point3d radpnt1 = smPolar(midpnt1, chordAngle1 + Math.PI / 2.0, 100.0);
            Point3d midpnt2 = smPolar(midPnt, chordAngle2, midPnt.DistanceTo(edPnt) / 2);
            Point3d radpnt2 = smPolar(midpnt2, chordAngle2 + Math.PI / 2.0, 100.0);
            // If the bisectors are parallel, as with three collinear points, smInters returns
            // false and usrRes keeps its origin defaults.
            if (smInters(midpnt1, radpnt1, midpnt2, radpnt2, out Point3d radpnt) == true)
            {
                // The angle variables are reused here as radial directions from the found center
                // to each of the three points, each in [0, 2π).
                chordAngle1 = smAngle(radpnt, stPnt);
                chordAngle2 = smAngle(radpnt, midPnt);
                endAngle = smAngle(radpnt, edPnt);
                double deltaAngle1 = smAATR(chordAngle1, chordAngle2);
                double deltaAngle2 = smAATR(chordAngle2, endAngle);
                double deltaAngle3 = smAATR(chordAngle1, endAngle);
                // The mid point lies on the counterclockwise path from start to end only when the
                // two partial sweeps add up to the whole sweep. Otherwise the ccw path from start
                // to end would pass the other way around the circle.
                if (smEqual(deltaAngle1 + deltaAngle2, deltaAngle3, Fuzz) == true)
                {
                    usrRes.stPnt = stPnt;
                    usrRes.edPnt = edPnt;
                    usrRes.radPnt = radpnt;
                }
                else
                {
                    // The arc turns clockwise as given, so the ends are swapped to report it
                    // counterclockwise. The center is the same either way.
                    usrRes.stPnt = edPnt;
                    usrRes.edPnt = stPnt;
                    usrRes.radPnt = radpnt;
                }
            }
            return usrRes;
        }

        /// <summary>
        /// Returns the plan direction from spoint to epoint in radians, normalized into [0, 2π),
        /// measured counterclockwise from +X. Examples: to (1,-1) gives Atan(-1) = -π/4, then 7π/4;
        /// to (-1,-1) gives π/4 + π = 5π/4. When deltax is 0, the division gives ±infinity, so Atan
        /// yields ±π/2; straight down becomes 3π/2. Z is ignored.
        /// </summary>
        public static double smAngle(Point3d spoint, Point3d epoint)
        {
            double deltax = epoint.X - spoint.X;
            double deltay = epoint.Y - spoint.Y;
            // Atan alone covers only (-π/2, π/2), so the branches below shift the result into the
            // proper quadrant.
            double angle = Math.Atan(deltay / deltax);
            if ((deltax < 0) && (deltay < 0))
            {
                return Math.PI + angle;
            }
            else if (deltax < 0)
            {
                return Math.PI + angle;
            }
            else if (deltay < 0)
            {
                // Right half-plane below the X axis: Atan is negative, so adding 2π keeps the
                // result non-negative.
                return 2.0 * Math.PI + angle;
            }
            else
            {
                return angle;
            }
        }
        /// <summary>
        /// Offsets a point by distance along the plan direction angle (radians) and keeps its Z.
        /// Example: (0,0,5), π/2, 2 → about (0,2,5).
        /// </summary>
        public static Point3d smPolar(Point3d point, double angle, double distance)
        {
            return new Point3d(point.X + distance * Math.Cos(angle), point.Y + distance * Math.Sin(angle), point.Z);
        }
        /// <summary>
        /// Counterclockwise sweep in radians from sangle to eangle. For inputs in [0, 2π) the
        /// result lies in [0, 2π). Example: from 3π/2 to π/2 wraps to 2π + π/2 − 3π/2 = π. Equal
        /// angles give 0, never 2π.
        /// </summary>
        public static double smAATR(double sangle, double eangle)
        {
            double difference;
            if (sangle < eangle)
            {
                difference = eangle - sangle;
                return difference;
            }
            else if (eangle < sangle)
            {
                difference = 2.0 * Math.PI + eangle - sangle;
                return difference;
            }
            else
            {
                return 0.0;
            }
        }
        /// <summary>
        /// True when the two values differ by no more than fuzz, with the boundary counted as
        /// equal.
        /// </summary>
        public static bool smEqual(double dbl1, double dbl2, double fuzz)
        {
            double result = Math.Abs(dbl1 - dbl2);
            return result <= fuzz;
        }
        /// <summary>
        /// Intersects the infinite lines through pnt1–pnt2 and pnt3–pnt4 in plan using the
        /// determinant form. The result gets Z = 0. Example: (0,0)-(1,1) and (0,1)-(1,0) give
        /// divisor -2 and intersection (0.5, 0.5).
        /// </summary>
        public static bool smInters(Point3d pnt1, Point3d pnt2,
                                    Point3d pnt3, Point3d pnt4,
                                    out Point3d pntInt)
        {
            double x1, y1;
            double x2, y2;
            double x3, y3;
            double x4, y4;

            x1 = pnt1.X; y1 = pnt1.Y;
            x2 = pnt2.X; y2 = pnt2.Y;
            x3 = pnt3.X; y3 = pnt3.Y;
            x4 = pnt4.X; y4 = pnt4.Y;

            double divisor = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
            // Only an exactly zero divisor, meaning parallel or coincident lines, is rejected.
            // Nearly parallel lines yield a very distant point.
            if (divisor == 0.0)
            {
                pntInt = new Point3d();
                return false;
            }

            double xInt = ((x3 - x4) * (x1 * y2 - y1 * x2) - (x1 - x2) * (x3 * y4 - y3 * x4)) / divisor;
            double yInt = ((y3 - y4) * (x1 * y2 - y1 * x2) - (y1 - y2) * (x3 * y4 - y3 * x4)) / divisor;

            pntInt = new Point3d(xInt, yInt, 0.0);
            return true;
        }
        /// <summary>
        /// (smGetPipeData "handle") returns a flat LISP list of a pipe's properties, geometry and
        /// connected structures, or nil on argument errors. All values are read before anything is
        /// added to the buffer. An exception during the reads (bad hex, unknown handle, or an
        /// object that isn't a Pipe) therefore returns an empty buffer after printing the message.
        /// </summary>
        [LispFunction("smGetPipeData")]
        public ResultBuffer smGetPipeData(ResultBuffer resBuf)
        {                                                                       // (smGetPipeData str_uniqueid)
            ResultBuffer usrRes = new ResultBuffer();
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            // The argument count is checked on this array. The typed copy below is used to check
            // the type code of the single argument.
            Array resArray = resBuf.AsArray();
            if (resArray.Length < 1)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            if (1 < resArray.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            TypedValue[] res = resBuf.AsArray();
            if (res[0].TypeCode != (int)LispDataType.Text)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + res1 + " ");
                return null;
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core
                          .Application.DocumentManager.MdiActiveDocument;
            Database cdb = doc.Database;

            string ID = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
            try
            {
                using (Transaction ts = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // The handle text is parsed as hexadecimal, so "2A3F" becomes 10815. Text that
                    // isn't hex throws FormatException, which the outer catch reports.
                    long longEntityID = Convert.ToInt64(ID, 16);
                    Handle entityHandle = new Handle(longEntityID);
                    // The object is looked up in the active document's database without creating
                    // an id for an unknown handle.
                    ObjectId entityObjId = cdb.GetObjectId(false, entityHandle, 0);
                    // A direct cast, so any object other than a Pipe throws InvalidCastException
                    // and ends in the catch.
                    Pipe dbPipe = (Pipe)ts.GetObject(entityObjId, OpenMode.ForRead);
                    string name = dbPipe.Name;
                    string desc = dbPipe.Description;
                    string networkName = dbPipe.NetworkName;
                    // If PartSizeName throws, the empty string is sent instead, so the list still
                    // has the same number of items.
                    string sizeName = "";
                    try
                    {
                        sizeName = dbPipe.PartSizeName;
                    }
                    catch
                    {
                    }
                    string material = dbPipe.Material;
                    double innerHeight = dbPipe.InnerHeight;                        // int height depth
                    double innerDiameterOrWidth = dbPipe.InnerDiameterOrWidth;      // int width diam
                    double outerHeight = dbPipe.OuterHeight;
                    double outerDiameterOrWidth = dbPipe.OuterDiameterOrWidth;
                    // -99999.0 marks values not read from the pipe. LISP callers can test for it.
                    double elevationSumpBelowInvert = -99999.0;
                    double elevationSumpInvert = -99999.0;
                    double endOffset = -99999.0;
                    double endStation = -99999.0;
                    // If either getter throws, the values not yet read keep the -99999.0 marker.
                    try
                    {
                        endOffset = dbPipe.EndOffset;
                        endStation = dbPipe.EndStation;
                    }
                    catch
                    { }
                    try
                    {
                        endOffset = dbPipe.EndOffset;
                        endStation = dbPipe.EndStation;
                    }
                    catch
                    { }
                    double slope = dbPipe.Slope;
                    double length2dCenterToCenter = dbPipe.Length2DCenterToCenter;
                    double length2dToInsideEdge = dbPipe.Length2DToInsideEdge;
                    double length3dCenterToCenter = dbPipe.Length3DCenterToCenter;
                    double length3dToInsideEdge = dbPipe.Length3DToInsideEdge;
                    // A pipe with no structure at this end, or an id that can't be opened as a
                    // Structure, leaves both strings empty via the catch.
                    ObjectId startStructureId = dbPipe.StartStructureId;
                    string startStructureName = "";
                    string startStructureHandle = "";
                    try
                    {
                        Structure structure = (Structure)ts.GetObject(startStructureId, OpenMode.ForRead);
                        startStructureName = structure.Name;
                        // Handle.ToString yields the hex form, the same text these LISP functions
                        // accept as a handle argument.
                        startStructureHandle = structure.Handle.ToString();
                    }
                    catch
                    { }
                    ObjectId endStructureId = dbPipe.EndStructureId;
                    string endStructureName = "";
                    string endStructureHandle = "";
                    try
                    {
                        Structure structure = (Structure)ts.GetObject(endStructureId, OpenMode.ForRead);
                        endStructureName = structure.Name;
                        endStructureHandle = structure.Handle.ToString();
                    }
                    catch
                    { }
                    double wallThickness = dbPipe.WallThickness;
                    // -------- Curve Data ---------
                    double radius = 0.0;
                    // Defaults for the curve fields. A straight pipe overwrites only the center,
                    // radius and startDegree.
                    double startDegree = 0.0;                                   // 9
                    double endDegree = 0.0;
                    Point2d radPnt = new Point2d();
                    Point3d stPnt = new Point3d();
                    Point3d edPnt = new Point3d();
                    // The enum value's name is compared as text. Any value other than "Curved"
                    // takes the straight branch.
                    if ("Curved" == dbPipe.SubEntityType.ToString())
                    {
                        radius = dbPipe.Radius;
                        double startParam = dbPipe.StartParam;
                        double endParam = dbPipe.EndParam;
                        // The point at the mid parameter lies on the arc between the two ends. It
                        // gives smArc3Pnts the third point it needs.
                        double midParam = (startParam + endParam) / 2.0;
                        Point3d midPnt = dbPipe.GetPointAtParam(midParam);
                        // The ends come back in counterclockwise order, so for a pipe drawn
                        // clockwise stPnt is the pipe's EndPoint. The start and end angles below
                        // follow that order.
                        Arc3Pnts Pnts = smArc3Pnts(dbPipe.StartPoint, midPnt, dbPipe.EndPoint);
                        stPnt = Pnts.stPnt;
                        edPnt = Pnts.edPnt;
                        Point3d radpnt1 = Pnts.radPnt;
                        radPnt = new Point2d(radpnt1.X, radpnt1.Y);                 // 12  *** end ***
                        // Both values are radians in [0, 2π) from smAngle, measured from the
                        // center. Example: center (0,0), ccw ends (10,0) and (0,10) give 0 and
                        // π/2.
                        startDegree = smAngle(radpnt1, stPnt);                          // 9
                        endDegree = smAngle(radpnt1, edPnt);
                    }
                    else
                    {
                        radPnt = new Point2d(0.0, 0.0);                             // 12 null center pnt
                        radius = 0.0;                                               // 11 null radius
                        // For a straight pipe, startDegree carries the Bearing value as read from
                        // the pipe, and endDegree stays 0.
                        startDegree = dbPipe.Bearing;                                   // 9  *** Bearing ***
                    }
                    // -----------------------------
                    Point3d stPnt2 = dbPipe.StartPoint;
                    Point3d edPnt2 = dbPipe.EndPoint;
                    // startObEle and endObEle are the end Z values minus half the inner height.
                    // The crown values add half the outer height. Example: Z 100, inner height
                    // 0.5, outer height 0.6 give 99.75 and 100.3.
                    double delta = -(innerHeight / 2.0);
                    double startObEle = stPnt2.Z + delta;
                    double endObEle = edPnt2.Z + delta;
                    delta = outerHeight / 2.0;
                    double startCrownEle = stPnt2.Z + delta;
                    double endCrownEle = edPnt2.Z + delta;
                    // LISP callers read the 32 items by position. Adding, removing or moving an
                    // item shifts every later index.
                    usrRes.Add(new TypedValue((int)LispDataType.ListBegin));                // 0 list of pipe data
                    usrRes.Add(new TypedValue((int)LispDataType.Text, name));               // 1
                    usrRes.Add(new TypedValue((int)LispDataType.Text, desc));               // 2
                    usrRes.Add(new TypedValue((int)LispDataType.Text, networkName));        // 3
                    usrRes.Add(new TypedValue((int)LispDataType.Text, sizeName));           // 4
                    usrRes.Add(new TypedValue((int)LispDataType.Text, material));           // 5
                    usrRes.Add(new TypedValue((int)LispDataType.Double, innerDiameterOrWidth));             // 6
                    usrRes.Add(new TypedValue((int)LispDataType.Double, elevationSumpBelowInvert));         // 7
                    usrRes.Add(new TypedValue((int)LispDataType.Double, elevationSumpInvert));              // 8
                    usrRes.Add(new TypedValue((int)LispDataType.Double, endStation));                       // 9
                    usrRes.Add(new TypedValue((int)LispDataType.Double, endOffset));                        // 10
                    usrRes.Add(new TypedValue((int)LispDataType.Double, wallThickness));                    // 11
                    usrRes.Add(new TypedValue((int)LispDataType.Double, length2dCenterToCenter));           // 12
                    usrRes.Add(new TypedValue((int)LispDataType.Double, length3dCenterToCenter));           // 13
                    usrRes.Add(new TypedValue((int)LispDataType.Double, length2dToInsideEdge));     // 14
                    usrRes.Add(new TypedValue((int)LispDataType.Double, length3dToInsideEdge));     // 15
                    usrRes.Add(new TypedValue((int)LispDataType.Double, slope));                            // 16
                    // These are the pipe's own start and end in plan, not the
                    // counterclockwise-ordered ends used for the two angles further on.
                    usrRes.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(stPnt2.X, stPnt2.Y))); // 17
                    usrRes.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(edPnt2.X, edPnt2.Y))); // 18
                    usrRes.Add(new TypedValue((int)LispDataType.Point2d, radPnt));                          // 19
                    usrRes.Add(new TypedValue((int)LispDataType.Double, startCrownEle));                    // 20
                    usrRes.Add(new TypedValue((int)LispDataType.Double, stPnt2.Z));                         // 21
                    usrRes.Add(new TypedValue((int)LispDataType.Double, startObEle));                       // 22
                    usrRes.Add(new TypedValue((int)LispDataType.Double, endCrownEle));                      // 23
                    usrRes.Add(new TypedValue((int)LispDataType.Double, edPnt2.Z));                         // 24
                    usrRes.Add(new TypedValue((int)LispDataType.Double, endObEle));                         // 25
                    usrRes.Add(new TypedValue((int)LispDataType.Double, radius));                           // 26 11
                    usrRes.Add(new TypedValue((int)LispDataType.Double, startDegree));                      // 27 9
                    usrRes.Add(new TypedValue((int)LispDataType.Double, endDegree));                        // 28 10
                    usrRes.Add(new TypedValue((int)LispDataType.Text, startStructureName));                 // 29
                    usrRes.Add(new TypedValue((int)LispDataType.Text, startStructureHandle));               // 30
                    usrRes.Add(new TypedValue((int)LispDataType.Text, endStructureName));                   // 31
                    usrRes.Add(new TypedValue((int)LispDataType.Text, endStructureHandle));                 // 32
                    usrRes.Add(new TypedValue((int)LispDataType.ListEnd));
                    ts.Commit();  //  No changes so doesn't really need it
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }
            return usrRes;
        }

        /// <summary>
        /// (smPipeStructureUpdate "handle") resizes the structures at both ends of a pipe to its
        /// pipe depths. Each structure's sump control is switched to ByDepth only for the resize,
        /// and its own setting is put back afterward. It returns T only after the commit. An
        /// argument error, or an exception before the commit, returns nil, and the uncommitted
        /// transaction is disposed, so no change is kept.
        /// </summary>
        [LispFunction("smPipeStructureUpdate")]
        public bool smPipeStructureUpdate(ResultBuffer resBuf)
        {                                                                       // (smPipeStructureUpdate str_uniqueid)
            bool usrRes = false;
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return usrRes;
            }
            Array resArray = resBuf.AsArray();
            if (resArray.Length < 1)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return usrRes;
            }
            if (1 < resArray.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return usrRes;
            }
            TypedValue[] res = resBuf.AsArray();
            if (res[0].TypeCode != (int)LispDataType.Text)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + res1 + " ");
                return usrRes;
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core
                          .Application.DocumentManager.MdiActiveDocument;
            Database cdb = doc.Database;
            string ID = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
            try
            {
                using (Transaction ts = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long longEntityID = Convert.ToInt64(ID, 16);
                    Handle entityHandle = new Handle(longEntityID);
                    ObjectId entityObjId = cdb.GetObjectId(false, entityHandle, 0);
                    Pipe dbPipe = (Pipe)ts.GetObject(entityObjId, OpenMode.ForRead);
                    ObjectId objIdStart = dbPipe.StartStructureId;
                    ObjectId objIdEnd = dbPipe.EndStructureId;
                    // A pipe end with no connected structure has a null id and is skipped.
                    if (objIdStart.IsNull != true)
                    {
                        Structure structure = (Structure)ts.GetObject(objIdStart, OpenMode.ForWrite);
                        // The current mode is saved so the structure keeps its own sump control
                        // once the resize is done.
                        StructureControlSumpType structureType = structure.ControlSumpBy;
                        structure.ControlSumpBy = StructureControlSumpType.ByDepth;
                        structure.ResizeByPipeDepths();
                        structure.ControlSumpBy = structureType;
                    }
                    if (objIdEnd.IsNull != true)
                    {
                        Structure structure = (Structure)ts.GetObject(objIdEnd, OpenMode.ForWrite);
                        StructureControlSumpType structureType = structure.ControlSumpBy;
                        structure.ControlSumpBy = StructureControlSumpType.ByDepth;
                        structure.ResizeByPipeDepths();
                        structure.ControlSumpBy = structureType;
                    }
                    usrRes = true;
                    ts.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }
            return usrRes;
        }
        /// <summary>
        /// (smGetPipeElevAt "handle" x y) finds the point on the pipe nearest to plan point (x, y).
        /// It returns a list of five elevations there: crwElev, invertElev, centerElev, bottomElev,
        /// topElev. x and y must arrive as reals, so a LISP integer fails the Double type check. On
        /// an exception the buffer comes back empty.
        /// </summary>
        [LispFunction("smGetPipeElevAt")]
        public ResultBuffer smGetPipeElevAt(ResultBuffer resBuf)
        {                                                                       // (str id, 2 numbers x y)
            ResultBuffer usrRes = new ResultBuffer();
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            Array resArray = resBuf.AsArray();
            if (resArray.Length < 3)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            if (3 < resArray.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            TypedValue[] res = resBuf.AsArray();
            if (res[0].TypeCode != (int)LispDataType.Text)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + res1 + " ");
                return null;
            }
            if (res[1].TypeCode != (int)LispDataType.Double)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp: \n" + res1 + "\" ");
                return null;
            }
            if (res[2].TypeCode != (int)LispDataType.Double)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp: \n" + res1 + "\" ");
                return null;
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core
                          .Application.DocumentManager.MdiActiveDocument;
            Database cdb = doc.Database;
            // ------------ Arguements ---------
            string ID = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
            double X = (double)((TypedValue)resArray.GetValue(1)).Value;
            double Y = (double)((TypedValue)resArray.GetValue(2)).Value;
            // The input is put at Z = 0. Both closest-point searches below work in plan, and
            // elevation comes from the pipe itself.
            Point3d inPnt = new Point3d(X, Y, 0.0);
            double crwElev = 0.0;                                   // 0 element
            double invertElev = 0.0;                                   // 1 element
            double centerElev = 0.0;                                   // 2 element
            double bottomElev = 0.0;                                   // 3 element
            double topElev = 0.0;                                      // 4 element
            // ----------------------------------
            try
            {
                using (Transaction ts = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long longEntityID = Convert.ToInt64(ID, 16);
                    Handle entityHandle = new Handle(longEntityID);
                    ObjectId entityObjId = cdb.GetObjectId(false, entityHandle, 0);
                    Pipe pipe = (Pipe)ts.GetObject(entityObjId, OpenMode.ForRead);
                    double defPipeInnerHeight = pipe.InnerHeight;              // height or depth
                    double defPipeOuterHeight = pipe.OuterHeight;
                    double length = pipe.Length3DCenterToCenter;
                    Point3d stPnt = pipe.StartPoint;
                    Point3d edPnt = pipe.EndPoint;
                    Point3d closestPnt = new Point3d();
                    Vector3d vec = new Vector3d(0.0, 0.0, 1.0);
                    // An exactly zero radius is taken as a straight pipe. Any other value is
                    // handled as an arc.
                    if (0.0 == pipe.Radius)
                    {
                        // The temporary Line isn't added to the database and is disposed here.
                        // Projecting along +Z finds the point closest in plan, and because the
                        // line is 3D its Z is interpolated between the pipe end elevations.
                        Line line = new Line(stPnt, edPnt);
                        closestPnt = line.GetClosestPointTo(inPnt, vec, false);
                        line.Dispose();
                    }
                    else
                    {
                        double startParam = pipe.StartParam;
                        double endParam = pipe.EndParam;
                        double midParam = (startParam + endParam) / 2.0;
                        Point3d midPnt = pipe.GetPointAtParam(midParam);
                        double slope = pipe.Slope;
                        double stPntElev = stPnt.Z;
                        double edPntElev = edPnt.Z;
                        // Forces the slope sign to follow the rise from start to end. Example:
                        // start 100, end 101, slope -0.01 becomes +0.01. Equal end elevations
                        // leave the slope unchanged.
                        if (stPntElev < edPntElev)
                        {
                            if (slope < 0f) slope = -slope;
                        }
                        else if (edPntElev < stPntElev)
                        {
                            if (0.0 < slope) slope = -slope;
                        }
                        // The arc is rebuilt in the Z = 0 plane from the center and
                        // counterclockwise ends, so elevation has to be computed separately from
                        // the slope.
                        Arc3Pnts Pnts = smArc3Pnts(stPnt, midPnt, edPnt);
                        Point3d stpnt1 = Pnts.stPnt;
                        Point3d edpnt1 = Pnts.edPnt;
                        Point3d radpnt1 = Pnts.radPnt;
                        double arcRadius = pipe.Radius;
                        double startAngle = smAngle(radpnt1, stpnt1);
                        double endAngle = smAngle(radpnt1, edpnt1);
                        Arc arc = new Arc(radpnt1, arcRadius, startAngle, endAngle);
                        closestPnt = arc.GetClosestPointTo(inPnt, vec, false);    // this falls below true circle if not careful
                        closestPnt = arc.GetClosestPointTo(inPnt, false);         // can't specify vector for arc
                        // Arc length from the arc's counterclockwise start to the closest point.
                        // It is measured from the pipe's start only when the ends were not
                        // swapped.
                        double distAtPoint = arc.GetDistAtPoint(closestPnt);
                        arc.Dispose();
                        double length2d = pipe.Length2DCenterToCenter;
                        // Arc length from the closest point back to the arc's counterclockwise
                        // end. Used when the arc's start is the pipe's EndPoint.
                        double lenToClosestPnt = length2d - distAtPoint;
                        // Exact XY equality shows whether smArc3Pnts kept the pipe's start as the
                        // arc start. Example: 2D length 50, distAtPoint 20, swapped ends, start Z
                        // 100, slope 0.02 → 30 along the pipe → elevation 100.6.
                        if ((stPnt.X == stpnt1.X) && (stPnt.Y == stpnt1.Y))
                        {
                            double elev = stPntElev + slope * distAtPoint;
                            closestPnt = new Point3d(closestPnt.X, closestPnt.Y, elev);
                        }
                        else
                        {
                            double elev = stPntElev + slope * lenToClosestPnt;
                            closestPnt = new Point3d(closestPnt.X, closestPnt.Y, elev);
                        }
                    }
                    // The pipe's height is measured across its axis. Dividing half of it by the
                    // cosine of the pipe's vertical angle gives the vertical half-thickness.
                    // Example: rise 3 over 3D length 5 gives cos 0.8, and inner height 1 gives
                    // delta -0.5 / 0.8 = -0.625.
                    double delta = -(defPipeInnerHeight / 2.0);
                    double angle = Math.Asin((edPnt.Z - stPnt.Z) / length);
                    delta /= Math.Cos(angle);
                    // Because delta is negative, invertElev is center plus the vertical half inner
                    // height and bottomElev is center minus it. Example: center 100 → invertElev
                    // 100.625, bottomElev 99.375.
                    invertElev = closestPnt.Z - delta;
                    bottomElev = closestPnt.Z + delta;
                    centerElev = closestPnt.Z;
                    delta = defPipeOuterHeight / 2.0;                           // height or depth
                    delta /= Math.Cos(angle);
                    // crwElev and topElev are the center plus and minus the vertical half outer
                    // height.
                    crwElev = closestPnt.Z + delta;
                    topElev = closestPnt.Z - delta;
                    usrRes.Add(new TypedValue((int)LispDataType.ListBegin));
                    usrRes.Add(new TypedValue((int)LispDataType.Double, crwElev));      // 0  crown/invert
                    usrRes.Add(new TypedValue((int)LispDataType.Double, invertElev));   // 1
                    usrRes.Add(new TypedValue((int)LispDataType.Double, centerElev));   // 2
                    usrRes.Add(new TypedValue((int)LispDataType.Double, bottomElev));   // 3  top/bottom
                    usrRes.Add(new TypedValue((int)LispDataType.Double, topElev));      // 4
                    usrRes.Add(new TypedValue((int)LispDataType.ListEnd));
                    ts.Commit();                        //  No changes so doesn't really need it
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }
            return usrRes;
        }
        /// <summary>
        /// (smGetPipeNear "handle" pt) returns "start" or "end" for whichever pipe end is nearer
        /// the point in plan, with ties going to "start". For a ProfileViewPart, both ends of the
        /// underlying pipe are mapped into each profile view that contains the point, and the
        /// comparison is made there. It returns nil on errors, for other object types, or when no
        /// view contains the point.
        /// </summary>
        [LispFunction("smGetPipeNear")]                                         // returns start or end
        public string smGetPipeEnd(ResultBuffer resBuf)
        {                                                                       // returns start or end if x,y near a pipe
            string res = null;
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            Array resArray = resBuf.AsArray();
            if (resArray.Length < 2)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            if (2 < resArray.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            TypedValue[] typedVal = resBuf.AsArray();
            if (typedVal[0].TypeCode != (int)LispDataType.Text)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + res1 + " ");
                return null;
            }
            // The point may arrive as either a 3D or a 2D point type code. Any other type is
            // rejected.
            if (typedVal[1].TypeCode != (int)LispDataType.Point3d)
            {
                if (typedVal[1].TypeCode != (int)LispDataType.Point2d)
                {
                    string res1 = Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                    EditorUtils.Write("\n; error: bad argument type: listp \"" + res1 + "\" ");
                    return null;
                }
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core
                          .Application.DocumentManager.MdiActiveDocument;
            Database cdb = doc.Database;
            string ID = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
            Point3d inPnt = new Point3d();
            if (typedVal[1].TypeCode == (int)LispDataType.Point3d)
            {
                inPnt = (Point3d)typedVal[1].Value;
            }
            else if (typedVal[1].TypeCode == (int)LispDataType.Point2d)
            {
                Point2d inPnt2 = (Point2d)typedVal[1].Value;
                inPnt = new Point3d(inPnt2.X, inPnt2.Y, 0.0);
            }
            try
            {
                using (Transaction ts = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long longEntityID = Convert.ToInt64(ID, 16);
                    Handle entityHandle = new Handle(longEntityID);
                    ObjectId entityObjId = cdb.GetObjectId(false, entityHandle, 0);
                    DBObject dbObj = ts.GetObject(entityObjId, OpenMode.ForRead);
                    Point3d stPnt = new Point3d();
                    Point3d edPnt = new Point3d();
                    double stLenToPnt = 0.0;
                    double edLenToPnt = 0.0;
                    // Z is dropped so distances to the pipe ends are plan distances.
                    inPnt = new Point3d(inPnt.X, inPnt.Y, 0.0);
                    Pipe dbPipe = dbObj as Pipe;
                    if (dbPipe != null)
                    {
                        stPnt = dbPipe.StartPoint;
                        edPnt = dbPipe.EndPoint;
                        stPnt = new Point3d(stPnt.X, stPnt.Y, 0.0);
                        edPnt = new Point3d(edPnt.X, edPnt.Y, 0.0);
                        stLenToPnt = inPnt.DistanceTo(stPnt);
                        edLenToPnt = inPnt.DistanceTo(edPnt);
                        if (stLenToPnt <= edLenToPnt)
                        {
                            res = "start";
                        }
                        else
                        {
                            res = "end";
                        }
                    }
                    // A ProfileViewPart is the profile view representation of a network part.
                    // ModelPartId leads to the part in plan.
                    ProfileViewPart dbProfileViewPart = dbObj as ProfileViewPart;
                    if (dbProfileViewPart != null)
                    {
                        Part dbPart = ts.GetObject(dbProfileViewPart.ModelPartId, OpenMode.ForRead) as Part;
                        ObjectIdCollection allProViews = dbPart.GetProfileViewsDisplayingMe();
                        foreach (ObjectId ID1 in allProViews)
                        {
                            Extents3d ext3D = dbProfileViewPart.GeometricExtents;
                            double x = ((ext3D.MaxPoint.X - ext3D.MinPoint.X) / 2.0) + ext3D.MinPoint.X;
                            double y = ((ext3D.MaxPoint.Y - ext3D.MinPoint.Y) / 2.0) + ext3D.MinPoint.Y;
                            ProfileView dbProView = ts.GetObject(ID1, OpenMode.ForRead) as ProfileView;
                            double station = 0.0;
                            double elev = 0.0;
                            // Converts the picked drawing XY into the station and elevation of
                            // this profile view. The range checks that follow keep only views
                            // whose grid actually contains the point.
                            dbProView.FindStationAndElevationAtXY(inPnt.X, inPnt.Y, ref station, ref elev);
                            double maxStation = dbProView.StationEnd;
                            double minStation = dbProView.StationStart;
                            double maxElev = dbProView.ElevationMax;
                            double minElev = dbProView.ElevationMin;
                            double offset = 0.0;
                            if ((minElev <= elev) && (elev <= maxElev))
                            {
                                if ((minStation <= station) && (station <= maxStation))
                                {
                                    double stX = 0.0;
                                    double stY = 0.0;
                                    // Only pipes are handled. A structure shown in profile leaves
                                    // the result as set by an earlier view, or null.
                                    dbPipe = dbPart as Pipe;
                                    if (dbPipe != null)
                                    {
                                        ObjectId alignId = dbProView.AlignmentId;
                                        Alignment alin = (Alignment)ts.GetObject(alignId, OpenMode.ForRead);
                                        stPnt = dbPipe.StartPoint;
                                        elev = stPnt.Z;
                                        // Each pipe end goes plan XY → station on the view's
                                        // alignment → drawing XY in the view at the end's own
                                        // elevation, so it can be compared with the picked point
                                        // in view space. The offset is not used.
                                        alin.StationOffset(stPnt.X, stPnt.Y, ref station, ref offset);
                                        dbProView.FindXYAtStationAndElevation(station, elev, ref stX, ref stY);
                                        stPnt = new Point3d(stX, stY, 0.0);
                                        edPnt = dbPipe.EndPoint;
                                        elev = edPnt.Z;
                                        alin.StationOffset(edPnt.X, edPnt.Y, ref station, ref offset);
                                        dbProView.FindXYAtStationAndElevation(station, elev, ref stX, ref stY);
                                        edPnt = new Point3d(stX, stY, 0.0);
                                        stLenToPnt = inPnt.DistanceTo(stPnt);
                                        edLenToPnt = inPnt.DistanceTo(edPnt);
                                        // When several views contain the point, each match
                                        // overwrites res, so the last matching view decides.
                                        if (stLenToPnt <= edLenToPnt)
                                        {
                                            res = "start";
                                        }
                                        else
                                        {
                                            res = "end";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    dbObj.Dispose();
                    ts.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }
            return res;
        }
        /// <summary>
        /// (smGetPartProfielViewName "handle" pt) returns the name of a profile view that shows the
        /// part behind a ProfileViewPart and whose station and elevation range contains the point.
        /// When several views match, the last one in the collection wins. It returns nil if none
        /// match, if the object is of another type, or on errors.
        /// </summary>
        [LispFunction("smGetPartProfielViewName")]                              // returns profile view name
        public string smGetProfileViewName(ResultBuffer resBuf)
        {                                                                       // returns profile view name at x,y of a part
            string res = null;
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            Array resArray = resBuf.AsArray();
            if (resArray.Length < 2)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            if (2 < resArray.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            TypedValue[] typedVal = resBuf.AsArray();
            if (typedVal[0].TypeCode != (int)LispDataType.Text)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + res1 + " ");
                return null;
            }
            if (typedVal[1].TypeCode != (int)LispDataType.Point3d)
            {
                if (typedVal[1].TypeCode != (int)LispDataType.Point2d)
                {
                    string res1 = Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                    EditorUtils.Write("\n; error: bad argument type: listp \"" + res1 + "\" ");
                    return null;
                }
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core
                          .Application.DocumentManager.MdiActiveDocument;
            Database cdb = doc.Database;
            string ID = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
            Point3d inPnt = new Point3d();
            if (typedVal[1].TypeCode == (int)LispDataType.Point3d)
            {
                inPnt = (Point3d)typedVal[1].Value;
            }
            else if (typedVal[1].TypeCode == (int)LispDataType.Point2d)
            {
                Point2d inPnt2 = (Point2d)typedVal[1].Value;
                inPnt = new Point3d(inPnt2.X, inPnt2.Y, 0.0);
            }
            try
            {
                using (Transaction ts = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long longEntityID = Convert.ToInt64(ID, 16);
                    Handle entityHandle = new Handle(longEntityID);
                    ObjectId entityObjId = cdb.GetObjectId(false, entityHandle, 0);
                    DBObject dbObj = ts.GetObject(entityObjId, OpenMode.ForRead);
                    ProfileViewPart dbProfileViewPart = dbObj as ProfileViewPart;
                    if (dbProfileViewPart != null)
                    {
                        Part dbPart = ts.GetObject(dbProfileViewPart.ModelPartId, OpenMode.ForRead) as Part;
                        ObjectIdCollection allProViews = dbPart.GetProfileViewsDisplayingMe();
                        foreach (ObjectId ID1 in allProViews)
                        {
                            ProfileView dbProView = ts.GetObject(ID1, OpenMode.ForRead) as ProfileView;
                            double station = 0.0;
                            double elev = 0.0;
                            dbProView.FindStationAndElevationAtXY(inPnt.X, inPnt.Y, ref station, ref elev);
                            double maxStation = dbProView.StationEnd;
                            double minStation = dbProView.StationStart;
                            double maxElev = dbProView.ElevationMax;
                            double minElev = dbProView.ElevationMin;
                            if ((minElev <= elev) && (elev <= maxElev))
                            {
                                if ((minStation <= station) && (station <= maxStation))
                                {
                                    res = dbProView.Name;
                                }
                            }
                        }
                    }
                    dbObj.Dispose();
                    ts.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }
            return res;
        }
        /// <summary>
        /// (smSetPipeElev "handle" startZ endZ) moves the pipe's start and end to the given
        /// elevations and keeps their plan positions. Both elevations must be reals. It returns T
        /// only once the commit is reached. Any exception leaves the transaction uncommitted and
        /// returns nil.
        /// </summary>
        [LispFunction("smSetPipeElev")]
        public bool smSetPipeElev(ResultBuffer resBuf)
        {                                                                       // end elevation (str hadle 3 nums) 
            bool usrRes = false;
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }
            Array resArray = resBuf.AsArray();
            if (resArray.Length < 3)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }
            if (3 < resArray.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return false;
            }
            TypedValue[] res = resBuf.AsArray();
            if (res[0].TypeCode != (int)LispDataType.Text)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + res1 + " ");
                return false;
            }
            if (res[1].TypeCode != (int)LispDataType.Double)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp \"" + res1 + "\" ");
                return false;
            }
            if (res[2].TypeCode != (int)LispDataType.Double)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(2)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp \"" + res1 + "\" ");
                return false;
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core
                          .Application.DocumentManager.MdiActiveDocument;
            Database cdb = doc.Database;
            // ------------ Arguements ---------
            string ID = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
            double stPntElev = (double)((TypedValue)resArray.GetValue(1)).Value;
            double edPntElev = (double)((TypedValue)resArray.GetValue(2)).Value;
            try
            {
                using (Transaction ts = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long longEntityID = Convert.ToInt64(ID, 16);
                    Handle entityHandle = new Handle(longEntityID);
                    ObjectId entityObjId = cdb.GetObjectId(false, entityHandle, 0);
                    // The pipe is opened for write because both end points are reassigned below. A
                    // non-Pipe object throws at the cast.
                    Pipe dbPipe = (Pipe)ts.GetObject(entityObjId, OpenMode.ForWrite);
                    Point3d stPnt = dbPipe.StartPoint;
                    Point3d edPnt = dbPipe.EndPoint;
                    stPnt = new Point3d(stPnt.X, stPnt.Y, stPntElev);
                    edPnt = new Point3d(edPnt.X, edPnt.Y, edPntElev);
                    dbPipe.StartPoint = stPnt;
                    dbPipe.EndPoint = edPnt;
                    usrRes = true;
                    ts.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }
            return usrRes;
        }
        /// <summary>
        /// (smGetStructureData "handle") returns a list with 13 structure values, then a nested
        /// list with one sublist per connected pipe, then height, rotation and bounding shape name.
        /// Exceptions whose message starts with "Object reference" are not printed, and in every
        /// failure case an empty buffer is returned.
        /// </summary>
        [LispFunction("smGetStructureData")]
        public ResultBuffer smGetStructureData(ResultBuffer resBuf)
        {                                                                       // (str_uniqueid)
            ResultBuffer usrRes = new ResultBuffer();
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            Array resArray = resBuf.AsArray();
            if (resArray.Length < 1)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            if (1 < resArray.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            TypedValue[] res = resBuf.AsArray();
            if (res[0].TypeCode != (int)LispDataType.Text)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + res1 + " ");
                return null;
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core
                          .Application.DocumentManager.MdiActiveDocument;
            Database cdb = doc.Database;
            // ------------ Arguements ---------
            try
            {
                string ID = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                using (Transaction ts = cdb.TransactionManager.StartTransaction())
                {
                    // get structure primary ID data
                    long longEntityID = Convert.ToInt64(ID, 16);
                    Handle entityHandle = new Handle(longEntityID);
                    ObjectId entityObjId = cdb.GetObjectId(false, entityHandle, 0);
                    Structure structure = (Structure)ts.GetObject(entityObjId, OpenMode.ForRead);
                    string name = structure.Name;
                    string desc = structure.Description;
                    string networkName = structure.NetworkName;
                    string sizeName = "";
                    // Set when PartSizeName throws. It later lowers the reported sump elevation by
                    // the structure height.
                    bool sumpFlag = false;
                                                                            // structure.InnerHeight returns 0.0, in inspector "InnerHeight" = 3.33
                    try
                    {
                        sizeName = structure.PartSizeName;
                    }
                    catch
                    {
                        sizeName = "";
                        sumpFlag = true;
                    }                    
                    string material = structure.Material;
                    double diameter = structure.InnerDiameterOrWidth;
                    // A zero inner diameter falls back to DiameterOrWidth. If that property throws
                    // too, the diameter is sent as 0.
                    if (0.0 == diameter)
                    {
                        try
                        {
                            diameter = structure.DiameterOrWidth;
                        }
                        catch
                        {
                            diameter = 0.0;
                        }
                    }
                    // height starts as the diameter and is replaced by InnerLength only when that
                    // property can be read.
                    double height = diameter;
                    try
                    {
                        height = structure.InnerLength;
                    }
                    catch
                    {
                        height = diameter;                         // unknown why some structures inner length errors out catch prevents exception
                    }
                    double orientation = structure.Rotation;                                       // structure isn't rotating 
                    BoundingShapeType boundingShape = structure.BoundingShape;
                    string boundingShapeStr = boundingShape.ToString();
                    // station and offset keep -99999.0 when their getters throw, matching the
                    // marker used in smGetPipeData.
                    double station = -99999.0;
                    try
                    {
                        station = structure.Station;
                    }
                    catch
                    {
                        station = -99999.0;
                    }
                    double offset = -99999.0;
                    try
                    {
                        offset = structure.Offset;
                    }
                    catch
                    {
                        offset = -99999.0;
                    }

                    double rimElev = structure.RimElevation;
                    double sumpElev = structure.SumpElevation;
                    // Example: SumpElevation 95 and height 4 give 91 when the size name could not
                    // be read.
                    if (sumpFlag == true)
                    { 
                        sumpElev -= height;                        // structure.InnerHeight returns 0.0, structure has rotation?
                    }
                    double floorThickness = 0.0;
                    try
                    {
                        floorThickness = structure.FloorThickness;
                    }
                    catch
                    {
                        floorThickness = 0.0;                       // not used in depth calc from sump
                    }
                    double wallThickness = 0.0;
                    try
                    {
                        wallThickness = structure.WallThickness;
                    }
                    catch
                    {
                        wallThickness = 0.0;
                    }
                    Point2d structlocation = new Point2d(structure.Location.X, structure.Location.Y);
                    int numberOfPipes = structure.ConnectedPipesCount;
                    List<string> pipeNames = new List<string>();
                    List<string> pipeIDs = new List<string>();
                    List<double> pipeBottomElevations = new List<double>();
                    List<double> pipeWallThicknesses = new List<double>();
                    List<Point2d> pipeLocations = new List<Point2d>();
                    // The same index is used for get_ConnectedPipe and get_PipeInvertDepth, so
                    // each pipe's data lines up with its own invert depth. The five lists stay
                    // parallel for the output loop.
                    for (int idx = 0; idx < numberOfPipes; ++idx)
                    {
                        ObjectId pipeId = structure.get_ConnectedPipe(idx);
                        Pipe pipe = (Pipe)ts.GetObject(pipeId, OpenMode.ForRead);

                        Handle tempHandle = pipe.Handle;                                // get the pipe's handle
                        string tempHandleStr = tempHandle.ToString();                   // convert to string
                        string tempName = pipe.Name;                                    // get the pipe's name

                        Point3d stPnt = pipe.StartPoint;
                        Point3d edPnt = pipe.EndPoint;
                        double wallThick = pipe.WallThickness;
                        
                        Point2d stPnt2 = new Point2d(stPnt.X, stPnt.Y);                 // each pipe is always level with no slope
                        Point2d edPnt2 = new Point2d(edPnt.X, edPnt.Y);                 // so its always going to be level with
                                                                                        // the structure
                        double pipeDepth = structure.get_PipeInvertDepth(idx);
                        // Connection elevation is the rim minus the pipe's invert depth at this
                        // structure. Example: rim 100, depth 6.5 give 93.5.
                        double connElev = rimElev - pipeDepth;
                        
                        pipeIDs.Add(tempHandleStr);
                        pipeNames.Add(tempName);
                        pipeBottomElevations.Add(connElev);
                        pipeWallThicknesses.Add(wallThick);
                        // The pipe end nearer the structure in plan is reported as the connection
                        // point. On a tie the end point is used.
                        if (structlocation.GetDistanceTo(stPnt2) < structlocation.GetDistanceTo(edPnt2))
                        {
                            pipeLocations.Add(stPnt2);
                        }
                        else
                        {
                            pipeLocations.Add(edPnt2);
                        }
                    }
                    // structure primary data
                    usrRes.Add(new TypedValue((int)LispDataType.ListBegin));
                    // The first 13 items are read by position, ending with the structure location
                    // in plan.
                    usrRes.Add(new TypedValue((int)LispDataType.Text, name));
                    usrRes.Add(new TypedValue((int)LispDataType.Text, desc));
                    usrRes.Add(new TypedValue((int)LispDataType.Text, networkName));
                    usrRes.Add(new TypedValue((int)LispDataType.Text, sizeName));
                    usrRes.Add(new TypedValue((int)LispDataType.Text, material));
                    usrRes.Add(new TypedValue((int)LispDataType.Double, diameter));
                    usrRes.Add(new TypedValue((int)LispDataType.Double, station));
                    usrRes.Add(new TypedValue((int)LispDataType.Double, offset));
                    usrRes.Add(new TypedValue((int)LispDataType.Double, rimElev));
                    usrRes.Add(new TypedValue((int)LispDataType.Double, sumpElev));
                    usrRes.Add(new TypedValue((int)LispDataType.Double, floorThickness));
                    usrRes.Add(new TypedValue((int)LispDataType.Double, wallThickness));
                    usrRes.Add(new TypedValue((int)LispDataType.Point2d, structlocation));
                    
                    // Opens the nested list. A structure with no connected pipes yields an empty
                    // list here, so later positions do not move.
                    usrRes.Add(new TypedValue((int)LispDataType.ListBegin));

                    for (int idx = 0; idx < numberOfPipes; ++idx)
                    {
                        // Each pipe sublist holds name, handle, connection elevation, wall
                        // thickness and plan connection point, in that order.
                        usrRes.Add(new TypedValue((int)LispDataType.ListBegin));
                        usrRes.Add(new TypedValue((int)LispDataType.Text, pipeNames[idx]));
                        usrRes.Add(new TypedValue((int)LispDataType.Text, pipeIDs[idx]));
                        usrRes.Add(new TypedValue((int)LispDataType.Double, pipeBottomElevations[idx]));
                        usrRes.Add(new TypedValue((int)LispDataType.Double, pipeWallThicknesses[idx]));
                        usrRes.Add(new TypedValue((int)LispDataType.Point2d, pipeLocations[idx]));
                        usrRes.Add(new TypedValue((int)LispDataType.ListEnd));
                     }
                    usrRes.Add(new TypedValue((int)LispDataType.ListEnd));
                    
                    // These three follow the nested pipe list: height (InnerLength or the
                    // diameter), Rotation as read, and the BoundingShape enum name as text.
                    usrRes.Add(new TypedValue((int)LispDataType.Double, height));
                    usrRes.Add(new TypedValue((int)LispDataType.Double, orientation));
                    usrRes.Add(new TypedValue((int)LispDataType.Text, boundingShapeStr));
                    usrRes.Add(new TypedValue((int)LispDataType.ListEnd));
                    ts.Commit();  //  No changes so doesn't really need it
                }
            }
            catch (System.Exception ex)
            {
                string mesg1 = ex.Message.ToString();
                // Messages shorter than 16 characters are compared whole, which avoids Substring
                // throwing on them. A null-reference message begins with exactly these 16
                // characters.
                string mesg2 = mesg1.Length < 16 ? mesg1 : mesg1.Substring(0, 16);
                if (mesg2 != "Object reference")
                {
                    EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
                }
            }
            return usrRes;
        }
        /// <summary>
        /// (smGetNetworkName "handle") returns the network name of a structure, a pipe, or the part
        /// behind a ProfileViewPart. Any other object type, or an exception, yields an empty string
        /// rather than nil. Argument errors return nil.
        /// </summary>
        [LispFunction("smGetNetworkName")]
        public string smGetNetworkName(ResultBuffer resBuf)
        {      
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            Array resArray = resBuf.AsArray();
            if (resArray.Length < 1)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            if (1 < resArray.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            TypedValue[] res = resBuf.AsArray();
            if (res[0].TypeCode != (int)LispDataType.Text)
            {
                string res1 = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + res1 + " ");
                return null;
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core
                          .Application.DocumentManager.MdiActiveDocument;
            Database cdb = doc.Database;
            string ID = Convert.ToString(((TypedValue)resArray.GetValue(0)).Value);
            string usrRes = "";
            try
            {
                using (Transaction ts = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long longEntityID = Convert.ToInt64(ID, 16);
                    Handle entityHandle = new Handle(longEntityID);
                    ObjectId entityObjId = cdb.GetObjectId(false, entityHandle, 0);
                    DBObject obj1 = ts.GetObject(entityObjId, OpenMode.ForRead);
                    Structure structure = obj1 as Structure;
                    if (structure != null)
                    {
                        usrRes = structure.NetworkName;
                    }
                    Pipe pipe = obj1 as Pipe;
                    if (pipe != null)
                    {
                        usrRes = pipe.NetworkName;
                    }
                    ProfileViewPart profileViewPart = obj1 as ProfileViewPart;
                    if (profileViewPart != null)
                    {
                        Part part = ts.GetObject(profileViewPart.ModelPartId, OpenMode.ForRead) as Part;
                        if (part != null)
                        {
                            usrRes = part.NetworkName;
                        }
                    }
                    ts.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }
            return usrRes;
        }
        /// <summary>
        /// Reorders the drawing's point group draw order. The named groups go first, in argument
        /// order, followed by every other group in its existing order. The first and last entries
        /// are skipped, which for a single list argument are the ListBegin and ListEnd markers. So
        /// a list of two names gives four entries, and indexes 1 and 2 are read. At least three
        /// entries, that is one name, are required. Only the names are type-checked.
        /// </summary>
        [LispFunction("smSetPointGroups")]
        public bool smSetPointGroups(ResultBuffer resBuf)
        {                                                                       // (list (titles) desc net point group)
            List<string> ptGroups = new List<string>();
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }
            Array resArray = resBuf.AsArray();
            int numArgs = resArray.Length;
            if (numArgs < 3)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }
            TypedValue[] res = resBuf.AsArray();
            int num = numArgs - 1;
            for (int idx = 1; idx < num; ++idx)
            {
                if (res[idx].TypeCode != (int)LispDataType.Text)
                {
                    string res1 = Convert.ToString(((TypedValue)resArray.GetValue(idx)).Value);
                    EditorUtils.Write("\n; error: bad argument type: stringp " + res1 + " ");
                    return false;
                }
                ptGroups.Add(Convert.ToString(((TypedValue)resArray.GetValue(idx)).Value));
            }
            
            // ------------ Arguements ---------
            try
            {
                using (Transaction ts = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    CivilDocument civdoc = CivilApplication.ActiveDocument;     // get the ptgroups in the drawing
                    PointGroupCollection pointGroups = civdoc.PointGroups;
                    ObjectIdCollection ptDrawOrder = pointGroups.DrawOrder;
                    ObjectIdCollection newCollPG = new ObjectIdCollection();

                    // A name with no matching group is reported and skipped. The remaining names
                    // are still placed.
                    foreach (string name in ptGroups)
                    {
                        if (pointGroups.Contains(name))
                        {
                            // Finds the id of the named group by scanning the current draw order
                            // and comparing names.
                            foreach (ObjectId ID in ptDrawOrder)
                            {
                                PointGroup ptGroup = (PointGroup)ts.GetObject(ID, OpenMode.ForRead);
                                if (name == ptGroup.Name)
                                {
                                    newCollPG.Add(ID);
                                }
                            }   
                        }
                        else
                        {
                            EditorUtils.Write("\nPoint Group <" + name + "> not found. ");
                        }
                    }
                    // Groups not already placed are appended in their existing relative order, so
                    // no group drops out of the draw order.
                    foreach (ObjectId ID in ptDrawOrder)
                    {
                        if (!newCollPG.Contains(ID))
                        {
                            newCollPG.Add(ID);
                        }
                        PointGroup ptGroup = (PointGroup)ts.GetObject(ID, OpenMode.ForRead);
                    }
                    // The draw order is replaced by the rebuilt collection. It only takes effect
                    // if the commit below is reached.
                    pointGroups.DrawOrder = newCollPG;
                    ts.Commit();
                }
                // T is returned after the commit. An exception prints its message and returns nil,
                // and the transaction is disposed without committing.
                return true;
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
                return false;
            }
        }
        /// <summary>
        /// (smGetPointGroups) takes no arguments and returns the point group names as a LISP list
        /// in current draw order. Passing any argument prints an error and returns nil.
        /// </summary>
        [LispFunction("smGetPointGroups")]
        public ResultBuffer smGetPointGroups(ResultBuffer resBuf)
        {                                                                       // (list (titles) desc net point group)
            ResultBuffer usrRes = new ResultBuffer();
            int count = 0;
            if (resBuf != null)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            try
            {
                using (Transaction ts = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    CivilDocument civdoc = CivilApplication.ActiveDocument;     // get the ptgroups in the drawing
                    PointGroupCollection pointGroups = civdoc.PointGroups;
                    ObjectIdCollection ptDrawOrder = pointGroups.DrawOrder;
                    List<string> temp = new List<string>();
                    foreach (ObjectId ID in ptDrawOrder)
                    {
                        PointGroup ptGroup = (PointGroup)ts.GetObject(ID, OpenMode.ForRead);
                        string newName = ptGroup.Name;
                        temp.Add(newName);
                    }
                    usrRes.Add(new TypedValue((int)LispDataType.ListBegin));
                    foreach (string name in temp)
                    {
                        usrRes.Add(new TypedValue((int)LispDataType.Text, name));
                    }
                    usrRes.Add(new TypedValue((int)LispDataType.ListEnd));
                    count = temp.Count;
                    ts.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }
            // count stays 0 when the drawing has no point groups or an exception occurs, and both
            // cases return nil rather than an empty list.
            if (count == 0)
            {
                return null;
            }
            else
            {
                return usrRes;
            }
        }
    }
}
