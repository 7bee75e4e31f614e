using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;



using VellaVo.ACADTools;

namespace VellaVo.C3DTools
{
    public class MyPlugin : IExtensionApplication
    {
        void IExtensionApplication.Initialize()
        {
            // Do plug-in application initialization here.
            double acadVersion = SMSetup.AutoCADVersion();
            bool isCivil3D = SMSetup.IsCivil3D();
            if (isCivil3D == false || acadVersion < 24.1 || acadVersion > 24.3)
            {
                EditorUtils.Write("\nWarning: Cannot load SmartSMCivil3D26.dll. It was written for Civil 3D 2022 to 2024. "); 
                throw new System.Exception();
            }
            EditorUtils.Write("\nInitializing - SmartSMCivil3D26.dll "); 
        }

        void IExtensionApplication.Terminate()
        {
        }


    }
}
