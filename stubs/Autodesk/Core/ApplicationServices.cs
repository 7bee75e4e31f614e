// Stand-in for the AutoCAD / BricsCAD .NET API (ApplicationServices): the application, its documents and
// profile store as SmartSM calls them; not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
#if BRICSCAD
using Teigha.DatabaseServices;
using Bricscad.EditorInput;
namespace Bricscad.ApplicationServices
#else
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
namespace Autodesk.AutoCAD.ApplicationServices
#endif
{
    public delegate void BeginQuitEventHandler(object sender, EventArgs e);

    public class DocumentLock : IDisposable { public void Dispose() { } }

    public class Document
    {
        internal Document(Database db) { Database = db; Editor = new Editor(this); }
        public Database Database { get; }
        public Editor Editor { get; }
        public string Name => string.IsNullOrEmpty(Database.Filename) ? "Drawing1.dwg" : Database.Filename;
        public DocumentLock LockDocument() => new DocumentLock();
    }

    public class DocumentCollection : IEnumerable
    {
        internal readonly List<Document> Docs = new List<Document>();
        public Document MdiActiveDocument => Docs.LastOrDefault();
        public int Count => Docs.Count;
        /// <summary>Opens a drawing file and makes it the active document.</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            var db = new Database(false, true);
            db.ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, true, "");
            return Activate(db);
        }
        public Document Open(string fileName) => Open(fileName, false);
        public Document Add(string template) => Activate(new Database(true, false));
        internal Document Activate(Database db)
        {
            var doc = new Document(db);
            Docs.Add(doc);
            HostApplicationServices.Working = db;
            return doc;
        }
        internal void Close(Document doc)
        {
            Docs.Remove(doc);
            HostApplicationServices.Working = MdiActiveDocument?.Database;
        }
        public IEnumerator GetEnumerator() => Docs.ToList().GetEnumerator();
    }

    public interface IConfigurationSection
    {
        bool ContainsSubsection(string name);
        IConfigurationSection OpenSubsection(string name);
        IConfigurationSection CreateSubsection(string name);
        bool Contains(string name);
        object ReadProperty(string name, object defaultValue);
        void WriteProperty(string name, object value);
    }

    /// <summary>The profile store, kept in memory for the session.</summary>
    internal class ConfigurationSection : IConfigurationSection
    {
        private readonly Dictionary<string, ConfigurationSection> subs = new Dictionary<string, ConfigurationSection>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public bool ContainsSubsection(string name) => Walk(name, false) != null;
        public IConfigurationSection OpenSubsection(string name) => Walk(name, false) ?? throw new Exception("No section " + name);
        public IConfigurationSection CreateSubsection(string name) => Walk(name, true);
        public bool Contains(string name) => props.ContainsKey(name);
        public object ReadProperty(string name, object defaultValue) => props.TryGetValue(name, out object v) ? v : defaultValue;
        public void WriteProperty(string name, object value) => props[name] = value;
        private ConfigurationSection Walk(string path, bool create)
        {
            ConfigurationSection s = this;
            foreach (string part in path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!s.subs.TryGetValue(part, out ConfigurationSection next))
                {
                    if (!create) return null;
                    next = s.subs[part] = new ConfigurationSection();
                }
                s = next;
            }
            return s;
        }
    }

    public class UserConfigurationManager
    {
        internal static readonly ConfigurationSection Global = new ConfigurationSection();
        public IConfigurationSection OpenGlobalSection() => Global;
    }

    public static partial class Application
    {
        internal static readonly DocumentCollection Documents = new DocumentCollection();
        internal static readonly Dictionary<string, object> AppVars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public static DocumentCollection DocumentManager => Documents;
        public static Version Version => StubHost.Session.Version;
        public static UserConfigurationManager UserConfigurationManager { get; } = new UserConfigurationManager();
#if BRICSCAD
        public static Bricscad.Windows.Window MainWindow { get; } = new Bricscad.Windows.Window();
#else
        public static Autodesk.AutoCAD.Windows.Window MainWindow { get; } = new Autodesk.AutoCAD.Windows.Window();
#endif
        public static event BeginQuitEventHandler BeginQuit;
        internal static void RaiseBeginQuit() => BeginQuit?.Invoke(null, EventArgs.Empty);
        internal static void ClearEvents() => BeginQuit = null;

        /// <summary>System variables: the active drawing's, else the application's, else the default.</summary>
        public static object GetSystemVariable(string name)
        {
            Database db = Documents.MdiActiveDocument?.Database;
            if (db != null && db.SysVars.TryGetValue(name, out object v)) return v;
            if (AppVars.TryGetValue(name, out v)) return v;
            return StubHost.SysVarDefaults.Get(name);
        }
        public static void SetSystemVariable(string name, object value)
        {
            object old = StubHost.SysVarDefaults.Get(name);
            object typed = old == null || value == null ? value : Convert.ChangeType(value, old.GetType(), System.Globalization.CultureInfo.InvariantCulture);
            Database db = Documents.MdiActiveDocument?.Database;
            if (db != null && StubHost.SysVarDefaults.InDrawing(name)) db.SysVars[name] = typed; else AppVars[name] = typed;
        }
        public static void ReloadAllMenus() { }
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form form) => form.ShowDialog();
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form form) => form.ShowDialog();
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form form, bool persist) => form.ShowDialog();
        public static void ShowModelessDialog(System.Windows.Forms.Form form) { form.Show(); System.Windows.Forms.Application.DoEvents(); }
        public static void ShowModelessDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form form) => ShowModelessDialog(form);
        public static void ShowAlertDialog(string message) => StubHost.Session.Out.WriteLine(message);
    }
}
