/*
 * Runs LISP calls of the style plug-in through the BricsCAD host example, all in this process, and
 * checks three things: the printed results, the saved drawing read back as XML, and the open
 * WinForms windows. Each test passes its typed lines as one string to CadHost.Brics and picks the
 * result of the nth line with CadHost.Result. Tests that change the drawing work on a fresh
 * temporary copy so the data file stays as it was. The style tests read text style records and
 * stored settings from the saved file. The meter tests find the meter form by its type name, and
 * the point tests only read points.dwg.
 */
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace SmartSM.Tests
{
    /// <summary>SmartSMStyleBC26 in the BricsCAD host: text styles (B1), progress meter (B2), POINT blocks (B3).</summary>
    public class BricsStyleTests
    {
        /// <summary>
        /// Passed to every host run; CadHost.Run joins a name ending in .dll to the host's output
        /// folder.
        /// </summary>
        const string Plugin = "SmartSMStyleBC26.dll";

        /// <summary>
        /// Returns null when no text style record has the name, which lets a test assert that a
        /// style was not made; SingleOrDefault still throws if two records share it.
        /// </summary>
        static XElement Style(XDocument dwg, string name) =>
            dwg.Descendants("TextStyleTableRecord").SingleOrDefault(e => (string)e.Attribute("Name") == name);

        /// <summary>
        /// Unlike Style, Single throws when the key is absent or repeated, so the test fails at
        /// once if the setting was not stored.
        /// </summary>
        static string Setting(XDocument dwg, string key) =>
            (string)dwg.Descendants("Xrecord").Single(e => (string)e.Attribute("Key") == key).Attribute("Data");

        [Fact]
        public void B1_SetsTheStyleOfARoleKeyFromTheDrawingSettings()
        {
            // A copy, because the SAVE line below writes the drawing back over this path.
            string dwg = CadHost.Copy("style.dwg");
            string output = CadHost.Brics("(SMStyle \"StyleSmall\")\nSAVE " + dwg + "\n", Plugin, dwg);
            // Result 1 is what the (SMStyle ...) line printed: the quoted name of the style that
            // the role key maps to.
            Assert.Equal("\"S100\"", CadHost.Result(output, 1));
            XDocument d = XDocument.Load(dwg);
            XElement s = Style(d, "S100");
            Assert.Equal("ROMANS", (string)s.Attribute("FileName"));
            // 0.12 from the stored setting times 20 gives 2.4, compared to 9 decimals.
            Assert.Equal(0.12 * 20, (double)s.Attribute("TextSize"), 9);
            Assert.Equal(1.0, (double)s.Attribute("XScale"));
            Assert.Equal(0.0, (double)s.Attribute("ObliquingAngle"));
            Assert.Equal("False", (string)s.Attribute("Annotative")); // not annotative: model height
            // The root's Textstyle attribute holds the current style's handle, so this checks that
            // S100 was made current.
            Assert.Equal((string)s.Attribute("Handle"), (string)d.Root.Attribute("Textstyle"));
            // the out-of-range width and oblique angle are repaired in the stored settings too
            Assert.Equal("(1 . \"S100\") (1 . \"ROMANS\") (40 . 0.12) (40 . 1.0) (40 . 0.0)", Setting(d, "StyleSmall"));
            Assert.Equal("(90 . 0)", Setting(d, "AnnotativeStyles"));
        }

        [Fact]
        public void B1_DimensionAndPaperSpaceStyles()
        {
            // the dimension style that shares the small style's name gets no fixed height;
            // in a paper-space viewport a "-PS" style at paper height is made current
            string dwg = CadHost.Copy("style.dwg");
            string output = CadHost.Brics("(SMStyle \"StyleDimension\")\nSETVAR TILEMODE 0\nSETVAR CVPORT 1\n(SMStyle \"StyleLarge\")\nSAVE " + dwg + "\n", Plugin, dwg);
            // The printed name is still L200, although L200-PS is the style made current.
            Assert.Equal("\"L200\"", CadHost.Result(output, 4));
            XDocument d = XDocument.Load(dwg);
            // The dimension-style call left S100 with height 0.
            Assert.Equal(0.0, (double)Style(d, "S100").Attribute("TextSize"));
            // 15 degrees in radians, compared to 9 decimals.
            Assert.Equal(15 * System.Math.PI / 180, (double)Style(d, "S100").Attribute("ObliquingAngle"), 9);
            // The model style's height is 0.2 × 20 = 4.0, while its -PS copy below has the bare
            // 0.2.
            Assert.Equal(0.2 * 20, (double)Style(d, "L200").Attribute("TextSize"), 9);
            XElement ps = Style(d, "L200-PS");
            Assert.Equal(0.2, (double)ps.Attribute("TextSize"), 9);
            Assert.Equal((string)ps.Attribute("Handle"), (string)d.Root.Attribute("Textstyle"));

            // annotative settings in meters: paper height in meters; the style (checked by its name,
            // not by the role key) already exists annotative, so no "-PS" style is made
            dwg = CadHost.Copy("style-annotative.dwg");
            // The same role key is called before and after entering paper space, and result 4 is
            // the second call.
            output = CadHost.Brics("(SMStyle \"StyleSmall\")\nSETVAR TILEMODE 0\nSETVAR CVPORT 1\n(SMStyle \"StyleSmall\")\nSAVE " + dwg + "\n", Plugin, dwg);
            Assert.Equal("\"L100\"", CadHost.Result(output, 4));
            d = XDocument.Load(dwg);
            XElement l100 = Style(d, "L100");
            // 0.1 × 0.0254 = 0.00254 on the annotative style.
            Assert.Equal(0.1 * 0.0254, (double)l100.Attribute("TextSize"), 9);
            Assert.Equal("True", (string)l100.Attribute("Annotative"));
            // Style returns null for a name with no record, so this proves that no -PS style was
            // added.
            Assert.Null(Style(d, "L100-PS"));
            Assert.Equal((string)l100.Attribute("Handle"), (string)d.Root.Attribute("Textstyle"));
        }

        [Fact]
        public void B1_ArgumentErrors()
        {
            // No drawing is passed here, and each of the three lines is rejected on its arguments
            // alone.
            string output = CadHost.Brics("(SMStyle)\n(SMStyle \"StyleSmall\" \"x\")\n(SMStyle 1)\n", Plugin);
            Assert.Contains("; error too few arguments: style name ", output);
            Assert.Contains("; error too many arguments: style name ", output);
            Assert.Contains("Invalid argument. argument is not a string. ", output);
            // Each bad call prints its error text and then nil as its result.
            Assert.Equal(new[] { "nil", "nil", "nil" }, new[] { 1, 2, 3 }.Select(i => CadHost.Result(output, i)));
        }

        /// <summary>
        /// The host runs in this process, so its meter form is among this process's open forms;
        /// this returns null once the form is closed.
        /// </summary>
        static Form Meter() => Application.OpenForms.Cast<Form>().SingleOrDefault(f => f.GetType().Name == "frmProgressMeter");

        [Fact]
        public void B2_ShowsUpdatesAndClosesTheProgressMeter()
        {
            string output = CadHost.Brics("(smProgressMeter \"Copying\" \"File 1\" 10 1)\n(smProgressMeterOpen)\n(smProgressMeter \"\" \"File 2\" -1 7)\n", Plugin);
            Assert.Equal("T", CadHost.Result(output, 2));
            Form meter = Meter();
            Assert.Equal("Copying", meter.Text);
            Assert.True(meter.Visible);
            Assert.Equal("File 2", meter.Controls.OfType<Label>().Single().Text);
            ProgressBar bar = meter.Controls.OfType<ProgressBar>().Single();
            Assert.Equal(10, bar.Maximum);
            Assert.Equal(7, bar.Value);

            // a value past the maximum closes it
            output = CadHost.Brics("(smProgressMeter \"Copying\" \"Done\" 10 11)\n(smProgressMeterOpen)\n", Plugin);
            // Value 11 is past maximum 10, so the open call prints nil and the form is gone.
            Assert.Equal("nil", CadHost.Result(output, 2));
            Assert.Null(Meter());
        }

        [Fact]
        public void B2_UpdateOrCloseWithoutAMeterShowsNothing()
        {
            // No meter is shown first, so the update call and the open call both print nil; result
            // 2, the bare call, is not checked.
            string output = CadHost.Brics("(smProgressMeter \"T\" \"M\" -1 3)\n(smProgressMeter)\n(smProgressMeterOpen)\n", Plugin);
            Assert.Equal("nil", CadHost.Result(output, 1));
            Assert.Equal("nil", CadHost.Result(output, 3));
            Assert.Null(Meter());
        }

        [Fact]
        public void B3_ReadsPointBlocks()
        {
            // points.dwg is only read, so the data file is used directly without a copy.
            string output = CadHost.Brics("(smGetSMPointNumbers)\n(smGetSMPointCount)\n(smGetSMCivilPoint 101)\n(smGetSMCivilPoint 103)\n", Plugin, CadHost.Data("points.dwg"));
            Assert.Equal("(101 102 103)", CadHost.Result(output, 1));
            Assert.Equal("3", CadHost.Result(output, 2));
            // Point 101 is printed as its number, three coordinates and further fields; absent
            // text prints as an empty string and absent numbers as 0.0.
            Assert.Equal("(101 100.0 200.0 12.5 \"MH\" \"MH\" \"\" 0.5 \"\" \"\")", CadHost.Result(output, 3));
            Assert.Equal("(103 120.0 220.0 0.0 \"\" \"\" \"\" 0.0 \"\" \"\")", CadHost.Result(output, 4)); // no ELEV or DESC: not 102's
        }

        [Fact]
        public void B3_ArgumentErrorsAndMissingPoints()
        {
            // Six lines: results 1, 2, 4 and 6 are checked by index, and the error texts are
            // searched in the whole output.
            string output = CadHost.Brics("(smGetSMPointNumbers 1)\n(smGetSMPointCount 1)\n(smGetSMCivilPoint)\n(smGetSMCivilPoint 1 2)\n(smGetSMCivilPoint \"x\")\n(smGetSMCivilPoint 999)\n",
                Plugin, CadHost.Data("points.dwg"));
            Assert.Equal("nil", CadHost.Result(output, 1));
            Assert.Contains("; error: too many arguments ", output);
            // The count call with an extra argument prints its error and then 0, not nil.
            Assert.Equal("0", CadHost.Result(output, 2));
            Assert.Contains("; error: too few arguments ", output);
            Assert.Equal("nil", CadHost.Result(output, 4));
            Assert.Contains("; error: bad argument type: numberp x ", output);
            Assert.Equal("nil", CadHost.Result(output, 6));
            // With no drawing given, the list prints nil and the count prints 0.
            output = CadHost.Brics("(smGetSMPointNumbers)\n(smGetSMPointCount)\n", Plugin);
            Assert.Equal("nil", CadHost.Result(output, 1));
            Assert.Equal("0", CadHost.Result(output, 2));
        }
    }
}
