/*
 * Lets LISP set a Civil 3D section view's elevation range. smSetSectionViewElevations takes the
 * view's hexadecimal handle and a minimum and a maximum elevation, then checks the argument count
 * and types. It resolves the handle to the view in the active drawing and, within one transaction,
 * turns off the automatic elevation range and writes the two limits. It returns true only when the
 * limits were written; bad arguments print a LISP-style error, and every other failure returns
 * false.
 */
#region Namespaces
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Civil.ApplicationServices;

using Autodesk.Civil.DatabaseServices;

using System;

using VellaVo.ACADTools;
#endregion

namespace VellaVo.C3DTools
{
    public class C3DSectionViews
    {
        [LispFunction("smSetSectionViewElevations")]
        public bool smSetSectionViewElevations(ResultBuffer resBuf)
        {
            bool result = false;

            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }

            var args = resBuf.AsArray();

            if (args.Length < 3)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }
            if (3 < args.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return false;
            }

            TypedValue[] vals = resBuf.AsArray();

            if (vals[0].TypeCode != (int)LispDataType.Text)
            {
                string sarg0 = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                EditorUtils.Write($"\n; error: bad argument type: stringp {sarg0} ");
                return false;
            }

            // Each elevation may be a 16-bit or 32-bit integer or a real; anything else, such as a
            // string, is rejected as not a number.
            if (!(vals[1].TypeCode == (int)LispDataType.Int16 || vals[1].TypeCode == (int)LispDataType.Double) &&
                vals[1].TypeCode != (int)LispDataType.Int32)
            {
                string sarg1 = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                EditorUtils.Write($"\n; error: bad argument type: numberp {sarg1} ");
                return false;
            }
            if (!(vals[2].TypeCode == (int)LispDataType.Int16 || vals[2].TypeCode == (int)LispDataType.Double) &&
                vals[2].TypeCode != (int)LispDataType.Int32)
            {
                string sarg2 = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                EditorUtils.Write($"\n; error: bad argument type: numberp {sarg2} ");
                return false;
            }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            var secViewHdl = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            // Integers are widened to double, so (smSetSectionViewElevations "2A3F" 100 150) sets
            // 100.0 and 150.0.
            var elvMin = Convert.ToDouble(((TypedValue)args.GetValue(1)).Value);
            var elvMax = Convert.ToDouble(((TypedValue)args.GetValue(2)).Value);

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    // Parses the handle text as base 16, e.g. "2A3F" gives 10815; text that is not
                    // hexadecimal throws, the exception is caught, and the call returns false.
                    long hval = Convert.ToInt64(secViewHdl, 16);
                    Handle hnd = new Handle(hval);

                    ObjectId secViewId = db.GetObjectId(false, hnd, 0);

                    SectionView secView = (SectionView)tr.GetObject(secViewId, OpenMode.ForWrite);

                    // Equal or reversed limits change nothing and leave the result false.
                    if (elvMin < elvMax)
                    {
                        // turn off automatic elevation
                        if (secView.IsElevationRangeAutomatic)
                        {
                            secView.IsElevationRangeAutomatic = false;
                        }

                        // If the current maximum lies below the new minimum, it is first raised to
                        // elvMin + 1 so that the minimum is never set above the maximum; e.g. a
                        // current range of 100–110 and a request of 200–250 gives max 201, then
                        // min 200, then max 250.
                        if (secView.ElevationMax < elvMin)
                        {
                            secView.ElevationMax = elvMin + 1.0;
                        }

                        secView.ElevationMin = elvMin;
                        secView.ElevationMax = elvMax;

                        result = true;
                    }
                    else
                    {

                    }
                }
                catch (System.Exception ex)
                {
                    string msg = ex.Message;
                }

                // Commits the written limits; after a caught exception the commit still runs and
                // the result stays false.
                tr.Commit();
            }

            return result;
        }
    }
}
