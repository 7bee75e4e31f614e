/*
 * Removes the application's ribbon tab and its two panels from the main customization file through
 * the SmartRemoveAppTab command. It opens the .cuix named by MENUNAME and drops the tab reference
 * from the current workspace, then the tab source and each panel, with GetRibbonPanel finding
 * panels by element ID. The file is saved and menus are reloaded only when something changed.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.Runtime;

namespace VellaVo.ACADTools
{


    internal class SMCUI
    {

        /// <summary>
        /// Scans the panel sources in order for an exact, case-sensitive ElementID match and
        /// returns the first hit, or null when none matches.
        /// </summary>
        private static RibbonPanelSource GetRibbonPanel(RibbonRoot ribbonRoot, string panelName)
        {
            RibbonPanelSourceCollection panelColl = ribbonRoot.RibbonPanelSources;
            RibbonPanelSource panelSrc = null;
            foreach (RibbonPanelSource rp in panelColl)
            {
                if (rp.ElementID == panelName)
                {
                    panelSrc = rp; break;
                }
            }
            return panelSrc;
        }


        /// <summary>
        /// SmartRemoveAppTab command.
        /// </summary>
        [CommandMethod("LorreZoCommands", "SmartRemoveAppTab", null, CommandFlags.Modal,
       null, "LorreZo26.chm", "RemoveAppTab")]
        public static void SmRemoveAppTab()
        {
            // Any exception ends the command with no message, through the empty catch.
            try
            {
                string wsName = (string)Application.GetSystemVariable("WSCURRENT");
                // MENUNAME holds the menu file path without extension, so .cuix is appended before
                // the file is opened.
                string menuFileName = (string)Application.GetSystemVariable("MENUNAME");
                menuFileName += ".cuix";
                CustomizationSection cs = new CustomizationSection(menuFileName);
                RibbonRoot ribbonRoot = cs.MenuGroup.RibbonRoot;
                int workspaceIndex = cs.Workspaces.IndexOfWorkspaceName(wsName);
                WSRibbonRoot workspaceRoot = cs.Workspaces[workspaceIndex].WorkspaceRibbonRoot;
                WorkspaceRibbonTabCollection tabCol = workspaceRoot.WorkspaceTabs;
                WSRibbonTabSourceReference tabSrcRef = null;
                foreach (WSRibbonTabSourceReference tabRef in tabCol)
                {
                    if (tabRef.TabId == "ID_LorreZoAppHome")
                    {
                        tabSrcRef = tabRef; break;
                    }
                }
                // The workspace reference is removed first, then the tab source. Each removal is
                // skipped when its item is absent, so a second run changes nothing.
                if (tabSrcRef != null) { tabCol.Remove(tabSrcRef); }
                RibbonTabSource tabSrc = ribbonRoot.FindTab("ID_LorreZoAppHome");
                if (tabSrc != null) { ribbonRoot.RibbonTabSources.Remove(tabSrc); }
                RibbonPanelSource panel = GetRibbonPanel(ribbonRoot,"Id_LorreZoAppSetup");
                if (panel != null)  { 
                    ribbonRoot.RemovePanel(panel); 
                }
                panel = GetRibbonPanel(ribbonRoot, "Id_LorreZoAppHelp");
                if (panel != null)
                {
                    ribbonRoot.RemovePanel(panel);
                }
                // Saving only on change means the menu file is not rewritten when everything was
                // already gone.
                if (cs.IsModified)
                {
                    cs.Save(); 
                    Application.ReloadAllMenus();
                }
            }
            catch { }
        }
     }

}
