/*
 * Registers MyPlugin as the BricsCAD extension application, so its Initialize runs when the
 * assembly loads. Initialize reads the host version and checks for the civil database module. If
 * either check fails, it writes a warning to the active editor and throws to refuse loading. The
 * static helpers give the version as a decimal number, the civil-module test and a list of loaded
 * assembly module names.
 */
using Teigha.Runtime;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;
[assembly: ExtensionApplication(typeof(VellaVo.BCTools.MyPlugin))]
namespace VellaVo.BCTools
{
    public class MyPlugin : IExtensionApplication
    {
        public static double BricsCADVersion()
        {
            System.Version version =
            Bricscad.ApplicationServices.Application.Version;
            // Major plus minor divided by ten, so version 27.2 gives 27 + 2/10 = 27.2; build and
            // revision are ignored.
            double ver = version.Major + (double)version.Minor / 10;
            return ver;
        }
        public static bool IsBricsCADCivil()
        {
            // True only when the dynamic linker lists civil_db.tx among its loaded modules.
            return Teigha.Runtime.SystemObjects.DynamicLinker.GetLoadedModules().Contains("civil_db.tx");
        }
        public static List<String> GetLoadedAssemblies()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            List<String> assemblyList = new List<String>();
            foreach (System.Reflection.Assembly assembly in assemblies)
            {
                var aName = assembly.ManifestModule.Name;
                String aVer = assembly.FullName;
                if (aVer.Contains("Version="))
                {
                    aVer = aVer.Substring(aVer.IndexOf("Version=") + ("Version=").Length);
                    aVer= aVer.Remove(aVer.IndexOf(','));
                }
                else
                    aVer = "";
                // Only the upper-cased manifest module name goes into the list.
                assemblyList.Add(aName.ToUpper());
            }
            return assemblyList;
        }
        #region Overrides IExtensionApplication
        void Teigha.Runtime.IExtensionApplication.Initialize()
        {
            // The editor is null when no document is open; the warnings are then skipped, but the
            // exceptions still abort loading.
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument?.Editor;
           double version = BricsCADVersion();
            Boolean isBricsCADCivil = IsBricsCADCivil();
            // Accepts 27.0 through 27.9, so 26.5 or 28.0 stops the load here.
            if (version < 27 || version > 27.9)
            {
                ed?.WriteMessage("\nWarning: Cannot load SmartSMCivil26BC.dll. It was written for BricsCAD v27. ");
                throw new System.Exception();
            }
            if (!isBricsCADCivil)
            {
                ed?.WriteMessage("\nWarning: Cannot load SmartSMCivil26BC.dll. BricsCAD Civil tools not loaded. ");
                throw new System.Exception();
            }
        }
        void Teigha.Runtime.IExtensionApplication.Terminate()
        {
        }
        #endregion Overrides IExtensionApplication
    }
}
