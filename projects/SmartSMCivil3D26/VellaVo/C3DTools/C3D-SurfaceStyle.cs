/*
 * Looks up, lists and creates surface styles in the active Civil 3D document's style collection.
 * Lookups match a style by exact name inside a short-lived transaction on the working database and
 * return ObjectId.Null when nothing matches, which Exists turns into a boolean. The listing reads
 * every style name and returns them sorted, or an empty list when there are none. CreateDefault
 * adds a style under the given name and sets its plan contour display and intervals before
 * committing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using CivilApplication = Autodesk.Civil.ApplicationServices.CivilApplication;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace VellaVo.C3DTools
{
    public class SurfaceStyleManager
    {
        public static bool Exists(string styleName)
        {
            ObjectId styleId = GetStyleId(styleName);
            return styleId != ObjectId.Null;
        }
        public static ObjectId GetStyleId(string styleName)
        {
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                CivilDocument civDoc = CivilApplicationManager.ActiveCivilDocument;
                SurfaceStyleCollection surfStyles = civDoc.Styles.SurfaceStyles;
                foreach (ObjectId id in surfStyles)
                {
                    // id.GetObject opens through the transaction started above, so that
                    // transaction must stay active for the whole loop.
                    SurfaceStyle style = id.GetObject(OpenMode.ForRead) as SurfaceStyle;
                    // C# string equality is ordinal and case-sensitive, so "Road" and "road" count
                    // as different styles.
                    if (styleName == style.Name)
                    {
                        tr.Commit();
                        return id;
                    }
                }
                // This is reached only when no name matched, and nothing was changed, so aborting
                // loses nothing.
                tr.Abort();
            }

            return ObjectId.Null;
        }
        public static List<string> GetStyleLst()
        {
            List<string> out_lst = new List<string>();

            CivilDocument civDoc = CivilApplicationManager.ActiveCivilDocument;
            SurfaceStyleCollection surfStyles = civDoc.Styles.SurfaceStyles;
            // With an empty collection no transaction is opened, and the list returned is empty.
            if (0 < surfStyles.Count)
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in surfStyles)
                    {
                        SurfaceStyle style = tr.GetObject(id, OpenMode.ForRead) as SurfaceStyle;
                        out_lst.Add(style.Name);
                    }
                    tr.Commit();
                }
            }
            // Sort uses the default comparer for the current culture, not the order of the
            // collection.
            out_lst.Sort();
            return out_lst;
        }
        public static void CreateDefault(string styleName)
        {
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {   //建立曲面樣式
                CivilDocument civDoc = CivilApplication.ActiveDocument;
                SurfaceStyleCollection surfStyles = civDoc.Styles.SurfaceStyles;

                ObjectId newId = surfStyles.Add(styleName);
                SurfaceStyle style = newId.GetObject(OpenMode.ForWrite) as SurfaceStyle;

                DisplayStyle vDisp_1 = style.GetDisplayStylePlan(SurfaceDisplayStyleType.MajorContour);
                vDisp_1.Visible = true;
                vDisp_1.Color = Color.FromRgb(255, 255, 0);

                style.ContourStyle.BaseElevationInterval = 5.0;
                style.ContourStyle.MajorContourInterval = 20.0;

                DisplayStyle vDisp_2 = style.GetDisplayStylePlan(SurfaceDisplayStyleType.MinorContour);
                vDisp_2.Visible = true;
                vDisp_2.Color = Color.FromRgb(0, 255, 0);

                // Without this commit, disposing the transaction rolls back both the new style and
                // its contour settings.
                tr.Commit();
            }
        }
    }
}
