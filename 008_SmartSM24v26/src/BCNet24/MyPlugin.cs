using System;
using System.Collections.Generic;

using Teigha.Runtime;
using Bricscad.EditorInput;
using Bricscad.ApplicationServices;

namespace VellaVo.BCTools
{
    public class MyPlugin : IExtensionApplication
    {

        public static double BricsCADVersion()
        {
            System.Version vers = Bricscad.ApplicationServices.Application.Version;
            double version = vers.Major + vers.Minor / 10.0;
            return version;
        }



        // Test if BricsCAD Civil Tools are installed
        public static Boolean IsBricsCAD()
        {
            Boolean isBC = false;

            List<string> modules = GetLoadedAssemblies();
            isBC = SystemObjects.DynamicLinker.GetLoadedModules().Contains("civil_db.tx".ToLower());
            return isBC;
        }

        public static List<string> GetLoadedAssemblies()
        {
            // Get the current application domain for the current thread. 
            System.AppDomain currentDomain = System.AppDomain.CurrentDomain;
            // Get all Assemblies in the AppDomain
            System.Reflection.Assembly[] assems = currentDomain.GetAssemblies();


            List<string> modules = new List<string>();
            foreach (System.Reflection.Assembly assem in assems)
            {
                // get the manifest module name of each assembly
                string moduleFn = assem.ManifestModule.Name;
                string assemName = assem.FullName;
                if (assemName.Contains("Version="))
                {
                    assemName = assemName.Substring(assemName.IndexOf("Version=") + "Version=".Length);
                    assemName = assemName.Remove(assemName.IndexOf(','));
                }
                else assemName = "";

                modules.Add(moduleFn.ToUpper());
            }
            return modules;
        }

        void IExtensionApplication.Initialize()
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            double version = BricsCADVersion();

            Boolean isBC = IsBricsCAD();

            if ((version < 24.0) || (version > 24.9))
            {
                ed.WriteMessage("\nWarning: Cannot load SmartSMCivil24BC.dll. It was written for BricsCAD v24. ");
                throw (new System.Exception());
            }
            if (!isBC)
            {
                ed.WriteMessage("\nWarning: Cannot load SmartSMCivil24BC.dll. BricsCAD Civil tools not loaded. ");
                throw (new System.Exception());
            }
        }
        void IExtensionApplication.Terminate()
        {
        }
    }
}
