using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static SmartSM.Tests.AcadDosTests;

namespace SmartSM.Tests
{
    /// <summary>SmartSMStyleBC26 in the BricsCAD host: the SMDOS_* functions (B4-B8), on the folders and with the
    /// dialog answers of the AutoCAD side's tests. Paths are written the Windows way ("\" between folders), as the
    /// LISP side does; Mono maps them (MONO_IOMAP, test.runsettings).</summary>
    public class BricsDosTests
    {
        /// <summary>
        /// Every call loads SmartSMStyleBC26.dll into the BricsCAD host, and each "\n"-ended line
        /// of input is one line typed at its prompt.
        /// </summary>
        static string Run(string input) => CadHost.Brics(input, "SmartSMStyleBC26.dll");

        [Fact]
        public void B4_ListsFilesFoldersAndAttributes()
        {
            string dir = Folder();
            // "\\\\" in the C# string gives two backslashes in the LISP text, which the LISP
            // reader takes as one, so the plug-in sees dir\*.txt.
            string output = Run($"(SMDOS_DIR \"{dir}\\\\*.txt\")\n(SMDOS_DIRTREE \"{dir}\")\n(SMDOS_ATTRIB \"{dir}\\\\*.txt\" 1)\n(SMDOS_ATTRIB \"{dir}\\\\*.*\")\n" +
                $"(SMDOS_DIRATTRIB \"{dir}\\\\sub*\")\n(SMDOS_DIRATTRIB \"{dir}\\\\sub1\\\\\")\n" +
                "(SMDOS_DIRATTRIB)\n");
            Assert.Equal("(\"a.txt\" \"c.txt\")", CadHost.Result(output, 1));
            // The start folder comes first, then each subfolder before its own children (sub1,
            // sub1/subA, sub2). Every entry ends in one backslash, printed doubled.
            Assert.Equal($"(\"{dir}\\\\\" \"{dir}/sub1\\\\\" \"{dir}/sub1/subA\\\\\" \"{dir}/sub2\\\\\")", CadHost.Result(output, 2));
            // Mode 1 sets read-only on the matched files, and the call returns each file with its
            // new attributes; the next line checks the flag on disk.
            Assert.Equal("((\"a.txt\" . 1) (\"c.txt\" . 1))", CadHost.Result(output, 3));
            Assert.True(File.GetAttributes(Path.Combine(dir, "c.txt")).HasFlag(FileAttributes.ReadOnly));
            // With no mode the call only reports: b.dwg keeps 0 while the .txt files set above
            // show 1. Names come back sorted.
            Assert.Equal("((\"a.txt\" . 1) (\"b.dwg\" . 0) (\"c.txt\" . 1))", CadHost.Result(output, 4));
            // sub* matches folders only; the files in dir are not listed.
            Assert.Equal("((\"sub1\" . 0) (\"sub2\" . 0))", CadHost.Result(output, 5));
            // A trailing backslash names the folder itself, not its contents.
            Assert.Equal("((\"sub1\" . 0))", CadHost.Result(output, 6));
            Assert.Equal($"((\"{Path.GetFileName(Environment.CurrentDirectory)}\" . 0))", CadHost.Result(output, 7)); // the current folder itself, not its parent
            string cwd = Environment.CurrentDirectory;
            // The host runs in this process, so it resolves a bare pattern against this
            // process-wide setting. The finally restores it because every test shares the process.
            Environment.CurrentDirectory = dir; // a bare pattern: in the current folder
            try { Assert.Equal("(\"a.txt\" \"c.txt\")", CadHost.Result(Run("(SMDOS_DIR \"*.txt\")\n"), 1)); }
            finally { Environment.CurrentDirectory = cwd; }
        }

        [Fact]
        public void B4_ArgumentErrorsAndEmptyResults()
        {
            string dir = Folder();
            string output = Run($"(SMDOS_DIR)\n(SMDOS_DIR \"a\" \"b\")\n(SMDOS_DIR 1)\n(SMDOS_DIR \"{dir}\\\\*.none\")\n(SMDOS_DIRTREE \"{dir}\\\\sub2\")\n" +
                $"(SMDOS_ATTRIB \"{dir}\\\\*.txt\" \"1\")\n(SMDOS_ATTRIB \"{dir}\\\\*.txt\" 16)\n(SMDOS_DIRATTRIB \"{dir}\\\\s*\" 1 2)\n");
            // All eight calls print nil: rejected arguments and patterns with no match give the
            // same result.
            Assert.All(Enumerable.Range(1, 8), i => Assert.Equal("nil", CadHost.Result(output, i)));
            Assert.Contains("; error: too few arguments ", output);
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 1 ", output);
            // The mode must be an integer, and 16 is outside the accepted bit modes.
            Assert.Contains("; error: bad argument type: fixnump: \"1\" ", output);
            Assert.Contains("; error: bad argument value: bit mode: \"16\" ", output);
            // The two rejected ATTRIB calls above left a.txt writable.
            Assert.False(File.GetAttributes(Path.Combine(dir, "a.txt")).HasFlag(FileAttributes.ReadOnly));
        }

        [Fact]
        public void B5_CopiesTestsAndDeletesFiles()
        {
            string dir = Folder(), dst = Path.Combine(dir, "copy");
            // A destination ending in a backslash is a folder and keeps the source names; a file
            // name renames the copy.
            string output = Run($"(SMDOS_COPY \"{dir}\\\\*.txt\" \"{dst}\\\\\")\n(SMDOS_COPY \"{dir}\\\\a.txt\" \"{dst}\\\\renamed.txt\")\n" +
                $"(SMDOS_OPENP \"{dir}\\\\a.txt\")\n(SMDOS_DIR \"{dst}\\\\*.*\")\n(SMDOS_DELETE \"{dst}\\\\*.txt\")\n");
            Assert.Equal("T", CadHost.Result(output, 1));
            Assert.Equal("T", CadHost.Result(output, 2));
            // nil: a.txt is not held open by another process here.
            Assert.Equal("nil", CadHost.Result(output, 3));
            // The listing holds both wildcard copies plus the renamed one, in name order.
            Assert.Equal("(\"a.txt\" \"c.txt\" \"renamed.txt\")", CadHost.Result(output, 4));
            Assert.Equal("T", CadHost.Result(output, 5));
            Assert.Empty(Directory.GetFiles(dst));
        }

        [Fact]
        public void B5_FileInUseMissingFileFailedDeletionAndArgumentErrors()
        {
            string dir = Folder(), a = Path.Combine(dir, "a.txt");
            // chattr needs root on a file system that supports the immutable flag. The finally
            // clears the flag again, or the file would stay undeletable.
            Process.Start("chattr", "+i " + a).WaitForExit(); // a.txt cannot be deleted, even by root
            try
            {
                string output;
                // FileShare.None keeps a.txt exclusively open for the whole Run, so OPENP sees it
                // in use.
                using (new FileStream(a, FileMode.Open, FileAccess.Read, FileShare.None))
                    output = Run($"(SMDOS_OPENP \"{dir}\\\\a.txt\")\n(SMDOS_OPENP \"{dir}\\\\missing.txt\")\n(SMDOS_COPY \"{dir}\\\\*.txt\" \"{dir}\\\\one.txt\")\n" +
                        $"(SMDOS_DELETE \"{dir}\\\\*.txt\")\n(SMDOS_DELETE \"{dir}\\\\*.none\")\n" +
                        "(SMDOS_OPENP)\n(SMDOS_OPENP \"a\" \"b\" \"c\")\n(SMDOS_COPY \"a\")\n(SMDOS_COPY \"a\" 2)\n(SMDOS_DELETE 1)\n");
                // a.txt is in use; a missing file is not; several files do not go into one
                Assert.Equal("T", CadHost.Result(output, 1));
                Assert.Equal("nil", CadHost.Result(output, 2));
                Assert.Equal("nil", CadHost.Result(output, 3));
                // a.txt could not be deleted: reported although c.txt, deleted after it, went
                Assert.Equal("nil", CadHost.Result(output, 4));
                Assert.True(File.Exists(a));
                // DELETE goes on after a failure: c.txt is removed although a.txt was not.
                Assert.False(File.Exists(Path.Combine(dir, "c.txt")));
                // Calls 5 to 10: no match, then the argument errors.
                Assert.All(Enumerable.Range(5, 6), i => Assert.Equal("nil", CadHost.Result(output, i)));
                Assert.Contains("; error: too few arguments ", output);
                Assert.Contains("; error: too many arguments ", output);
                // stringp 2 comes from the COPY call whose destination is a number.
                Assert.Contains("; error: bad argument type: stringp 2 ", output);
                Assert.Contains("; error: bad argument type: stringp 1 ", output);
            }
            finally { Process.Start("chattr", "-i " + a).WaitForExit(); }
        }

        [Fact]
        public void B6_PicksFoldersAndFiles()
        {
            string dir = Folder(), b = Path.Combine(dir, "b.dwg");
            // Dialogs take these answers in the order they open: GETDIR, GETFILED, GETFILEM.
            // GETFILEDE and GETFILEDN open none here; they prompt on the command line and read the
            // next input line.
            Answer(f => Click(f, "OK"), f => { FileName(f).Text = b; Click(f, "Open"); }, f => { FileName(f).Text = "\"c.txt\" \"a.txt\""; Click(f, "Open"); });
            string output = Run($"(SMDOS_GETDIR \"Folder\" \"{dir}\" \"Pick a folder\")\n(SMDOS_GETFILED \"Pick\" \"{dir}\" \"Drawings|*.dwg\")\n" +
                $"(SMDOS_GETFILEM \"Pick\" \"{dir}\")\n(SMDOS_GETFILEDE \"Open\" \"{dir}\" \"Drawings|*.dwg\")\n{b}\n(SMDOS_GETFILEDN \"Save\" \"{dir}\")\n{dir}/new.dwg\n");
            Assert.Equal($"\"{dir}\"", CadHost.Result(output, 1));
            Assert.Equal($"\"{b}\"", CadHost.Result(output, 2));
            // GETFILEM returns the folder (with a trailing backslash) followed by the picked names
            // in sorted order, not the order typed.
            Assert.Equal($"(\"{dir}\\\\\" \"a.txt\" \"c.txt\")", CadHost.Result(output, 3));
            Assert.Contains("Browse to file: ", output);
            Assert.Equal($"\"{b}\"", CadHost.Result(output, 4));
            Assert.Equal($"\"{dir}/new.dwg\"", CadHost.Result(output, 5));
        }

        [Fact]
        public void B6_CancelAndArgumentErrors()
        {
            // One Cancel for each of the three dialogs. The empty input lines after GETFILEDE and
            // GETFILEDN answer their prompts with nothing.
            Answer(f => Click(f, "Cancel"), f => Click(f, "Cancel"), f => Click(f, "Cancel"));
            string output = Run("(SMDOS_GETDIR)\n(SMDOS_GETFILED)\n(SMDOS_GETFILEM)\n(SMDOS_GETFILEDE)\n\n(SMDOS_GETFILEDN \"Save\")\n\n" +
                "(SMDOS_GETDIR 1)\n(SMDOS_GETDIR \"a\" \"b\" \"c\" \"d\" \"e\")\n(SMDOS_GETFILED \"a\" 2)\n(SMDOS_GETFILEM \"a\" \"b\" \"c\" \"d\")\n(SMDOS_GETFILEDE \"a\" \"b\" 3)\n(SMDOS_GETFILEDN 4)\n");
            // Cancelled picks, empty answers and argument errors all give nil (11 calls).
            Assert.All(Enumerable.Range(1, 11), i => Assert.Equal("nil", CadHost.Result(output, i)));
            Assert.Contains("Select a file", output);
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 1 ", output);
            Assert.Contains("; error: bad argument type: stringp 3 ", output);
            Assert.Contains("; error: bad argument type: stringp 4 ", output);
        }

        [Fact]
        public void B7_ShowsMessageBoxes()
        {
            string title = null, text = null;
            // The first box records its title and button captions and then answers No. The next
            // two boxes answer OK and Yes.
            Answer(f => { title = f.Text; text = string.Join("|", All(f).OfType<Button>().Select(b => b.Text)); Click(f, "No"); },
                f => Click(f, "OK"), f => Click(f, "Yes"));
            string output = Run("(SMDOS_MSGBOX \"Overwrite?\" \"Copy\" 5 4 2)\n(SMDOS_MSGBOX \"Done\" \"Copy\" 1 0)\n(SMDOS_MSGBOXEX \"Go on?\" \"Run\" 2 1 0)\n");
            Assert.Equal("Copy", title);
            Assert.Equal("Yes|No|Cancel", text);
            // The plug-in's own return codes, as these answers give them: No 3, OK 4, Yes 6.
            Assert.Equal("3", CadHost.Result(output, 1));
            Assert.Equal("4", CadHost.Result(output, 2));
            Assert.Equal("6", CadHost.Result(output, 3));
        }

        [Fact]
        public void B7_ArgumentErrors()
        {
            string output = Run("(SMDOS_MSGBOX \"m\" \"t\" 1)\n(SMDOS_MSGBOX \"m\" \"t\" 1 0 1 1)\n(SMDOS_MSGBOX 1 \"t\" 1 0)\n(SMDOS_MSGBOX \"m\" \"t\" \"1\" 0)\n" +
                "(SMDOS_MSGBOX \"m\" \"t\" 6 0)\n(SMDOS_MSGBOX \"m\" \"t\" 1 6)\n(SMDOS_MSGBOX \"m\" \"t\" 1 0 4)\n" +
                "(SMDOS_MSGBOXEX \"m\" \"t\" 1 0)\n(SMDOS_MSGBOXEX \"m\" \"t\" 4 0 0)\n(SMDOS_MSGBOXEX \"m\" \"t\" 1 \"x\" 0)\n");
            // The message box functions return -1 on every argument error, not nil.
            Assert.All(Enumerable.Range(1, 10), i => Assert.Equal("-1", CadHost.Result(output, i)));
            Assert.Contains("; error: too few arguments ", output);
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 1 ", output);
            Assert.Contains("; error: bad argument type: fixnump 1 ", output);
            // Each out-of-range mode is named in the error with its value as a string.
            Assert.Contains("; error: bad argument value: button mode: \"6\" ", output);
            Assert.Contains("; error: bad argument value: icon mode: \"6\" ", output);
            Assert.Contains("; error: bad argument value: default button mode: \"4\" ", output);
            Assert.Contains("; error: bad argument value: button count: \"4\" ", output);
            Assert.Contains("; error: bad argument type: fixnump x ", output);
        }

        [Fact]
        public void B8_SetsAndReadsTheClipboard()
        {
            // The third call sets the text "DOS_CLIPBOARD", and reading afterwards gives "" (call
            // 4). Call 3 itself is not checked.
            string output = Run("(SMDOS_CLIPBOARD \"N 1000.0\")\n(SMDOS_CLIPBOARD)\n(SMDOS_CLIPBOARD \"DOS_CLIPBOARD\")\n(SMDOS_CLIPBOARD)\n(SMDOS_CLIPBOARD \"a\" \"b\")\n(SMDOS_CLIPBOARD 1)\n");
            Assert.Equal("\"N 1000.0\"", CadHost.Result(output, 1));
            Assert.Equal("\"N 1000.0\"", CadHost.Result(output, 2));
            Assert.Equal("\"\"", CadHost.Result(output, 4));
            // Too many arguments gives nil.
            Assert.Equal("nil", CadHost.Result(output, 5));
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 1 ", output);
        }
    }
}
