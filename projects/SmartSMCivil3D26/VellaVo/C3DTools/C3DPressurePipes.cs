using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using VellaVo.ACADTools;

using civDR = Autodesk.Civil.DatabaseServices;
using civAE = Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.DatabaseServices;

namespace VellaVo.C3DTools
{
    class C3DPressurePipes
    {
        /// <summary>
        /// Holds the start, centre and end of an arc in plan, ordered counterclockwise by
        /// SmArc3Pnts. All three points default to the origin.
        /// </summary>
        public class Arc3Pnts
        {
            public Point3d stPnt;
            public Point3d radPnt;
            public Point3d edPnt;
            public Arc3Pnts() { stPnt = new Point3d(); radPnt = new Point3d(); edPnt = new Point3d(); }
        }
        //To find 3 Point arc 
        public static Arc3Pnts SmArc3Pnts(Point3d stPnt, Point3d midPnt, Point3d edPnt)
        {
            // remove z
            Arc3Pnts rpnts = new C3DPressurePipes.Arc3Pnts();
            // Z is dropped so the centre is found in plan, and every returned point has Z 0.
            stPnt = new Point3d(stPnt.X, stPnt.Y, 0);
            midPnt = new Point3d(midPnt.X, midPnt.Y, 0);
            edPnt = new Point3d(edPnt.X, edPnt.Y, 0);
            //find the angle of the line between start and mid point
            double angsp = SmAngle(stPnt, midPnt);
          
            //find the angle of the line between mid and end point
            double angpe = SmAngle(midPnt, edPnt);
           
            //Find mid point between start and mid point
            double angRad;
            // Polar from the start by half the chord lands on the chord midpoint. The point 100
            // units off at +90 degrees then fixes the perpendicular bisector, and the centre lies
            // on it.
            Point3d spmM = VellaVo.ACADTools.SMPoints.Polar(stPnt, angsp, stPnt.DistanceTo(midPnt)/2);
           
            // From that mid point do polar to have radial line
            Point3d polSpm = VellaVo.ACADTools.SMPoints.Polar(spmM, angsp + (Math.PI / 2), 100);
            // Similarly same for mid and end points
            Point3d pempM = VellaVo.ACADTools.SMPoints.Polar(midPnt, angpe, midPnt.DistanceTo(edPnt) / 2);
            Point3d polPme = VellaVo.ACADTools.SMPoints.Polar(pempM, angpe + (Math.PI / 2), 100);

            // we can find intersection point of that two radial lines
            Point3d radPnt;
            // Both bisectors are used as infinite lines, so the length 100 above only fixes a
            // direction. Collinear input makes the bisectors parallel; then nothing is assigned
            // and all three returned points stay at the origin.
            bool intersects = SmInters(spmM, polSpm, pempM, polPme, out radPnt);
            if (intersects)
            {
                //Check if the points are sequence as for arc
                angsp = SmAngle(radPnt, stPnt);
                angpe = SmAngle(radPnt, midPnt);
                angRad = SmAngle(radPnt, edPnt);
                // SmAATR gives the counterclockwise sweep from its first angle to its second, in
                // 0..2PI; from 350 deg to 10 deg it is 20 deg. If start-to-mid plus mid-to-end
                // equals start-to-end within 0.0001 rad, the three points already run
                // counterclockwise around the centre.
                double cAngSp = SmAATR(angsp, angpe);
                double cAngPe = SmAATR(angpe, angRad);
                double tAng = SmAATR(angsp, angRad);
                //Equal
                if (SmEqual((cAngSp + cAngPe), tAng, 0.0001))
                {
                    rpnts.stPnt = stPnt;
                    rpnts.edPnt = edPnt;
                    rpnts.radPnt = radPnt;
                }
                else
                {
                    // For clockwise input, start and end are swapped, so the result always
                    // describes a counterclockwise arc with the mid point on it.
                    rpnts.stPnt = edPnt;
                    rpnts.edPnt = stPnt;
                    rpnts.radPnt = radPnt;
                }
            }
            return rpnts;
        }

        //To find angle between two points in AutoCAD coordinate system
        public static double SmAngle(Point3d spoint, Point3d epoint)
        {
            double dx = epoint.X - spoint.X;
            double dy = epoint.Y - spoint.Y;

            // Atan alone covers only -PI/2..PI/2, so the branches below move the result into
            // 0..2PI, measured counterclockwise from +X in plan. For example, dx = -1 and dy = 1
            // give atan(-1) = -PI/4, which becomes PI - PI/4 = 3PI/4. With dx = 0 the division
            // gives an infinity, so straight up is PI/2 and straight down is 3PI/2. Two points
            // with the same X and Y give 0/0, which is NaN. Z is ignored.
            double angxy = Math.Atan(dy / dx);
            if (dx < 0.0 && dy < 0.0)
                return Math.PI + angxy;

            if (dx < 0.0)
                return Math.PI + angxy;
            if (dy < 0.0)
                return 2 * Math.PI + angxy;

            return angxy;
        }

        //To find angle between two angles
        public static double SmAATR(double sangle, double eangle)
        {
            // one angle degree bigger
            if (sangle < eangle)
                return eangle - sangle;
            // other angle big
            else if (eangle < sangle)
                return (2 * Math.PI + eangle - sangle);
            // both equal
            else
                return 0.0;
        }

        public static bool SmEqual(double dbl1, double dbl2, double fuzz)
        {
            double cmp = Math.Abs(dbl1 - dbl2);
            // The test is inclusive: a difference exactly equal to fuzz counts as equal.
            return (cmp <= fuzz);
        }

        //To find inters between 2 lines
        public static bool SmInters(Point3d pnt1, Point3d pnt2, Point3d pnt3, Point3d pnt4, out Point3d pntInt)
        {
            double x1 = pnt1.X; double y1 = pnt1.Y;
            double x2 = pnt2.X; double y2 = pnt2.Y;
            double x3 = pnt3.X; double y3 = pnt3.Y;
            double x4 = pnt4.X; double y4 = pnt4.Y;

            // This intersects the infinite lines through pnt1-pnt2 and pnt3-pnt4, not the
            // segments, so the point may lie outside both. Z is ignored and the result always has
            // Z 0.
            double denom = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);

            // Only an exact zero counts as parallel; nearly parallel lines give a very distant
            // point. On false, pntInt is the origin.
            if (denom == 0.0)
            {
                pntInt = new Point3d();
                return false;
            }

            double x = ((x3 - x4) * (x1 * y2 - y1 * x2) - (x1 - x2) * (x3 * y4 - y3 * x4)) / denom;
            double y = ((y3 - y4) * (x1 * y2 - y1 * x2) - (y1 - y2) * (x3 * y4 - y3 * x4)) / denom;

            pntInt = new Point3d(x, y, 0.0);
            return true;
        }

        // (smGetPPipeData "handle")
        // Function to Get Data from Civil AECC Pressure Pipe 
        // handle is a string
        // This function returns a resbuf with data about Civil 3D Pressure Pipe Network
        // name, description, networkname, material, wallthickness, innerdiameter, outerdiameter,
        // start/end elevation, start/end points, Arc center point, radius of arc,
        // Start Angle, End Angle, Distance of pipe and the end fittings
        [LispFunction("smGetPPipeData")]
        public static ResultBuffer SmGetPPipeData(ResultBuffer resBuf)
        {
            // rb stays empty if anything fails inside the try, so after valid arguments the caller
            // gets an empty result rather than null.
            ResultBuffer rb = new ResultBuffer();
            // If it is the first time your Lisp function has been invoked, argument validation
            // is performed to ensure that a single String argument has been supplied. Note
            // that the code is only interested in the value member of the first argument in the
            // list. The TypeCode is also validated to ensure the user has entered the correct
            // type of argument.

            if (resBuf == null)
            {
                // Argument errors print a LISP-style message and return before any database
                // access.
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }

            Array resArray2 = resBuf.AsArray();
            if (resArray2.Length < 1)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            else if (1 < resArray2.Length)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] args = resBuf.AsArray();
            if (args[0].TypeCode != (int)LispDataType.Text)
            {
                string strType = Convert.ToString(((TypedValue)resArray2.GetValue(0)).Value);
                VellaVo.ACADTools.EditorUtils.Write("\n; error: bad argument type: stringp " + strType + " ");
                return null;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // Get the current document and database
            // Start a transaction

            string strHandle = Convert.ToString(((TypedValue)resArray2.GetValue(0)).Value);

            try
            {
                using (Transaction acTrans = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                        // The handle is read as hexadecimal, the same form Handle.ToString writes
                        // into positions 23 and 25. A non-hex string throws and lands in the
                        // catch.
                        Int64 i64Handle = Convert.ToInt64(strHandle, 16);
                        Handle hand = new Autodesk.AutoCAD.DatabaseServices.Handle(i64Handle);
                        // db comes from the active document while the transaction runs on the
                        // working database, so the lookup only works when both are the same
                        // database. An unknown handle ends in the catch instead of creating an id.
                        ObjectId objId = db.GetObjectId(false, hand, 0);
                        // Any object other than a PressurePipe fails this cast and ends in the
                        // catch.
                        PressurePipe pipeDur = (PressurePipe)acTrans.GetObject(objId, OpenMode.ForRead);
                        string name = pipeDur.Name;
                        string desc = pipeDur.Description;
                        string netName = pipeDur.NetworkName;
                        string material = pipeDur.Material;
                        double wallThick = pipeDur.WallThickness;
                        double innDiam = pipeDur.InnerDiameter;
                        double outDiam = pipeDur.OuterDiameter;
                        double startElev = pipeDur.StartElevation;
                        double endElev = pipeDur.EndElevation;
                        double slope = pipeDur.Slope;
                        // Find start fitting
                        ObjectId stPntId = pipeDur.StartPartId;
                        string stName = "";
                        string stHandle = "";
                        // The part at either end may be missing or may not be a PressureFitting.
                        // The throw is then swallowed, and the name and handle stay empty strings.
                        try
                        {
                            PressureFitting fitDur = (PressureFitting)acTrans.GetObject(stPntId, OpenMode.ForRead);
                            stName = fitDur.Name;
                            stHandle = fitDur.Handle.ToString();
                        }
                        catch
                        { }
                        // Find end fitting
                        ObjectId edPntId = pipeDur.EndPartId;
                        string edName = "";
                        string edHandle = "";
                        try
                        {
                            PressureFitting fitDur = (PressureFitting)acTrans.GetObject(edPntId, OpenMode.ForRead);
                            edName = fitDur.Name;
                            edHandle = fitDur.Handle.ToString();
                        }
                        catch
                        { }

                        // Default
                        // this is arc variables, if line we dont need these values so they stay 0.0

                        double arcLen = 0.0;
                        double totLen = 0.0;

                        Point3d stPoint = pipeDur.StartPoint;
                        Point3d edPoint = pipeDur.EndPoint;

                        double arcRad = 0.0;
                        double arcSAngle = 0.0;
                        double arcEAngle = 0.0;
                        Point3d arcCenPnt = new Point3d();

                        Autodesk.AutoCAD.DatabaseServices.Entity entOld = pipeDur;
                        // The exploded pieces decide between the arc and straight branches. If
                        // several pieces match, the last one wins; if none match, the arc values
                        // stay 0 and the centre stays at the origin.
                        List<Autodesk.AutoCAD.DatabaseServices.Entity> entColl = PipeExplode(entOld);
                        foreach (Autodesk.AutoCAD.DatabaseServices.Entity en in entColl)
                        {
                            if (en.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Arc))
                            {
                                Autodesk.AutoCAD.DatabaseServices.Arc arcDur = en as Autodesk.AutoCAD.DatabaseServices.Arc;
                                double normZ = arcDur.Normal.Z;
                                // An arc whose normal is (0,0,-1) has its OCS X axis along world
                                // -X, so an OCS angle t lies at PI - t in world terms. Taking the
                                // old end as the new start keeps the sweep counterclockwise as
                                // seen from above. Only an exact -1 takes this path.
                                if (-1 == normZ)
                                {
                                    // To reverse the arc we have to reverse the points in this way
                                    arcSAngle = Math.PI - arcDur.EndAngle;
                                    arcEAngle = Math.PI - arcDur.StartAngle;

                                }
                                else //1
                                {
                                    arcSAngle = arcDur.StartAngle;
                                    arcEAngle = arcDur.EndAngle;
                                }
                                arcRad = arcDur.Radius;
                                arcCenPnt = arcDur.Center;
                                arcLen = arcDur.Length;

                                double depth = startElev - endElev;
                                // The arc length is measured in plan, so the 3D length spreads the
                                // drop evenly along it: an arc length of 4 with a drop of 3 gives
                                // 5.
                                totLen = Math.Sqrt(((arcLen * arcLen) + (depth * depth)));
                            }
                            // if Polyline
                            else if (en.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Polyline))
                            {
                                Autodesk.AutoCAD.DatabaseServices.Polyline plDur = en as Autodesk.AutoCAD.DatabaseServices.Polyline;
                                arcRad = 0.0;
                                // For a straight pipe, arcSAngle carries the plan bearing from
                                // start to end, and arcEAngle stays 0.
                                arcSAngle = SmAngle(stPoint, edPoint);
                                Point2d stPnt = new Point2d(stPoint.X, stPoint.Y);
                                Point2d edPnt = new Point2d(edPoint.X, edPoint.Y);
                                // lenght should be 2d list length
                                arcLen = stPnt.GetDistanceTo(edPnt);
                                // in model space how much it is
                                totLen = stPoint.DistanceTo(edPoint);
                            }
                        }

                        // Start Elevations are main points
                        // we take the inner diameter for the lower limits, and the outer diameter for the upper limits.

                        double halfDia, limUT, limDT, limDE;
                        double limCT;

                        // Lower limits use the inner diameter and upper limits use the outer one.
                        // For example, start elevation 100, inner 0.2 and outer 0.25 give limUT
                        // 99.9 and limDT 100.125.
                        halfDia = -(innDiam / 2.0);
                        limUT = startElev + halfDia;
                        limCT = endElev + halfDia;
                        halfDia = (outDiam / 2.0);
                        limDT = startElev + halfDia;
                        limDE = endElev + halfDia;

                        // some strings are even returned empty
                        // name             0
                        // desc             1 
                        // networkname      2
                        // material         3
                        // innerdiameter    4
                        // outerdiameter    5
                        // wallthickness    6
                        // length           7
                        // xydistance       8
                        // slope            9
                        // stpoint         10
                        // edpoint         11
                        // arccenpnt       12
                        // limdiamtop      13
                        // starteleveation 14
                        // limdiambot      15
                        // end elevations  16
                        // end wall top    17
                        // end wall bottom 18
                        // arc rad         19
                        // start angle     20
                        // end angle       21
                        // start fitting name 22
                        // start fitting handle 23
                        // end fitting name 24 
                        // end fitting handle 25

                        rb.Add(new TypedValue((int)LispDataType.ListBegin)); // Value #1
                        // Callers read this list by position, so the Add order is the contract.
                        // The header above counts from 0 and the trailing numbers count from 1.
                        // Inserting or reordering an entry shifts every later one.
                        rb.Add(new TypedValue((int)LispDataType.Text, name));                   //01
                        rb.Add(new TypedValue((int)LispDataType.Text, desc));                   //02
                        rb.Add(new TypedValue((int)LispDataType.Text, netName));                //03
                        rb.Add(new TypedValue((int)LispDataType.Text, material));               //04
                        rb.Add(new TypedValue((int)LispDataType.Double, innDiam));              //05
                        rb.Add(new TypedValue((int)LispDataType.Double, outDiam));              //06
                        rb.Add(new TypedValue((int)LispDataType.Double, wallThick));            //07
                        rb.Add(new TypedValue((int)LispDataType.Double, arcLen));               //08
                        rb.Add(new TypedValue((int)LispDataType.Double, totLen));               //09
                        rb.Add(new TypedValue((int)LispDataType.Double, slope));                //10
                        // Points are sent as 2D; the elevations travel separately in positions 13
                        // to 18.
                        rb.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(stPoint.X, stPoint.Y)));                //11 withoutZ
                        rb.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(edPoint.X, edPoint.Y)));                //12 withoutZ
                        rb.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(arcCenPnt.X, arcCenPnt.Y)));            //13 withoutZ
                        rb.Add(new TypedValue((int)LispDataType.Double, limDT));                //14
                        rb.Add(new TypedValue((int)LispDataType.Double, startElev));            //15
                        rb.Add(new TypedValue((int)LispDataType.Double, limUT));                //16
                        rb.Add(new TypedValue((int)LispDataType.Double, limDE));                //17
                        rb.Add(new TypedValue((int)LispDataType.Double, endElev));              //18
                        rb.Add(new TypedValue((int)LispDataType.Double, limCT));                //19
                        rb.Add(new TypedValue((int)LispDataType.Double, arcRad));               //20
                        rb.Add(new TypedValue((int)LispDataType.Double, arcSAngle));            //21
                        rb.Add(new TypedValue((int)LispDataType.Double, arcEAngle));            //22
                        rb.Add(new TypedValue((int)LispDataType.Text, stName));                 //23
                        rb.Add(new TypedValue((int)LispDataType.Text, stHandle));               //24
                        rb.Add(new TypedValue((int)LispDataType.Text, edName));                 //25
                        rb.Add(new TypedValue((int)LispDataType.Text, edHandle));               //26
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        // Commit the transaction - changes are only made permanent
                        // when this method is called. Otherwise Abort is called
                        // if an exception is thrown
                        acTrans.Commit();

                }
            }
            catch (System.Exception e)
            {
                VellaVo.ACADTools.EditorUtils.Write("\nException Message is  : " + e.Message.ToString());
            }

            return rb;
        }

        /// <summary>
        /// Explodes an entity, and recursively any block references this produces, returning the
        /// non-block pieces. The pieces are new objects that are not added to the database.
        /// </summary>
        private static List<Autodesk.AutoCAD.DatabaseServices.Entity> PipeExplode(Autodesk.AutoCAD.DatabaseServices.Entity ent)
        {
            List<Autodesk.AutoCAD.DatabaseServices.Entity> sm_ents = new List<Autodesk.AutoCAD.DatabaseServices.Entity>();
            Autodesk.AutoCAD.DatabaseServices.DBObjectCollection _objs = new Autodesk.AutoCAD.DatabaseServices.DBObjectCollection();

            ent.Explode(_objs);
            foreach (Autodesk.AutoCAD.DatabaseServices.Entity _ent in _objs)
            {
                // Only an exact BlockReference is exploded again. Instances of derived types are
                // kept as they are.
                if (_ent.GetType() == typeof(BlockReference))
                {
                    sm_ents.AddRange(PipeExplode(_ent));
                }
                else
                {
                    sm_ents.Add(_ent);
                }
            }
            return sm_ents;
        }

        // (smSetPPipeElev "handle" myX myY) 
        #region setPressurePipeElev
        // smSetPPipeElev used to Set Pipe elevations
        [LispFunction("smSetPPipeElev")]
        public static bool SmSetPPipeElev(ResultBuffer resBuf)
        {
            // If it is the first time your Lisp function has been invoked, argument validation
            // is performed to ensure that a single String argument has been supplied. Note
            // that the code is only interested in the value member of the first argument in the
            // list. The TypeCode is also validated to ensure the user has entered the correct
            // type of argument.
            bool stat = false;
            if (resBuf == null)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }

            Array resArray2 = resBuf.AsArray();
            if (resArray2.Length < 3)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }
            else if (3 < resArray2.Length)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] args = resBuf.AsArray();
            if (args[0].TypeCode != (int)LispDataType.Text)
            {
                string strType = Convert.ToString(((TypedValue)resArray2.GetValue(0)).Value);
                VellaVo.ACADTools.EditorUtils.Write("\n; error: bad argument type: stringp " + strType + " ");
                return false;
            }
            else if (args[1].TypeCode != (int)LispDataType.Double)
            {
                string strType = Convert.ToString(((TypedValue)resArray2.GetValue(1)).Value);
                VellaVo.ACADTools.EditorUtils.Write("\n; error: bad argument type: numberp \"" + strType + "\" ");
                return false;
            }
            else if (args[2].TypeCode != (int)LispDataType.Double)
            {
                string strType = Convert.ToString(((TypedValue)resArray2.GetValue(2)).Value);
                VellaVo.ACADTools.EditorUtils.Write("\n; error: bad argument type: numberp \"" + strType + "\" ");
                return false;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // Get the current document and database
            // Start a transaction

            string strHandle = Convert.ToString(((TypedValue)resArray2.GetValue(0)).Value);
            // Both numbers must arrive as LISP reals. An integer such as 100 has a different type
            // code and is rejected above, so callers pass 100.0.
            double startElev = (double)((TypedValue)resArray2.GetValue(1)).Value;
            double endElev = (double)((TypedValue)resArray2.GetValue(2)).Value;

            try
            {
                using (Transaction acTrans = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 i64Handle = Convert.ToInt64(strHandle, 16);
                    Handle hand = new Autodesk.AutoCAD.DatabaseServices.Handle(i64Handle);
                    ObjectId objId = db.GetObjectId(false, hand, 0);
                    PressurePipe pipeDur = (PressurePipe)acTrans.GetObject(objId, OpenMode.ForWrite);

                    Point3d stPoint = pipeDur.StartPoint;
                    Point3d edPoint = pipeDur.EndPoint;

                    // Only Z changes; the plan position of both ends is kept.
                    stPoint = new Point3d(stPoint.X, stPoint.Y, startElev);
                    edPoint = new Point3d(edPoint.X, edPoint.Y, endElev);

                    pipeDur.StartPoint = stPoint;
                    pipeDur.EndPoint = edPoint;
                    stat = true;
                    acTrans.Commit();
                }
            }
            catch (System.Exception e)
            {
                VellaVo.ACADTools.EditorUtils.Write("\nException Message is  : " + e.Message.ToString());
            }
            return stat;
        }
        #endregion setPressurePipeElev

        // (setq ints (smGetPPipeElevAt "handle" myX myY))
        //Get pipe point elevations
        #region GetPressurePipeElev
        // This Function has 2 Elevations 1. Inside Diameter of pipe 2. Outside Diameter of the pipe
        [LispFunction("smGetPPipeElevAt")]
        public static ResultBuffer SmGetPPipeElevAt(ResultBuffer resBuf)
        {
            ResultBuffer rb = new ResultBuffer();
            // If it is the first time your Lisp function has been invoked, argument validation
            // is performed to ensure that a single String argument has been supplied. Note
            // that the code is only interested in the value member of the first argument in the
            // list. The TypeCode is also validated to ensure the user has entered the correct
            // type of argument.
            if (resBuf == null)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }

            // Start & End point to pipe 
            Array resArray2 = resBuf.AsArray();
            if (resArray2.Length < 3)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            else if (3 < resArray2.Length)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] args = resBuf.AsArray();
            if (args[0].TypeCode != (int)LispDataType.Text)
            {
                string strType = Convert.ToString(((TypedValue)resArray2.GetValue(0)).Value);
                VellaVo.ACADTools.EditorUtils.Write("\n; error: bad argument type: stringp " + strType + " ");
                return null;
            }
            else if (args[1].TypeCode != (int)LispDataType.Double)
            {
                string strType = Convert.ToString(((TypedValue)resArray2.GetValue(1)).Value);
                VellaVo.ACADTools.EditorUtils.Write("\n; error: bad argument type: numberp \"" + strType + "\" ");
                return null;
            }
            else if (args[2].TypeCode != (int)LispDataType.Double)
            {
                string strType = Convert.ToString(((TypedValue)resArray2.GetValue(2)).Value);
                VellaVo.ACADTools.EditorUtils.Write("\n; error: bad argument type: numberp \"" + strType + "\" ");
                return null;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // Get the current document and database
            // Start a transaction

            string strHandle = Convert.ToString(((TypedValue)resArray2.GetValue(0)).Value);
            // As with the setter, x and y must be LISP reals, not integers.
            double x = (double)((TypedValue)resArray2.GetValue(1)).Value;
            double y = (double)((TypedValue)resArray2.GetValue(2)).Value;
            Point3d pnt = new Point3d(x, y, 0);
            try
            {
                using (Transaction acTrans = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 i64Handle = Convert.ToInt64(strHandle, 16);
                    Handle hand = new Autodesk.AutoCAD.DatabaseServices.Handle(i64Handle);
                    ObjectId objId = db.GetObjectId(false, hand, 0);
                    PressurePipe pipeDur = (PressurePipe)acTrans.GetObject(objId, OpenMode.ForRead);
                    double innDiam = pipeDur.InnerDiameter;
                    double outDiam = pipeDur.OuterDiameter;
                    Point3d stPoint = pipeDur.StartPoint;
                    Point3d edPoint = pipeDur.EndPoint;
                    double slope = pipeDur.Slope;
                    double elev = 0.0;
                    double limUT, limCT, limDT, limDE;
                    Point3d ptOnCrv = new Point3d();
                    Point3d intPnt = new Point3d();
                    Vector3d dirVec = new Autodesk.AutoCAD.Geometry.Vector3d(0, 0, 1);
                    // Projecting along Z finds the point on the pipe directly above or below (x,
                    // y), so the 0 in pnt does not matter. With extend false, a point beyond
                    // either end gives that end's elevation.
                    elev = pipeDur.GetClosestPointTo(pnt, dirVec, false).Z;

                    // Unlike smGetPPipeData, these limits are symmetric about the centre-line
                    // elevation. For example, elev 50, inner 0.3 and outer 0.36 give 50.18, 50.15,
                    // 50, 49.85 and 49.82, which is the order they are returned in.
                    double halfDia = innDiam / 2.0;
                    limUT = elev + halfDia;
                    limCT = elev - halfDia;
                    halfDia = (outDiam / 2.0);
                    limDT = elev + halfDia;
                    limDE = elev - halfDia;

                    {
                        rb.Add(new TypedValue((int)LispDataType.ListBegin)); // Value #1
                        rb.Add(new TypedValue((int)LispDataType.Double, limDT)); //02 Out Top Limit point should with out Z
                        rb.Add(new TypedValue((int)LispDataType.Double, limUT));//03 In Top Limit point should with out Z
                        rb.Add(new TypedValue((int)LispDataType.Double, elev));            //04 elevation of section
                        rb.Add(new TypedValue((int)LispDataType.Double, limCT));//05  In Bottom Limit point should with out Z
                        rb.Add(new TypedValue((int)LispDataType.Double, limDE));//06  Out Bottom Limit point should with out Z
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                        acTrans.Commit();
                    }


                }
            }
            catch (System.Exception e)
            {
                VellaVo.ACADTools.EditorUtils.Write("\nException Message is  : " + e.Message.ToString());
            }

            return rb;
        }

        #endregion GetPressurePipeElev

        #region setPressurePipeName
        // (smGetPPipeNameDesc "handle" "name" "desc")

        [LispFunction("smGetPPipeNameDesc")]
        public static bool SmGetPPipeNameDesc(ResultBuffer resBuf)
        {

            // If it is the first time your Lisp function has been invoked, argument validation
            // is performed to ensure that a single String argument has been supplied. Note
            // that the code is only interested in the value member of the first argument in the
            // list. The TypeCode is also validated to ensure the user has entered the correct
            // type of argument.
            bool stat = false;
            if (resBuf == null)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }

            Array resArray2 = resBuf.AsArray();
            if (resArray2.Length < 3)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }
            else if (3 < resArray2.Length)
            {
                VellaVo.ACADTools.EditorUtils.Write("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] args = resBuf.AsArray();
            if (args[0].TypeCode != (int)LispDataType.Text)
            {
                string strType = Convert.ToString(((TypedValue)resArray2.GetValue(0)).Value);
                VellaVo.ACADTools.EditorUtils.Write("\n; error: bad argument type: stringp " + strType + " ");
                return false;
            }
            else if (args[1].TypeCode != (int)LispDataType.Text)
            {
                string strType = Convert.ToString(((TypedValue)resArray2.GetValue(1)).Value);
                VellaVo.ACADTools.EditorUtils.Write("\n; error: bad argument type: stringp " + strType + " ");
                return false;
            }
            else if (args[2].TypeCode != (int)LispDataType.Text)
            {
                string strType = Convert.ToString(((TypedValue)resArray2.GetValue(2)).Value);
                VellaVo.ACADTools.EditorUtils.Write("\n; error: bad argument type: stringp " + strType + " ");
                return false;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // Get the current document and database
            // Start a transaction

            string strHandle = Convert.ToString(((TypedValue)resArray2.GetValue(0)).Value);
            string strName = (string)((TypedValue)resArray2.GetValue(1)).Value;
            string strDesc = (string)((TypedValue)resArray2.GetValue(2)).Value;

            try
            {
                using (Transaction acTrans = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    Int64 i64Handle = Convert.ToInt64(strHandle, 16);
                    Handle hand = new Autodesk.AutoCAD.DatabaseServices.Handle(i64Handle);
                    ObjectId objId = db.GetObjectId(false, hand, 0);
                    DBObject dbObj = acTrans.GetObject(objId, OpenMode.ForRead);
                    // The handle must belong to a ProfileViewPressurePart. Any other object leaves
                    // profPPart null, so nothing changes and false is returned.
                    ProfileViewPressurePart profPPart = dbObj as ProfileViewPressurePart;
                    if(null != profPPart)
                    {
                        // The name and description are written to the model part behind the
                        // profile view part. If ModelPartId is not a PressurePart, ppart is null
                        // and the next line throws into the catch.
                        PressurePart ppart = acTrans.GetObject(profPPart.ModelPartId, OpenMode.ForRead) as PressurePart;
                        // The part was opened for read, so it must be upgraded before the setters
                        // run.
                        ppart.UpgradeOpen();
                        ppart.Name = strName;
                        ppart.Description = strDesc;
                        // stat is true only if both values read back exactly as given. The
                        // transaction still commits either way.
                        if(ppart.Name == strName && ppart.Description == strDesc)
                        {
                            stat = true;
                        }
                    }
                    acTrans.Commit();
                }
            }
            catch (System.Exception e)
            {
                VellaVo.ACADTools.EditorUtils.Write("\nException Message is  : " + e.Message.ToString());
            }
            return stat;
        }
        #endregion setPressurePipeName
    }
}
