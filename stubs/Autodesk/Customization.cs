// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Customization, AcCui): only what SmartSM calls,
// not the real product. The menu file is a plain XML file of the stand-in's own (not a real CUIx):
//   <CustomizationSection MenuGroupName="ACAD">
//     <PartialCuiFile Path="..." />
//     <RibbonTabSource ElementID="..." />  <RibbonPanelSource ElementID="..." />
//     <Workspace Name="..."> <WSRibbonTabSourceReference TabId="..." /> </Workspace>
//   </CustomizationSection>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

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

    /// <summary>The main menu file: read from the file when made, written back by Save.</summary>
    public class CustomizationSection
    {
        private string saved;

        public CustomizationSection(string fileName)
        {
            FileName = Path.GetFullPath(fileName);
            XElement root = XDocument.Parse(File.ReadAllText(FileName)).Root;
            MenuGroupName = (string)root.Attribute("MenuGroupName") ?? "ACAD";
            PartialCuiFiles.AddRange(root.Elements("PartialCuiFile").Select(e => (string)e.Attribute("Path")));
            RibbonRoot ribbon = MenuGroup.RibbonRoot;
            ribbon.RibbonTabSources.AddRange(root.Elements("RibbonTabSource").Select(e => new RibbonTabSource { ElementID = (string)e.Attribute("ElementID") }));
            ribbon.RibbonPanelSources.AddRange(root.Elements("RibbonPanelSource").Select(e => new RibbonPanelSource { ElementID = (string)e.Attribute("ElementID") }));
            foreach (XElement w in root.Elements("Workspace"))
            {
                var ws = new Workspace { Name = (string)w.Attribute("Name") };
                ws.WorkspaceRibbonRoot.WorkspaceTabs.AddRange(w.Elements("WSRibbonTabSourceReference").Select(e => new WSRibbonTabSourceReference { TabId = (string)e.Attribute("TabId") }));
                Workspaces.Add(ws);
            }
            saved = Text();
        }

        public string FileName { get; }
        public string MenuGroupName { get; set; }
        public MenuGroup MenuGroup { get; } = new MenuGroup();
        public WorkspaceCollection Workspaces { get; } = new WorkspaceCollection();
        public List<string> PartialCuiFiles { get; } = new List<string>();
        /// <summary>True when the menu differs from the file.</summary>
        public bool IsModified => Text() != saved;

        /// <summary>
        /// This stub ignores menuGroupName and removes every listed partial menu whose full path
        /// matches fileName, ignoring case, while AutoCAD also takes the menu group name into
        /// account.
        /// </summary>
        public bool RemovePartialMenu(string fileName, string menuGroupName) =>
            PartialCuiFiles.RemoveAll(f => string.Equals(Path.GetFullPath(f), Path.GetFullPath(fileName), StringComparison.OrdinalIgnoreCase)) > 0;

        public bool Save()
        {
            saved = Text();
            File.WriteAllText(FileName, saved);
            return true;
        }

        private string Text()
        {
            RibbonRoot ribbon = MenuGroup.RibbonRoot;
            var root = new XElement("CustomizationSection", new XAttribute("MenuGroupName", MenuGroupName),
                PartialCuiFiles.Select(f => new XElement("PartialCuiFile", new XAttribute("Path", f))),
                ribbon.RibbonTabSources.Select(t => new XElement("RibbonTabSource", new XAttribute("ElementID", t.ElementID))),
                ribbon.RibbonPanelSources.Select(p => new XElement("RibbonPanelSource", new XAttribute("ElementID", p.ElementID))),
                Workspaces.Select(w => new XElement("Workspace", new XAttribute("Name", w.Name),
                    w.WorkspaceRibbonRoot.WorkspaceTabs.Select(t => new XElement("WSRibbonTabSourceReference", new XAttribute("TabId", t.TabId))))));
            return root.ToString();
        }
    }
}
