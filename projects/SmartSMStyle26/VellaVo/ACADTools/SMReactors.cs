/*
 * Attaches and detaches application-level event handlers. On quit, if no documents are open, a
 * ribbon tab is removed through SMCUI. LorreZoReactorRemove detaches the quit handler and
 * ApplicationMenu_Opening.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices.Events;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;

using Autodesk.AutoCAD.DatabaseServices;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace VellaVo.ACADTools
{
    public class SMReactors
    {
        public static void LorreZoReactors()
        {
            Application.BeginQuit += Application_BeginQuit;
        }

        public static void LorreZoReactorRemove()
        {
            ComponentManager.UIElementActivated -= ApplicationMenu_Opening;
            Application.BeginQuit -= Application_BeginQuit;
        }

        // Remove the ribbon items when quitting with no open documents
        private static void Application_BeginQuit(object sender, EventArgs e)
        {
            var acDocMgr = Application.DocumentManager;

            // With one or more documents still open, quitting leaves the tab in place.
            if (acDocMgr.Count == 0)
            {
                LorreZo.SMCUI.SmRemoveTab(new ResultBuffer());
            }
        }

        private static void ApplicationMenu_Opening(object sender, System.EventArgs e)
        {
            // Running this handler detaches itself and the quit handler, so neither runs again
            // until they are re-added.
            LorreZoReactorRemove();
        }
    }
}
