/*
 * Checks that smProgressMeter opens, updates and closes a modeless frmProgressMeter form, found
 * through Application.OpenForms by its full type name, so Meter returns null once the form has
 * closed. Also checks that ConstructionNotesAddEdd validates each argument before it opens its
 * dialog, and that it reports the dialog's failure to load under Mono.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SmartSM.Tests
{
    /// <summary>The progress meter and the construction-note dialog of SmartSMStyle26.</summary>
    public class AcadFormTests
    {
        static string Run(string input) => CadHost.Acad(input, "SmartSMStyle26.dll");

        /// <summary>
        /// SingleOrDefault throws when two meters are open, so a duplicate meter also fails the
        /// test.
        /// </summary>
        static Form Meter() => Application.OpenForms.Cast<Form>().SingleOrDefault(f => f.GetType().FullName == "VellaVo.frmProgressMeter");

        [Fact]
        public void A4_ShowsUpdatesAndClosesTheProgressMeter()
        {
            // The arguments are title, message, maximum and value. A maximum of -1 updates the
            // open meter, which keeps the title "Copy" and the maximum 10 from the first call.
            string output = Run("(smProgressMeter \"Copy\" \"Copying files\" 10 3)\n(smProgressMeter \"\" \"File 7 of 10\" -1 7)\n(smProgressMeterOpen)\n");
            Assert.Equal("T", CadHost.Result(output, 3));
            Form meter = Meter();   // modeless: still shown after the calls, as in AutoCAD
            Assert.True(meter.Visible);
            Assert.Equal("Copy", meter.Text);
            Assert.Equal("File 7 of 10", AcadDosTests.All(meter).OfType<Label>().Single().Text);
            ProgressBar bar = AcadDosTests.All(meter).OfType<ProgressBar>().Single();
            // The maximum 10 comes from the first call and the value 7 from the update.
            Assert.Equal(new[] { 10, 7 }, new[] { bar.Maximum, bar.Value });

            // -1 for both maximum and value closes the meter.
            output = Run("(smProgressMeter \"\" \"\" -1 -1)\n(smProgressMeterOpen)\n");
            Assert.Equal("nil", CadHost.Result(output, 2));
            Assert.Null(Meter());
        }

        [Fact]
        public void A4_ValueAboveMaxClosesAndUpdatesNeedAnOpenMeter()
        {
            // a value above max closes the meter; an update without max (-1) opens none
            string output = Run("(smProgressMeter \"Copy\" \"\" 5 2)\n(smProgressMeter \"\" \"\" -1 6)\n(smProgressMeterOpen)\n" +
                "(smProgressMeter \"\" \"Step\" -1 1)\n(smProgressMeterOpen)\n(smProgressMeter \"Copy\" \"\" 5)\n");
            // The value 6 is above the maximum 5, so command 2 closes the meter and command 3
            // reads nil. The update at command 4 then opens none.
            Assert.Equal("nil", CadHost.Result(output, 3));
            Assert.Equal("nil", CadHost.Result(output, 5));
            Assert.Null(Meter());
            Assert.Contains("; error: Index was outside the bounds of the array.", output);   // fewer than 4 arguments
        }

        [Fact]
        public void A8_ConstructionNoteArgumentsAndTheDialogUnderMono()
        {
            // All of these share one host; the first four arguments must be strings and the fourth
            // a list of strings, and each refused call gives nil.
            AcadDosTests.Errors("nil", "(ConstructionNotesAddEdd)", "; error: too few arguments ",
                "(ConstructionNotesAddEdd \"Add a Construction Note\" \"\" \"\")", "; error: too few arguments ",
                "(ConstructionNotesAddEdd \"h\" \"1\" \"n\" 5)", "; error: bad argument type: listp 5 ",
                "(ConstructionNotesAddEdd \"h\" \"1\" \"n\" \"2\" \"3\")", "; error: bad argument type: listp 2 ",
                "(ConstructionNotesAddEdd \"h\" \"1\" \"n\" (\"2\" 3))", "; error: bad argument type: no a list of strings ",
                "(ConstructionNotesAddEdd 1 \"1\" \"n\" nil)", "; error: bad argument type: stringp 1 ",
                "(ConstructionNotesAddEdd \"h\" 1 \"n\" nil)", "; error: bad argument type: stringp 1 ",
                "(ConstructionNotesAddEdd \"h\" \"1\" 2 nil)", "; error: bad argument type: stringp 2 ",
                // the arguments pass; the form's WPF note box cannot load under Mono, and the function reports it
                "(ConstructionNotesAddEdd \"Add a Construction Note\" \"1\" \"n\" (\"2\" \"3\"))", "Exception Message is  : Could not load type of field");
        }
    }
}
