/*
 * Looks up Civil 3D profile views by the name of the alignment they belong to. Each method checks
 * the alignment with C3DAlignment, opens it read-only in its own transaction on the working
 * database and walks the ids from GetProfileViewIds, matching views by exact name.
 * GetProfileViewLst returns the sorted view names and GetProfileViewId returns the first matching
 * id, which Exists is built on. The LISP function smGetProfileViewSpilt repeats the same walk to
 * return a view's split stations and datums. Exceptions inside each transaction are caught and
 * dropped, so a failed lookup ends with an empty list, a null id or nil rather than an error.
 */
#region Namespaces
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;

using System;
using System.Collections.Generic;


using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using VellaVo.ACADTools;


#endregion


namespace VellaVo.C3DTools
{
    public class C3DProfileViews
    {
        /// <summary>
        /// Get profile view list given aligment name
        /// </summary>
        /// <param name="algnName"></param>
        /// <returns></returns>
        public static List<string> GetProfileViewLst(string algnName)
        {
            List<string> lst = new List<string>();
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            // A missing alignment skips the lookup entirely, so the method returns an empty list
            // rather than failing.
            if (!C3DAlignment.ExistAlignment(algnName))
            {
            }
            else
            {
                ObjectId alignId = C3DAlignment.GetAlignmentId(algnName);
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Alignment alg = (Alignment)tr.GetObject(alignId, OpenMode.ForRead);

                        // The alignment itself lists the profile views drawn for it, so views of
                        // other alignments never appear here.
                        var profileViewIds = alg.GetProfileViewIds();

                        if (0 < profileViewIds.Count)
                        {
                            foreach (ObjectId proId in profileViewIds)
                            {
                                // Each view is read in its own try, so an id that fails to open or
                                // is not a ProfileView is skipped and the other names are still
                                // collected.
                                try
                                {
                                    var profileView = (ProfileView)tr.GetObject(proId, OpenMode.ForRead);
                                    lst.Add(profileView.Name);
                                }
                                catch (System.Exception ex)
                                {
                                    string msg = ex.Message;
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        string msg = ex.Message;
                    }
                    // Commit runs even after a caught exception; the transaction only opened
                    // objects for read, so committing just ends it.
                    tr.Commit();
                }
            }
            // Sorted with the default string comparer, so the order does not follow the
            // alignment's view order; e.g. views "PV-2" and "PV-1" come back as "PV-1", "PV-2".
            lst.Sort();
            return lst;
        }

        /// <summary>
        /// Check if this alignment and its profile view exists
        /// </summary>
        /// <param name="alignName"></param>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public static bool Exists(string alignName, string viewName)
        {
            // True only when the alignment exists and one of its views has exactly this name; the
            // comparison is case-sensitive.
            return GetProfileViewId(alignName, viewName) != ObjectId.Null;
        }


        #region Get/Set ProfileView data structure
        /// <summary>
        /// ProfileView data structure
        /// </summary>
        public class ProfileViewData
        {
            public string name;
            public double startStation;
            public double endStation;
            public double startElevation;
            public double endElevation;
            public Point3d basePt;
            public Point3d topPt;
            public double verticalScale;
            public bool leftToRight;
            public ObjectId objId;
            public string hndId;

            /// <summary>
            /// Defaults are an empty name and handle, zero stations and elevations, points at the
            /// origin, a vertical scale of 4.0, left-to-right direction and a null id.
            /// </summary>
            public ProfileViewData()
            {
                name = "";
                startStation = 0.0;
                endStation = 0.0;
                startElevation = 0.0;
                endElevation = 0.0;
                basePt = new Point3d();
                topPt = new Point3d();
                verticalScale = 4.0;
                leftToRight = true;
                objId = ObjectId.Null;
                hndId = "";
            }

            /// <summary>
            /// Copies every argument into the matching field in parameter order; no value is
            /// checked.
            /// </summary>
            public ProfileViewData(string nm, double start, double end, double sElv, double eElv,
                Point3d bPt, Point3d tPt, double scl, bool ltr, ObjectId oId, string Id)
            {
                name = nm;
                startStation = start;
                endStation = end;
                startElevation = sElv;
                endElevation = eElv;
                basePt = bPt;
                topPt = tPt;
                verticalScale = scl;
                leftToRight = ltr;
                objId = oId;
                hndId = Id;
            }
        }
        #endregion

        /// <summary>
        /// get profile ID by name
        /// </summary>
        /// <param name="algnName"></param>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public static ObjectId GetProfileViewId(string algnName, string viewName)
        {

            // Stays Null unless a view matches, so a missing alignment, an alignment without views
            // or an unknown name all return ObjectId.Null.
            ObjectId pvId = ObjectId.Null;

            if (!C3DAlignment.ExistAlignment(algnName))
            {
            }
            else
            {
                ObjectId alignId = C3DAlignment.GetAlignmentId(algnName);
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Alignment alg = (Alignment)tr.GetObject(alignId, OpenMode.ForRead);

                        var profileViewIds = alg.GetProfileViewIds();

                        if (0 < profileViewIds.Count)
                        {
                            // Unlike GetProfileViewLst, there is no per-view try here: an id that
                            // fails to open ends the whole search through the outer catch,
                            // returning Null even if a later view would match.
                            foreach (ObjectId proId in profileViewIds)
                            {
                                var profileView = (ProfileView)tr.GetObject(proId, OpenMode.ForRead);
                                if (profileView.Name == viewName)
                                {
                                    pvId = proId;
                                    // Stops at the first match, so if two views of the alignment
                                    // share a name the one listed first wins.
                                    break;
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        string msg = ex.Message;
                    }
                    tr.Commit();
                }
            }
            return pvId;
        }

        /// <summary>
        /// get spilt info of a profile view
        /// </summary>
        /// <param name="resBuf"></param>
        /// <returns></returns>
        [LispFunction("smGetProfileViewSpilt")]
        public ResultBuffer smGetProfileViewSpilt(ResultBuffer resBuf)
        {
            // Collects the result as flat LISP tokens: each split line adds ListBegin, station,
            // adjusted datum and ListEnd, so two splits at stations 0 and 500 with datums 100 and
            // 80 read in LISP as ((0.0 100.0) (500.0 80.0)).
            ResultBuffer resEntBuf = new ResultBuffer();

            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }

            // Expects exactly two string arguments, the alignment name and then the view name; any
            // other count or type prints a LISP-style error and returns nil.
            var args = resBuf.AsArray();

            if (args.Length < 2)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            if (2 < args.Length)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }

            TypedValue[] vals = resBuf.AsArray();

            if (vals[0].TypeCode != (int)LispDataType.Text)
            {
                string sarg0 = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                EditorUtils.Write($"\n; error: bad argument type: stringp {sarg0} ");
                return null;
            }

            if (vals[1].TypeCode != (int)LispDataType.Text)
            {
                string sarg1 = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                EditorUtils.Write($"\n; error: bad argument type: stringp {sarg1} ");
                return null;
            }

           
            var algnName = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            var viewName = Convert.ToString(((TypedValue)args.GetValue(1)).Value);

            ObjectId alignId = ObjectId.Null;
            // An unknown alignment adds no pairs to the buffer and goes straight to the end of the
            // method.
            if (!C3DAlignment.ExistAlignment(algnName))
            {
            }
            else
            {

                alignId = C3DAlignment.GetAlignmentId(algnName);
                
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Alignment alg = (Alignment)tr.GetObject(alignId, OpenMode.ForRead);

                        var profileViewIds = alg.GetProfileViewIds();

                        if (0 < profileViewIds.Count)
                        {
                            foreach (ObjectId proId in profileViewIds)
                            {
                                var profileView = (ProfileView)tr.GetObject(proId, OpenMode.ForRead);
                                if (profileView.Name == viewName)
                                {
                                    ProfileViewSplitDataCollection spCol = profileView.SplitDataLines;

                                    int cn = spCol.Count;
                                    // A view with at most one split line returns nil at once;
                                    // leaving the using block disposes the transaction without
                                    // reaching Commit.
                                    if (1 < cn)
                                    {

                                        foreach (ProfileViewSplitData spData in spCol)
                                        {

                                            double stn = spData.SplitStation;
                                            double avt = spData.AdjustedDatum;

                                            resEntBuf.Add(new TypedValue((int)LispDataType.ListBegin));
                                            resEntBuf.Add(new TypedValue((int)LispDataType.Double, stn));
                                            resEntBuf.Add(new TypedValue((int)LispDataType.Double, avt));
                                            resEntBuf.Add(new TypedValue((int)LispDataType.ListEnd));
                                        }
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                    // Only the first view with the requested name is reported.
                                    break;
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // An exception partway through keeps the pairs already added to the
                        // buffer.
                        string msg = ex.Message;
                    }
                    tr.Commit();
                }
            }

            if (resEntBuf == new ResultBuffer())
            {
                resEntBuf = null;
            }

            return resEntBuf;
        }

    }
}
