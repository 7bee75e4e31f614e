// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Customization, AcCui): only what SmartSM calls,
// not the real product.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Customization
{
    public class RibbonPanelSource
    {
        public string ElementID { get; set; }
    }

    public class RibbonPanelSourceCollection : List<RibbonPanelSource> { }

    public class RibbonTabSource
    {
        public string ElementID { get; set; }
    }

    public class RibbonTabSourceCollection : List<RibbonTabSource> { }

    public class RibbonRoot
    {
        public RibbonPanelSourceCollection RibbonPanelSources { get; } = new RibbonPanelSourceCollection();
        public RibbonTabSourceCollection RibbonTabSources { get; } = new RibbonTabSourceCollection();
        public RibbonTabSource FindTab(string id) => RibbonTabSources.Find(t => t.ElementID == id);
        public void RemovePanel(RibbonPanelSource panel) => RibbonPanelSources.Remove(panel);
    }

    public class MenuGroup
    {
        public RibbonRoot RibbonRoot { get; } = new RibbonRoot();
    }

    public class WSRibbonTabSourceReference
    {
        public string TabId { get; set; }
    }

    public class WorkspaceRibbonTabCollection : List<WSRibbonTabSourceReference> { }

    public class WSRibbonRoot
    {
        public WorkspaceRibbonTabCollection WorkspaceTabs { get; } = new WorkspaceRibbonTabCollection();
    }

    public class Workspace
    {
        public string Name { get; set; }
        public WSRibbonRoot WorkspaceRibbonRoot { get; } = new WSRibbonRoot();
    }

    public class WorkspaceCollection : List<Workspace>
    {
        public int IndexOfWorkspaceName(string name) => FindIndex(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class CustomizationSection
    {
        public CustomizationSection(string fileName) { FileName = fileName; }
        public string FileName { get; }
        public string MenuGroupName { get; set; } = "ACAD";
        public MenuGroup MenuGroup { get; } = new MenuGroup();
        public WorkspaceCollection Workspaces { get; } = new WorkspaceCollection();
        public List<string> PartialCuiFiles { get; } = new List<string>();
        public bool IsModified { get; set; }
        public bool RemovePartialMenu(string fileName, string menuGroupName) { IsModified = PartialCuiFiles.Remove(fileName) || IsModified; return true; }
        public bool Save() { IsModified = false; return true; }
    }
}
