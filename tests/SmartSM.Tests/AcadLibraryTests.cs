/*
 * Calls public static helpers of VellaVo.ACADTools in SmartSMStyle26.dll by reflection, after
 * CadHost.Acad has set system variables or opened a drawing. It checks angle rounding, arc
 * geometry, drawing and environment settings, and number entry. Call picks the overload from the
 * runtime types of the arguments, so each number must be passed as the exact type the method
 * declares, such as double, int or bool. Points are Point3d values from the stub assembly, and XY
 * prints them to 6 decimals so that tiny floating errors compare equal.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SmartSM.Tests
{
    /// <summary>
    /// The helper library (A15). Nothing in SmartSMStyle26 calls these helpers with LISP, so after the host
    /// example has set up the application and its drawing, the tests call the plug-in's public static helper.
    /// </summary>
    public class AcadLibraryTests
    {
        static string Dll(string name) => Path.Combine(CadHost.Root, "out", "acad", name);

        /// <summary>
        /// LoadFrom on the same path returns the assembly already loaded, so every call uses one
        /// copy of the plug-in's static state.
        /// </summary>
        static dynamic Call(string type, string method, params object[] args) =>
            Assembly.LoadFrom(Dll("SmartSMStyle26.dll")).GetType("VellaVo.ACADTools." + type)
                .GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(null, args);

        static object P(double x, double y) => Activator.CreateInstance(Assembly.LoadFrom(Dll("Autodesk.Stubs.dll")).GetType("Autodesk.AutoCAD.Geometry.Point3d"), x, y, 0.0);

        /// <summary>
        /// Adding 0.0 turns a rounded -0 into 0, so the text never reads "-0".
        /// </summary>
        static string XY(dynamic p) => FormattableString.Invariant($"{Math.Round((double)p.X, 6) + 0.0},{Math.Round((double)p.Y, 6) + 0.0}");

        static double Deg(double degrees) => degrees * Math.PI / 180.0;

        [Fact]
        public void A15_RoundsAnglesToAUPRECInRadians()
        {
            // AUPREC 0 rounds to whole degrees, so 45.61° becomes 46°.
            CadHost.Acad("SETVAR AUPREC 0\n", "SmartSMStyle26.dll");
            Assert.Equal(Deg(46), (double)Call("SMMath", "RTRnd", Deg(45.61)), 12);
            // A bulge is the tangent of a quarter of the included angle, so tan(π/8) from (10,0)
            // to (0,10) is a quarter turn. A radius of 10 then gives a length of 10·π/2 = 5π, the
            // centre at the origin, and the midpoint at (7.071068, 7.071068).
            dynamic arc = Call("SMMath", "SmBulge2Arc", P(10, 0), P(0, 10), Math.Tan(Math.PI / 8), true);
            Assert.Equal(Math.PI / 2, (double)arc.delta, 9);
            Assert.Equal(5 * Math.PI, (double)arc.length, 9);
            Assert.Equal(10.0, (double)arc.radius, 9);
            Assert.Equal(254.0, (double)arc.radiusAlt, 9); // DIMALTF 25.4
            Assert.Equal("0,0 7.071068,7.071068", XY(arc.radPnt) + " " + XY(arc.midPnt));
            CadHost.Acad("SETVAR AUPREC 2\n", "SmartSMStyle26.dll");
            // 45.61° is 45°36'36", which AUPREC 2 rounds to the minute as 45°37'.
            Assert.Equal(Deg(45 + 37 / 60.0), (double)Call("SMMath", "RTRnd", Deg(45.61)), 12); // 45°36'36" to the minute
            CadHost.Acad("SETVAR AUPREC 4\n", "SmartSMStyle26.dll");
            // AUPREC 4 leaves 45.61° unchanged.
            Assert.Equal(Deg(45.61), (double)Call("SMMath", "RTRnd", Deg(45.61)), 12);
        }

        [Fact]
        public void A15_ArcThroughThreePointsAndAngles()
        {
            // An empty run only sets up the host before the helpers are called.
            CadHost.Acad("", "SmartSMStyle26.dll");
            dynamic ccw = Call("SMMath", "SmArc3Pnts", P(10, 0), P(0, 10), P(-10, 0));
            dynamic cw = Call("SMMath", "SmArc3Pnts", P(-10, 0), P(0, 10), P(10, 0));
            Assert.Equal("10,0 0,0 -10,0", XY(ccw.stPnt) + " " + XY(ccw.radPnt) + " " + XY(ccw.edPnt));
            Assert.Equal("10,0 0,0 -10,0", XY(cw.stPnt) + " " + XY(cw.radPnt) + " " + XY(cw.edPnt)); // clockwise: turned round
            // Start angle 0, end angle π/2, centre at the origin and radius 10 give the ends
            // (10,0) and (0,10) and a bulge of tan((π/2)/4).
            dynamic bulge = Call("SMMath", "SmArc2Bulge", 0.0, Math.PI / 2, P(0, 0), 10.0);
            Assert.Equal("10,0 0,10", XY(bulge.stPnt) + " " + XY(bulge.edPnt));
            Assert.Equal(Math.Tan(Math.PI / 8), (double)bulge.bulge, 12);
            // From (1,1) to (0,0) points down and to the left, which is 225°.
            Assert.Equal(Deg(225), (double)Call("SMPoints", "Angle", P(1, 1), P(0, 0)), 12);
            Assert.Equal(Deg(225), (double)Call("SMMath", "SmAngle", P(1, 1), P(0, 0)), 12);
            Assert.Equal(0.0, (double)Call("SMMath", "LATR", Math.PI), 12);  // upside-down text turned to read
            Assert.Equal(0.5, (double)Call("SMMath", "LATR", 0.5), 12);
            // Negative digits round to the left of the point: -2 rounds to hundreds, so 1234.5678
            // becomes 1200.
            Assert.Equal(1200.0, (double)Call("SMMath", "Round", 1234.5678, -2));
            Assert.Equal(1234.57, (double)Call("SMMath", "Round", 1234.5678, 2));
        }

        [Fact]
        public void A15_DrawingAndProfileSettings()
        {
            string other = CadHost.Copy("points.dwg");
            // Writes the folder into a copy of points.dwg and then opens that copy, so GetDwg
            // reads the value from the current drawing.
            CadHost.Acad($"(smSetSurveyWorkingFolder \"{other}\" \"/survey/job\")\nOPEN {other}\n", "SmartSMStyle26.dll");
            Assert.Equal("/survey/job", (string)Call("SMTools", "GetDwg", "SurveyWorkingFolder", ""));
            Assert.Equal("none", (string)Call("SMTools", "GetDwg", "NoSuchSetting", "none"));

            // A fresh key on each run means the environment value starts out absent.
            string key = "Test" + Guid.NewGuid().ToString("N");
            Assert.Equal("", (string)Call("SMTools", "GetEnv", key));
            Assert.Equal("1", (string)Call("SMTools", "SetEnv", key, "1", "0 1"));  // absent and valid: given back, not stored
            Assert.Equal("", (string)Call("SMTools", "GetEnv", key));
            Assert.Equal("x", (string)Call("SMTools", "SetEnv", key, "x", ""));     // no list of valid values: stored
            Assert.Equal("0", (string)Call("SMTools", "SetEnv", key, "0", "0 1"));  // stored "x" is not valid: replaced
            Assert.Equal("0", (string)Call("SMTools", "SetEnv", key, "1", "0 1"));  // stored "0" is valid: kept
            Assert.Equal("0", (string)Call("SMTools", "SetEnv", key, "5", " "));    // " ": any stored value is kept
            Assert.Equal("0", (string)Call("SMTools", "GetEnv", key));
        }

        [Fact]
        public void A15_NumberEntryRules()
        {
            CadHost.Acad("", "SmartSMStyle26.dll");
            // True means the text was refused, with the reason left in ErrString. From these
            // cases, bit 2 refuses zero and bit 4 refuses negatives, so 5 accepts "0" and 7 does
            // not.
            string Check(string text, int bits) => (bool)Call("SDTools", "StrFloat", text, bits) + " " + (string)Call("SDTools", "get_ErrString");
            Assert.Equal("True Requires numeric value.", Check(" ", 1));
            Assert.Equal("False ", Check("", 2));
            Assert.Equal("True Requires numeric value.", Check("1.2.3", 6));
            Assert.Equal("True Value must be positive.", Check("-2", 4));
            Assert.Equal("True Value must be nonzero.", Check("0", 3));
            Assert.Equal("True Value must be positive and nonzero.", Check("0", 7));
            Assert.Equal("False ", Check("0", 5));
            // Padding spaces around a number are accepted.
            Assert.Equal("False ", Check(" 2.5 ", 7));
            // Enter in a box wired with no error label
            var box = new System.Windows.Forms.TextBox { Text = "2.5" };
            // Pressing Enter ('\r') reformats the box's text, turning 2.5 into "2.50".
            Assembly.LoadFrom(Dll("SmartSMStyle26.dll")).GetType("VellaVo.ACADTools.SDTools").GetMethod("textboxIsNumber")
                .Invoke(null, new object[] { box, new System.Windows.Forms.KeyPressEventArgs('\r'), null, null, 0.0, 5.0, 2 });
            Assert.Equal("2.50", box.Text);
        }
    }
}
