/*
 * Runs when AutoCAD loads the assembly: it checks the host version and, only if it is in range,
 * hooks the quit handler that removes this app's ribbon UI.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using LorreZo.Standard;
using System;

[assembly: ExtensionApplication(typeof(LorreZo.Initialization))]

namespace LorreZo
{
    public class Initialization : IExtensionApplication
    {
        public void Initialize()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            System.Version version = Application.Version;
            // Folds the version into one number, e.g. Major 25, Minor 1 gives 25 + 1/10.0 = 25.1,
            // so 25.x and 26.0 pass the check below while 26.1 fails.
            double acadVersion = version.Major + (version.Minor / 10.0);

            if (25.0 > acadVersion || acadVersion > 26)
            {
                ed.WriteMessage(
                    "\nWarning: Cannot load SmartSMRMV25-8.dll. It was written for AutoCAD 2025 to 2027. ");
                // Throwing aborts initialization, so the reactor below is never registered.
                throw new System.Exception();
            }
            SMReactors.LorreZoReactors();
        }

        public void Terminate()
        {
        }
    }
}
