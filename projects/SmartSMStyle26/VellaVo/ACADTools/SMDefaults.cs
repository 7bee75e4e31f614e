/*
 * Supplies the add-in's fixed names and the folders it works from. RootPath is found once through
 * AutoCAD's file search for a support file and then cached, and LoadPath comes from the running
 * assembly's location. GetHelpFile takes the help file beside the assembly and copies it into a
 * shared folder under common application data when needed, and Help opens that file.
 * RegistryGlobal hands out sections of AutoCAD's global user configuration.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.Forms;

namespace VellaVo.ACADTools
{
    public class SMDefaults
    {
        private static string _rootPath = "";
        public static string HelpFile
        {
            get { return "LorreZo26"; }
        }
        public static string ProfileKeyName //Unique name
        {
            get { return "FixedProfile\\LorreZo"; }
        }
        public static string DictionaryKeyName
        {
            get { return "LorreZo_Setup"; }
        }

        public static string RootPath
        {
            get
            {
                // An empty string marks "not looked up yet". A returned path always ends in a
                // backslash, so after a successful lookup the search does not run again.
                if (_rootPath == "")
                {
                    _rootPath = SetRootPath();
                }
                return _rootPath;
            }
        }
        private static string SetRootPath()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            string file = "";
            try
            {
                // A failed search is swallowed and leaves file empty.
                file = HostApplicationServices.Current.FindFile("SDRTStart26.vlx", db, FindFileHint.Default);
            }
            catch { }
            string path = Path.GetDirectoryName(file) + "\\";

            return _rootPath = path;
        }
        public static string LoadPath()
        {
            // CodeBase is a file URI, so its escaped path (for example, spaces as %20) is
            // unescaped before the directory is taken.
            string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }
        public static void Help(string topic)
        {
            string helpfile = GetHelpFile();
            if (File.Exists(helpfile))
            {
                HelpProvider help = new HelpProvider();
                help.HelpFileName = helpfile;
                help.InvokeHelp(topic);
            }
        }
        public static string GetHelpFile()
        {
            string loadPath = LoadPath();
            string helpFile = Path.Combine(loadPath, HelpFile + ".chm");
            string copy = "";
            string allUsers = MakeAllUsers();
            // MakeAllUsers returns a folder path ending in a backslash, so the file name is
            // appended directly.
            if ("" != allUsers)
            {
                copy = allUsers + HelpFile + ".chm";
                if (SMTools.IsDateEq(helpFile, copy))
                    helpFile = copy;
                else
                {
                    // The copy overwrites any existing file; if it fails, the file beside the
                    // assembly is used.
                    try
                    {
                        File.Copy(helpFile, copy, true);
                        helpFile = copy;
                    }
                    catch { }
                }
            }
            return helpFile;
        }
        /// <summary>
        /// The path is recomputed on every read, so each access may copy the help file again.
        /// </summary>
        public static string HelpFileName
        {
            get
            {
                return GetHelpFile();
            }
        }

        public static string MakeAllUsers()
        {
            string allUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string s = allUsers + "\\LorreZo";
            DirectoryInfo dirInfo = new DirectoryInfo(s);
            if (!dirInfo.Exists)
            {
                try { dirInfo.Create(); }
                catch (Exception) {; }
            }
            // Falls back to RootPath when the shared folder does not exist after the create
            // attempt.
            if (dirInfo.Exists)
                s += "\\";
            else
                s = RootPath;

            return s;
        }

        /// <summary>
        /// An empty name returns the global section itself, and a missing subsection is created
        /// rather than reported.
        /// </summary>
        public static IConfigurationSection RegistryGlobal(string subsection)
        {
            Autodesk.AutoCAD.ApplicationServices.UserConfigurationManager reg = Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager;
            IConfigurationSection ics = reg.OpenGlobalSection();
            if (subsection == "")
                return ics;
            else if (ics.ContainsSubsection(subsection))
            {
                return ics.OpenSubsection(subsection);
            }
            else
            {
                return ics.CreateSubsection(subsection);
            }
        }
    }
}
