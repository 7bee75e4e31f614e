/*
 * Registers a quit-time handler that, when no drawing is open, removes this app's ribbon
 * customization.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LorreZo.Standard
{
    public class SMReactors
    {
        public static void LorreZoReactors()
        {
            // Each call adds one more subscription; Initialize calls it once.
            Application.BeginQuit += new BeginQuitEventHandler(Application_BeginQuit);
        }

        private static void Application_BeginQuit(object sender, System.EventArgs e)
        {
            DocumentCollection dm = Application.DocumentManager;

            // With documents still open, the handler does nothing.
            if (dm.Count == 0)
            {
                //Remove Tab sep 25
                ResultBuffer resBuf = new ResultBuffer();
                // SmRemoveTab ignores its argument, so an empty buffer suffices.
                SMCUI.SmRemoveTab(resBuf);
                //End remove tab
            }

        }
    }

}
