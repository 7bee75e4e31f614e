using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.EditorInput;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using DocumentCollection = Autodesk.AutoCAD.ApplicationServices.DocumentCollection;

using System.IO;

using System.Collections.Generic;

namespace LorreZo
{
    class SMCUI
    {
        // Removes the "LorreZo" app and "SmartSetup" partial menus and their ribbon tab and panels
        [LispFunction("SmartRemoveAppTab")]
        public static void smRemoveTab(ResultBuffer resBuf)
        {
            try
            {
                string wsTab = (string)Application.GetSystemVariable("WSCURRENT");
                string cuiName = (string)Application.GetSystemVariable("MENUNAME");
                cuiName = cuiName + ".cuix";

                CustomizationSection cs;
                cs = new CustomizationSection(cuiName);

                List<string> cuiPartialFiles = new List<string>();
                string partialCuiName = "";
                foreach (string pcui in cs.PartialCuiFiles)
                {
                    partialCuiName = Path.GetFileName(pcui);
                    if (File.Exists(pcui) && partialCuiName.ToUpper().Contains("LORREZOAPP"))
                    {
                        cuiPartialFiles.Add(pcui);
                    }
                    if (File.Exists(pcui) && partialCuiName.ToUpper().Contains("SMARTSETUP"))
                    {
                        cuiPartialFiles.Add(pcui);
                    }
                }

                foreach (string filePath in cuiPartialFiles)
                {
                    try
                    {
                        // Removes the partial CUI file from the Workspace tree of the host CUI file.
                        cs.RemovePartialMenu(filePath, cs.MenuGroupName);
                    }
                    catch { }
                }

                if (cs.IsModified)
                {
                    // Saves the menu customizations to the CUI file.
                    cs.Save();
                    // Updates the menu in the application.
                    Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                }

                RibbonRoot ribbonRoot = cs.MenuGroup.RibbonRoot;
                WSRibbonTabSourceReference tabRef = null;

                int index = cs.Workspaces.IndexOfWorkspaceName(wsTab);
                WSRibbonRoot wsRibRoot = cs.Workspaces[index].WorkspaceRibbonRoot;
                WorkspaceRibbonTabCollection wrTabs = wsRibRoot.WorkspaceTabs;
 
                foreach (WSRibbonTabSourceReference tab in wrTabs)
                {
                    if (tab.TabId == "ID_LorreZoAppHome")
                    {
                        tabRef = tab;
                        break;
                    }
                }
                if (tabRef != null)
                {
                    wrTabs.Remove(tabRef);
                }

                RibbonTabSource rts = ribbonRoot.FindTab("ID_LorreZoAppHome");
                if (rts != null)
                {
                    ribbonRoot.RibbonTabSources.Remove(rts);
                }
  
                RibbonPanelSource rpsCustomSS = getRibbonPanel(ribbonRoot, "Id_LorreZoAppSetup");
                if (rpsCustomSS != null)
                {
                    ribbonRoot.RemovePanel(rpsCustomSS);
                }
                rpsCustomSS = getRibbonPanel(ribbonRoot, "Id_LorreZoAppHelp");
                if (rpsCustomSS != null)
                {
                    ribbonRoot.RemovePanel(rpsCustomSS);
                }

                if (cs.IsModified)
                {
                    cs.Save();
                }
            }
            catch
            {
            }
        }

        //Function to return RibbonPanelSource element with a matching ElementID.
        static RibbonPanelSource getRibbonPanel(RibbonRoot ribbonRoot, string panelName)
        {
            // Browse the root to find the corresponding panel source.
            RibbonPanelSourceCollection rpsColl = ribbonRoot.RibbonPanelSources;
            RibbonPanelSource rps = null;
            foreach (RibbonPanelSource rp in rpsColl)
            {
                if (rp.ElementID == panelName)
                {
                    rps = rp;
                    break;
                }
            }
            return rps;
        }

    }
}
