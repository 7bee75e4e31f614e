/*
 * Drives the pipe-network, pressure-pipe and point-group commands of the plug-in through a
 * scripted CAD host session and checks what they print. Each test builds a script of LISP calls or
 * prompt answers and hands it to Run, which loads both plug-in assemblies into pipes.dwg or a
 * given drawing. The test then compares results by position through CadHost.Result, or searches
 * the whole output for messages. Tests that draw 3D polylines end their script with SAVE to a
 * fresh path from Saved and read the vertices back with Polylines. One test answers a modal dialog
 * from a Windows Forms timer while the script runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace SmartSM.Tests
{
    /// <summary>Pipes: pipes.dwg holds the network Storm (MH-1 20, MH-2 21, MH-3 22; straight pipe P-1 23 and
    /// curved pipe P-2 24), a lone structure MH-9 25 of Sanitary, and the pressure network Water (fittings 30, 31;
    /// straight pipe W-1 32, curved pipe W-2 33; W-1 shown in a profile view by 34); the alignment Storm CL 40
    /// (reference of MH-1 and P-1) with the profile views PV-Storm 41 (showing P-1 by 43, P-2 by 44, MH-2 by 45)
    /// and PV-Storm-2 42 (P-1 by 46), both from elevation 90 at 10 times, 200 and 400 below the plan, and PV-Storm-3 47
    /// (P-1 by 48) from station 100, at x 200.</summary>
    public class Civil3DPipeTests
    {
        /// <summary>
        /// Every test here except the point-group one goes through Run, so pipes.dwg and the
        /// handles in the summary above are the default; a test passes its own path to run against
        /// an edited copy.
        /// </summary>
        static string Run(string input, string drawing = null) => CadHost.Acad(input, "SmartSMStyle26.dll", "SmartSMCivil3D26.dll", drawing ?? CadHost.Data("pipes.dwg"));

        /// <summary>
        /// The GUID makes each saved drawing path distinct, so tests that save never read one
        /// another's output, whatever order they run in.
        /// </summary>
        static string Saved() => Path.Combine(Path.GetTempPath(), "smartsm-pipes-" + Guid.NewGuid().ToString("N") + ".dwg");

        /// <summary>The vertices of the 3D polylines of a saved drawing, one "x,y,z;…" string each.</summary>
        static string[] Polylines(string dwg)
        {
            var doc = new XmlDocument();
            doc.Load(dwg);
            // The saved drawing is parsed as XML, and each Polyline3d element gives its Points
            // attribute as is, in document order; tests compare the whole array, so an extra or
            // missing polyline fails them.
            return doc.GetElementsByTagName("Polyline3d").Cast<XmlElement>().Select(e => e.GetAttribute("Points")).ToArray();
        }

        [Fact]
        public void C4_PressurePipeData()
        {
            // Reads W-1 and W-2, samples W-2 at (55, 15), renames through 34 (the profile-view
            // part of W-1), then sets W-1's centre to 99 and 98; result 6 shows both the new name
            // and the new elevations on W-1 itself.
            string output = Run("(smGetPPipeData \"32\")\n(smGetPPipeData \"33\")\n(smGetPPipeElevAt \"33\" 55.0 15.0)\n" +
                "(smGetPPipeNameDesc \"34\" \"W-1a\" \"Renamed\")\n(smSetPPipeElev \"32\" 99.0 98.0)\n(smGetPPipeData \"32\")\n");
            // W-1 drops 0.4 over 40, so its slope is -0.4 / 40 = -0.01 and its 3D length is √(1600
            // + 0.16) ≈ 40.0020. Each end lists outer crown, centre and invert, e.g. 98.0 + 0.22 /
            // 2 = 98.11 and 98.0 - 0.2 / 2 = 97.9.
            Assert.Equal("(\"W-1\" \"Main\" \"Water\" \"PVC\" 0.2 0.22 0.01 40.0 40.0019999500025 -0.010000000000000142 (0.0 10.0) (40.0 10.0) (0.0 0.0) " +
                "98.11 98.0 97.9 97.71 97.6 97.5 0.0 0.0 0.0 \"Tee-1\" \"30\" \"Bend-1\" \"31\")", CadHost.Result(output, 1));
            // W-2 is a quarter arc of radius 20 about (40, 30), so its length is 20π / 2 ≈ 31.4159
            // and its slope -0.2 / 31.4159 ≈ -0.006366; its end has no fitting, so that name and
            // handle come back empty.
            Assert.Equal("(\"W-2\" \"Bend\" \"Water\" \"Ductile Iron\" 0.2 0.24000000000000002 0.02 31.415926535897931 31.416563149220121 -0.0063661977236754508 " +
                "(40.0 10.0) (60.0 30.0) (40.0 30.0) 97.72 97.6 97.5 97.52000000000001 97.4 97.300000000000011 20.0 4.71238898038469 0.0 \"Bend-1\" \"31\" \"\" \"\")", CadHost.Result(output, 2));
            // (55, 15) lies halfway along W-2, so the centre is (97.6 + 97.4) / 2 = 97.5, with
            // inner crown and invert at ±0.1 and the outer surface at ±0.24 / 2 = ±0.12.
            Assert.Equal("(97.62 97.6 97.5 97.4 97.38)", CadHost.Result(output, 3));
            Assert.Equal("T", CadHost.Result(output, 4));
            Assert.Equal("T", CadHost.Result(output, 5));
            // After the set, W-1 drops 1.0 over 40: slope -1 / 40 = -0.025 and 3D length √(1600 +
            // 1) ≈ 40.0125. StartsWith leaves the rest of the list unchecked.
            Assert.StartsWith("(\"W-1a\" \"Renamed\" \"Water\" \"PVC\" 0.2 0.22 0.01 40.0 40.01249804748511 -0.025 (0.0 10.0) (40.0 10.0) (0.0 0.0) 99.11 99.0 98.9 98.11 98.0 97.9 ", CadHost.Result(output, 6));
        }

        [Fact]
        public void C4_PressurePipeArgumentErrors()
        {
            string output = Run("(smGetPPipeData)\n(smGetPPipeData \"32\" \"33\")\n(smGetPPipeData 32)\n(smSetPPipeElev \"32\" 99.0 98)\n" +
                "(smGetPPipeElevAt \"32\" 1.0)\n(smGetPPipeNameDesc \"32\" \"a\" \"b\")\n(smGetPPipeData \"20\")\n");
            Assert.Contains("; error: too few arguments ", output);
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 32 ", output);
            // The integer 98 is refused with numberp although it is a number, so elevations have
            // to be given as reals.
            Assert.Contains("; error: bad argument type: numberp \"98\" ", output);
            // With only one coordinate the command answers nil rather than raising an argument
            // error.
            Assert.Equal("nil", CadHost.Result(output, 5));
            Assert.Equal("nil", CadHost.Result(output, 6)); // a pressure pipe is not its profile-view part
            Assert.Contains("Exception Message is  : ", output); // a structure is no pressure pipe
        }

        [Fact]
        public void C7_PolylineAlongNetworkPath()
        {
            string dwg = Saved();
            // The script answers the prompts: C sets the chord length to 20, E then CR chooses
            // crown elevation, and MH-1 and MH-3 are picked as start and end, so the path runs
            // through P-1 and P-2.
            string output = Run("SM_P23DP\nC\n20\nE\nCR\n20\n22\nSAVE " + dwg + "\n");
            Assert.Contains("Settings: Chord Length = 20.00, Elevation Type: Crown", output);
            // Each Z is the centre plus 0.3 (half the 0.6 inside height) times the cosine of the
            // slope: at MH-1, 95.0 + 0.3 × cos(atan 0.01) ≈ 95.299985. Along P-2 the Z falls 20 ×
            // 0.010186 ≈ 0.2037 per chord, and the shared vertex (50, 0) appears once.
            Assert.Contains("3D Polyline successfully created. ", output);
            // crown of P-1, then P-2 densified every 20 along its 78.54 arc
            Assert.Equal(new[] { "0.0,0.0,95.299985001124909;50.0,0.0,94.799985001124909;69.470917115432528,3.9469502998557644,94.596266111119476;" +
                "85.867804544976138,15.164664532641758,94.392547783961859;96.601954298361321,31.882112276166378,94.188829456804228;100.0,50.0,93.99998443827711" }, Polylines(dwg));
        }

        [Fact]
        public void C7_PickErrors()
        {
            string dwg = Saved();
            // Four runs of SM_P23DP are tried: a structure with no end pick, the same structure
            // twice, and the pressure pipe W-1 (refused, then P-1 picked with MH-9 of another
            // network as end). The saved drawing then holds a single polyline, P-1 alone.
            string output = Run("SM_P23DP\n20\n\nSM_P23DP\n20\n20\nSM_P23DP\n32\n23\n25\n\n23\nSAVE " + dwg + "\n");
            Assert.Contains("Error: Must select a pipe if only selecting a starting object. ", output);
            Assert.Contains("Error: Same structure selected for starting and ending. ", output);
            Assert.Contains("Selected entity must be of type: Structure, Pipe ", output);
            Assert.Contains("Error: No valid path between selected objects. ", output);
            Assert.Equal(new[] { "0.0,0.0,94.700014998875091;50.0,0.0,94.200014998875091" }, Polylines(dwg)); // the single pipe P-1 at its invert (half height times the cosine of its slope)
        }

        [Fact]
        public void C7_PolylinePerPipeFromDialog()
        {
            string dwg = Saved();
            // Counts appearances of the options dialog; the first is filled in and accepted, and
            // any later one is cancelled.
            int shown = 0;
            // A Windows Forms timer ticks through the message loop that the modal dialog runs, so
            // its handler reaches the open form while the script waits inside the command.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "FrmPipeNetworkOptions");
                // Ticks before the dialog opens, or between its appearances, do nothing, so the
                // timer keeps polling every 200 ms.
                if (form == null) return;
                if (++shown == 1)
                {
                    ((ComboBox)form.Controls.Find("cbo_network", true)[0]).SelectedItem = "Storm";
                    ((ComboBox)form.Controls.Find("cbo_elevation", true)[0]).SelectedItem = "Center";
                    // A chord of 0 is tried first; the same form is still used afterwards, so the
                    // second click, with 40, is the one that is accepted.
                    form.Controls.Find("txt_chord", true)[0].Text = "0";
                    ((Button)form.Controls.Find("btn_ok", true)[0]).PerformClick(); // refused: not a positive length
                    form.Controls.Find("txt_chord", true)[0].Text = "40";
                    ((Button)form.Controls.Find("btn_ok", true)[0]).PerformClick();
                }
                else ((Button)form.Controls.Find("btn_cancel", true)[0]).PerformClick();
            };
            timer.Start();
            string output;
            // The first SM_P23DPD gets the accepted settings and draws one polyline per pipe of
            // Storm. The second is cancelled, and SM_P23DP then draws P-1 alone with the stored
            // settings.
            try { output = Run("SM_P23DPD\nSM_P23DPD\nSM_P23DP\n23\n\nSAVE " + dwg + "\n"); }
            finally { timer.Stop(); }
            // One dialog per SM_P23DPD; the plain SM_P23DP shows none.
            Assert.Equal(2, shown);
            Assert.Contains("Created 2 3D Polylines. ", output);
            Assert.Contains("Settings: Chord Length = 40.00, Elevation Type: Center", output); // SM_P23DP reads what the dialog stored
            // Centre elevation needs no offset, so P-1 runs from 95.0 to 94.5. With chord 40, the
            // 78.54 arc of P-2 gets one inner vertex at arc length 40, Z = 94.5 - 40 × 0.0101859 ≈
            // 94.0926. The third polyline is P-1 again, from SM_P23DP.
            Assert.Equal(new[] { "0.0,0.0,95.0;50.0,0.0,94.5", "50.0,0.0,94.5;85.86780454497611,15.16466453264173,94.092563345684752;100.0,50.0,93.7", "0.0,0.0,95.0;50.0,0.0,94.5" }, Polylines(dwg));
        }
    
        [Fact]
        public void C5_PipeAndStructureData()
        {
            // Reads P-1, P-2, a point on P-2 and MH-2, then asks the network of a structure, a
            // pipe and a profile-view part. It then sets P-1's centre to 96 and 94, lets its
            // structures follow, and reads MH-1.
            string output = Run("(smGetPipeData \"23\")\n(smGetPipeData \"24\")\n(smGetPipeElevAt \"24\" 85.0 15.0)\n(smGetStructureData \"21\")\n" +
                "(smGetNetworkName \"20\")\n(smGetNetworkName \"24\")\n(smGetNetworkName \"45\")\n(smSetPipeElev \"23\" 96.0 94.0)\n(smPipeStructureUpdate \"23\")\n(smGetStructureData \"20\")\n");
            // P-1 drops 0.5 over 50: slope -0.01, 3D length √(2500 + 0.25) ≈ 50.0025. Ends list
            // outer crown, centre and invert, e.g. 95.0 + 0.3 + 0.05 = 95.35 and 95.0 - 0.3 =
            // 94.7.
            Assert.Equal("(\"P-1\" \"Straight\" \"Storm\" \"600 mm\" \"PVC\" 0.6 -99999.0 -99999.0 60.0 -2.0 0.05 50.0 50.002499937503124 48.8 48.802439939003044 -0.01 " +
                "(0.0 0.0) (50.0 0.0) (0.0 0.0) 95.35 95.0 94.7 94.85 94.5 94.2 0.0 0.0 0.0 \"MH-1\" \"20\" \"MH-2\" \"21\")", CadHost.Result(output, 1));
            // P-2 is a quarter arc of radius 50 from (50, 0) to (100, 50), so its length is 50π /
            // 2 ≈ 78.54 and its slope -0.8 / 78.54 ≈ -0.0101859.
            Assert.Equal("(\"P-2\" \"Curved\" \"Storm\" \"600 mm\" \"PVC\" 0.6 -99999.0 -99999.0 -99999.0 -99999.0 0.05 78.539816339744846 78.543890600611647 77.189816339744851 " +
                "77.193820569225963 -0.010185916357881263 (50.0 0.0) (100.0 50.0) (49.999999999999993 50.000000000000014) 94.85 94.5 94.2 94.05 93.7 93.4 50.0 4.71238898038469 " +
                "6.2831853071795862 \"MH-2\" \"21\" \"MH-3\" \"22\")", CadHost.Result(output, 2));
            // The centre value is the mean of the end centres, (94.5 + 93.7) / 2 = 94.1.
            Assert.Equal("(94.450018156285182 94.400015562530157 94.100000000000009 93.79998443746986 93.749981843714835)", CadHost.Result(output, 3)); // halfway along the arc
            // Both pipes meet MH-2 at invert 94.2: P-1 at its end, P-2 at its start.
            Assert.Equal("(\"MH-2\" \"\" \"Storm\" \"1200 dia\" \"Concrete\" 1.2 -99999.0 -99999.0 100.5 93.5 0.15 0.1 (50.0 0.0) " +
                "((\"P-1\" \"23\" 94.2 0.05 (50.0 0.0)) (\"P-2\" \"24\" 94.2 0.05 (50.0 0.0))) 1.2 0.0 \"Cylinder\")", CadHost.Result(output, 4));
            // The network name comes back the same from a structure, a pipe and a profile-view
            // part, and both edits return T.
            Assert.Equal(new[] { "\"Storm\"", "\"Storm\"", "\"Storm\"", "T", "T" }, Enumerable.Range(5, 5).Select(i => CadHost.Result(output, i)));
            // P-1 raised to 96 at MH-1: its sump follows, 0.5 below the new invert 95.7
            Assert.Equal("(\"MH-1\" \"Inlet\" \"Storm\" \"1200 dia\" \"Concrete\" 1.2 10.0 -2.0 100.0 95.2 0.15 0.1 (0.0 0.0) ((\"P-1\" \"23\" 95.7 0.05 (0.0 0.0))) 1.2 0.25 \"Cylinder\")", CadHost.Result(output, 10));
            string box = CadHost.Copy("pipes.dwg"); // P-1 as a box 0.6 wide and 0.4 high: crown, centre, bottom from its height
            // The match includes StartStructureId="20", so only P-1's attributes change; if the
            // text is not found, the file stays as it was and the assertion below fails.
            File.WriteAllText(box, File.ReadAllText(box).Replace("InnerDiameterOrWidth=\"0.6\" InnerHeight=\"0.6\" WallThickness=\"0.05\" StartStructureId=\"20\"", "InnerDiameterOrWidth=\"0.6\" InnerHeight=\"0.4\" WallThickness=\"0.05\" StartStructureId=\"20\""));
            // With height 0.4, the offsets come from half the height, not the width: crown 95.0 +
            // 0.2 + 0.05 = 95.25 and invert 95.0 - 0.2 = 94.8.
            Assert.Contains(" 95.25 95.0 94.8 94.75 94.5 94.3 ", CadHost.Result(Run("(smGetPipeData \"23\")\n", box)));
        }

        [Fact]
        public void C5_PipeArgumentErrors()
        {
            // Each line breaks one rule: no argument, an extra argument, an integer handle,
            // integers where reals are needed, a bare number where a point list is needed, a
            // structure given as a pipe, and a pressure pipe given to the network lookup.
            string output = Run("(smGetPipeData)\n(smGetStructureData \"21\" 1)\n(smGetNetworkName 21)\n(smGetPipeElevAt \"23\" 1.0 2)\n(smSetPipeElev \"23\" 7 1.0)\n" +
                "(smGetPipeNear \"23\" 5.0)\n(smGetPipeData \"20\")\n(smGetNetworkName \"32\")\n");
            Assert.Contains("; error: too few arguments ", output);
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 21 ", output);
            Assert.Contains("; error: bad argument type: numberp: \n2\" ", output); // the value of the bad argument, not of the first
            Assert.Contains("; error: bad argument type: numberp \"7\" ", output);
            // smGetPipeNear wants a point list, so a bare real is refused with listp.
            Assert.Contains("; error: bad argument type: listp \"5\" ", output);
            Assert.Contains("Exception Message is  : ", output); // a structure is no pipe
            Assert.Equal("\"\"", CadHost.Result(output, 8)); // a pressure pipe is no gravity part
        }

        [Fact]
        public void C6_PipesInProfileViews()
        {
            // Part 43 is P-1 in PV-Storm, which starts at elevation 90, 200 below the plan, at 10
            // times scale, so y -151 maps to 90 + 49 / 10 = 94.9. PV-Storm-2 sits 400 below, so
            // (12, -351) falls in it, while (12, -10) lies in neither view and 23, the plan pipe,
            // gives nil.
            string output = Run("(smGetPipeNear \"23\" (45.0 1.0))\n(smGetPipeNear \"43\" (12.0 -151.0))\n(smGetPipeNear \"43\" '(58.0 -150.0 0.0))\n(smGetPipeNear \"43\" (500.0 0.0))\n" +
                "(smGetPartProfielViewName \"43\" (12.0 -151.0))\n(smGetPartProfielViewName \"43\" (12.0 -351.0))\n(smGetPartProfielViewName \"43\" (12.0 -10.0))\n(smGetPartProfielViewName \"23\" (12.0 -151.0))\n");
            // Near (45, 1), P-1's end is closer; in the view, station 12 picks the start and 58
            // the end, and (500, 0) gives nil.
            Assert.Equal(new[] { "\"end\"", "\"start\"", "\"end\"", "nil", "\"PV-Storm\"", "\"PV-Storm-2\"", "nil", "nil" }, Enumerable.Range(1, 8).Select(i => CadHost.Result(output, i)));
            Assert.DoesNotContain("Exception Message", output); // PV-Storm-3, which starts past the point's station, also shows P-1
        }

        [Fact]
        public void C3_PointGroupDrawOrder()
        {
            // civil.dwg holds G1, G2 and _All Points. Each set call moves the named groups ahead
            // of the rest, in the order given.
            string output = CadHost.Acad("(smGetPointGroups)\n(smSetPointGroups '(\"G2\" \"G1\"))\n(smGetPointGroups)\n(smSetPointGroups '(\"G1\"))\n(smGetPointGroups)\n" +
                "(smSetPointGroups '(\"Gx\" \"G2\"))\n(smGetPointGroups)\n(smSetPointGroups '(\"G2\" 5))\n(smSetPointGroups)\n(smGetPointGroups 1)\n",
                "SmartSMStyle26.dll", "SmartSMCivil3D26.dll", CadHost.Data("civil.dwg"));
            Assert.Equal("(\"_All Points\" \"G1\" \"G2\")", CadHost.Result(output, 1));
            Assert.Equal("(\"G2\" \"G1\" \"_All Points\")", CadHost.Result(output, 3));
            Assert.Equal("(\"G1\" \"G2\" \"_All Points\")", CadHost.Result(output, 5)); // a one-name list moves that group
            Assert.Contains("Point Group <Gx> not found. ", output);
            // Gx is reported and skipped, yet G2 still moves to the front, so G1 G2 becomes G2 G1.
            Assert.Equal("(\"G2\" \"G1\" \"_All Points\")", CadHost.Result(output, 7));
            Assert.Contains("; error: bad argument type: stringp 5 ", output);
            Assert.Contains("; error: too few arguments ", output);
            // An extra argument to smGetPointGroups gives nil.
            Assert.Equal("nil", CadHost.Result(output, 10));
        }
    }
}
