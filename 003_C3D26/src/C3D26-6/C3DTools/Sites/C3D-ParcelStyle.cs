using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using CivilApplication = Autodesk.Civil.ApplicationServices.CivilApplication;

namespace VellaVo.C3DTools.Sites
{
    public class ParcelStyleManager
    {
        public static bool Exists(string styleName)
        {
            ObjectId styleId = GetParcelStyleId(styleName);
            return styleId != ObjectId.Null;
        }
        public static ObjectId GetParcelStyleId(string styleName)
        {
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                CivilDocument civDoc = CivilApplicationManager.ActiveCivilDocument;
                ParcelStyleCollection pStyles = civDoc.Styles.ParcelStyles;

                foreach (ObjectId id in pStyles)
                {
                    ParcelStyle style = id.GetObject(OpenMode.ForRead) as ParcelStyle;
                    if (styleName == style.Name)
                    {
                        tr.Commit();
                        return id;
                    }
                }
                tr.Abort();
            }

            return ObjectId.Null;
        }
        public static List<string> GetParcelStyleLst()
        {
            List<string> out_lst = new List<string>();

            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            ParcelStyleCollection pStyles = civDoc.Styles.ParcelStyles;
            if (0 < pStyles.Count)
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId ID in pStyles)
                    {
                        ParcelStyle pStyle = tr.GetObject(ID, OpenMode.ForRead) as ParcelStyle;
                        out_lst.Add(pStyle.Name);
                    }
                    tr.Commit();
                }
            }
            out_lst.Sort();
            return out_lst;
        }
    }
}
