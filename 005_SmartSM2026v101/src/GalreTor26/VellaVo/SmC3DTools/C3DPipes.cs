using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using VellaVo.ACADTools;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;


namespace VellaVo.C3DTools
{
    class C3DPressurePipes
    {
        public class Arc3Pnts
        {
            public Point3d stPnt;
            public Point3d radPnt;
            public Point3d edPnt;
        }

        public static Arc3Pnts  smArc3Pnts(Point3d stPnt, Point3d midPnt, Point3d edPnt)
        {
            //
            //; Find center of circle going through 3 points,
            //
            //; Works only with Plan View,  X and Y coordinates
            //

            Arc3Pnts o_arc3Pnts = new Arc3Pnts( );
            stPnt = new Point3d(stPnt.X, stPnt.Y, 0);
            midPnt = new Point3d(midPnt.X, midPnt.Y, 0);
            edPnt =new Point3d(edPnt.X, edPnt.Y, 0);
                            

            double  d_st_ang  = smAngle(stPnt, midPnt);
            double  d_ed_ang  = smAngle(midPnt, edPnt);


            double  d_arglen = 0;
            Point3d insPt = smPolar(stPnt, d_st_ang, stPnt.DistanceTo(midPnt) / 2);

            Point3d insPt2 = smPolar(insPt, d_st_ang + Math.PI / 2, 100);


            Point3d insPt3 = smPolar(midPnt, d_ed_ang, midPnt.DistanceTo(edPnt) / 2);

            Point3d insPt4 =  smPolar(insPt3, d_ed_ang + Math.PI / 2, 100);
                
                
            Point3d radPnt;
            //get intersection of these lines,
            bool intes = smInters(insPt, insPt2, insPt3, insPt4, out radPnt);

            //if there is a intersection point
            if (intes)
            {
                // From the center of the circle and 3 points get angles

                 d_st_ang = smAngle(radPnt, stPnt);
                 d_ed_ang = smAngle(radPnt, midPnt);
                d_arglen = smAngle(radPnt, edPnt);


                // angle differences between the points, measured counter-clockwise

                double  d_stMid  = smAATR(d_st_ang, d_ed_ang);
                double  d_EdMid =  smAATR(d_ed_ang, d_arglen);
                double d_stEd = smAATR(d_st_ang, d_arglen);

                // swap start and end points when the arc runs clockwise
                if (smEqual((d_stMid + d_EdMid), d_stEd, 0.0001))
                {
                    o_arc3Pnts.stPnt = stPnt;
                    o_arc3Pnts.edPnt = edPnt;
                    o_arc3Pnts.radPnt = radPnt;
                }
                else
                {
                    o_arc3Pnts.stPnt =   edPnt;
                    o_arc3Pnts.edPnt  = stPnt;
                    o_arc3Pnts.radPnt = radPnt;
                }
                //appropriate endpoint has been sent to first point
            }

            return o_arc3Pnts;
        }
 
        public static double smAngle(Point3d spoint, Point3d epoint)
        {
            //; Gets the angle of given point along X axis.
            //; Return value is in radian.

            double d_rad=0;

            double d_diffX = epoint.X - spoint.X;
            double d_diffY = epoint.Y - spoint.Y;

            double d_angle = Math.Atan(d_diffY / d_diffX);


            if (d_diffX < 0 && d_diffY < 0)
            {
                d_rad = Math.PI + d_angle;
            }
            else if (d_diffX < 0)
            {
                d_rad = Math.PI + d_angle;
            }
            else if (d_diffY < 0)
            {
                d_rad = 2 * Math.PI + d_angle;
            }
            else
            {
                d_rad = d_angle;
            }

            return d_rad;
        }
        public static Point3d smPolar(Point3d point, double angle, double distance)
        {
            Point3d polarPnt = new Point3d(point.X + distance * Math.Cos(angle),
                point.Y + distance * Math.Sin(angle), point.Z);

            return polarPnt;
        }
        public static double smAATR(double sangle, double eangle)
        {
            double d_retVALUE = 0;
            if (sangle < eangle)
            {
                d_retVALUE =  eangle - sangle;
            }
            else if(eangle < sangle)
            { 
                d_retVALUE = 2 * Math.PI + eangle - sangle;
            }


            return d_retVALUE;
         }

        public static bool smEqual(double dbl1, double dbl2, double fuzz)
        {
            // returns true if the number dbl1 and dbl2 are within fuzz of each other

            double diff = Math.Abs(dbl1 - dbl2);
            return  diff <= fuzz;
        }
        public static bool smInters(Point3d pnt1, Point3d pnt2, Point3d pnt3, Point3d pnt4, out Point3d pntInt )
        {
            // Intersection of 2 lines on X and Y coordinates

           double d_x1 = pnt1.X;
           double d_y1 = pnt1.Y;

           double d_x2 = pnt2.X;
           double d_y2 = pnt2.Y;

           double d_x3 = pnt3.X;
           double d_y3 = pnt3.Y;

           double d_x4 = pnt4.X;
           double d_y4 = pnt4.Y;

           double d_x5 = (d_x1 - d_x2) * (d_y3 - d_y4) - (d_y1 - d_y2) * (d_x3 - d_x4);

           if (d_x5 == 0)
           {
               pntInt = new Point3d();

               return false;
           }

           double d_intx = ((d_x3 - d_x4) * (d_x1 * d_y2 - d_y1 * d_x2) - (d_x1 - d_x2) * (d_x3 * d_y4 - d_y3 * d_x4)) / d_x5;

           double d_inty = ((d_y3 - d_y4) * (d_x1 * d_y2 - d_y1 * d_x2) - (d_y1 - d_y2) * (d_x3 * d_y4 - d_y3 * d_x4)) / d_x5;

           pntInt = new Point3d(d_intx, d_inty, 0);

           return true;
        }
               

        [LispFunction("smGetPPipeData")]
        public ResultBuffer smGetPPipeData(ResultBuffer resBuf)
        {
            ResultBuffer outBufDatas = new ResultBuffer();
            // resbuf exists ?

            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments " );
                return null;
            }

            // arguments are there?
            Array l_args = resBuf.AsArray();
            if (l_args.Length < 1)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            else if (l_args.Length > 1)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }

            // assign args to typed array
            TypedValue[] typedArray = resBuf.AsArray();

            // check the args types
            if (typedArray[0].TypeCode != (int)LispDataType.Text) // int of LispDataType for our string
            {
                string strValue = Convert.ToString(((TypedValue)l_args.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + strValue + " ");
                return null;
            }

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            // the string passed to strHandle
            string strHandle = Convert.ToString(((TypedValue)l_args.GetValue(0)).Value);

            try
            {
                // create a transaction
                using (Transaction acTransaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //get corresponding handle from string strHandle and its object id
                    long h_value = Convert.ToInt64(strHandle, 16);

                    Handle acHandle = new Handle(h_value);
                    ObjectId mark_pnt_id = acCurDb.GetObjectId(false, acHandle, 0);

                    //  open the pressure pipe
                    PressurePipe pressPipe = (PressurePipe)acTransaction.GetObject(mark_pnt_id, OpenMode.ForRead);

                    string str_name = pressPipe.Name;
                    string str_desc = pressPipe.Description;
                    string str_ntwrkName = pressPipe.NetworkName;
                    string str_material = pressPipe.Material;

                    double d_thick = pressPipe.WallThickness;
                    double d_inner = pressPipe.InnerDiameter;
                    double d_outer = pressPipe.OuterDiameter;

                    double d_stElev = pressPipe.StartElevation;
                    double d_edElev = pressPipe.EndElevation;

                    double d_slope = pressPipe.Slope;

                    //get start partId
                    ObjectId stPartId = pressPipe.StartPartId;

                    //declare startPart refId
                    string str_stPartName = "";
                    string str_stPartId = "";
                    try
                    {
                        PressureFitting stEnd = acTransaction.GetObject(stPartId, OpenMode.ForRead) as PressureFitting;
                        str_stPartName = stEnd.Name;
                        str_stPartId = (stEnd as DBObject).Handle.ToString();
                    }
                    catch
                    {

                    }



                    //get end partId
                    ObjectId edPartId = pressPipe.EndPartId;

                    //declare end Part refId
                    string str_edPartName = "";
                    string str_edPartId = "";
                    try
                    {
                        PressureFitting edEnd = acTransaction.GetObject(edPartId, OpenMode.ForRead) as PressureFitting;
                        str_edPartName = edEnd.Name;
                        str_edPartId = (edEnd as DBObject).Handle.ToString();
                    }
                    catch
                    {

                    }






                    //declare arg and diagdist
                    double d_Arg, d_diagDist;
                    d_Arg = 0;
                    d_diagDist = 0;

                    Point3d d_stpnt = pressPipe.StartPoint;
                    Point3d d_edpnt = pressPipe.EndPoint;

                    //;; Getting Arc data, Radius, Arc Center, Arc start angle,Arc end angle.


                    double d_radius = 0;
                    double d_resStart = 0;
                    double d_resEnds = 0; ;
                    Point3d myCenter = new Point3d();

                    //get parts of pressurePipe object
                    Entity itemInfo = pressPipe;

                    List<DBObject> Refs = PipeExplode(itemInfo);


                    foreach (Entity entX in Refs)
                    {


                        if (entX.GetType() == typeof(Arc))
                        {

                            Arc arc = (entX as Arc);

                            double d_normZ = arc.Normal.Z;
                            //if clockwise
                            if (d_normZ == -1)
                            {
                                //these values are built-in reversed, so we move them into CCW
                                d_resStart = Math.PI - arc.EndAngle;
                                d_resEnds = Math.PI - arc.StartAngle;
                            }
                            else
                            {
                                d_resStart = arc.StartAngle;
                                d_resEnds = arc.EndAngle;
                            }

                            d_radius = arc.Radius;
                            myCenter = arc.Center;
                            d_Arg = arc.Length;
                            // elevation difference between the pipe ends
                            double d_XDist = d_stElev - d_edElev;
                            d_XDist = d_XDist * d_XDist;

                            d_diagDist = Math.Sqrt(d_Arg * d_Arg + d_XDist);
                        }
                        else if (entX.GetType() == typeof(Polyline))
                        {
                            d_radius = 0;
                            d_resStart = smAngle(d_stpnt, d_edpnt);
                            Point2d stP2 = new Point2d(d_stpnt.X, d_stpnt.Y);
                            Point2d edP2 = new Point2d(d_edpnt.X, d_edpnt.Y);

                            d_Arg = stP2.GetDistanceTo(edP2);
                            d_diagDist = d_stpnt.DistanceTo(d_edpnt);
                        }

                    }

                    // inner bottom and outer top elevations at both ends
                    double d_halfDia = -(d_inner / 2);
                    double d_stpIn = d_stElev + d_halfDia;
                    double d_edpIn = d_edElev + d_halfDia;
                    d_halfDia = d_outer / 2;
                    double d_stpTop = d_stElev + d_halfDia;
                    double d_edpTop = d_edElev + d_halfDia;


                    outBufDatas.Add(new TypedValue((int)LispDataType.ListBegin));

                    outBufDatas.Add(new TypedValue((int)LispDataType.Text, str_name));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Text, str_desc));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Text, str_ntwrkName));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Text, str_material));

                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_inner));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_outer));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_thick));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_Arg));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_diagDist));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_slope));

                    outBufDatas.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(d_stpnt.X, d_stpnt.Y)));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(d_edpnt.X, d_edpnt.Y)));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Point2d, new Point2d(myCenter.X, myCenter.Y)));

                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_stpTop));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_stElev));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_stpIn));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_edpTop));

                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_edElev));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_edpIn));

                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_radius));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_resStart));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_resEnds));

                    outBufDatas.Add(new TypedValue((int)LispDataType.Text, str_stPartName));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Text, str_stPartId));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Text, str_edPartName));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Text, str_edPartId));

                    outBufDatas.Add(new TypedValue((int)LispDataType.ListEnd));




                    //;; close transaction
                    acTransaction.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }

            return outBufDatas;
        }
        private List<DBObject> PipeExplode(Entity ent)
        {
            // ;   Use explode function for pressure pipes stretched on elevation or with slopes
 
 
             List<DBObject> newColl = new List<DBObject>();

             DBObjectCollection objs = new DBObjectCollection();


            ent.Explode(objs);
 
 
            foreach (Entity entity in objs )
            {
                if (entity.GetType() == typeof(BlockReference))
                {
                    newColl.AddRange(PipeExplode(entity));
                }
                else
                {
                    newColl.Add(entity);
                }
             }

             return newColl;
        }

        [LispFunction("smSetPPipeElev")]
        public bool smSetPPipeElev(ResultBuffer resBuf)
        {
            bool b_isSet = false;
            // resbuf exists ?

            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");

                return false;
            }

            // arguments are there?
            Array l_args = resBuf.AsArray();
            if (l_args.Length < 3)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }
            else if (l_args.Length > 3)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return false;
            }

            // assign args to typed array
            TypedValue[] typedArray = resBuf.AsArray();

            // check the args types
            if (typedArray[0].TypeCode != (int)LispDataType.Text) // int of LispDataType for our string
            {
                string strValue = Convert.ToString(((TypedValue)l_args.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + strValue + " ");
                return false;
            }
            // check the args types
            if (typedArray[1].TypeCode != (int)LispDataType.Double)
            {
                string strValue = Convert.ToString(((TypedValue)l_args.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp \"" + strValue + "\" ");
                return false;
            }
            if (typedArray[2].TypeCode != (int)LispDataType.Double)
            {
                string strValue = Convert.ToString(((TypedValue)l_args.GetValue(2)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp \"" + strValue +"\" ");
                return false;
            }


            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            // the string passed to strHandle
            string strHandle = Convert.ToString(((TypedValue)l_args.GetValue(0)).Value);
            double d_stElev = (Double)typedArray[1].Value;
            double d_edElev = (Double)typedArray[2].Value;

            try
            {
                // create a transaction
                using (Transaction acTransaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //get corresponding handle from string strHandle and its object id
                    long h_value = Convert.ToInt64(strHandle, 16);

                    Handle acHandle = new Handle(h_value);
                    ObjectId mark_pnt_id = acCurDb.GetObjectId(false, acHandle, 0);

                    //  open the pressure pipe for write
                    PressurePipe pressPipe = (PressurePipe)acTransaction.GetObject(mark_pnt_id, OpenMode.ForWrite);

                    Point3d stPnt = pressPipe.StartPoint;
                    Point3d edPnt = pressPipe.EndPoint;

                    stPnt = new Point3d( stPnt.X, stPnt.Y, d_stElev);
                    edPnt = new Point3d(edPnt.X, edPnt.Y, d_edElev);

                    pressPipe.StartPoint = stPnt;
                    pressPipe.EndPoint = edPnt;

                    b_isSet = true;
                    


                    //;; close transaction
                         acTransaction.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }

            return b_isSet;
        }

        [LispFunction("smGetPPipeElevAt")]
        public ResultBuffer smGetPPipeElevAt(ResultBuffer resBuf)
        {
            ResultBuffer outBufDatas = new ResultBuffer();
            // resbuf exists ?
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");

                return null;
            }

            // arguments are there?
            Array l_args = resBuf.AsArray();
            if (l_args.Length < 3)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            else if (l_args.Length > 3)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }

            // assign args to typed array
            TypedValue[] typedArray = resBuf.AsArray();

            // check the args types
            if (typedArray[0].TypeCode != (int)LispDataType.Text) // int of LispDataType for our string
            {
                string strValue = Convert.ToString(((TypedValue)l_args.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + strValue + " ");
                return null;
            }
            // check the args types
            if (typedArray[1].TypeCode != (int)LispDataType.Double)
            {
                string strValue = Convert.ToString(((TypedValue)l_args.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp \"" + strValue + "\" ");
                return null;
            }
            if (typedArray[2].TypeCode != (int)LispDataType.Double)
            {
                string strValue = Convert.ToString(((TypedValue)l_args.GetValue(2)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp \"" + strValue + "\" ");
                return null;
            }
            

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            // the string passed to strHandle
            string strHandle = Convert.ToString(((TypedValue)l_args.GetValue(0)).Value);
            double d_X = (Double)typedArray[1].Value;
            double d_Y = (Double)typedArray[2].Value;
            Point3d pnt = new Point3d(d_X, d_Y, 0);

                double d_topElev = 0.0;
                double d_downEl1 = 0.0;
                double d_downEl2 = 0.0;
                double d_downEl3 = 0.0;
                double d_downEl4 = 0.0;
            try
            {
                // create a transaction
                using (Transaction acTransaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //get corresponding handle from string strHandle and its object id
                    long h_value = Convert.ToInt64(strHandle, 16);

                    Handle acHandle = new Handle(h_value);
                    ObjectId mark_pnt_id = acCurDb.GetObjectId(false, acHandle, 0);

                    //  open the pressure pipe
                    PressurePipe pressPipe = (PressurePipe)acTransaction.GetObject(mark_pnt_id, OpenMode.ForRead);

                    double d_inner = pressPipe.InnerDiameter;
                    double d_outer = pressPipe.OuterDiameter;

                    Vector3d vector = new Vector3d(0, 0, 1);

                    //To calculate perpendicular intersection at new point 
                    double d_cenElev = pressPipe.GetClosestPointTo(pnt, vector, false).Z;

                    double d_downElms;
                    d_downElms = d_inner / 2;

                    d_downEl1 = d_cenElev + d_downElms;
                    d_downEl3 = d_cenElev - d_downElms;
                    d_downEl2 = d_cenElev;
                    d_downElms = d_outer / 2;
                    d_topElev = d_cenElev + d_downElms;
                    d_downEl4 = d_cenElev - d_downElms;

                    outBufDatas.Add(new TypedValue((int)LispDataType.ListBegin));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_topElev));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_downEl1));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_downEl2));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_downEl3));
                    outBufDatas.Add(new TypedValue((int)LispDataType.Double, d_downEl4));
                    outBufDatas.Add(new TypedValue((int)LispDataType.ListEnd));

                    //;; close transaction
                    acTransaction.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }

            return outBufDatas;
        }
        [LispFunction("smGetPPipeNameDesc")]
        public bool smGetPPipeNameDesc(ResultBuffer resBuf)
        {
            bool b_isSet = false;
            // resbuf exists ?
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");

                return false;
            }

            // arguments are there?
            Array l_args = resBuf.AsArray();
            if (l_args.Length < 3)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }
            else if (l_args.Length > 3)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return false;
            }

            // assign args to typed array
            TypedValue[] typedArray = resBuf.AsArray();


            // check the args types
            if (typedArray[0].TypeCode != (int)LispDataType.Text) // int of LispDataType for our string
            {
                string strValue = Convert.ToString(((TypedValue)l_args.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + strValue + " ");
                return false;
            }
            // check the args types
            if (typedArray[1].TypeCode != (int)LispDataType.Text) // int of LispDataType for our string
            {
                string strValue = Convert.ToString(((TypedValue)l_args.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + strValue + " ");
                return false;
            }
            if (typedArray[2].TypeCode != (int)LispDataType.Text) // int of LispDataType for our string
            {
                string strValue = Convert.ToString(((TypedValue)l_args.GetValue(2)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + strValue + " ");
                return false;
            }


            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            // the string passed to strHandle
            string strHandle = Convert.ToString(((TypedValue)l_args.GetValue(0)).Value);
            string s_name = (string) typedArray[1].Value;
            string s_desc = (string)typedArray[2].Value;

                                    try
            {
                // create a transaction
                using (Transaction acTransaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    //get corresponding handle from string strHandle and its object id
                    long h_value = Convert.ToInt64(strHandle, 16);

                    Handle acHandle = new Handle(h_value);
                    ObjectId mark_pnt_id = acCurDb.GetObjectId(false, acHandle, 0);

                    //  open the profile view pressure part
                    ProfileViewPressurePart profPressPipe = acTransaction.GetObject(mark_pnt_id, OpenMode.ForRead) as ProfileViewPressurePart;

                    if (profPressPipe != null)
                    {
                        PressurePart pressPipe = acTransaction.GetObject(profPressPipe.ModelPartId, OpenMode.ForRead) as PressurePart;

                        pressPipe.UpgradeOpen();
                        pressPipe.Name = s_name;
                        pressPipe.Description = s_desc;

                        if (pressPipe.Name == s_name && pressPipe.Description == s_desc)
                            b_isSet = true;

                       
                        
                    }
                    acTransaction.Commit();
                    }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }

            return b_isSet;
        }

    }
}
