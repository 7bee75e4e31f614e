/*
 * Writes test drawings as XML with a LorreZo_Setup dictionary of Xrecords, runs SMStyle and
 * smSetSurveyWorkingFolder against them, and reads back the text styles and setup records the host
 * saved. Style appends a SAVE so the file on disk holds the changes, and returns the result of the
 * last command before that save. Drawing, Setup and Styles share one layout: a Drawing element
 * with DBDictionary and Xrecord elements keyed by Key and Data attributes.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SmartSM.Tests
{
    /// <summary>Jobs that keep their settings in the drawing's LorreZo_Setup dictionary.</summary>
    public class AcadSettingsTests
    {
        /// <summary>A drawing whose LorreZo_Setup dictionary holds the given "key", "(code . value) …" pairs.</summary>
        public static string Drawing(params string[] records)
        {
            // Each call writes setup.dwg next to a fresh copy of points.dwg, so no two tests share
            // the file.
            string path = Path.Combine(Path.GetDirectoryName(CadHost.Copy("points.dwg")), "setup.dwg");
            var setup = new XElement("DBDictionary", new XAttribute("Key", "LorreZo_Setup"));
            // Records come in key and data pairs, with the data written as LISP-style dotted
            // pairs.
            for (int i = 0; i < records.Length; i += 2) setup.Add(new XElement("Xrecord", new XAttribute("Key", records[i]), new XAttribute("Data", records[i + 1])));
            // The setup dictionary sits inside the named-objects dictionary, which is where the
            // host looks for it.
            new XElement("Drawing", new XElement("DBDictionary", new XAttribute("Role", "NamedObjects"), setup)).Save(path);
            return path;
        }

        /// <summary>The LorreZo_Setup records of a drawing file, "key data" a line.</summary>
        static string Setup(string dwg) => string.Join("\n", XDocument.Load(dwg).Descendants("DBDictionary")
            .Single(d => (string)d.Attribute("Key") == "LorreZo_Setup").Elements().Select(x => x.Attribute("Key").Value + " " + x.Attribute("Data").Value));

        /// <summary>The text styles of a drawing file (the current one marked *), "name font size width oblique annotative" (6 decimals).</summary>
        static string Styles(string dwg)
        {
            // The Standard style is left out. The style whose Handle matches the root's Textstyle
            // attribute is the current one and is marked *.
            XElement root = XDocument.Load(dwg).Root;
            // Numbers print with 1 to 6 decimals, so 30° stored in radians shows as 0.523599; text
            // such as True is printed as it stands.
            return string.Join("\n", root.Descendants("TextStyleTableRecord").Where(s => (string)s.Attribute("Name") != "Standard").Select(s =>
                ((string)s.Attribute("Handle") == (string)root.Attribute("Textstyle") ? "*" : "") + string.Join(" ", new[] { "Name", "FileName", "TextSize", "XScale", "ObliquingAngle", "Annotative" }.Select(a => double.TryParse((string)s.Attribute(a), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d.ToString("0.0#####", CultureInfo.InvariantCulture) : (string)s.Attribute(a)))));
        }

        static string Style(string dwg, string input)
        {
            string output = CadHost.Acad(input + "\nSAVE " + dwg + "\n", "SmartSMStyle26.dll", dwg);
            // The count of input lines is the index of the last command, so three SMStyle lines
            // read result 3, before SAVE runs.
            return CadHost.Result(output, input.Split('\n').Length);
        }

        /// <summary>
        /// The record holds the style name, the font, a paper height, a width factor and an oblique
        /// angle in degrees. With HorizScale 48 the height 0.125 becomes 0.125 × 48 = 6.0, and 30°
        /// becomes 0.523599 radians.
        /// </summary>
        const string Small = "StyleSmall", SmallRecord = "(1 . \"S125\") (1 . \"ROMANS\") (40 . 0.125) (40 . 0.75) (40 . 30.0)";

        [Fact]
        public void A3_MakesTheStyleFromStoredSettings()
        {
            string dwg = CadHost.Copy("setup.dwg");
            Assert.Equal("\"S125\"", Style(dwg, "(SMStyle \"StyleSmall\")"));
            Assert.Equal("*S125 ROMANS 6.0 0.75 0.523599 False", Styles(dwg));
            // The stored records read back unchanged.
            Assert.Equal("HorizScale (40 . 48.0)\nUnitType (1 . \"Feet\")\nStyleSmall " + SmallRecord + "\nAnnotativeStyles (90 . 0)", Setup(dwg));
        }

        [Fact]
        public void A3_DefaultsWhenNothingIsStored()
        {
            string dwg = Drawing();
            // The unknown role still makes a style, L100, so the third call is needed to make F400
            // current again.
            Assert.Equal("\"F400\"", Style(dwg, "(SMStyle \"StyleFilled\")\n(SMStyle \"NoSuchRole\")\n(SMStyle \"StyleFilled\")"));
            Assert.Equal("*F400 FIL1 16.0 1.0 0.0 False\nL100 MONOPLEX 4.0 1.0 0.0 False", Styles(dwg));
            dwg = Drawing("UnitType", "(1 . \"Meters\")", "AnnotativeStyles", "(90 . 1)");
            Assert.Equal("\"F400\"", Style(dwg, "(SMStyle \"StyleFilled\")"));
            Assert.Equal("*F400 FIL1 0.01016 1.0 0.0 True", Styles(dwg)); // annotative: paper height, in metres
        }

        [Fact]
        public void A3_RepairsInvalidStoredSettings()
        {
            string dwg = Drawing("HorizScale", "(1 . \"forty\")", "AnnotativeStyles", "(90 . 7)",
                "StyleLarge", "(1 . \"L250\") (1 . \"ROMAND\") (40 . -1.0) (40 . 9.0) (40 . 90.0)");
            // The stored scale is not a number, so the repaired height 0.2 gives 0.2 × 40 = 8.0.
            Assert.Equal("\"L250\"", Style(dwg, "(SMStyle \"StyleLarge\")"));
            Assert.Equal("*L250 ROMAND 8.0 1.0 0.0 False", Styles(dwg));
            // The height -1 is rewritten to 0.2, the width 9 to 1, the oblique 90 to 0 and
            // AnnotativeStyles 7 to 0. The unreadable HorizScale stays as stored.
            Assert.Equal("HorizScale (1 . \"forty\")\nAnnotativeStyles (90 . 0)\nStyleLarge (1 . \"L250\") (1 . \"ROMAND\") (40 . 0.2) (40 . 1.0) (40 . 0.0)", Setup(dwg));
        }

        [Fact]
        public void A3_PaperSpaceMakesThePaperCopyUnlessAnnotative()
        {
            string dwg = Drawing(Small, SmallRecord);
            // In paper space (TILEMODE 0, CVPORT 1) a -PS copy at the paper height 0.125 is made
            // current, beside the model style at 0.125 × 40 = 5.0.
            Assert.Equal("\"S125\"", Style(dwg, "SETVAR TILEMODE 0\nSETVAR CVPORT 1\n(SMStyle \"StyleSmall\")"));
            Assert.Equal("S125 ROMANS 5.0 0.75 0.523599 False\n*S125-PS ROMANS 0.125 0.75 0.523599 False", Styles(dwg));
            dwg = Drawing("AnnotativeStyles", "(90 . 1)", Small, SmallRecord);
            Assert.Equal("\"S125\"", Style(dwg, "SETVAR TILEMODE 0\nSETVAR CVPORT 1\n(SMStyle \"StyleSmall\")\n(SMStyle \"StyleSmall\")"));
            // When annotative, both styles keep the paper height, and the model style rather than
            // the copy is current.
            Assert.Equal("*S125 ROMANS 0.125 0.75 0.523599 True\nS125-PS ROMANS 0.125 0.75 0.523599 True", Styles(dwg));
        }

        [Fact]
        public void A3_ArgumentErrors()
        {
            // SMStyle writes its errors in its own wording, and each of the three calls gives nil.
            string output = CadHost.Acad("(SMStyle)\n(SMStyle \"StyleSmall\" \"StyleLarge\")\n(SMStyle 100)\n", "SmartSMStyle26.dll");
            Assert.Contains("; error too few arguments: style name ", output);
            Assert.Contains("; error too many arguments: style name ", output);
            Assert.Contains("Invalid argument. argument is not a string. ", output);
            Assert.All(new[] { 1, 2, 3 }, i => Assert.Equal("nil", CadHost.Result(output, i)));
        }

        [Fact]
        public void A6_WritesTheSurveyWorkingFolderIntoAnotherDrawing()
        {
            string other = CadHost.Copy("points.dwg");
            // The second call overwrites the first value, so only one record remains.
            string output = CadHost.Acad($"(smSetSurveyWorkingFolder \"{other}\" \"/survey/old\")\n(smSetSurveyWorkingFolder \"{other}\" \"/survey/job 12\")\n", "SmartSMStyle26.dll");
            Assert.Equal("T", CadHost.Result(output, 2));
            Assert.Equal("SurveyWorkingFolder (1 . \"/survey/job 12\")", Setup(other));
            Assert.Equal(7, XDocument.Load(other).Descendants("AttributeReference").Count()); // the rest of the drawing stays
        }

        [Fact]
        public void A6_ArgumentAndFileErrors()
        {
            string output = CadHost.Acad("(smSetSurveyWorkingFolder)\n(smSetSurveyWorkingFolder \"a.dwg\")\n(smSetSurveyWorkingFolder \"a.dwg\" \"b\" \"c\")\n" +
                "(smSetSurveyWorkingFolder \"a.dwg\" 12)\n(smSetSurveyWorkingFolder \"/no/such.dwg\" \"/survey\")\n", "SmartSMStyle26.dll");
            // Splitting at the message and subtracting one counts its occurrences: both the
            // no-argument and the one-argument calls report too few.
            Assert.Equal(2, output.Split(new[] { "\n error: too few arguments " }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("\n error: too many arguments ", output);
            Assert.Contains("\n; error: bad argument type: stringp 12 ", output);
            // A missing drawing is reported with its path, and that call too gives nil.
            Assert.Contains("\nError: Unable to read drawing file </no/such.dwg>. ", output);
            Assert.All(new[] { 1, 2, 3, 4, 5 }, i => Assert.Equal("nil", CadHost.Result(output, i)));
        }
    }
}
