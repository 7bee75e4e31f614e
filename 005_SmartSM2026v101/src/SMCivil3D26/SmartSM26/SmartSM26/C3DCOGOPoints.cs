using System;

using VellaVo.ACADTools;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;


namespace VellaVo.C3DTools
{
    class C3DCOGOPoints
    {
        [LispFunction("smSetPointLocation")]
        public bool smSetPointLocation(ResultBuffer resBuf)
        {
            bool success = false;

            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments " );
                return false;
            }

            System.Array args = resBuf.AsArray();
            if (args.Length < 3)
            {
                EditorUtils.Write("\n; error: too few arguments " );
                return false;
            }

            if (args.Length > 3)
            {
                EditorUtils.Write("\n; error: too many arguments " );
                return false;
            }

            // get the arguments
            TypedValue[] values = resBuf.AsArray();
            object ObjID = null;

            // 1.) Point Number
            switch (values[0].TypeCode)
            {
                case (short)LispDataType.Int16:
                    ObjID = ((short)values[0].Value);
                    break;
                case (short)LispDataType.Int32:
                    ObjID = ((int)values[0].Value);
                    break;
                case (short)LispDataType.Double:
                    ObjID = ((double)values[0].Value);
                    break;
                default:
                    {
                        string argVal = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                        EditorUtils.Write("\n; error: bad argument type: fixnump \"" + argVal + "\" " );
                        return false;
                    }
            }

            // 2.) X location          
            if (values[1].TypeCode != (short)LispDataType.Double)
            {
                string argVal = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp \"" + argVal + "\" ");
                return false;
            }

            // 3.) Y location          
            if (values[2].TypeCode != (short)LispDataType.Double)
            {
                string argVal = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp \"" + argVal + "\" ");
                return false;
            }


            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            double X0 = (double)((TypedValue)args.GetValue(1)).Value;
            double Y0 = (double)((TypedValue)args.GetValue(2)).Value;
            Point3d point = new Point3d(X0, Y0, 0.0);
            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    uint pointNumber = System.Convert.ToUInt32(ObjID);
                    CogoPointCollection cogoPoints = CivilApplication.ActiveDocument.CogoPoints;
                    if (cogoPoints.Contains(pointNumber))
                    {
                        ObjectId objID = cogoPoints.GetPointByPointNumber(pointNumber);                       
                        CogoPoint cogoPt = (CogoPoint)tr.GetObject(objID, OpenMode.ForWrite);
                        cogoPt.ResetLabelLocation();
                        point = new Point3d(X0, Y0, cogoPt.LabelLocation.Z);
                        cogoPt.LabelLocation = point;
                        success = true;
                      }
                    else
                    {
                        EditorUtils.Write("\nError: Point number " + pointNumber.ToString() + " not found. ");
                    }
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }
            return success;
        }


        [LispFunction("smGetPointLocation")]
        public ResultBuffer smGetPointLocation(ResultBuffer resBuf)
        {
            ResultBuffer rb = new ResultBuffer();

            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }

            System.Array args = resBuf.AsArray();
            if (1 < args.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }

            // get the arguments
            TypedValue[] values = resBuf.AsArray();
            object ObjID = null;

            // 1.) Point Number
            switch (values[0].TypeCode)
            {
                case (short)LispDataType.Int16:
                    ObjID = ((short)values[0].Value);
                    break;
                case (short)LispDataType.Int32:
                    ObjID = ((int)values[0].Value);
                    break;
                case (short)LispDataType.Double:
                    ObjID = ((double)values[0].Value);
                    break;
                default:
                    {
                        string argVal = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                        EditorUtils.Write("\n; error: bad argument type: fixnump \"" + argVal + "\" ");
                        return null;
                    }
            }


            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;


            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    uint pointNumber = System.Convert.ToUInt32(ObjID);
                    CogoPointCollection cogoPoints = CivilApplication.ActiveDocument.CogoPoints;
                    if (cogoPoints.Contains(pointNumber))
                    {
                        ObjectId objID = cogoPoints.GetPointByPointNumber(pointNumber);
                        CogoPoint cogoPt = (CogoPoint)tr.GetObject(objID, OpenMode.ForRead);
                        Point3d point = cogoPt.LabelLocation;
                        double X1 = point.X;
                        double Y1 = point.Y;
                        double Z1 = point.Z;

                        rb.Add(new TypedValue((int)LispDataType.Double, X1));
                        rb.Add(new TypedValue((int)LispDataType.Double, Y1));
                        rb.Add(new TypedValue((int)LispDataType.Double, Z1));
                    }
                    else
                    {
                        EditorUtils.Write("\nError: Point number " + pointNumber.ToString() + " not found. ");
                    }
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }
            return rb;
        }

        [LispFunction("smGetPointNumbers")]
        public ResultBuffer smGetPointNumbers(ResultBuffer resBuf)
        {
            ResultBuffer rb = new ResultBuffer();

            if (resBuf != null)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;

            uint pointCount = 0;

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    CogoPointCollection cogoPoints = CivilApplication.ActiveDocument.CogoPoints;
                    if (0 < cogoPoints.Count)
                    {
                        rb.Add(new TypedValue((int)LispDataType.ListBegin));
                        foreach(ObjectId objID in cogoPoints)
                        {
                            CogoPoint cogoPt = (CogoPoint)tr.GetObject(objID, OpenMode.ForRead);
                            int val = (int)cogoPt.PointNumber;
                            rb.Add(new TypedValue((int)LispDataType.Int32, val));
                            pointCount++;
                        }
                        rb.Add(new TypedValue((int)LispDataType.ListEnd));
                    }
                    tr.Commit();
                }

                if(pointCount == 0)
                {
                    return null;
                }
                return rb;
            }
            catch
            {
                return null;
            }
        }

        [LispFunction("smGetPointCount")]
        public int smGetPointCount(ResultBuffer resBuf)
        {
            ResultBuffer rb = new ResultBuffer();

            if (resBuf != null)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return 0;
            }

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;

            uint pointCount = 0;

            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    CogoPointCollection cogoPoints = CivilApplication.ActiveDocument.CogoPoints;
                    pointCount = cogoPoints.Count;
                    tr.Commit();
                }

                return (int)pointCount;
            }
            catch
            {
                return 0;
            }
        }
    }
}
