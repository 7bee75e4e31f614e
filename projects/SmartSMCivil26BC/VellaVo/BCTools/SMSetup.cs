/*
 * Reports the assemblies loaded in the current application domain, either to LISP or to C#
 * callers. smGetAssemblies pairs each assembly's manifest module name with the version text cut
 * from its full name. The parameterless overload collects only upper-cased module names, and
 * smListAssemblies returns those names to LISP as a flat list of strings.
 */
using System.Collections.Generic;
using System.Reflection;
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace VellaVo.BCTools
{
    public class SMSetup
    {
        [LispFunction("smGetAssemblies")]
        public static ResultBuffer GetLoadedAssemblies(ResultBuffer rb)
        {
            Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
            ResultBuffer list = new ResultBuffer();
            foreach (Assembly pluginAssembly in assemblies)
            {
                string mname = pluginAssembly.ManifestModule.Name;
                string fname = pluginAssembly.FullName;
                if (fname.Contains("Version="))
                {
                    // Keeps the text after "Version=" and then drops everything from the next
                    // comma on, which leaves only the version number. A full name without
                    // "Version=" gets an empty string.
                    fname = fname.Substring(fname.IndexOf("Version=") + "Version=".Length);
                    fname = fname.Remove(fname.IndexOf(','));
                }
                else fname = "";
                list.Add(new TypedValue((int)LispDataType.ListBegin));
                list.Add(new TypedValue((int)LispDataType.Text, mname));
                list.Add(new TypedValue((int)LispDataType.Text, fname));
                // Each item is opened with ListBegin, given two texts and closed with DottedPair,
                // so LISP sees a list of (module . version) pairs.
                list.Add(new TypedValue((int)LispDataType.DottedPair));
            }
            return list;
        }
        public static List<string> GetLoadedAssemblies()
        {
            Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
            List<string> list = new List<string>();
            foreach (Assembly pluginAssembly in assemblies)
            {
                string mname = pluginAssembly.ManifestModule.Name;
                string fname = pluginAssembly.FullName;
                if (fname.Contains("Version="))
                {
                    fname = fname.Substring(fname.IndexOf("Version=") + "Version=".Length);
                    fname = fname.Remove(fname.IndexOf(','));
                }
                else fname = "";
                // Module names are stored upper-cased; for example, a module Foo.dll appears as
                // FOO.DLL.
                list.Add(mname.ToUpper());
            }
            return list;
        }
        [LispFunction("smListAssemblies")]
        public ResultBuffer smListAssemblies(ResultBuffer resBuf)
        {
            List<string> list = GetLoadedAssemblies();
            ResultBuffer names = new ResultBuffer();
            // No ListBegin or ListEnd is added, so LISP receives the names as a flat list.
            foreach (string name in list) names.Add(new TypedValue((int)LispDataType.Text, name));
            return names;
        }
    }
}
