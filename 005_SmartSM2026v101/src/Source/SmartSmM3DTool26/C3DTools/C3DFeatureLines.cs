using System;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using VellaVo.ACADTools;

namespace VellaVo.C3DTools
{
   internal class C3DFeatureLines
    {
      [LispFunction("smGetFeatureLineSite")]
        public string smGetFeatureLineSite(ResultBuffer resBuf)
        {
            string val = "";
            string ans = "";
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return ans;
            }
            Array lispArguments = resBuf.AsArray();
            int len = lispArguments.Length;
            if (len > 2)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return ans;
            }
            TypedValue[] args = resBuf.AsArray();
            if (args[0].TypeCode != (int)LispDataType.Text)
            {
                string invalidarg1 = System.Convert.ToString(((TypedValue)lispArguments.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + invalidarg1 + " ");
                return ans;
            }

            val = System.Convert.ToString(((TypedValue)lispArguments.GetValue(0)).Value);
            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    CivilDocument doc = CivilApplication.ActiveDocument;
                    ObjectIdCollection SiteIds = doc.GetSiteIds();
                    if (0 < SiteIds.Count)
                    {
                        foreach (ObjectId id in SiteIds)
                        {
                            Site civSite = (Site)tr.GetObject(id, OpenMode.ForRead);
                            if (val == civSite.Name)
                            {
                                ans = civSite.Handle.ToString();
                            }

                        }

                    }

                    tr.Commit();
                }

                return ans;
            }
            catch (System.Exception ex)
            {
                EditorUtils.Write("\nException Message is  : " + ex.Message.ToString());
                return ans;
            }
        }
    }
}
