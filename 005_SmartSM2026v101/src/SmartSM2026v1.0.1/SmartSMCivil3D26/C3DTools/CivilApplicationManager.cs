using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace VellaVo.C3DTools {
    public class CivilApplicationManager {
        public const string m_sSitelessName = "*Siteless*";
        public static CivilDocument ActiveCivilDocument {
            get {
                return CivilApplication.ActiveDocument;
            }
        }
    }
}
