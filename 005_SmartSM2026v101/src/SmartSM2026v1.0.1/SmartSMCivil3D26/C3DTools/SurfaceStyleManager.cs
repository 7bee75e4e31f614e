using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System.Collections.Generic;

namespace VellaVo.C3DTools {
    public class SurfaceStyleManager {
        public static bool Exists(string styleName) {
            var stId = GetStyleId(styleName);
            return stId != ObjectId.Null;
        }
        public static ObjectId GetStyleId(string styleName) {
            using (var tr = HostApplicationServices.WorkingDatabase.
                TransactionManager.StartTransaction()) {
                CivilDocument civDoc = CivilApplicationManager.ActiveCivilDocument;
                SurfaceStyleCollection styles = civDoc.Styles.SurfaceStyles;
                foreach (ObjectId id in styles) {
                    SurfaceStyle st = id.GetObject(OpenMode.ForRead) as SurfaceStyle;
                    if (styleName == st.Name) {
                        tr.Commit();
                        return id;
                    }
                }
                tr.Abort();
            }
            return ObjectId.Null;
        }
        public static List<string> GetStyleLst() {
            List<string> styleLst = new List<string>();
            CivilDocument civDoc = CivilApplicationManager.ActiveCivilDocument;
            SurfaceStyleCollection styles = civDoc.Styles.SurfaceStyles;
            if (0 < styles.Count) {
                using (var tr = HostApplicationServices.WorkingDatabase.
                    TransactionManager.StartTransaction()) {
                    foreach (ObjectId id in styles) {
                        SurfaceStyle st = tr.GetObject(id, OpenMode.ForRead) as SurfaceStyle;
                        styleLst.Add(st.Name);
                    }
                    tr.Commit();
                }
            }
            styleLst.Sort();
            return styleLst;
        }
        public static void CreateDefault(string styleName) {
            using (var tr = HostApplicationServices.WorkingDatabase.
                TransactionManager.StartTransaction()) {
                CivilDocument civDoc = CivilApplication.ActiveDocument;
                SurfaceStyleCollection styles = civDoc.Styles.SurfaceStyles;
                ObjectId id = styles.Add(styleName);
                SurfaceStyle st = id.GetObject(OpenMode.ForWrite) as SurfaceStyle;
                //  Major contours
                DisplayStyle ds = st.GetDisplayStylePlan(SurfaceDisplayStyleType.MajorContour);
                ds.Visible = true;
                ds.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(255, 255, 0);
                //  Contours
                st.ContourStyle.BaseElevationInterval = 5.0;
                st.ContourStyle.MajorContourInterval = 20.0;
                //  Minor contours
                ds = st.GetDisplayStylePlan(SurfaceDisplayStyleType.MinorContour);
                ds.Visible = true;
                ds.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(0, 255, 0);
                tr.Commit();
            }
        }
    }
}
