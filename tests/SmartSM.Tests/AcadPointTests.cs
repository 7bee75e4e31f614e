/*
 * Reads the point blocks of the points.dwg test drawing through the smGetSM* LISP functions: the
 * point numbers, the count, single points in detail and the whole collection, and checks their
 * argument errors. Each Run opens that drawing in a new host.
 */
using Xunit;

namespace SmartSM.Tests
{
    public class AcadPointTests
    {
        static string Run(string input) => CadHost.Acad(input, "SmartSMStyle26.dll", CadHost.Data("points.dwg"));

        [Fact]
        public void A9_ReadsPointBlocks()
        {
            string output = Run("(smGetSMPointNumbers)\n(smGetSMPointCount)\n(smGetSMCivilPoint 102)\n(smGetSMPointCollection)\n(smGetSMCivilPoint 103)\n");
            Assert.Equal("(101 102 103)", CadHost.Result(output, 1));
            Assert.Equal("3", CadHost.Result(output, 2));
            // The detailed list starts with the number, x, y and elevation, followed by text
            // fields such as the description, and ends with a string that differs for each point.
            Assert.Equal("(102 110.0 210.0 13.0 \"TREE\" \"TREE\" \"\" 0.0 \"\" \"\" \"24\")", CadHost.Result(output, 3));
            // Each collection entry holds the number, an (x y z) list, the elevation, the
            // description and a number.
            Assert.Equal("((101 (100.0 200.0 0.0) 12.5 \"MH\" 0.5) (102 (110.0 210.0 0.0) 13.0 \"TREE\" 0.0) (103 (120.0 220.0 0.0) 0.0 \"\" 0.0))", CadHost.Result(output, 4));
            Assert.Equal("(103 120.0 220.0 0.0 \"\" \"\" \"\" 0.0 \"\" \"\" \"29\")", CadHost.Result(output, 5)); // no ELEV or DESC: not 102's
        }

        [Fact]
        public void A9_ArgumentErrors()
        {
            string output = Run("(smGetSMPointCount 1)\n(smGetSMCivilPoint \"x\")\n(smGetSMCivilPoint 1 2)\n(smGetSMCivilPoint 999)\n");
            Assert.Contains("; error: too many arguments ", output);
            // The count call with an extra argument still prints 0 as its result after the error.
            Assert.Equal("0", CadHost.Result(output, 1));
            Assert.Contains("; error: bad argument type: numberp x ", output);
            // An extra argument gives nil, and so does 999, a point not in the drawing.
            Assert.Equal("nil", CadHost.Result(output, 3));
            Assert.Equal("nil", CadHost.Result(output, 4));
        }
    }
}
