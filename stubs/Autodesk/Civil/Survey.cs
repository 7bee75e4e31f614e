// Stand-in for the Civil 3D .NET API (survey): only what SmartSM calls, not the real product.
// The survey projects are the folders under "Survey Databases" beside the active drawing (the survey
// working folder); a project stays open for the rest of the session once opened.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.ApplicationServices
{
    public static partial class CivilApplication
    {
        public static SurveyProjectCollection SurveyProjects => new SurveyProjectCollection(SurveyWorkingFolder());

        internal static string SurveyWorkingFolder()
        {
            string dwg = HostApplicationServices.WorkingDatabase?.Filename;
            return Path.Combine(string.IsNullOrEmpty(dwg) ? Directory.GetCurrentDirectory() : Path.GetDirectoryName(dwg), "Survey Databases");
        }
    }
}

namespace Autodesk.Civil
{
    public partial class SurveyProjectCollection : IEnumerable
    {
        internal SurveyProjectCollection(string folder) { Folder = folder; }
        internal readonly string Folder;
        public int Count => Projects().Count;
        private List<SurveyProject> Projects() =>
            Directory.Exists(Folder) ? Directory.GetDirectories(Folder).OrderBy(d => d).Select(d => new SurveyProject(d)).ToList() : new List<SurveyProject>();
        public IEnumerator GetEnumerator() => Projects().GetEnumerator();
    }

    public partial class SurveyProject
    {
        internal static readonly HashSet<string> OpenProjects = new HashSet<string>();
        internal SurveyProject(string folder) { Folder = Path.GetFullPath(folder); }
        internal readonly string Folder;
        public string ProjectName => Path.GetFileName(Folder);
        public bool IsOpen() => OpenProjects.Contains(Folder);
        public void Open(bool openAsCurrent)
        {
            if (!Directory.Exists(Folder)) throw new DirectoryNotFoundException(Folder);
            OpenProjects.Add(Folder);
        }
    }
}
