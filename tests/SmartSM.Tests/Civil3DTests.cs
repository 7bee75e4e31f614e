/*
 * Checks the plug-in's loading, point, object-layer, site and survey-project commands against
 * civil.dwg in the same scripted host. Run loads both plug-in assemblies and replays the script;
 * each test then reads results by position with CadHost.Result or searches the output for warnings
 * and argument errors. Tests that save or add folders work on a copy from CadHost.Copy. The survey
 * test reads the host's project state back by reflection.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Xunit;

namespace SmartSM.Tests
{
    public class Civil3DTests
    {
        static string Run(string input, string drawing = null) => CadHost.Acad(input, "SmartSMStyle26.dll", "SmartSMCivil3D26.dll", drawing ?? CadHost.Data("civil.dwg"));

        [Fact]
        public void C1_LoadsInCivil3D2026()
        {
            string output = Run("(smGetPointCount)\n");
            Assert.Contains("Initializing - SmartSMCivil3D26-8.dll ", output);
            Assert.Equal("3", CadHost.Result(output));
        }

        [Fact]
        public void C1_RefusesCivil3D2024AndPlainAutoCAD()
        {
            // Each option starts the host either as release 24.3 or without Civil support; in both
            // cases the plug-in must refuse with a warning, and its commands then stay undefined.
            foreach (string[] option in new[] { new[] { "--version", "24.3" }, new[] { "--no-civil" } })
            {
                string output = CadHost.Acad("(smGetPointCount)\n", new[] { "SmartSMCivil3D26.dll" }.Concat(option).ToArray());
                Assert.Contains("Warning: Cannot load SmartSMCivil3D26-8.dll. It was written for Civil 3D 2025 to 2027. ", output);
                Assert.Contains("no function definition: SMGETPOINTCOUNT", output);
            }
        }

        [Fact]
        public void C2_MovesAndReadsPointLabels()
        {
            // Point 2 is read, moved to (1100, 2200) and read again; the last call shows that a
            // real, 1.0, is accepted as a point number when reading.
            string output = Run("(smGetPointNumbers)\n(smGetPointLocation 2)\n(smSetPointLocation 2 1100.0 2200.0)\n(smGetPointLocation 2)\n(smGetPointLocation 1.0)\n");
            Assert.Equal("(1 2 5)", CadHost.Result(output, 1));
            Assert.Equal("(1015.0 2025.0 7.0)", CadHost.Result(output, 2));
            Assert.Equal("T", CadHost.Result(output, 3));
            Assert.Equal("(1100.0 2200.0 51.0)", CadHost.Result(output, 4)); // label reset first: Z is the point's elevation
            Assert.Equal("(1000.0 2000.0 50.5)", CadHost.Result(output, 5));
        }

        [Fact]
        public void C2_ArgumentErrorsAndMissingPoints()
        {
            // Coordinates must be reals (the integer 1 gives numberp), and the point number must
            // be an integer (a string gives fixnump); point 9 does not exist.
            string output = Run("(smSetPointLocation 1 1.0)\n(smSetPointLocation 1 1.0 2.0 3.0)\n(smSetPointLocation \"a\" 1.0 2.0)\n" +
                "(smSetPointLocation 1 1 2.0)\n(smSetPointLocation 9 1.0 2.0)\n(smGetPointLocation)\n(smGetPointLocation 9)\n(smGetPointCount 1)\n(smGetPointNumbers 1)\n");
            Assert.Contains("; error: too few arguments ", output);
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: fixnump \"a\" ", output);
            Assert.Contains("; error: bad argument type: numberp \"1\" ", output);
            Assert.Contains("Error: Point number 9 not found. ", output);
            // Every call returns nil except smGetPointCount with an extra argument, which returns
            // 0 instead of failing.
            Assert.Equal(new[] { "nil", "nil", "nil", "nil", "nil", "nil", "nil", "0", "nil" }, Enumerable.Range(1, 9).Select(i => CadHost.Result(output, i)));
        }

        [Fact]
        public void C8_SetsThePipeObjectLayer()
        {
            string drawing = CadHost.Copy("civil.dwg");
            // SAVE with no name writes back to the copy, so its text can be checked for the new
            // layer with its lock and suffix modifier.
            string output = Run("SM_LAYPIPEGET\nSM_LAYPIPESET\nSAVE\n", drawing);
            Assert.Contains("Drawing Settings - Object Layers - Pipe Layer Name : C-STRM-PIPE", output);
            Assert.Contains("Drawing Settings - Object Layers - Pipe Layer Name : G-PIPE-COOL", output);
            Assert.Contains("LayerName=\"G-PIPE-COOL\" Locked=\"True\" Modifier=\"Suffix\" ModifierValue=\"-*\"", File.ReadAllText(drawing));
        }

        [Fact]
        public void C10_FindsTheSiteHandle()
        {
            // Site 2 resolves to handle 51; a name with no site gives the empty string rather than
            // nil.
            string output = Run("(smGetFeatureLineSite \"Site 2\")\n(smGetFeatureLineSite \"None\")\n(smGetFeatureLineSite)\n(smGetFeatureLineSite 1)\n(smGetFeatureLineSite \"a\" \"b\" \"c\")\n");
            Assert.Equal("\"51\"", CadHost.Result(output, 1));
            Assert.Equal("\"\"", CadHost.Result(output, 2));
            Assert.Contains("; error: too few arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 1 ", output);
            Assert.Contains("; error: too many arguments ", output);
        }

        [Fact]
        public void C11_OpensTheSurveyProjectTest()
        {
            string drawing = CadHost.Copy("civil.dwg");
            // Folders under Survey Databases beside the drawing give two projects to choose from.
            foreach (string name in new[] { "Test", "Other" }) Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(drawing), "Survey Databases", name));
            string output = Run("(smGetSurveyProject)\n(smGetSurveyProject)\n", drawing);
            Assert.Equal("nil", CadHost.Result(output, 2));
            // The host's survey projects sit in a static property of a stub type loaded in this
            // process, so they are read by reflection.
            Type app = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "Autodesk.Stubs").GetType("Autodesk.Civil.ApplicationServices.CivilApplication");
            // Maps each project name to the result of its IsOpen method; ToDictionary throws if
            // two projects share a name.
            var open = ((IEnumerable)app.GetProperty("SurveyProjects").GetValue(null)).Cast<object>()
                .ToDictionary(p => (string)p.GetType().GetProperty("ProjectName").GetValue(p), p => (bool)p.GetType().GetMethod("IsOpen").Invoke(p, null));
            Assert.True(open["Test"]);
            Assert.False(open["Other"]);
        }
    }
}
