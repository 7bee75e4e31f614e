/*
 * Builds a fake acad.cuix main menu with partial menus, ribbon tabs, panels and workspaces, then
 * runs SmartRemoveAppTab as a LISP function, as a command and on QUIT. Menu lists the rewritten
 * file as one line per element for comparison. Kept holds the lines every variant leaves behind:
 * the plain tab and panel, and both workspaces with their tab references, including the Drafting
 * reference that still names ID_LorreZoAppHome.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SmartSM.Tests
{
    public class AcadRibbonTests
    {
        /// <summary>A main menu file (with its LorreZo partial menus present) in a new folder; returns MENUNAME.</summary>
        static string MenuFile()
        {
            string dir = Path.GetDirectoryName(CadHost.Copy("points.dwg"));
            // Empty files stand in for the partial menus; LorreZoAppGone.cuix is referenced but
            // never created.
            foreach (string f in new[] { "LorreZoApp26.cuix", "SmartSetup26.cuix", "Other.cuix" }) File.WriteAllText(Path.Combine(dir, f), "");
            File.WriteAllText(Path.Combine(dir, "acad.cuix"), $@"<CustomizationSection MenuGroupName=""ACAD"">
  <PartialCuiFile Path=""{dir}/LorreZoApp26.cuix"" /><PartialCuiFile Path=""{dir}/SmartSetup26.cuix"" />
  <PartialCuiFile Path=""{dir}/Other.cuix"" /><PartialCuiFile Path=""{dir}/LorreZoAppGone.cuix"" />
  <RibbonTabSource ElementID=""ID_LorreZoAppHome"" /><RibbonTabSource ElementID=""ID_Home"" />
  <RibbonPanelSource ElementID=""Id_LorreZoAppSetup"" /><RibbonPanelSource ElementID=""Id_LorreZoAppHelp"" /><RibbonPanelSource ElementID=""Id_Draw"" />
  <Workspace Name=""Civil 3D""><WSRibbonTabSourceReference TabId=""ID_LorreZoAppHome"" /><WSRibbonTabSourceReference TabId=""ID_Home"" /></Workspace>
  <Workspace Name=""Drafting""><WSRibbonTabSourceReference TabId=""ID_LorreZoAppHome"" /></Workspace>
</CustomizationSection>");
            // MENUNAME is the path without the .cuix extension, and Menu adds the extension back.
            return Path.Combine(dir, "acad");
        }

        /// <summary>The menu file as lines "element value" (partial menus by file name).</summary>
        static string Menu(string menuName) => string.Join("\n", XDocument.Load(menuName + ".cuix").Descendants().Skip(1)
            .Select(e => (e.Parent.Name == "Workspace" ? (string)e.Parent.Attribute("Name") + ": " : "") + e.Name + " " + Path.GetFileName((string)e.Attributes().First().Value)));

        const string Kept = "RibbonTabSource ID_Home\nRibbonPanelSource Id_Draw\nWorkspace Civil 3D\nCivil 3D: WSRibbonTabSourceReference ID_Home\nWorkspace Drafting\nDrafting: WSRibbonTabSourceReference ID_LorreZoAppHome";

        [Fact]
        public void A2_LispRemovesTabPanelsAndPartialMenus()
        {
            string menu = MenuFile();
            string output = CadHost.Acad($"(SmartRemoveAppTab)\nSETVAR MENUNAME {menu}\n(SmartRemoveAppTab)\n", "SmartSMStyle26.dll");
            // Before MENUNAME is set no menu file is found, and the call gives nil without
            // printing an error.
            Assert.Equal("nil", CadHost.Result(output, 1)); // no menu file in the current folder: nothing said
            Assert.DoesNotContain("error", output);
            Assert.Equal("nil", CadHost.Result(output, 3));
            // The LISP form removes the LorreZo tab, its panels and the LorreZoApp26 and
            // SmartSetup26 partial menus. Other.cuix and the missing LorreZoAppGone.cuix stay.
            Assert.Equal("PartialCuiFile Other.cuix\nPartialCuiFile LorreZoAppGone.cuix\n" + Kept, Menu(menu));
        }

        [Fact]
        public void A2_CommandRemovesTabAndPanelsOnly()
        {
            string menu = MenuFile();
            CadHost.Acad($"SETVAR MENUNAME {menu}\nSmartRemoveAppTab\n", "SmartSMStyle26.dll");
            // The command form removes only the tab and panels; every partial menu stays.
            Assert.Equal("PartialCuiFile LorreZoApp26.cuix\nPartialCuiFile SmartSetup26.cuix\nPartialCuiFile Other.cuix\nPartialCuiFile LorreZoAppGone.cuix\n" + Kept, Menu(menu));
        }

        [Fact]
        public void A2_QuitWithNoDrawingOpenRemovesTheTab()
        {
            string menu = MenuFile(), before = File.ReadAllText(menu + ".cuix");
            CadHost.Acad($"SETVAR MENUNAME {menu}\nQUIT\n", "SmartSMStyle26.dll");
            // QUIT with a drawing still open leaves the file unchanged byte for byte.
            Assert.Equal(before, File.ReadAllText(menu + ".cuix")); // a drawing is still open
            CadHost.Acad($"SETVAR MENUNAME {menu}\nCLOSE\nQUIT\n", "SmartSMStyle26.dll");
            // After CLOSE, QUIT removes the same elements as the LISP form.
            Assert.Equal("PartialCuiFile Other.cuix\nPartialCuiFile LorreZoAppGone.cuix\n" + Kept, Menu(menu));
        }
    }
}
