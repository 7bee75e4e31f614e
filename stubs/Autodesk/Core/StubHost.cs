// Stand-in host internals shared by the AutoCAD and BricsCAD stand-ins: the session's input and output,
// system variable defaults, selection filters, LISP text <-> ResultBuffer and the plain drawing file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
#if BRICSCAD
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Bricscad.ApplicationServices;
#else
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
#endif

namespace StubHost
{
    /// <summary>What the host program sets up: input, output, version, loaded modules, documents.</summary>
    public static class Session
    {
        public static TextReader In = Console.In;
        public static TextWriter Out = Console.Out;
        public static Version Version = new Version(25, 1);

        /// <summary>Resets the application to one drawing (new, or read from a file) and the given modules.</summary>
        public static void Start(TextReader input, TextWriter output, Version version, IEnumerable<string> modules, string drawing)
        {
            In = input; Out = output; Version = version;
            SystemObjects.DynamicLinker.Modules.Clear();
            SystemObjects.DynamicLinker.Modules.AddRange(modules);
            Application.Documents.Docs.Clear();
            Application.AppVars.Clear();
            Application.ClearEvents();
            if (drawing == null) Application.Documents.Add("acad.dwt"); else Application.Documents.Open(drawing, false);
        }

        public static void Close() { var d = Application.DocumentManager.MdiActiveDocument; if (d != null) Application.Documents.Close(d); }
        public static void Quit() => Application.RaiseBeginQuit();

        /// <summary>Prints the prompt and reads the answer; null at the end of input (Cancel).</summary>
        public static string Ask(string prompt)
        {
            Out.Write(prompt);
            string a = In.ReadLine();
            Out.WriteLine(a ?? "*Cancel*");
            return a?.Trim();
        }

        public static ObjectId IdOf(Database db, string handle)
        {
            if (long.TryParse(handle.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h) && db.Objects.ContainsKey(h))
                return db.Objects[h].ObjectId;
            return ObjectId.Null;
        }
    }

    public static class SysVarDefaults
    {
        private static readonly Dictionary<string, object> defaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["TILEMODE"] = (short)1, ["CVPORT"] = (short)2, ["OSMODE"] = (short)0, ["AUPREC"] = (short)4, ["LUPREC"] = (short)4,
            ["VIEWTWIST"] = 0.0, ["DIMALTF"] = 25.4, ["WSCURRENT"] = "Civil 3D", ["MENUNAME"] = "acad",
            ["STARTINFOLDER"] = "", ["CLAYER"] = "0", ["DWGPREFIX"] = "", ["DWGNAME"] = "Drawing1.dwg", ["CMDECHO"] = (short)1,
        };
        private static readonly HashSet<string> inDrawing = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "TILEMODE", "CVPORT", "OSMODE", "AUPREC", "LUPREC", "CLAYER", "DIMALTF" };
        public static object Get(string name) => defaults.TryGetValue(name, out object v) ? v : null;
        public static bool InDrawing(string name) => inDrawing.Contains(name);
    }

    /// <summary>Selection filter: code 0 entity type, 2 block name, 8 layer (comma lists and * wildcards).</summary>
    public static class Filter
    {
        public static bool Passes(Entity e, TypedValue[] values)
        {
            if (e == null || e.IsErased) return false;
            if (values == null) return true;
            foreach (TypedValue tv in values)
            {
                string pattern = Convert.ToString(tv.Value, CultureInfo.InvariantCulture);
                switch (tv.TypeCode)
                {
                    case 0: if (!Match(e.DxfName, pattern)) return false; break;
                    case 2: if (!(e is BlockReference br) || !Match(br.Name, pattern)) return false; break;
                    case 8: if (!Match(e.Layer, pattern)) return false; break;
                }
            }
            return true;
        }
        private static bool Match(string value, string pattern) =>
            pattern.Split(',').Any(p => System.Text.RegularExpressions.Regex.IsMatch(value ?? "", "^" + System.Text.RegularExpressions.Regex.Escape(p.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase));
    }

    /// <summary>LISP text to ResultBuffer values and back.</summary>
    public static class Lisp
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Parses "(name arg ...)" into the name and the argument buffer (null when there are none).</summary>
        public static string ParseCall(string text, Database db, out ResultBuffer args)
        {
            int i = 0;
            Skip(text, ref i);
            if (i >= text.Length || text[i] != '(') throw new FormatException("not a call");
            i++;
            Skip(text, ref i);
            string name = Atom(text, ref i);
            var values = new List<TypedValue>();
            while (true)
            {
                Skip(text, ref i);
                if (i >= text.Length) throw new FormatException("missing )");
                if (text[i] == ')') break;
                ReadValue(text, ref i, db, values);
            }
            args = values.Count == 0 ? null : new ResultBuffer(values.ToArray());
            return name;
        }

        /// <summary>Reads LISP values (as written in a drawing file) into a buffer.</summary>
        public static ResultBuffer ParseValues(string text, Database db)
        {
            var values = new List<TypedValue>();
            int i = 0;
            while (true) { Skip(text, ref i); if (i >= text.Length) break; ReadValue(text, ref i, db, values); }
            return new ResultBuffer(values.ToArray());
        }

        private static void Skip(string t, ref int i) { while (i < t.Length && char.IsWhiteSpace(t[i])) i++; }

        private static string Atom(string t, ref int i)
        {
            int s = i;
            while (i < t.Length && !char.IsWhiteSpace(t[i]) && t[i] != '(' && t[i] != ')') i++;
            return t.Substring(s, i - s);
        }

        private static void ReadValue(string t, ref int i, Database db, List<TypedValue> o)
        {
            Skip(t, ref i);
            if (t[i] == '\'') { i++; ReadValue(t, ref i, db, o); return; }
            if (t[i] == '"')
            {
                var sb = new StringBuilder(); i++;
                while (t[i] != '"') { if (t[i] == '\\') { i++; sb.Append(t[i] == 'n' ? '\n' : t[i]); } else sb.Append(t[i]); i++; }
                i++;
                o.Add(new TypedValue((int)LispDataType.Text, sb.ToString()));
                return;
            }
            if (t[i] == '(')
            {
                i++;
                Skip(t, ref i);
                int save = i;
                string head = Atom(t, ref i);
                if (head.Equals("handent", StringComparison.OrdinalIgnoreCase))
                {
                    var h = new List<TypedValue>();
                    ReadValue(t, ref i, db, h);
                    Skip(t, ref i); i++;
                    o.Add(new TypedValue((int)LispDataType.ObjectId, Session.IdOf(db, (string)h[0].Value)));
                    return;
                }
                if (head.Equals("list", StringComparison.OrdinalIgnoreCase) || head.Equals("quote", StringComparison.OrdinalIgnoreCase)) save = i;
                i = save;
                var items = new List<TypedValue>();
                bool dotted = false;
                while (true)
                {
                    Skip(t, ref i);
                    if (t[i] == ')') { i++; break; }
                    if (t[i] == '.' && i + 1 < t.Length && char.IsWhiteSpace(t[i + 1])) { dotted = true; i++; continue; }
                    ReadValue(t, ref i, db, items);
                }
                bool allReal = items.Count > 0 && items.All(v => v.TypeCode == (int)LispDataType.Double || v.TypeCode == (int)LispDataType.Int16 || v.TypeCode == (int)LispDataType.Int32);
                if (!dotted && allReal && items.Any(v => v.TypeCode == (int)LispDataType.Double) && (items.Count == 2 || items.Count == 3))
                {
                    double[] d = items.Select(v => Convert.ToDouble(v.Value, Inv)).ToArray();
                    o.Add(items.Count == 2 ? new TypedValue((int)LispDataType.Point2d, new Point2d(d[0], d[1])) : new TypedValue((int)LispDataType.Point3d, new Point3d(d[0], d[1], d[2])));
                    return;
                }
                o.Add(new TypedValue((int)LispDataType.ListBegin));
                o.AddRange(items);
                o.Add(new TypedValue(dotted ? (int)LispDataType.DottedPair : (int)LispDataType.ListEnd));
                return;
            }
            string a = Atom(t, ref i);
            if (a.Equals("nil", StringComparison.OrdinalIgnoreCase)) o.Add(new TypedValue((int)LispDataType.Nil));
            else if (a.Equals("T", StringComparison.OrdinalIgnoreCase)) o.Add(new TypedValue((int)LispDataType.T_atom));
            else if (long.TryParse(a, NumberStyles.Integer, Inv, out long n))
                o.Add(n >= short.MinValue && n <= short.MaxValue ? new TypedValue((int)LispDataType.Int16, (short)n) : new TypedValue((int)LispDataType.Int32, (int)n));
            else if (double.TryParse(a, NumberStyles.Float, Inv, out double d)) o.Add(new TypedValue((int)LispDataType.Double, d));
            else o.Add(new TypedValue((int)LispDataType.Text, a));
        }

        /// <summary>Prints a LISP function's return value in LISP notation.</summary>
        public static string Print(object value)
        {
            switch (value)
            {
                case null: return "nil";
                case bool b: return b ? "T" : "nil";
                case ResultBuffer rb:
                    {
                        TypedValue[] a = rb.AsArray();
                        if (a.Length == 0) return "nil";
                        int i = 0;
                        var items = new List<string>();
                        while (i < a.Length) items.Add(PrintItem(a, ref i));
                        return items.Count == 1 ? items[0] : "(" + string.Join(" ", items) + ")";
                    }
                case TypedValue tv: { int i = 0; return PrintItem(new[] { tv }, ref i); }
                case string s: return Quote(s);
                case ObjectId id: return "<Entity name: " + id.Handle + ">";
                case Point3d p: return "(" + Num(p.X) + " " + Num(p.Y) + " " + Num(p.Z) + ")";
                case Point2d p: return "(" + Num(p.X) + " " + Num(p.Y) + ")";
                case double d: return Num(d);
                case float f: return Num(f);
                default: return Convert.ToString(value, Inv);
            }
        }

        private static string PrintItem(TypedValue[] a, ref int i)
        {
            TypedValue tv = a[i++];
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.ListBegin:
                    {
                        var items = new List<string>();
                        while (i < a.Length)
                        {
                            if (a[i].TypeCode == (int)LispDataType.ListEnd) { i++; return "(" + string.Join(" ", items) + ")"; }
                            if (a[i].TypeCode == (int)LispDataType.DottedPair)
                            {
                                i++;
                                if (items.Count < 2) return "(" + string.Join(" ", items) + ")";
                                return "(" + string.Join(" ", items.Take(items.Count - 1)) + " . " + items.Last() + ")";
                            }
                            items.Add(PrintItem(a, ref i));
                        }
                        return "(" + string.Join(" ", items) + ")";
                    }
                case LispDataType.Nil: case LispDataType.None: case LispDataType.Void: return "nil";
                case LispDataType.T_atom: return "T";
                case LispDataType.Text: return Quote(Convert.ToString(tv.Value, Inv));
                case LispDataType.Double: case LispDataType.Angle: case LispDataType.Orientation: return Num(Convert.ToDouble(tv.Value, Inv));
                case LispDataType.Int16: return Convert.ToInt16(tv.Value, Inv).ToString(Inv);
                case LispDataType.Int32: return Convert.ToInt32(tv.Value, Inv).ToString(Inv);
                default: return Print(tv.Value is TypedValue ? null : tv.Value);
            }
        }

        public static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

        public static string Num(double d)
        {
            string s = d.ToString("R", Inv);
            return s.Contains(".") || s.Contains("E") || s.Contains("N") || s.Contains("I") ? s : s + ".0";
        }
    }

    /// <summary>
    /// The stand-ins' drawing file: XML, one element per object named by its class, its handle in hex,
    /// its properties as attributes, the objects it owns nested (with their dictionary key).
    /// </summary>
    public static class DrawingFile
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Write(Database db, string fileName)
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Drawing");
            doc.AppendChild(root);
            root.SetAttribute("NextHandle", db.NextHandle.ToString("X"));
            foreach (var v in db.SysVars) { XmlElement e = doc.CreateElement("SysVar"); e.SetAttribute("Name", v.Key); e.SetAttribute("Value", Convert.ToString(v.Value, Inv)); root.AppendChild(e); }
            var named = new Dictionary<long, string> { [db.BlockTable.H] = "BlockTable", [db.LayerTable.H] = "LayerTable", [db.TextStyles.H] = "TextStyleTable", [db.Nod.H] = "NamedObjects" };
            foreach (DBObject o in db.Objects.Values.Where(o => o.OwnerId.IsNull).OrderBy(o => o.H).ToList())
            {
                XmlElement e = WriteObject(doc, db, o, null);
                if (named.TryGetValue(o.H, out string role)) e.SetAttribute("Role", role);
                if (o.H == db.Textstyle.H) { }
                root.AppendChild(e);
            }
            root.SetAttribute("Textstyle", db.Textstyle.Handle.ToString());
            doc.Save(fileName);
        }

        private static XmlElement WriteObject(XmlDocument doc, Database db, DBObject o, string key)
        {
            XmlElement e = doc.CreateElement(o.GetType().Name);
            e.SetAttribute("Handle", o.Handle.ToString());
            if (key != null) e.SetAttribute("Key", key);
            WriteProps(doc, e, o);
            foreach (var child in o.Owned)
                if (db.Objects.TryGetValue(child.Value.H, out DBObject c)) e.AppendChild(WriteObject(doc, db, c, child.Key));
            return e;
        }

        private static IEnumerable<PropertyInfo> Props(Type t) =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
             .Where(p => p.CanRead && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0 && p.Name != "OwnerId" && p.Name != "Color" && p.Name != "LayerId");

        private static void WriteProps(XmlDocument doc, XmlElement e, object o)
        {
            foreach (PropertyInfo p in Props(o.GetType()))
            {
                object v = p.GetValue(o);
                if (v == null) continue;
                if (v is ResultBuffer rb) { e.SetAttribute(p.Name, string.Join(" ", rb.AsArray().Select(tv => "(" + tv.TypeCode + " . " + PrintValue(tv.Value) + ")"))); continue; }
                if (v is IList list && p.PropertyType.IsGenericType)
                {
                    Type it = p.PropertyType.GetGenericArguments()[0];
                    if (Simple(it)) { e.SetAttribute(p.Name, string.Join(";", list.Cast<object>().Select(Text))); continue; }
                    XmlElement holder = doc.CreateElement(p.Name);
                    foreach (object item in list) { XmlElement ie = doc.CreateElement(item.GetType().Name); WriteProps(doc, ie, item); holder.AppendChild(ie); }
                    e.AppendChild(holder);
                    continue;
                }
                if (Simple(p.PropertyType)) e.SetAttribute(p.Name, Text(v));
            }
        }

        private static string PrintValue(object v) => v is string s ? Lisp.Quote(s) : v is ObjectId id ? "(handent \"" + id.Handle + "\")" : Lisp.Print(v);

        private static bool Simple(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Point3d) || t == typeof(Point2d) || t == typeof(Vector3d) || t == typeof(ObjectId) || t == typeof(DateTime);

        private static string Text(object v)
        {
            switch (v)
            {
                case Point3d p: return Lisp.Num(p.X) + "," + Lisp.Num(p.Y) + "," + Lisp.Num(p.Z);
                case Point2d p: return Lisp.Num(p.X) + "," + Lisp.Num(p.Y);
                case Vector3d p: return Lisp.Num(p.X) + "," + Lisp.Num(p.Y) + "," + Lisp.Num(p.Z);
                case ObjectId id: return id.IsNull ? "0" : id.Handle.ToString();
                case double d: return Lisp.Num(d);
                default: return Convert.ToString(v, Inv);
            }
        }

        private static object Parse(Type t, string s, Database db)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(ObjectId)) return long.Parse(s, NumberStyles.HexNumber, Inv) == 0 ? ObjectId.Null : new ObjectId(db, long.Parse(s, NumberStyles.HexNumber, Inv));
            if (t == typeof(Point3d)) { double[] a = Nums(s); return new Point3d(a[0], a[1], a.Length > 2 ? a[2] : 0); }
            if (t == typeof(Point2d)) { double[] a = Nums(s); return new Point2d(a[0], a[1]); }
            if (t == typeof(Vector3d)) { double[] a = Nums(s); return new Vector3d(a[0], a[1], a.Length > 2 ? a[2] : 0); }
            if (t == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            return Convert.ChangeType(s, t, Inv);
        }

        private static double[] Nums(string s) => s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, Inv)).ToArray();

        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        private static Type TypeOf(string name)
        {
            if (types.Count == 0)
                foreach (Type t in typeof(DBObject).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).OrderBy(t => typeof(DBObject).IsAssignableFrom(t))) types[t.Name] = t;
            return types.TryGetValue(name, out Type r) ? r : throw new FormatException("Unknown object type " + name);
        }

        public static void Read(Database db, string fileName)
        {
            var doc = new XmlDocument();
            doc.Load(fileName);
            XmlElement root = doc.DocumentElement;
            var pending = new List<KeyValuePair<XmlElement, object>>();
            long max = 0;
            foreach (XmlNode n in root.ChildNodes)
            {
                if (!(n is XmlElement e)) continue;
                if (e.Name == "SysVar") { db.SysVars[e.GetAttribute("Name")] = TypedVar(e.GetAttribute("Name"), e.GetAttribute("Value")); continue; }
                DBObject o = ReadObject(db, e, null, pending, ref max);
                switch (e.GetAttribute("Role"))
                {
                    case "BlockTable": db.BlockTable = (BlockTable)o; break;
                    case "LayerTable": db.LayerTable = (LayerTable)o; break;
                    case "TextStyleTable": db.TextStyles = (TextStyleTable)o; break;
                    case "NamedObjects": db.Nod = (DBDictionary)o; break;
                }
            }
            db.NextHandle = Math.Max(max + 1, root.HasAttribute("NextHandle") ? long.Parse(root.GetAttribute("NextHandle"), NumberStyles.HexNumber, Inv) : 1);
            foreach (var p in pending) SetProps(db, p.Key, p.Value);
            if (root.HasAttribute("Textstyle") && db.Objects.ContainsKey(long.Parse(root.GetAttribute("Textstyle"), NumberStyles.HexNumber, Inv)))
                db.Textstyle = new ObjectId(db, long.Parse(root.GetAttribute("Textstyle"), NumberStyles.HexNumber, Inv));
            db.BuildDefault();
        }

        private static object TypedVar(string name, string value)
        {
            object def = SysVarDefaults.Get(name);
            return def == null ? value : Convert.ChangeType(value, def.GetType(), Inv);
        }

        private static DBObject ReadObject(Database db, XmlElement e, DBObject owner, List<KeyValuePair<XmlElement, object>> pending, ref long max)
        {
            var o = (DBObject)Activator.CreateInstance(TypeOf(e.Name), true);
            o.Db = db;
            o.H = e.HasAttribute("Handle") && e.GetAttribute("Handle") != "" ? long.Parse(e.GetAttribute("Handle"), NumberStyles.HexNumber, Inv) : 0;
            if (o.H == 0) o.H = 0x100000 + db.Objects.Count;
            if (db.Objects.ContainsKey(o.H)) throw new FormatException("Handle " + o.H.ToString("X") + " used twice");
            max = Math.Max(max, o.H);
            db.Objects[o.H] = o;
            if (owner != null) { o.OwnerId = owner.ObjectId; owner.Adopt(o, e.HasAttribute("Key") ? e.GetAttribute("Key") : null); }
            pending.Add(new KeyValuePair<XmlElement, object>(e, o));
            foreach (XmlNode n in e.ChildNodes)
                if (n is XmlElement c && o.GetType().GetProperty(c.Name) == null)
                    ReadObject(db, c, o, pending, ref max);
            return o;
        }

        private static void SetProps(Database db, XmlElement e, object o)
        {
            foreach (PropertyInfo p in Props(o.GetType()))
            {
                if (p.PropertyType == typeof(ResultBuffer)) { if (e.HasAttribute(p.Name)) p.SetValue(o, ReadBuffer(e.GetAttribute(p.Name), db)); continue; }
                if (p.PropertyType.IsGenericType && typeof(IList).IsAssignableFrom(p.PropertyType))
                {
                    Type it = p.PropertyType.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(p.PropertyType);
                    if (Simple(it))
                    {
                        if (!e.HasAttribute(p.Name)) continue;
                        foreach (string s in e.GetAttribute(p.Name).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) list.Add(Parse(it, s.Trim(), db));
                    }
                    else
                    {
                        XmlElement holder = e[p.Name];
                        if (holder == null) continue;
                        foreach (XmlNode n in holder.ChildNodes)
                            if (n is XmlElement ie) { object item = Activator.CreateInstance(TypeOf(ie.Name), true); SetProps(db, ie, item); list.Add(item); }
                    }
                    p.SetValue(o, list);
                    continue;
                }
                if (e.HasAttribute(p.Name) && Simple(p.PropertyType)) p.SetValue(o, Parse(p.PropertyType, e.GetAttribute(p.Name), db));
            }
        }

        /// <summary>"(code . value) ..." pairs into a buffer.</summary>
        private static ResultBuffer ReadBuffer(string text, Database db)
        {
            var rb = new ResultBuffer();
            TypedValue[] parsed = Lisp.ParseValues(text, db).AsArray();
            for (int i = 0; i < parsed.Length; i++)
            {
                if (parsed[i].TypeCode != (int)LispDataType.ListBegin) continue;
                int code = Convert.ToInt32(parsed[i + 1].Value, Inv);
                object v = parsed[i + 2].Value;
                if (code >= 10 && code < 20 || code == (int)LispDataType.Point3d) { }
                else if (code >= 40 && code < 60 || code >= 140 && code < 150 || code >= 1010 && code < 1060 || code == (int)LispDataType.Double) v = Convert.ToDouble(v, Inv);
                else if (code >= 60 && code < 80 || code >= 170 && code < 180 || code >= 270 && code < 290 || code == (int)LispDataType.Int16) v = Convert.ToInt16(v, Inv);
                else if (code >= 90 && code < 100 || code == 1071 || code == (int)LispDataType.Int32) v = Convert.ToInt32(v, Inv);
                rb.Add(new TypedValue(code, v));
                i += 3;
            }
            return rb;
        }
    }
}
