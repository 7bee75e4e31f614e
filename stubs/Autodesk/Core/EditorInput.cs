// Stand-in for the AutoCAD / BricsCAD .NET API (EditorInput): prompts print their message and read the
// answer from the host's input; selection honours the DXF filter; not the real product.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
#if BRICSCAD
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Bricscad.ApplicationServices;
namespace Bricscad.EditorInput
#else
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
namespace Autodesk.AutoCAD.EditorInput
#endif
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public class Keyword
    {
        internal Keyword(string name) { GlobalName = LocalName = DisplayName = name; }
        public string GlobalName { get; set; }
        public string LocalName { get; set; }
        public string DisplayName { get; set; }
    }

    public class KeywordCollection : List<Keyword>
    {
        public void Add(string name) => Add(new Keyword(name));
        public void Add(string globalName, string localName, string displayName) => Add(new Keyword(globalName) { LocalName = localName, DisplayName = displayName });
        public string Default { get; set; }
        /// <summary>The keyword the answer names (its global name), its local name matched by any leading part.</summary>
        internal string Match(string answer)
        {
            if (string.IsNullOrEmpty(answer)) return null;
            foreach (Keyword k in this)
            {
                if (k.LocalName.StartsWith(answer, StringComparison.OrdinalIgnoreCase)) return k.GlobalName;
            }
            return null;
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; }
        public bool AllowNone { get; set; }
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public PromptKeywordOptions(string message, string globalKeywords) : base(message) { foreach (string k in globalKeywords.Split(' ')) Keywords.Add(k); }
    }

    public class PromptEntityOptions : PromptOptions
    {
        internal readonly List<Type> Allowed = new List<Type>();
        internal string Reject = "";
        public PromptEntityOptions(string message) : base(message) { }
        public void SetRejectMessage(string message) => Reject = message;
        public void AddAllowedClass(Type type, bool exactMatch) => Allowed.Add(type);
    }

    public class PromptNumericalOptions : PromptOptions
    {
        protected PromptNumericalOptions(string message) : base(message) { }
        public bool AllowNegative { get; set; } = true;
        public bool AllowZero { get; set; } = true;
        public bool UseDefaultValue { get; set; }
    }

    public class PromptDoubleOptions : PromptNumericalOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
        public double DefaultValue { get; set; }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; } = "\nSelect objects: ";
        public bool SingleOnly { get; set; }
        public bool SinglePickInSpace { get; set; }
        public bool RejectObjectsFromNonCurrentSpace { get; set; }
    }

    public class PromptFileOptions : PromptOptions
    {
        protected PromptFileOptions(string message) : base(message) { }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public string DialogCaption { get; set; }
    }

    public class PromptOpenFileOptions : PromptFileOptions { public PromptOpenFileOptions(string message) : base(message) { } }
    public class PromptSaveFileOptions : PromptFileOptions { public PromptSaveFileOptions(string message) : base(message) { } }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string text) { Status = status; StringResult = text; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptFileNameResult : PromptResult { internal PromptFileNameResult(PromptStatus s, string t) : base(s, t) { } }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus s, string t, ObjectId id, Point3d p) : base(s, t) { ObjectId = id; PickedPoint = p; }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus s, string t, double v) : base(s, t) { Value = v; }
        public double Value { get; }
    }

    public class SelectionSet : System.Collections.IEnumerable
    {
        private readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public ObjectId[] GetObjectIds() => ids;
        public int Count => ids.Length;
        public System.Collections.IEnumerator GetEnumerator() => ids.Select(i => new SelectedObject(i)).GetEnumerator();
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus s, SelectionSet v) { Status = s; Value = v; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class SelectionFilter
    {
        public SelectionFilter(TypedValue[] values) { Values = values; }
        internal TypedValue[] Values;
    }

    public class Editor
    {
        private readonly Document doc;
        internal Editor(Document doc) { this.doc = doc; }
        public Document Document => doc;

        public void WriteMessage(string message) => StubHost.Session.Out.Write(message);
        public void WriteMessage(string format, params object[] args) => StubHost.Session.Out.Write(args == null || args.Length == 0 ? format : string.Format(format, args));

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;
        public ObjectId CurrentViewportObjectId => doc.Database.TileMode ? ObjectId.Null : doc.Database.PaperSpaceVportId;
        public void Regen() { }
        public Point3d Snap(string mode, Point3d point) => point;

        private string Ask(PromptOptions o)
        {
            string msg = o?.Message ?? "";
            if (o != null && o.AppendKeywordsToMessage && o.Keywords.Count > 0)
                msg += " [" + string.Join("/", o.Keywords.Select(k => k.DisplayName)) + "]: ";
            return StubHost.Session.Ask(msg);
        }

        public PromptResult GetString(PromptStringOptions o)
        {
            string a = Ask(o);
            if (a == null) return new PromptResult(PromptStatus.Cancel, "");
            if (a == "" && o.UseDefaultValue) a = o.DefaultValue;
            return new PromptResult(PromptStatus.OK, a);
        }
        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));

        public PromptResult GetKeywords(PromptKeywordOptions o)
        {
            while (true)
            {
                string a = Ask(o);
                if (a == null) return new PromptResult(PromptStatus.Cancel, "");
                if (a == "")
                {
                    if (o.Keywords.Default != null) return new PromptResult(PromptStatus.OK, o.Keywords.Default);
                    if (o.AllowNone) return new PromptResult(PromptStatus.None, "");
                    continue;
                }
                string k = o.Keywords.Match(a);
                if (k != null) return new PromptResult(PromptStatus.OK, k);
                WriteMessage("\nInvalid option keyword.");
            }
        }

        public PromptEntityResult GetEntity(PromptEntityOptions o)
        {
            while (true)
            {
                string a = Ask(o);
                if (a == null) return new PromptEntityResult(PromptStatus.Cancel, "", ObjectId.Null, Point3d.Origin);
                if (a == "") { if (o.AllowNone) return new PromptEntityResult(PromptStatus.None, "", ObjectId.Null, Point3d.Origin); continue; }
                string k = o.Keywords.Match(a);
                if (k != null && !IsHandle(a)) return new PromptEntityResult(PromptStatus.Keyword, k, ObjectId.Null, Point3d.Origin);
                ObjectId id = StubHost.Session.IdOf(doc.Database, a);
                if (id.IsNull || !(doc.Database.Resolve(id) is Entity e)) { WriteMessage("\nNo object found."); continue; }
                if (o.Allowed.Count > 0 && !o.Allowed.Any(t => t.IsInstanceOfType(e))) { WriteMessage(o.Reject); continue; }
                Point3d picked = e is Curve c ? c.StartPoint : e is BlockReference br ? br.Position : Point3d.Origin;
                return new PromptEntityResult(PromptStatus.OK, "", id, picked);
            }
        }
        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));
        private bool IsHandle(string a) => long.TryParse(a, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h) && doc.Database.Objects.ContainsKey(h);

        public PromptDoubleResult GetDouble(PromptDoubleOptions o)
        {
            while (true)
            {
                string a = Ask(o);
                if (a == null) return new PromptDoubleResult(PromptStatus.Cancel, "", 0);
                if (a == "")
                {
                    if (o.UseDefaultValue) return new PromptDoubleResult(PromptStatus.OK, "", o.DefaultValue);
                    if (o.AllowNone) return new PromptDoubleResult(PromptStatus.None, "", 0);
                    continue;
                }
                if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) && (o.AllowNegative || v >= 0) && (o.AllowZero || v != 0))
                    return new PromptDoubleResult(PromptStatus.OK, "", v);
                WriteMessage("\nRequires a valid number.");
            }
        }
        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));


        public PromptFileNameResult GetFileNameForOpen(PromptOpenFileOptions o) => AskFile(o);
        public PromptFileNameResult GetFileNameForSave(PromptSaveFileOptions o) => AskFile(o);
        private PromptFileNameResult AskFile(PromptFileOptions o)
        {
            string a = StubHost.Session.Ask((o.DialogCaption ?? o.Message) + ": ");
            if (string.IsNullOrEmpty(a)) return new PromptFileNameResult(PromptStatus.Cancel, "");
            return new PromptFileNameResult(PromptStatus.OK, a);
        }

        /// <summary>Every entity of the current space that passes the filter.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            Database db = doc.Database;
            var ids = new List<ObjectId>();
            foreach (ObjectId btrId in db.BlockTable.Records)
            {
                var btr = (BlockTableRecord)db.Resolve(btrId);
                if (!btr.IsLayout) continue;
                foreach (ObjectId id in btr)
                    if (StubHost.Filter.Passes((Entity)db.Resolve(id), filter?.Values)) ids.Add(id);
            }
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids.ToArray()));
        }
        public PromptSelectionResult SelectAll() => SelectAll(null);

        /// <summary>Reads handles separated by spaces; an empty answer ends the selection.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions o, SelectionFilter filter)
        {
            string a = StubHost.Session.Ask(o?.MessageForAdding ?? "\nSelect objects: ");
            if (a == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            var ids = new List<ObjectId>();
            foreach (string h in a.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ObjectId id = StubHost.Session.IdOf(doc.Database, h);
                if (!id.IsNull && StubHost.Filter.Passes((Entity)doc.Database.Resolve(id), filter?.Values)) ids.Add(id);
            }
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids.ToArray()));
        }
        public PromptSelectionResult GetSelection(PromptSelectionOptions o) => GetSelection(o, null);
        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(null, filter);
        public PromptSelectionResult GetSelection() => GetSelection(null, null);
    }
}
