/*
 * Checks the running AutoCAD version when the extension loads, stops outside 24.1 to 24.3
 * inclusive, and otherwise prints a startup message; Terminate does nothing.
 */
using System;
namespace VellaVo.ACADTools
{
    public class Initialization : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        void Autodesk.AutoCAD.Runtime.IExtensionApplication.Initialize()
        {
            double acVersion = SMTools.AutoCADVersion();
            if (acVersion < 24.1 || 24.3 < acVersion)
            {
                EditorUtils.Write("\nWarning: Cannot load SmartSMStyle26.dll It was written for AutoCAD 2022 to 2024. ");
                // The exception ends Initialize after the warning and before the startup message.
                throw new System.Exception();
            }
            EditorUtils.Write("\nInitializing - SmartSMStyle26.dll ");
        }

        void Autodesk.AutoCAD.Runtime.IExtensionApplication.Terminate()
        {
            return;
        }
    }
}
