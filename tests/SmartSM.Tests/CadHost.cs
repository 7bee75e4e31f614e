using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartSM.Tests
{
    /// <summary>Runs the host example in this process: plug-ins, drawing and the lines typed at its prompt.</summary>
    public static class CadHost
    {
        /// <summary>
        /// Found once per test run, from the folder the test assembly runs in.
        /// </summary>
        public static readonly string Root = FindRoot();
        public static string Data(string name) => Path.Combine(Root, "tests", "SmartSM.Tests", "data", name);

        static string FindRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "SmartSM.sln"))) d = Path.GetDirectoryName(d);
            return d;
        }

        /// <summary>The AutoCAD / Civil 3D host; args name plug-ins (by file name), a drawing and options.</summary>
        public static string Acad(string input, params string[] args) => Run("acad", "AcadHost.exe", input, args);

        public static string Brics(string input, params string[] args) => Run("brics", "BricsHost.exe", input, args);

        static string Run(string folder, string exe, string input, string[] args)
        {
            string dir = Path.Combine(Root, "out", folder);
            // LoadFrom on the same path reuses the assembly already loaded, so the host's static
            // state (open forms, loaded plug-ins) carries over from one Run to the next.
            Assembly host = Assembly.LoadFrom(Path.Combine(dir, exe));
            // Only plug-in names are made into paths in the host folder; drawings and options pass
            // as given.
            string[] full = args.Select(a => a.EndsWith(".dll") ? Path.Combine(dir, a) : a).ToArray();
            var output = new StringWriter();
            host.GetType("SmartSMHost.Program").GetMethod("Run").Invoke(null, new object[] { full, new StringReader(input), output });
            return output.ToString();
        }

        /// <summary>The printed result of the LISP call on the given line of input (1-based).</summary>
        public static string Result(string output, int call = 1)
        {
            // Part 0 is the text before the first prompt, so part n holds what the nth input line
            // printed.
            string[] parts = output.Split(new[] { "\nCommand: " }, StringSplitOptions.None);
            // "\r" is trimmed so CRLF output compares like LF.
            string[] lines = parts[call].Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l != "").ToArray();
            // The printed value is the last non-empty line, after any messages. An input line with
            // no output throws here.
            return lines.Last();
        }

        /// <summary>A copy of a test drawing in a new temporary folder.</summary>
        public static string Copy(string name)
        {
            // A new folder per call keeps the drawing's own file name and keeps tests apart. The
            // folder is not deleted.
            string dir = Path.Combine(Path.GetTempPath(), "smartsm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.Copy(Data(name), path);
            return path;
        }
    }
}
