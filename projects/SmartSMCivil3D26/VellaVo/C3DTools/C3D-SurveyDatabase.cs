/*
 * Exposes a LISP-callable function that opens the Civil 3D survey project named "Test" if it is
 * not already open. It also provides a static helper that returns the active Civil document, which
 * the surface style lookups use to reach the style collections. The LISP function walks
 * CivilApplication.SurveyProjects inside a transaction on the working database and catches every
 * exception. As a result, a missing project or a failed open still returns the same empty result
 * buffer.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.SettingsGroups;


namespace VellaVo.C3DTools
{
    class C3DSurveyDB
    {
        #region C3D-AutoCAD共用函數
        [LispFunction("smGetSurveyProject")]
        public ResultBuffer SmGetSurveyProject(ResultBuffer resBuf)
        {
            ResultBuffer rb = new ResultBuffer();
            string projName = "Test";
            try
            {
                using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    SurveyProjectCollection projs = Autodesk.Civil.ApplicationServices.CivilApplication.SurveyProjects;
                    foreach (SurveyProject proj in projs)
                    {
                        string iname = proj.ProjectName;
                        // The name match is exact and case-sensitive, and the loop visits every
                        // project with that name, not only the first.
                        if (projName == iname)
                        {
                            try
                            {
                                if (!proj.IsOpen())
                                {
                                    proj.Open(true);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
            return rb;
        }
        #endregion
    }

    public class CivilApplicationManager
    {
        #region Constants
        public const string m_sSitelessName = "*Siteless*";
        #endregion

        #region Properties
        public static CivilDocument ActiveCivilDocument
        {
            get { return CivilApplication.ActiveDocument; }
        }
        #endregion
    }
}
