using Xunit;

namespace SmartSM.Tests
{
    public class AcadStartTests
    {
        [Fact]
        public void A1_LoadsInAutoCAD2026AndHooksBeginQuit()
        {
            string output = CadHost.Acad("(smGetSMPointCount)\n", "SmartSMStyle26.dll");
            Assert.Contains("Loaded SmartSMStyle26.dll", output);
            Assert.Equal("0", CadHost.Result(output));
        }

        [Fact]
        public void A1_RefusesAutoCAD2024()
        {
            string output = CadHost.Acad("(smGetSMPointCount)\n", "SmartSMStyle26.dll", "--version", "24.3");
            Assert.Contains("Warning: Cannot load SmartSMRMV25-8.dll. It was written for AutoCAD 2025 to 2027. ", output);
            Assert.Contains("no function definition: SMGETSMPOINTCOUNT", output);
        }

        [Fact]
        public void A5_ListsAssembliesAndTellsCivil3D()
        {
            string output = CadHost.Acad("(smGetAssemblies)\n(smListAssemblies)\n(smIsCivil3d)\n", "SmartSMStyle26.dll");
            Assert.Contains("(\"SmartSMStyle26.dll\" . \"0.0.0.0\")", CadHost.Result(output, 1));
            Assert.Contains("\"SMARTSMSTYLE26.DLL\"", CadHost.Result(output, 2));
            Assert.Equal("T", CadHost.Result(output, 3));
            Assert.Equal("nil", CadHost.Result(CadHost.Acad("(smIsCivil3d)\n", "SmartSMStyle26.dll", "--no-civil"), 1));
        }
    }
}
