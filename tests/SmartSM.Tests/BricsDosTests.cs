using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SmartSM.Tests
{
    /// <summary>SmartSMStyleBC26 in the BricsCAD host: the SMDOS_* functions (B4-B8). Paths are written the
    /// Windows way ("\" between folders), as the LISP side does; Mono maps them (MONO_IOMAP, test.runsettings).</summary>
    public class BricsDosTests
    {
        const string Plugin = "SmartSMStyleBC26.dll";

        /// <summary>Runs the host; each dialog that opens is answered by the next of the answers.</summary>
        static string Run(string input, params Action<Form>[] answers)
        {
            int next = 0;
            Form last = null;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (f == null || f == last || next >= answers.Length) return;
                last = f;
                answers[next++](f);
            };
            timer.Start();
            try { return CadHost.Brics(input, Plugin); } finally { timer.Dispose(); }
        }

        static Action<Form> Click(string button) => f => f.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();

        /// <summary>Types the file name(s) into a file dialog and clicks Open.</summary>
        static Action<Form> Open(string names) => f =>
        {
            f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = names;
            Click("Open")(f);
        };

        /// <summary>A new folder holding a.txt, b.txt, c.dwg and the folders s1, s1/deep and s2. The files are
        /// dated in whole seconds: Mono sets file times to the microsecond, SMDOS_COPY compares them to the tick.</summary>
        static string Folder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "smdos-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "s1", "deep"));
            Directory.CreateDirectory(Path.Combine(dir, "s2"));
            foreach (string f in new[] { "a.txt", "b.txt", "c.dwg" })
            {
                File.WriteAllText(Path.Combine(dir, f), f);
                File.SetLastWriteTime(Path.Combine(dir, f), new DateTime(2020, 5, 1, 12, 0, 0));
            }
            return dir;
        }

        [Fact]
        public void B4_ListsFilesFoldersAndAttributes()
        {
            string dir = Folder();
            string output = Run($"(SMDOS_DIR \"{dir}\\\\*.txt\")\n(SMDOS_DIRTREE \"{dir}\")\n(SMDOS_ATTRIB \"{dir}\\\\*.txt\" 1)\n(SMDOS_ATTRIB \"{dir}\\\\*.*\")\n" +
                $"(SMDOS_DIRATTRIB \"{dir}\\\\s*\")\n(SMDOS_DIRATTRIB \"{dir}\\\\s1\\\\\")\n");
            Assert.Equal("(\"a.txt\" \"b.txt\")", CadHost.Result(output, 1));
            Assert.Equal($"(\"{dir}\\\\\" \"{dir}/s1\\\\\" \"{dir}/s1/deep\\\\\" \"{dir}/s2\\\\\")", CadHost.Result(output, 2));
            Assert.Equal("((\"a.txt\" . 1) (\"b.txt\" . 1))", CadHost.Result(output, 3));
            Assert.Equal(FileAttributes.ReadOnly, File.GetAttributes(Path.Combine(dir, "b.txt")) & FileAttributes.ReadOnly);
            Assert.Equal("((\"a.txt\" . 1) (\"b.txt\" . 1) (\"c.dwg\" . 0))", CadHost.Result(output, 4));
            Assert.Equal("((\"s1\" . 0) (\"s2\" . 0))", CadHost.Result(output, 5));
            Assert.Equal("((\"s1\" . 0))", CadHost.Result(output, 6));
        }
        [Fact]
        public void B4_ArgumentErrorsAndEmptyResults()
        {
            string dir = Folder();
            string output = Run($"(SMDOS_DIR)\n(SMDOS_DIR \"a\" \"b\")\n(SMDOS_DIR 1)\n(SMDOS_DIR \"{dir}\\\\*.none\")\n(SMDOS_DIRTREE \"{dir}\\\\s2\")\n" +
                $"(SMDOS_ATTRIB \"{dir}\\\\*.txt\" \"1\")\n(SMDOS_ATTRIB \"{dir}\\\\*.txt\" 16)\n(SMDOS_DIRATTRIB \"{dir}\\\\s*\" 1 2)\n");
            Assert.All(Enumerable.Range(1, 8), i => Assert.Equal("nil", CadHost.Result(output, i)));
            Assert.Contains("; error: too few arguments ", output);
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 1 ", output);
            Assert.Contains("; error: bad argument type: fixnump: \"1\" ", output);
            Assert.Contains("; error: bad argument value: bit mode: \"16\" ", output);
            Assert.Equal(0, (int)(File.GetAttributes(Path.Combine(dir, "a.txt")) & FileAttributes.ReadOnly));
        }

        [Fact]
        public void B5_CopiesTestsAndDeletesFiles()
        {
            string dir = Folder(), dst = Path.Combine(dir, "copy");
            string output = Run($"(SMDOS_COPY \"{dir}\\\\*.txt\" \"{dst}\\\\\")\n(SMDOS_COPY \"{dir}\\\\a.txt\" \"{dst}\\\\renamed.txt\")\n" +
                $"(SMDOS_OPENP \"{dir}\\\\a.txt\")\n(SMDOS_DIR \"{dst}\\\\*.*\")\n(SMDOS_DELETE \"{dst}\\\\*.txt\")\n");
            Assert.Equal("T", CadHost.Result(output, 1));
            Assert.Equal("T", CadHost.Result(output, 2));
            Assert.Equal("nil", CadHost.Result(output, 3));
            Assert.Equal("(\"a.txt\" \"b.txt\" \"renamed.txt\")", CadHost.Result(output, 4));
            Assert.Equal("T", CadHost.Result(output, 5));
            Assert.Empty(Directory.GetFiles(dst));
        }

        /// <summary>Sets or clears the immutable flag of a file (then not even root can delete it).</summary>
        static void Chattr(string flag, string path)
        {
            using (Process p = Process.Start(new ProcessStartInfo("chattr", flag + " \"" + path + "\"") { UseShellExecute = false })) p.WaitForExit();
        }

        [Fact]
        public void B5_FileInUseMissingFileFailedDeletionAndArgumentErrors()
        {
            string dir = Folder(), a = Path.Combine(dir, "a.txt");
            Chattr("+i", a);
            try
            {
                string output;
                using (new FileStream(a, FileMode.Open, FileAccess.Read, FileShare.None))
                    output = Run($"(SMDOS_OPENP \"{dir}\\\\a.txt\")\n(SMDOS_OPENP \"{dir}\\\\missing.txt\")\n(SMDOS_COPY \"{dir}\\\\*.txt\" \"{dir}\\\\one.txt\")\n" +
                        $"(SMDOS_DELETE \"{dir}\\\\*.txt\")\n(SMDOS_DELETE \"{dir}\\\\*.none\")\n" +
                        "(SMDOS_OPENP)\n(SMDOS_OPENP \"a\" \"b\" \"c\")\n(SMDOS_COPY \"a\")\n(SMDOS_COPY \"a\" 2)\n(SMDOS_DELETE 1)\n");
                // a.txt is in use; a missing file is not; several files do not go into one
                Assert.Equal("T", CadHost.Result(output, 1));
                Assert.Equal("nil", CadHost.Result(output, 2));
                Assert.Equal("nil", CadHost.Result(output, 3));
                // a.txt could not be deleted: reported although b.txt, deleted after it, went
                Assert.Equal("nil", CadHost.Result(output, 4));
                Assert.True(File.Exists(a));
                Assert.False(File.Exists(Path.Combine(dir, "b.txt")));
                Assert.All(Enumerable.Range(5, 6), i => Assert.Equal("nil", CadHost.Result(output, i)));
                Assert.Contains("; error: too few arguments ", output);
                Assert.Contains("; error: too many arguments ", output);
                Assert.Contains("; error: bad argument type: stringp 2 ", output);
                Assert.Contains("; error: bad argument type: stringp 1 ", output);
            }
            finally { Chattr("-i", a); }
        }

        [Fact]
        public void B6_PicksFoldersAndFiles()
        {
            string dir = Folder(), a = Path.Combine(dir, "a.txt");
            string output = Run($"(SMDOS_GETDIR \"Folder\" \"{dir}\" \"Pick a folder\")\n(SMDOS_GETFILED \"Pick\" \"{dir}\" \"Text|*.txt\")\n" +
                $"(SMDOS_GETFILEM \"Pick\" \"{dir}\")\n(SMDOS_GETFILEDE \"Open\" \"{dir}\" \"Text|*.txt\")\n{a}\n(SMDOS_GETFILEDN \"Save\" \"{dir}\")\n{dir}/new.txt\n",
                Click("OK"), Open(a), Open("\"b.txt\" \"a.txt\""));
            Assert.Equal($"\"{dir}\"", CadHost.Result(output, 1));
            Assert.Equal($"\"{a}\"", CadHost.Result(output, 2));
            Assert.Equal($"(\"{dir}\\\\\" \"a.txt\" \"b.txt\")", CadHost.Result(output, 3));
            Assert.Contains("Browse to file: ", output);
            Assert.Equal($"\"{a}\"", CadHost.Result(output, 4));
            Assert.Equal($"\"{dir}/new.txt\"", CadHost.Result(output, 5));
        }

        [Fact]
        public void B6_CancelAndArgumentErrors()
        {
            string output = Run("(SMDOS_GETDIR)\n(SMDOS_GETFILED)\n(SMDOS_GETFILEM)\n(SMDOS_GETFILEDE)\n\n(SMDOS_GETFILEDN \"Save\")\n\n" +
                "(SMDOS_GETDIR 1)\n(SMDOS_GETDIR \"a\" \"b\" \"c\" \"d\" \"e\")\n(SMDOS_GETFILED \"a\" 2)\n(SMDOS_GETFILEM \"a\" \"b\" \"c\" \"d\")\n(SMDOS_GETFILEDE \"a\" \"b\" 3)\n(SMDOS_GETFILEDN 4)\n",
                Click("Cancel"), Click("Cancel"), Click("Cancel"));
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
            Action<Form> seeAndSayNo = f => { title = f.Text; text = string.Join("|", f.Controls.OfType<Button>().Select(b => b.Text)); Click("No")(f); };
            string output = Run("(SMDOS_MSGBOX \"Overwrite?\" \"Copy\" 5 4 2)\n(SMDOS_MSGBOX \"Done\" \"Copy\" 1 0)\n(SMDOS_MSGBOXEX \"Go on?\" \"Run\" 2 1 0)\n",
                seeAndSayNo, Click("OK"), Click("Yes"));
            Assert.Equal("Copy", title);
            Assert.Equal("Yes|No|Cancel", text);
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
            Assert.All(Enumerable.Range(1, 10), i => Assert.Equal("-1", CadHost.Result(output, i)));
            Assert.Contains("; error: too few arguments ", output);
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 1 ", output);
            Assert.Contains("; error: bad argument type: fixnump 1 ", output);
            Assert.Contains("; error: bad argument value: button mode: \"6\" ", output);
            Assert.Contains("; error: bad argument value: icon mode: \"6\" ", output);
            Assert.Contains("; error: bad argument value: default button mode: \"4\" ", output);
            Assert.Contains("; error: bad argument value: button count: \"4\" ", output);
            Assert.Contains("; error: bad argument type: fixnump x ", output);
        }

        [Fact]
        public void B8_SetsAndReadsTheClipboard()
        {
            string output = Run("(SMDOS_CLIPBOARD \"N 1000.0\")\n(SMDOS_CLIPBOARD)\n(SMDOS_CLIPBOARD \"DOS_CLIPBOARD\")\n(SMDOS_CLIPBOARD)\n(SMDOS_CLIPBOARD \"a\" \"b\")\n(SMDOS_CLIPBOARD 1)\n");
            Assert.Equal("\"N 1000.0\"", CadHost.Result(output, 1));
            Assert.Equal("\"N 1000.0\"", CadHost.Result(output, 2));
            Assert.Equal("\"\"", CadHost.Result(output, 4));
            Assert.Equal("nil", CadHost.Result(output, 5));
            Assert.Contains("; error: too many arguments ", output);
            Assert.Contains("; error: bad argument type: stringp 1 ", output);
        }
    }
}
