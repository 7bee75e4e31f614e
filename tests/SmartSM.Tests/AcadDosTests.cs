/*
 * Drives the SMDOS_* LISP functions of SmartSMStyle26.dll through CadHost.Acad. Each run feeds
 * newline-separated input and reads each call's result back with CadHost.Result, counting commands
 * from 1. Folder gives every test a fresh file tree, so listing, copy, delete and attribute checks
 * start from a known state. Errors runs a batch of bad calls in one host and matches each call's
 * message against its own slice of the output. Answer must be armed before Run, because its timer
 * clicks through the modal dialogs the host opens while Run is still blocked; All, Click, FileName
 * and Buttons find the controls in those dialogs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SmartSM.Tests
{
    /// <summary>The DOSLib replacement SMDOS_* of SmartSMStyle26 on real temporary folders and WinForms dialogs.</summary>
    public class AcadDosTests
    {
        /// <summary>
        /// Each call starts a new host with the given input. Results are counted by command, so a
        /// line that only answers a prompt inside a call does not count.
        /// </summary>
        static string Run(string input) => CadHost.Acad(input, "SmartSMStyle26.dll");

        /// <summary>A temporary folder with a.txt, b.dwg, c.txt (written at whole seconds) and sub1/subA, sub2.</summary>
        internal static string Folder()
        {
            // A GUID in the name means no two calls share a folder, even when tests run side by
            // side.
            string dir = Path.Combine(Path.GetTempPath(), "smartsm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sub1", "subA"));
            Directory.CreateDirectory(Path.Combine(dir, "sub2"));
            // Each file holds its own name as text, so copies can be told apart by their content.
            foreach (string name in new[] { "a.txt", "b.dwg", "c.txt" })
            {
                File.WriteAllText(Path.Combine(dir, name), name);
                // Linux sets a file time to the microsecond only; whole seconds copy exactly, as on Windows
                File.SetLastWriteTime(Path.Combine(dir, name), new DateTime(2024, 5, 6, 7, 8, 9));
            }
            // Returns the path without a trailing separator, so callers append "/name" to it.
            return dir;
        }

        /// <summary>Runs the calls (even items) in one host and checks each printed its message (odd items) and returned result.</summary>
        internal static void Errors(string result, params string[] callsAndMessages)
        {
            // Even-indexed items are the calls. Each gets its own input line, and all of them run
            // in one host, so the host starts only once per batch.
            string output = Run(string.Concat(callsAndMessages.Where((s, i) => i % 2 == 0).Select(c => c + "\n")));
            // The text before the first "\nCommand: " prompt becomes parts[0], so call k (counting
            // from 0) lands in parts[k + 1]. For example, four items make two calls, which are
            // checked in parts[1] and parts[2].
            string[] parts = output.Split(new[] { "\nCommand: " }, StringSplitOptions.None);
            for (int i = 0; i < callsAndMessages.Length; i += 2)
            {
                // i / 2 turns the item index into a call index. The call at i = 2 is the second
                // call, so its message is checked in parts[2] and its result is read as result 2.
                Assert.Contains(callsAndMessages[i + 1], parts[i / 2 + 1]);
                // Every call in a batch must give the same result, such as "nil" for the DIR
                // errors or "-1" for the MSGBOX errors.
                Assert.Equal(result, CadHost.Result(output, i / 2 + 1));
            }
        }

        /// <summary>Answers the next modal dialogs in turn from a WinForms timer (ticked by the dialog's own message loop).</summary>
        internal static void Answer(params Action<Form>[] acts)
        {
            // Tracks the dialogs already answered. Without it, a dialog still open on the next
            // tick would be answered a second time.
            var done = new List<Form>();
            // The interval leaves time between answers for the next dialog to open.
            var timer = new Timer { Interval = 700 };
            timer.Tick += (s, e) =>
            {
                // The newest modal form not yet answered is taken as the current dialog. A tick
                // that finds none does nothing and waits for the next tick.
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && !done.Contains(x));
                if (f == null) return;
                done.Add(f);
                // The timer is disposed once the last dialog is reached, before that dialog's
                // action runs, so no further ticks follow. With three actions it stops on the
                // third dialog.
                if (done.Count == acts.Length) timer.Dispose();
                // Actions are matched to dialogs in the order the dialogs appear: the first dialog
                // gets acts[0].
                acts[done.Count - 1](f);
            };
            timer.Start();
        }

        /// <summary>
        /// Walks depth-first, with each control listed before its children, so buttons and boxes
        /// nested inside panels are found too.
        /// </summary>
        internal static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>
        /// First throws when no button has exactly that text.
        /// </summary>
        internal static void Click(Form f, string button) => All(f).OfType<Button>().First(b => b.Text == button).PerformClick();

        /// <summary>The "File name:" box of Mono's file dialog (the file-type box is a drop-down list).</summary>
        internal static ComboBox FileName(Form f) => All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);

        /// <summary>
        /// Gives the title followed by the button texts in control order, for example "Copy:
        /// Retry,Cancel".
        /// </summary>
        static string Buttons(Form f) => f.Text + ": " + string.Join(",", All(f).OfType<Button>().Select(b => b.Text));

        [Fact]
        public void A10_ListsFilesFoldersAndAttributes()
        {
            string d = Folder();
            // The bare SMDOS_ATTRIB, SMDOS_DIRATTRIB and "*.txt" calls use the folder set by
            // STARTINFOLDER. A trailing "\\" on sub1 makes the call name that folder itself.
            string output = Run($"(SMDOS_DIR \"{d}/*.txt\")\n(SMDOS_DIRTREE \"{d}\")\n(SMDOS_ATTRIB \"{d}/a.txt\" 1)\n" +
                $"SETVAR STARTINFOLDER {d}\n(SMDOS_ATTRIB)\n(SMDOS_DIRATTRIB \"{d}/sub1\\\\\" 1)\n(SMDOS_DIRATTRIB \"{d}/sub*\")\n" +
                $"SETVAR STARTINFOLDER {d}/sub2\n(SMDOS_DIRATTRIB)\nSETVAR STARTINFOLDER {d}\n(SMDOS_DIR \"*.txt\")\n");
            // Only the .txt files match; b.dwg is left out.
            Assert.Equal("(\"a.txt\" \"c.txt\")", CadHost.Result(output, 1));
            // The tree lists the root and every subfolder at every depth, each ending in an
            // escaped backslash, with sub1/subA placed between sub1 and sub2.
            Assert.Equal($"(\"{d}\\\\\" \"{d}/sub1\\\\\" \"{d}/sub1/subA\\\\\" \"{d}/sub2\\\\\")", CadHost.Result(output, 2));
            Assert.Equal("((\"a.txt\" . 1))", CadHost.Result(output, 3));
            // Command 4 is the SETVAR. The bare call at command 5 lists every file of the start-in
            // folder with its bits, and a.txt shows the 1 set by command 3.
            Assert.Equal("((\"a.txt\" . 1) (\"b.dwg\" . 0) (\"c.txt\" . 0))", CadHost.Result(output, 5));
            Assert.Equal("((\"sub1\" . 1))", CadHost.Result(output, 6));
            // "sub*" matches both folders, and sub1 keeps the bit set by command 6.
            Assert.Equal("((\"sub1\" . 1) (\"sub2\" . 0))", CadHost.Result(output, 7));
            Assert.Equal("((\"sub2\" . 0))", CadHost.Result(output, 9)); // the start-in folder itself, not its parent
            Assert.Equal("(\"a.txt\" \"c.txt\")", CadHost.Result(output, 11)); // a bare pattern: in the start-in folder
            // Bit 1 shows up on disk as the read-only attribute.
            Assert.True(File.GetAttributes(Path.Combine(d, "a.txt")).HasFlag(FileAttributes.ReadOnly));
            // Only the first result is read here: the tree of sub2, which has no subfolders, gives
            // nil.
            Assert.Equal("nil", CadHost.Result(Run($"(SMDOS_DIRTREE \"{d}/sub2\")\n(SMDOS_DIR \"{d}/*.pdf\")\n"), 1));
        }

        [Fact]
        public void A10_ArgumentErrors()
        {
            // Both listing functions take exactly one string.
            foreach (string fn in new[] { "SMDOS_DIR", "SMDOS_DIRTREE" })
                Errors("nil", $"({fn})", "; error: too few arguments ", $"({fn} \"a\" \"b\")", "; error: too many arguments ",
                    $"({fn} 1)", "; error: bad argument type: stringp 1 ");
            // These functions take a string and at most one mode. A mode of 16 is refused as a bit
            // value, and the mode errors use a different format, "fixnump:" with the value in
            // quotes.
            foreach (string fn in new[] { "SMDOS_ATTRIB", "SMDOS_DIRATTRIB" })
                Errors("nil", $"({fn} \"a\" 1 2)", "; error: too many arguments ", $"({fn} 1)", "; error: bad argument type: stringp 1 ",
                    $"({fn} \"a\" \"x\")", "; error: bad argument type: fixnump: \"x\" ", $"({fn} \"a\" 16)", "; error: bad argument value: bit mode: \"16\" ");
        }

        [Fact]
        public void A11_CopiesAndDeletesFiles()
        {
            // e is a folder inside d that does not exist yet; the first copy creates it.
            string d = Folder(), e = Path.Combine(d, "copy");
            // The five commands are: copy the .txt files into a folder named with a trailing
            // separator, copy one file under a new name, copy several files onto one file name,
            // ask whether plan.dwg is open, and delete the copied .txt files.
            string output = Run($"(SMDOS_COPY \"{d}/*.txt\" \"{e}\\\\\")\n(SMDOS_COPY \"{d}/b.dwg\" \"{e}/plan.dwg\")\n" +
                $"(SMDOS_COPY \"{d}/*.txt\" \"{e}/one.txt\")\n(SMDOS_OPENP \"{e}/plan.dwg\")\n(SMDOS_DELETE \"{e}/*.txt\")\n");
            Assert.Equal("T", CadHost.Result(output, 1));
            Assert.Equal("T", CadHost.Result(output, 2));
            // The copy keeps the source's write time, which Folder set to whole seconds so the two
            // compare exactly.
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), File.GetLastWriteTime(Path.Combine(e, "plan.dwg")));
            // Copying a multi-file pattern onto a single file name gives nil.
            Assert.Equal("nil", CadHost.Result(output, 3));
            // No handle holds plan.dwg, so OPENP gives nil.
            Assert.Equal("nil", CadHost.Result(output, 4));
            Assert.Equal("T", CadHost.Result(output, 5));
            // After the delete, only the renamed drawing is left.
            Assert.Equal(new[] { "plan.dwg" }, Directory.GetFiles(e).Select(Path.GetFileName));
        }

        [Fact]
        public void A11_OpenAndMissingFilesAndAFailedDelete()
        {
            string d = Folder();
            // FileShare.None holds b.dwg exclusively for the whole block; OPENP reports this as T,
            // and reports nil for a file that does not exist.
            using (File.Open(Path.Combine(d, "b.dwg"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                string output = Run($"(SMDOS_OPENP \"{d}/b.dwg\")\n(SMDOS_OPENP \"{d}/missing.dwg\")\n");
                Assert.Equal("T", CadHost.Result(output, 1));
                Assert.Equal("nil", CadHost.Result(output, 2));
            }
            // a.txt cannot be deleted (immutable, which holds even for root); c.txt after it can
            string locked = Path.Combine(d, "a.txt");
            // WaitForExit makes sure the immutable flag is set before the delete runs.
            Process.Start("chattr", "+i " + locked).WaitForExit();
            try
            {
                // Deleting by pattern gives nil when any match fails, yet the matches after it are
                // still deleted, as c.txt shows.
                Assert.Equal("nil", CadHost.Result(Run($"(SMDOS_DELETE \"{d}/*.txt\")\n")));
                Assert.True(File.Exists(locked));
                Assert.False(File.Exists(Path.Combine(d, "c.txt")));
            }
            finally { Process.Start("chattr", "-i " + locked).WaitForExit(); }
        }

        [Fact]
        public void A11_ArgumentErrors()
        {
            // COPY takes exactly two strings and DELETE exactly one. OPENP is refused with no
            // arguments and with three.
            Errors("nil", "(SMDOS_COPY)", "; error: too few arguments ", "(SMDOS_COPY \"a\")", "; error: too few arguments ",
                "(SMDOS_COPY \"a\" \"b\" \"c\")", "; error: too many arguments ", "(SMDOS_COPY 1 \"b\")", "; error: bad argument type: stringp 1 ",
                "(SMDOS_COPY \"a\" 2)", "; error: bad argument type: stringp 2 ",
                "(SMDOS_DELETE)", "; error: too few arguments ", "(SMDOS_DELETE \"a\" \"b\")", "; error: too many arguments ",
                "(SMDOS_DELETE 1)", "; error: bad argument type: stringp 1 ",
                "(SMDOS_OPENP)", "; error: too few arguments ", "(SMDOS_OPENP \"a\" \"b\" \"c\")", "; error: too many arguments ");
        }

        [Fact]
        public void A12_PicksFoldersAndFiles()
        {
            string d = Folder();
            // The four answers follow the order in which the dialogs open: OK on the folder
            // dialog, a full path in the open dialog, two quoted names in the multi-select dialog,
            // and Cancel on the bare GETFILED.
            Answer(f => Click(f, "OK"),
                f => { FileName(f).Text = d + "/b.dwg"; Click(f, "Open"); },
                f => { FileName(f).Text = "\"c.txt\" \"a.txt\""; Click(f, "Open"); },
                f => Click(f, "Cancel"));
            // GETFILEDE prompts on the command line instead of opening a dialog, and the next
            // input line answers it. GETFILEDN gets an empty line. Neither answer line counts as a
            // command, so GETFILEDN's result is result 6.
            string output = Run($"(SMDOS_GETDIR \"Folder\" \"{d}/sub1\" \"Pick a folder\")\n(SMDOS_GETFILED \"Open a drawing\" \"{d}\" \"Drawings|*.dwg\")\n" +
                $"(SMDOS_GETFILEM \"Open files\" \"{d}\" \"Text|*.txt\")\n(SMDOS_GETFILED)\n" +
                $"(SMDOS_GETFILEDE \"Open\" \"{d}\" \"Drawings|*.dwg\")\n{d}/b.dwg\n(SMDOS_GETFILEDN \"Save as\" \"{d}\" \"Drawings|*.dwg\")\n\n");
            Assert.Equal($"\"{d}/sub1\"", CadHost.Result(output, 1));
            Assert.Equal($"\"{d}/b.dwg\"", CadHost.Result(output, 2));
            // The multi-select result starts with the folder, ending in an escaped backslash,
            // followed by the names. a.txt comes before c.txt even though they were typed the
            // other way round.
            Assert.Equal($"(\"{d}\\\\\" \"a.txt\" \"c.txt\")", CadHost.Result(output, 3));
            Assert.Equal("nil", CadHost.Result(output, 4));
            // This is the prompt GETFILEDE prints on the command line.
            Assert.Contains("Browse to file: ", output);
            Assert.Equal($"\"{d}/b.dwg\"", CadHost.Result(output, 5));
            Assert.Equal("nil", CadHost.Result(output, 6));
        }

        [Fact]
        public void A12_ArgumentErrors()
        {
            // Five arguments are too many for GETDIR, and four are too many for each file picker;
            // the first three arguments must be strings.
            Errors("nil", "(SMDOS_GETDIR \"a\" \"b\" \"c\" 1 2)", "; error: too many arguments ", "(SMDOS_GETDIR 1)", "; error: bad argument type: stringp 1 ",
                "(SMDOS_GETDIR \"a\" 2)", "; error: bad argument type: stringp 2 ", "(SMDOS_GETDIR \"a\" \"b\" 3)", "; error: bad argument type: stringp 3 ");
            foreach (string fn in new[] { "SMDOS_GETFILED", "SMDOS_GETFILEM", "SMDOS_GETFILEDE", "SMDOS_GETFILEDN" })
                Errors("nil", $"({fn} \"a\" \"b\" \"c\" \"d\")", "; error: too many arguments ", $"({fn} 1)", "; error: bad argument type: stringp 1 ",
                    $"({fn} \"a\" 2)", "; error: bad argument type: stringp 2 ", $"({fn} \"a\" \"b\" 3)", "; error: bad argument type: stringp 3 ");
        }

        [Fact]
        public void A13_ReturnsThePressedButton()
        {
            var shown = new List<string>();
            // Each answer records the dialog's title and buttons before clicking, so the button
            // set each mode produces is checked as well.
            Answer(f => { shown.Add(Buttons(f)); Click(f, "No"); }, f => { shown.Add(Buttons(f)); Click(f, "Retry"); },
                f => { shown.Add(Buttons(f)); Click(f, "Yes"); });
            // MSGBOX takes text, title, button mode, icon mode and an optional default button.
            // MSGBOXEX takes text, title, button count, icon mode and a fifth argument, which is
            // nil here.
            string output = Run("(SMDOS_MSGBOX \"Save changes?\" \"SmartSM\" 5 4)\n(SMDOS_MSGBOX \"Disk busy\" \"Copy\" 3 2 2)\n" +
                "(SMDOS_MSGBOXEX \"Overwrite?\" \"Export\" 2 1 nil)\n");
            // Button mode 5 shows Yes,No,Cancel and mode 3 shows Retry,Cancel; a count of 2 in
            // MSGBOXEX shows Yes,No.
            Assert.Equal(new[] { "SmartSM: Yes,No,Cancel", "Copy: Retry,Cancel", "Export: Yes,No" }, shown);
            // In these calls No returns 3, Retry returns 5 and Yes returns 6.
            Assert.Equal("3", CadHost.Result(output, 1));
            Assert.Equal("5", CadHost.Result(output, 2));
            Assert.Equal("6", CadHost.Result(output, 3));
        }

        [Fact]
        public void A13_ArgumentErrors()
        {
            // Errors here return -1 rather than nil. A button mode of 6, an icon mode of 6 and a
            // default button of 4 are refused; fewer than four arguments are too few and more than
            // five too many.
            Errors("-1", "(SMDOS_MSGBOX)", "; error: too few arguments ", "(SMDOS_MSGBOX \"a\" \"b\" 1)", "; error: too few arguments ",
                "(SMDOS_MSGBOX \"a\" \"b\" 1 1 1 1)", "; error: too many arguments ", "(SMDOS_MSGBOX 1 \"b\" 1 1)", "; error: bad argument type: stringp 1 ",
                "(SMDOS_MSGBOX \"a\" 2 1 1)", "; error: bad argument type: stringp 2 ", "(SMDOS_MSGBOX \"a\" \"b\" \"x\" 1)", "; error: bad argument type: fixnump x ",
                "(SMDOS_MSGBOX \"a\" \"b\" 6 1)", "; error: bad argument value: button mode: \"6\" ", "(SMDOS_MSGBOX \"a\" \"b\" 1 \"x\")", "; error: bad argument type: fixnump x ",
                "(SMDOS_MSGBOX \"a\" \"b\" 1 6)", "; error: bad argument value: icon mode: \"6\" ", "(SMDOS_MSGBOX \"a\" \"b\" 1 1 \"x\")", "; error: bad argument type: fixnump x ",
                "(SMDOS_MSGBOX \"a\" \"b\" 1 1 4)", "; error: bad argument value: default button mode: \"4\" ");
            // MSGBOXEX needs exactly five arguments, and a button count of 4 is refused.
            Errors("-1", "(SMDOS_MSGBOXEX \"a\" \"b\" 1 1)", "; error: too few arguments ", "(SMDOS_MSGBOXEX \"a\" \"b\" 1 1 nil 1)", "; error: too many arguments ",
                "(SMDOS_MSGBOXEX 1 \"b\" 1 1 nil)", "; error: bad argument type: stringp 1 ", "(SMDOS_MSGBOXEX \"a\" 2 1 1 nil)", "; error: bad argument type: stringp 2 ",
                "(SMDOS_MSGBOXEX \"a\" \"b\" \"x\" 1 nil)", "; error: bad argument type: fixnump x ", "(SMDOS_MSGBOXEX \"a\" \"b\" 4 1 nil)", "; error: bad argument value: button count: \"4\" ",
                "(SMDOS_MSGBOXEX \"a\" \"b\" 1 \"x\" nil)", "; error: bad argument type: fixnump x ", "(SMDOS_MSGBOXEX \"a\" \"b\" 1 6 nil)", "; error: bad argument value: icon mode: \"6\" ");
        }

        [Fact]
        public void A14_SetsAndReadsTheClipboard()
        {
            // Each doubled backslash in the LISP string reads as one backslash, so the clipboard
            // receives C:\Jobs\plan.dwg while the results print in escaped form.
            string output = Run("(SMDOS_CLIPBOARD \"C:\\\\Jobs\\\\plan.dwg\")\n(SMDOS_CLIPBOARD)\n");
            Assert.Equal("\"C:\\\\Jobs\\\\plan.dwg\"", CadHost.Result(output, 1));
            Assert.Equal("\"C:\\\\Jobs\\\\plan.dwg\"", CadHost.Result(output, 2));
            Assert.Equal("C:\\Jobs\\plan.dwg", Clipboard.GetText());
            // Text put on the clipboard from outside the host reads back in a new host as an empty
            // string, not as that text.
            Clipboard.SetText("DOS_CLIPBOARD");
            Assert.Equal("\"\"", CadHost.Result(Run("(SMDOS_CLIPBOARD)\n")));
            Errors("nil", "(SMDOS_CLIPBOARD \"a\" \"b\")", "; error: too many arguments ", "(SMDOS_CLIPBOARD 1)", "; error: bad argument type: stringp 1 ");
        }
    }
}
