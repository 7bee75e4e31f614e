using System.Collections.Generic;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using VellaVo.ACADTools;
using Ap = Autodesk.AutoCAD.ApplicationServices.Application;
using Core = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LorreZo
{
    class SMCUI
    {
        private static RibbonPanelSource getRibbonPanel(RibbonRoot ribbonRoot, string panelName)
        {
            RibbonPanelSourceCollection panelSources = ribbonRoot.RibbonPanelSources;
            RibbonPanelSource retVal = null;

            foreach (RibbonPanelSource rps in panelSources)
            {
                if (rps.ElementID == panelName)
                {
                    retVal = rps;
                    break;
                }
            }
            return retVal;
        }

        // Command to remove the custom ribbon tab and its ribbon panels.
        [CommandMethod("LorreZoCommands", "SmartRemoveAppTab", null, CommandFlags.Modal, null, "LorreZo26.chm", "RemoveAppTab")]
        public static void smRemoveAppTab(ResultBuffer resBuf)
        {
            try
            {
                // Read the active workspace, and then generate the name for the MenuGroup.
                string csName = (string)Core.GetSystemVariable("WSCURRENT");
                string mgName = (string)Core.GetSystemVariable("MENUNAME");
                mgName = mgName + ".cuix";

                // open the section of the MenuGroup. This activates the resources
                // that are part of the CUIx file. Its intent is to ‘own’ the parts that
                // you are trying to change (modify/add/delete).
                CustomizationSection cs = new CustomizationSection(mgName);
                RibbonRoot rRoot = cs.MenuGroup.RibbonRoot;

                WSRibbonTabSourceReference currWSTabRef = null;
                int indx = cs.Workspaces.IndexOfWorkspaceName(csName);
                WSRibbonRoot currWSRRoot = cs.Workspaces[indx].WorkspaceRibbonRoot;
                WorkspaceRibbonTabCollection cTabs = currWSRRoot.WorkspaceTabs;
                foreach (WSRibbonTabSourceReference WorkspaceTab in cTabs)
                {
                    if ("ID_LorreZoAppHome" == WorkspaceTab.TabId)
                    {
                        currWSTabRef = WorkspaceTab;
                        break;
                    }
                }
                if (null != currWSTabRef)
                {
                    cTabs.Remove(currWSTabRef);
                }

                RibbonTabSource currTabSource = rRoot.FindTab("ID_LorreZoAppHome");
                if (null != currTabSource)
                {
                    rRoot.RibbonTabSources.Remove(currTabSource);
                }

                RibbonPanelSource currPanelSrc = getRibbonPanel(rRoot, "Id_LorreZoAppSetup");
                if (null != currPanelSrc)
                {
                    rRoot.RemovePanel(currPanelSrc);
                }
                currPanelSrc = getRibbonPanel(rRoot, "Id_LorreZoAppHelp");
                if (null != currPanelSrc)
                {
                    rRoot.RemovePanel(currPanelSrc);
                }

                // Save and load the CUI to update the UI.
                if (cs.IsModified)
                {
                    cs.Save();
                    Ap.ReloadAllMenus();
                }
            }
            catch
            {
            }
        }
    }
}
