/*
 * Looks up the active Civil 3D document's parcel styles by name and lists their names in sorted
 * order. Each lookup opens and ends its own transaction on the working database and reads styles
 * only, so callers need no transaction of their own.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System.Collections.Generic;

namespace VellaVo.C3DTools.Sites {
    public class ParcelStyleManager {
        public static bool Exists(string styleName) {
            var stId = GetStyleId(styleName);
            return stId != ObjectId.Null;
        }
        public static ObjectId GetStyleId(string styleName) {
            using (var tr = HostApplicationServices.WorkingDatabase.
                TransactionManager.StartTransaction()) {
                CivilDocument civDoc = CivilApplicationManager.ActiveCivilDocument;
                ParcelStyleCollection styles = civDoc.Styles.ParcelStyles;
                foreach (ObjectId id in styles) {
                    ParcelStyle st = id.GetObject(OpenMode.ForRead) as ParcelStyle;
                    // The comparison is exact and case-sensitive, and the first match returns, so
                    // with duplicate names the earlier style in the collection wins.
                    if (styleName == st.Name) {
                        tr.Commit();
                        return id;
                    }
                }
                tr.Abort();
            }
            // A null id means no match, and Exists relies on this.
            return ObjectId.Null;
        }
        public static List<string> GetStyleLst() {
            List<string> styleLst = new List<string>();
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            ParcelStyleCollection styles = civDoc.Styles.ParcelStyles;
            // When there are no styles, no transaction is started and the result is an empty list.
            if (0 < styles.Count) {
                using (var tr = HostApplicationServices.WorkingDatabase.
                    TransactionManager.StartTransaction()) {
                    foreach (ObjectId id in styles) {
                        ParcelStyle st = tr.GetObject(id, OpenMode.ForRead) as ParcelStyle;
                        styleLst.Add(st.Name);
                    }
                    tr.Commit();
                }
            }
            // The default string comparer sorts the names, so their order need not follow the
            // collection's order.
            styleLst.Sort();
            return styleLst;
        }
    }
}
