/*
 * Finds profile styles and profile label set styles of the active Civil 3D document by name. Each
 * method walks the matching style collection from CivilDocument.Styles inside a transaction on the
 * working database and opens each style read-only. The list methods return all names sorted, and
 * the id methods return the first exact name match or ObjectId.Null. Exists is GetStyleId compared
 * with Null.
 */
#region Namespaces
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;

using System.Collections.Generic;
#endregion

namespace VellaVo.C3DTools
{
    /// <summary>
    /// Profile Style Manager
    /// </summary>
    public class ProfileStyleManager
    {

        #region Get Style Id
        /// <summary>
        /// test if a profile style name exists
        /// </summary>
        /// <param name="styleName"></param>
        /// <returns></returns>
        public static bool Exists(string styleName)
        {
            // Costs a scan of the style collection, since GetStyleId reads each style in turn
            // until a name matches.
            ObjectId id = GetStyleId(styleName);
            return id != ObjectId.Null;
        }

        /// <summary>
        /// get ObjectId of a Profile Style
        /// </summary>
        /// <param name="styleName"></param>
        /// <returns></returns>
        public static ObjectId GetStyleId(string styleName)
        {
            // The transaction is started before the loop because ObjectId.GetObject below opens
            // objects through the top transaction of the working database.
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // Get a C3D document object 
                CivilDocument civDoc = CivilApplication.ActiveDocument;
                // profile style collection
                ProfileStyleCollection collection = civDoc.Styles.ProfileStyles;

                foreach (ObjectId Id in collection)
                {
                    ProfileStyle style = Id.GetObject(OpenMode.ForRead) as ProfileStyle;
                    if (styleName == style.Name)
                    {
                        // Commits before returning from inside the using block; the using
                        // statement then only disposes the transaction.
                        tr.Commit();
                        return Id;
                    }
                }
                // No style matched, so the read-only transaction is aborted and the method returns
                // Null.
                tr.Abort();
            }
            return ObjectId.Null;
        }


        /// <summary>
        /// Get profile style name list
        /// </summary>        
        public static List<string> GetStyleLst()
        {
            List<string> lst = new List<string>();
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ProfileStyleCollection collects = civDoc.Styles.ProfileStyles;

            // An empty collection skips the transaction and returns an empty list.
            if (0 < collects.Count)
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId collect in collects)
                    {
                        ProfileStyle style = (ProfileStyle)tr.GetObject(collect, OpenMode.ForRead);
                        lst.Add(style.Name);
                    }
                    tr.Commit();
                }
            }
            // Sorted by the default string comparer, so the order does not depend on the
            // collection's order.
            lst.Sort();
            return lst;
        }
        #endregion


        #region profile label set


        /// <summary>
        /// Get profile Label list
        /// </summary>        
        public static List<string> GetLabelSetStyleLst()
        {
            List<string> lst = new List<string>();
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            LabelSetStylesRoot lbStyles = civDoc.Styles.LabelSetStyles;
            ProfileLabelSetStyleCollection collects = lbStyles.ProfileLabelSetStyles;

            // Label set styles come from LabelSetStylesRoot, a collection separate from the
            // profile styles above; an empty one returns an empty list.
            if (0 < collects.Count)
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId collect in collects)
                    {
                        ProfileLabelSetStyle style = collect.GetObject(OpenMode.ForRead) as ProfileLabelSetStyle;
                        lst.Add(style.Name);
                    }
                    tr.Commit();
                }
            }
            lst.Sort();
            return lst;
        }

        /// <summary>
        /// Get labelf ObjectID
        /// </summary>
        /// <param name="labelSet"></param>
        /// <returns></returns>
        public static ObjectId GetLabelSetStyleId(string labelSet)
        {
            CivilDocument civDoc = CivilApplication.ActiveDocument;

            LabelSetStylesRoot lbStyles = civDoc.Styles.LabelSetStyles;
            ProfileLabelSetStyleCollection collects = lbStyles.ProfileLabelSetStyles;

            if (0 < collects.Count)
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId collect in collects)
                    {
                        ProfileLabelSetStyle style = collect.GetObject(OpenMode.ForRead) as ProfileLabelSetStyle;
                        // Exact, case-sensitive name match; the first match returns its id and
                        // later styles are not read.
                        if (style.Name == labelSet)
                        {
                            tr.Commit();
                            return collect;
                        }
                    }
                    tr.Commit();
                }
            }

            // Reached when the collection is empty or when no label set style has this name.
            return ObjectId.Null;
        }
        #endregion

    }
}
