/*
 * Exposes a LISP function that takes a Civil 3D site name and returns that site's handle as a
 * string. It returns an empty string when the arguments are bad, nothing matches or an error
 * occurs. Argument errors are echoed to the command line in the style of AutoLISP error messages
 * before returning. The lookup opens each site of the active Civil document read-only inside one
 * transaction and compares names exactly.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using System;
using VellaVo.ACADTools;

namespace VellaVo.C3DTools
{
    class C3DFeatureLines
    {

        [LispFunction("smGetFeatureLineSite")]
        public string smGetFeatureLineSite(ResultBuffer resBuf)
        {
            string selectedFetSiteName;
            // Starts empty so that every early return hands LISP an empty string rather than a
            // partial result.
            string selectedFetSiteHandle = "";
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return selectedFetSiteHandle;
            }
            Array resBufArray = resBuf.AsArray();

            int numOfArgs = resBufArray.Length;
            // Up to two arguments are accepted but only the first is read; a call with no
            // arguments arrives as a null buffer and is handled above.
            if (numOfArgs > 2)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return selectedFetSiteHandle;
            }
            TypedValue[] args = resBuf.AsArray();
            
            //STRING Check
            if (args[0].TypeCode != (int)LispDataType.Text)
            {
                string argValue = Convert.ToString(((TypedValue)resBufArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + argValue + " ");
                return selectedFetSiteHandle;
            }

            selectedFetSiteName = Convert.ToString(((TypedValue)resBufArray.GetValue(0)).Value);
            try
            {
                Database db = HostApplicationServices.WorkingDatabase;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    CivilDocument doc = CivilApplication.ActiveDocument;
                    ObjectIdCollection siteIds = doc.GetSiteIds();
                    if (0 < siteIds.Count)
                    {
                        foreach (ObjectId siteId in siteIds)
                        {
                            Site fetSite = (Site)tr.GetObject(siteId, OpenMode.ForRead);
                            // The comparison is case-sensitive and the loop does not stop at a
                            // match, so if two sites share the name, the handle of the later one
                            // in the collection is kept.
                            if (selectedFetSiteName == fetSite.Name)
                            {
                                selectedFetSiteHandle = fetSite.Handle.ToString();
                            }
                            
                        }
                    }
                    // Nothing is modified here; committing just ends the read-only transaction
                    // normally.
                    tr.Commit();
                }
                return selectedFetSiteHandle;

            }
            catch (System.Exception ex)
            {
                // Any failure while reading sites is reported, and whatever handle was found
                // before it is returned, which is usually empty.
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
                return selectedFetSiteHandle;
            }
        }
    }//Class
}//Namespace
