/*
 * Strips this app's customization from the main CUIX file. Partial menus whose file names contain
 * LORREZOAPP or SMARTSETUP are detached, then the file is saved and menus are reloaded. Next the
 * app's home tab is removed from the current workspace and from the ribbon, along with two panels,
 * and the file is saved again. It is callable from LISP and from the quit handler, and every
 * failure is swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace LorreZo
{
    class SMCUI
    {
        /// <summary>
        /// Linear, case-sensitive search on ElementID; returns the first matching panel, or null
        /// when none matches.
        /// </summary>
        static RibbonPanelSource GetRibbonPanel(RibbonRoot ribbonRoot, string panelName)
        {
            RibbonPanelSourceCollection ribbonPanelSources = ribbonRoot.RibbonPanelSources;
            RibbonPanelSource matchedPanel = null;
            foreach (RibbonPanelSource rps in
        ribbonPanelSources)
            {
                if (rps.ElementID == panelName)
                {
                    matchedPanel = rps;
                    break;
                }
            } return matchedPanel;
        }

        /// <summary>
        /// The argument is never read, so callers may pass an empty buffer.
        /// </summary>
        [LispFunction("SmartRemoveAppTab")]
        public static void SmRemoveTab(ResultBuffer resBuf)
        {
            try
            {
                var wsName = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("WSCURRENT");
                var menuFileName = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("MENUNAME");
                // MENUNAME holds the main customization path without extension, so .cuix is
                // appended to open it.
                menuFileName = menuFileName + ".cuix";

                CustomizationSection cs = new CustomizationSection(menuFileName);
                var cuiFileListToRemove = new List<string>();

                string fileName = "";
                    // Paths are gathered first and removed in a second loop, so PartialCuiFiles is
                    // not altered while it is being enumerated.
                    foreach (string cuiFilePath in cs.PartialCuiFiles)
                    {
                                            fileName = Path.GetFileName(cuiFilePath);
                
                        if (File.Exists(cuiFilePath) && fileName.IndexOf("LORREZOAPP", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            cuiFileListToRemove.Add(cuiFilePath);
                        }
                        // Matching is case-insensitive, and a name holding both markers is listed
                        // twice; files missing from disk stay attached.
                        if (File.Exists(cuiFilePath) && fileName.IndexOf("SMARTSETUP", StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            cuiFileListToRemove.Add(cuiFilePath);
                        }
                    }

                foreach (var file in cuiFileListToRemove)
                {
                    // Each removal has its own catch, so one failing file doesn't stop the rest.
                    try
                    {
                        cs.RemovePartialMenu(file, cs.MenuGroupName);

                    }
                    catch
                    {
                    }
                }

                // Saving and reloading happen only when the section reports changes.
                if (cs.IsModified)
                {
                    cs.Save();
                    Autodesk.AutoCAD.ApplicationServices.Application.ReloadAllMenus();
                }

                var ribbonRoot = cs.MenuGroup.RibbonRoot;
                WSRibbonTabSourceReference tabThatHasToBeRemoved = null;
                // Any exception from here on, such as a failed workspace lookup, jumps to the
                // outer catch and leaves the ribbon edits unsaved.
                var wsIndex = cs.Workspaces.IndexOfWorkspaceName(wsName);
                var wsRibbonRoot = cs.Workspaces[wsIndex].WorkspaceRibbonRoot;
                var wsTabs = wsRibbonRoot.WorkspaceTabs;

                foreach (WSRibbonTabSourceReference tab in wsTabs)
                {
                    if (tab.TabId == "ID_LorreZoAppHome")
                    {
                        tabThatHasToBeRemoved = tab;
                        break;
                    }
                }
                if (tabThatHasToBeRemoved != null)
                {
                    // Removal waits until after the loop so wsTabs isn't changed during
                    // enumeration; only the first matching reference goes.
                    wsTabs.Remove(tabThatHasToBeRemoved); //remove selected tab from current workspace
                }

                var tab_LorreZoApp = ribbonRoot.FindTab("ID_LorreZoAppHome");
                if (tab_LorreZoApp != null)
                {
                    ribbonRoot.RibbonTabSources.Remove(tab_LorreZoApp);
                }

                // Panel IDs are matched exactly, so their casing must match the CUIX entries.
                var panel = GetRibbonPanel(ribbonRoot, "Id_LorreZoAppSetup");
                if (panel != null)
                {
                    ribbonRoot.RemovePanel(panel);
                }
                panel = GetRibbonPanel(ribbonRoot, "Id_LorreZoAppHelp");
                if (panel != null)
                {
                    ribbonRoot.RemovePanel(panel);
                }

                // The second save persists the ribbon edits; menus are not reloaded after it.
                if (cs.IsModified)
                {
                    cs.Save();
                }
            }
            catch
            {
                // Ignore
            }
        }

    }
}
