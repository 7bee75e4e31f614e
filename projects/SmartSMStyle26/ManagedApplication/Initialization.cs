/*
 * Checks the running AutoCAD version at load and registers the quit handler from SMReactors only
 * when the version is in range; otherwise it throws and stops initialization.
 */
using System;
using Autodesk.AutoCAD.Runtime;

using VellaVo.ACADTools;

namespace ManagedApplication
{
    public class Initialization : IExtensionApplication
    {
        // Init process 
        public void Initialize()
        {
            double ver = VellaVo.ACADTools.SMTools.AutoCADVersion();

            // Both bounds are inclusive: 24.1 and 24.3 pass, while 24.0 or 24.4 fails.
            if (ver < 24.1 || 24.3 < ver)
            {
                VellaVo.ACADTools.EditorUtils.Write("\nWarning: Cannot load SmartSMRMV26.dll. It was written for AutoCAD 2022 to 2024. ");
                throw new System.Exception();
            }

            VellaVo.ACADTools.SMReactors.LorreZoReactors();
        }

        // Clean-up methods
        public void Terminate()
        {

        }
    }
}
