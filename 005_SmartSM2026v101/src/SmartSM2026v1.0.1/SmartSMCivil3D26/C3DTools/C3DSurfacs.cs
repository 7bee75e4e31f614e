using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.AutoCAD.Runtime;

namespace VellaVo.C3DTools {
    class C3DSurveyDB {
        [LispFunction("smGetSurveyProject")]
        public ResultBuffer smGetSurveyProject(ResultBuffer resBuf) {
            ResultBuffer res = new ResultBuffer();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            string prjName = "Test";
            try {
                using (var tr = HostApplicationServices.WorkingDatabase.
                    TransactionManager.StartTransaction()) {
                    SurveyProjectCollection surveyProjCol = CivilApplication.SurveyProjects;

                    foreach (SurveyProject sp in surveyProjCol) {
                        string pn = sp.ProjectName;
                        if (prjName == pn) {
                            try {
                                if (!sp.IsOpen()) {
                                    sp.Open(true);
                                }
                            } catch { }
                        }
                    }
                }
            } catch { }

            return res;
        }
    }
}
