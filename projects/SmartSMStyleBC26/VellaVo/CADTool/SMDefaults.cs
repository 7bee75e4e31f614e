/*
 * Works out file locations and configuration access for the CAD tool. It finds a root directory by
 * searching the host's support paths for a marker file, then caches it. It also finds the folder
 * that holds the running assembly. The help file beside the assembly is copied into a shared
 * per-machine folder, and the shared copy is used unless the copy fails. Callers can also open or
 * create subsections of the host's global user configuration.
 */
using System;
using System.IO;
using System.Reflection;

using Bricscad.EditorInput;
using Bricscad.ApplicationServices;
using Teigha; 
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace VellaVo.CADTool
{
    class SMDefaults
    {
        private static string _rootPath = "";

        public static string HelpFile
        {
            get { return "LorreZo26"; }
        }

        public static string RootPath
        { 
            get
            {
                // An empty string means "not yet computed", so the search runs only on first
                // access.
                if (_rootPath == "")
                    _rootPath = SetRootPath();

                return _rootPath;
            }
        }

        // use HostApplicationServices to find the LorreZo file and then
        // use that to determine the Directory to return
        //
        private static string SetRootPath()
        {
            Teigha.DatabaseServices.Database dbCurr = Teigha.DatabaseServices.HostApplicationServices.WorkingDatabase;
            string filename = "";

            try
            {
                // FindFile searches the host's support paths for the marker file. Any exception is
                // swallowed, which leaves filename empty.
                filename = HostApplicationServices.Current.FindFile("SDRTMain26.des", dbCurr, FindFileHint.Default);

            }
            catch
            {
            }

            // The trailing backslash lets callers append file names directly.
            string dir = Path.GetDirectoryName(filename) + "\\";

            return _rootPath = dir;

        }

        public static string LoadPath()
        {
            // CodeBase is a file URI. UriBuilder.Path plus unescaping turns it into a plain path,
            // so "%20" becomes a space.
            string f1 = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(f1);
            string f = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(f);
        }

        public static string Help()
        {

            string fname = GetHelpFile();

            if (File.Exists(fname))
                return fname;
            else
                return null;

        }
        public static string GetHelpFile()
        {
            string wpath = LoadPath();
            string fname = Path.Combine(wpath, HelpFile + ".chm");

            string tphelp = "";

            string AllUsers = MakeAllUsers();
            if (AllUsers != "")
            {
                tphelp = AllUsers + HelpFile + ".chm";

                // If SMTools.IsDateEq says both files match, the shared copy is used as is.
                // Otherwise it is overwritten, and a failed copy falls back to the file beside the
                // assembly.
                if (SMTools.IsDateEq(fname, tphelp) == true)
                    fname = tphelp;
                else
                {
                    try
                    {
                        File.Copy(fname, tphelp, true);
                        fname = tphelp;
                    }
                    catch
                    {
                    }
                }
            }
            return fname;
        }
        public static string HelpFileName
        {
            get
            {         
                // Each read reruns the lookup and may copy the file again.
                return GetHelpFile();
            }
        }

        public static string MakeAllUsers()
        {
            // C:\ProgramData
            string allusersDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            string tempPath = allusersDir + "\\LorreZo";
            //C:\ProgramData\LorreZo
            System.IO.DirectoryInfo di = new DirectoryInfo(tempPath);

            // A failed Create is ignored. The later Exists check chooses the shared folder or
            // RootPath.
            if (!di.Exists)
            {
                try
                {
                    di.Create();
                }
                catch (System.Exception)
                {

                }

            }

            // if we were able to create C:\ProgramData\LorreZo directory then
            //  return that. if not, return the RootPath of the instance
            if (di.Exists) tempPath += "\\";
            else tempPath = SMDefaults.RootPath;

            return tempPath;
        }

        public static IConfigurationSection RegistryGlobal(string subsection)
        {
            UserConfigurationManager d = Application.UserConfigurationManager;
            IConfigurationSection g = d.OpenGlobalSection();

            // An empty name returns the global section itself. Other names open the subsection,
            // creating it first if it is absent.
            if (subsection == "")
                return g;

            if (g.ContainsSubsection(subsection))
            {
                return g.OpenSubsection(subsection);
            }
            else
            {
                return (g.CreateSubsection(subsection));
            }
        }
    }
}
