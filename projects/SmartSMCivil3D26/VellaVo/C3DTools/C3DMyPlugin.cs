/*
 * Lets AutoLISP code read and change the COGO points of the active Civil 3D drawing, and refuses
 * to load unless the host is Civil 3D at an accepted version. Each LISP function first checks its
 * ResultBuffer arguments by count and LISP type code. On bad input it prints an AutoLISP-style
 * error and returns false, null or 0. Otherwise it opens a transaction on the working database,
 * finds points by point number in the active Civil document's collection, and commits. Point
 * numbers may come in as short, int or real values and are converted to uint before lookup.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

using VellaVo.ACADTools;

[assembly: ExtensionApplication(typeof(VellaVo.C3DTools.MyPlugin))]

namespace VellaVo.C3DTools
{
    /// <summary>
    /// Registered through the assembly attribute above, so Initialize runs when the assembly is
    /// loaded.
    /// </summary>
    public class MyPlugin : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        void Autodesk.AutoCAD.Runtime.IExtensionApplication.Initialize()
        {
            double aver = SMTools.AutoCADVersion() ;
            bool c3d = SMTools.IsCivil3D() ;

            // The version range is inclusive, so 25.0, 25.5 and 26.0 pass while 24.9 or 26.1 fail;
            // a host that is not Civil 3D fails whatever its version.
            if (!c3d || aver < 25.0 || 26.0 < aver)
            {
                EditorUtils.Write("\nWarning: Cannot load SmartSMCivil3D26-8.dll. It was written for Civil 3D 2025 to 2027. ");
                // The exception leaves Initialize after the warning, so the initializing message
                // below is printed only for an accepted host.
                throw new System.Exception();
            }

            EditorUtils.Write("\nInitializing - SmartSMCivil3D26-8.dll ");

        }
        /// <summary>
        /// Nothing is released on unload.
        /// </summary>
        void Autodesk.AutoCAD.Runtime.IExtensionApplication.Terminate()
        {
        }
    }

    class C3DCOGOPoints
    {
        /// <summary>
        /// Called from LISP as (smSetPointLocation number x y) and returns T or nil. It moves only
        /// the label of an existing point, not the point itself.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("smSetPointLocation")]
        public bool smSetPointLocation(ResultBuffer resBuf)
        {

            bool retVar = false;

            // A call with no arguments arrives as a null buffer, so this is checked before AsArray
            // is used.
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }

            System.Array argArray = resBuf.AsArray();

            // Exactly three values are required; any other count prints an error and returns nil.
            if (argArray.Length < 3)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }
            else if (argArray.Length > 3)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] tvs = resBuf.AsArray();

            object Point_number = null;

            // Reals are accepted for the point number, so both 12 and 12.0 select point 12.
            if (tvs[0].TypeCode == (short)LispDataType.Int16)
            {
                Point_number = (short)tvs[0].Value;
            }
            else if (tvs[0].TypeCode == (short)LispDataType.Int32)
            {
                Point_number = (Int32)tvs[0].Value;

            }
            else if (tvs[0].TypeCode == (short)LispDataType.Double)
            {
                Point_number = (double)tvs[0].Value;
            }
            else
            {
                string dis = Convert.ToString(((TypedValue)argArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: fixnump \"" + dis + "\" ");
                return false;
            }

            // The coordinates must be LISP reals, so an integer such as 5 is rejected here and
            // must be passed as 5.0.
            if (tvs[1].TypeCode != (short)LispDataType.Double)
            {
                string dis = Convert.ToString(((TypedValue)argArray.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp \"" + dis + "\" ");
                return false;
            }

            if (tvs[2].TypeCode != (short)LispDataType.Double)
            {
                string dis = Convert.ToString(((TypedValue)argArray.GetValue(2)).Value);
                EditorUtils.Write("\n; error: bad argument type: numberp \"" + dis + "\" ");
                return false;
            }

            // Get the x and y co-ord, z is irrelevant

            double x_coord = (double)((TypedValue)argArray.GetValue(1)).Value;
            // Only X and Y are read from the arguments; the label's Z is kept from the point
            // further down.
            double y_coord = (double)((TypedValue)argArray.GetValue(2)).Value;

            Point3d lc = new Point3d(x_coord, y_coord, 0.0);

            try
            {
                // The uint conversion runs inside this try. A negative number such as -1 throws,
                // the handler prints the message, and nil is returned. A real such as 12.5 is
                // rounded to an even neighbour, giving 12.
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Convert from display value "double" to unsigned int

                    var uint_point_number = System.Convert.ToUInt32(Point_number);

                    CogoPointCollection cgPoints = CivilApplication.ActiveDocument.CogoPoints;
                    // Get the cogo Point objects based on the Point ID
                    if (cgPoints.Contains(uint_point_number))
                    {
                        ObjectId objId = cgPoints.GetPointByPointNumber(uint_point_number);
                        // Opened for write because LabelLocation is assigned below.
                        CogoPoint cPoint = (CogoPoint)trans.GetObject(objId, OpenMode.ForWrite);

                        // this is needed to "reset" a wierd C3D bug
                        // the the z co-ord is for the label location
                        // is embedded in the geometry point. 

                        cPoint.ResetLabelLocation();

                        // The Z value is read after ResetLabelLocation, so the new label location
                        // takes X and Y from the arguments and Z from the reset label.
                        lc = new Point3d(x_coord, y_coord, cPoint.LabelLocation.Z);

                        cPoint.LabelLocation = lc;
                        retVar = true;
                    }
                    else
                    {
                        EditorUtils.Write("\nError: Point number " + uint_point_number.ToString() + " not found. ");
                    }
                    // The commit also runs when the number was not found; nothing was changed in
                    // that case.
                    trans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }

            // True only when the point was found and its label moved without an exception.
            return retVar;
        }

        /// <summary>
        /// Called as (smGetPointLocation number) and returns the label location, not the point's
        /// own coordinates, as a list of three reals.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("smGetPointLocation")]
        public ResultBuffer smGetPointLocation(ResultBuffer resBuf)
        {
            ResultBuffer resultBuffer = new ResultBuffer();

            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }

            System.Array argArray = resBuf.AsArray();

            // Only an upper bound is checked here, unlike the exact count required by
            // smSetPointLocation.
            if (argArray.Length > 1)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] tvs = resBuf.AsArray();

            object Point_number = null;

            // Same point-number rules as smSetPointLocation: short, int or real, converted to uint
            // in the try below.
            if (tvs[0].TypeCode == (short)LispDataType.Int16)
            {
                Point_number = (short)tvs[0].Value;
            }
            else if (tvs[0].TypeCode == (short)LispDataType.Int32)
            {
                Point_number = (Int32)tvs[0].Value;

            }
            else if (tvs[0].TypeCode == (short)LispDataType.Double)
            {
                Point_number = (double)tvs[0].Value;
            }
            else
            {
                string dis = Convert.ToString(((TypedValue)argArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: fixnump \"" + dis + "\" ");
                return null;
            }

            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Convert from display value "double" to unsigned int

                    var uint_point_number = System.Convert.ToUInt32(Point_number);

                    CogoPointCollection cgPoints = CivilApplication.ActiveDocument.CogoPoints;
                    // Get the cogo Point objects based on the Point ID
                    if (cgPoints.Contains(uint_point_number))
                    {
                        ObjectId objId = cgPoints.GetPointByPointNumber(uint_point_number);
                        CogoPoint cPoint = (CogoPoint)trans.GetObject(objId, OpenMode.ForRead);

                        Point3d lc = cPoint.LabelLocation;

                        Double x_coord = lc.X;
                        Double y_coord = lc.Y;
                        Double z_coord = lc.Z;

                        // Three separate reals are added, so LISP receives a list such as (100.0
                        // 200.0 0.0).
                        resultBuffer.Add(new TypedValue((int)LispDataType.Double, x_coord));
                        resultBuffer.Add(new TypedValue((int)LispDataType.Double, y_coord));
                        resultBuffer.Add(new TypedValue((int)LispDataType.Double, z_coord));
                    }
                    else
                    {
                        EditorUtils.Write("\nError: Point number " + uint_point_number.ToString() + " not found. ");
                    }
                    trans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
            }

            // When the point is missing or an exception occurs, the buffer is returned with
            // nothing added.
            return resultBuffer;
        }

        /// <summary>
        /// Called as (smGetPointNumbers) with no arguments and returns a list of every point number
        /// in the drawing.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("smGetPointNumbers")]
        public ResultBuffer smGetPointNumbers(ResultBuffer resBuf)
        {
            ResultBuffer resultBuffer = new ResultBuffer();

            if (resBuf != null)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }

            uint wrtflag = 0;

            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    CogoPointCollection cgPoints = CivilApplication.ActiveDocument.CogoPoints;

                    if (cgPoints.Count > 0)
                    {
                        // ListBegin and ListEnd wrap the numbers so that LISP receives one list,
                        // for example (1 2 5), and not separate values.
                        resultBuffer.Add(new TypedValue((short)LispDataType.ListBegin));
                        foreach (ObjectId objId in cgPoints)
                        {

                            CogoPoint cogoPoint =
                                (CogoPoint)trans.GetObject(objId, OpenMode.ForRead);

                            // Each PointNumber is cast to Int32 so that it can be returned as a
                            // LISP integer.
                            Int32 pn = (Int32)cogoPoint.PointNumber;

                            resultBuffer.Add(new TypedValue((Int32)LispDataType.Int32, pn));

                            wrtflag++;

                        }

                        resultBuffer.Add(new TypedValue((short)LispDataType.ListEnd));
                    }
                    trans.Commit();
                }

                // wrtflag counts the numbers written; it stays 0 when the drawing has no points,
                // so nil is returned instead of an empty list.
                if (wrtflag == 0) return null;

                return resultBuffer;
            }
            catch
            {
                // Any exception while reading points also yields nil, so the caller cannot tell an
                // error from an empty drawing.
                return null;

            }
        }
        /// <summary>
        /// Called as (smGetPointCount) with no arguments. It returns 0 both on an argument error or
        /// exception and for a drawing with no points.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunction("smGetPointCount")]
        public int smGetPointCount(ResultBuffer resBuf)
        {
            if (resBuf != null)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return 0;
            }

            uint point_count = 0;

            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    CogoPointCollection cgPoints = CivilApplication.ActiveDocument.CogoPoints;

                    // Count is read directly from the collection without opening any point
                    // objects.
                    point_count = cgPoints.Count;
                    trans.Commit();
                }

                return (Int32)point_count;
            }
            catch
            {
                return 0;

            }
        }
    }
}
