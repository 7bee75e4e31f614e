/*
 * Exposes LISP functions that take an alignment's handle as a hexadecimal string and return data
 * read from a vertical alignment. They return the elevation at a station, the maximum and minimum
 * elevation, the name, the linked horizontal alignment, the matching 3D alignment or surface, and
 * the profile type. Each function checks its argument count and types, printing an error and
 * returning null (nil in LISP) on a mismatch. It then parses the hex text into a Handle, resolves
 * it to an ObjectId, opens the object read-only in a transaction, reads one or two properties,
 * commits, and maps a not-found marker to null. Any exception inside the try, from bad hex text to
 * a failed cast, also returns null, but prints no message.
 */
using Bricscad.ApplicationServices;
using Bricscad.Civil;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace VellaVo.BCTools
{
    public partial class SMAlignment
    {
        /// <summary>
        /// Called as (smGetVAlignmentElevation handle station): the handle must be a string and the
        /// station a real, and the result is the elevation at that station or nil.
        /// </summary>
        [LispFunction("smGetVAlignmentElevation")]
        public double? smGetVAlignmentElevation(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            var args = resBuf.AsArray();
            // The count checks come first so that indexing args[0] and args[1] below cannot run
            // past the end of the array.
            if (args.Length < 2) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            if (2 < args.Length) { ed.WriteMessage("\n; error: too many arguments "); return null; }
            var arg = resBuf.AsArray();
            if (arg[0].TypeCode != (int)LispDataType.Text) { string ArgType0 = System.Convert.ToString(args[0].Value); ed.WriteMessage("\n; error: bad argument type: stringp " + ArgType0 + " "); return null; }
            // Only a real passes this test; a station typed as a whole number arrives with an
            // integer type code and is rejected with the numberp message.
            if (arg[1].TypeCode != (int)LispDataType.Double) { string ArgType1 = System.Convert.ToString(args[1].Value); ed.WriteMessage("\n; error: bad argument type: numberp " + ArgType1 + " "); return null; }
            var docs = Application.DocumentManager.MdiActiveDocument;
            var db = docs.Database;
            string VAlignment = System.Convert.ToString(args[0].Value);
            double Station = System.Convert.ToDouble(args[1].Value);
            // -9999.9999 marks that no elevation was read; it is replaced only when the handle
            // names an AlignmentVertical.
            double Elevation = -9999.9999;
            try
            {
                using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Parses the handle text as base 16, so "2A3" becomes 675. Text that is not
                    // hex throws here and is caught below, which returns null with no message.
                    long VAlignment_Int = System.Convert.ToInt64(VAlignment, 16);
                    Handle VAlignment_Handle = new Handle(VAlignment_Int);
                    var xDataList = new System.Collections.Generic.List<string>();
                    // Resolves the handle in the active database without creating an entry; a
                    // failure here or in the open below ends in the catch, which returns null.
                    ObjectId ID_VA = db.GetObjectId(false, VAlignment_Handle, 0);
                    DBObject dbobj_VA = tr.GetObject(ID_VA, OpenMode.ForRead);
                    if (dbobj_VA is AlignmentVertical)
                    {
                        AlignmentVertical VA_Obj = (AlignmentVertical)tr.GetObject(ID_VA, OpenMode.ForRead);
                        double vStart = VA_Obj.StartParam;
                        double vEnd = VA_Obj.EndParam;
                        // Snaps a station within 0.0001 of either end onto that end's exact
                        // parameter, so rounding from LISP does not push it just outside the
                        // range. For example, with EndParam 1250.0 a station of 1250.00005 is
                        // evaluated at 1250.0. The start is checked first.
                        if (System.Math.Abs(vStart - Station) <= 0.0001) Station = vStart;
                        else if (System.Math.Abs(vEnd - Station) <= 0.0001) Station = vEnd;
                        Elevation = VA_Obj.GetElevationAt(Station);
                    }
                    tr.Commit();
                    // A handle that is not a vertical alignment leaves the marker in place and
                    // yields null.
                    if (Elevation == -9999.9999) return (null);
                    else return (Elevation);
                }
            }
            catch { return null; }
        }
        /// <summary>
        /// Called as (smGetVAlignmentElevMaxMin handle); returns the list (max min) of the vertical
        /// alignment's elevations, or nil.
        /// </summary>
        [LispFunction("smGetVAlignmentElevMaxMin")]
        public ResultBuffer smGetVAlignmentElevMaxMin(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            var args = resBuf.AsArray();
            if (args.Length < 1) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            if (1 < args.Length) { ed.WriteMessage("\n; error: too many arguments "); return null; }
            var arg = resBuf.AsArray();
            if (arg[0].TypeCode != (int)LispDataType.Text) { string ArgType0 = System.Convert.ToString(args[0].Value); ed.WriteMessage("\n; error: bad argument type: stringp " + ArgType0 + " "); return null; }
            var docs = Application.DocumentManager.MdiActiveDocument;
            var db = docs.Database;
            string VAlignment = System.Convert.ToString(args[0].Value);
            ResultBuffer outRb = new ResultBuffer();
            // Both values start at the marker, and only the maximum is tested afterwards, because
            // the two are set together.
            double MaxElevation = -9999.9999;
            double MinElevation = -9999.9999;
            try
            {
                using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long VAlignment_Int = System.Convert.ToInt64(VAlignment, 16);
                    Handle VAlignment_Handle = new Handle(VAlignment_Int);
                    var xDataList = new System.Collections.Generic.List<string>();
                    ObjectId ID_VA = db.GetObjectId(false, VAlignment_Handle, 0);
                    DBObject dbobj_VA = tr.GetObject(ID_VA, OpenMode.ForRead);
                    if (dbobj_VA is AlignmentVertical)
                    {
                        AlignmentVertical VA_Obj = (AlignmentVertical)tr.GetObject(ID_VA, OpenMode.ForRead);
                        MaxElevation = VA_Obj.MaximumElevation;
                        MinElevation = VA_Obj.MinimumElevation;
                    }
                    tr.Commit();
                    if (MaxElevation == -9999.9999) { return null; }
                    else
                    {
                        // ListBegin and ListEnd wrap the two reals so that LISP receives a single
                        // list rather than separate values.
                        outRb.Add(new TypedValue((int)LispDataType.ListBegin));
                        outRb.Add(new TypedValue((int)LispDataType.Double, MaxElevation));
                        outRb.Add(new TypedValue((int)LispDataType.Double, MinElevation));
                        outRb.Add(new TypedValue((int)LispDataType.ListEnd));
                        return outRb;
                    }
                }
            }
            catch { return null; }
        }
        /// <summary>
        /// Called as (smGetVAlignmentName handle); returns (name "") for a vertical alignment, or
        /// nil when the object is another type or its name is empty.
        /// </summary>
        [LispFunction("smGetVAlignmentName")]
        public ResultBuffer smGetVAlignmentName(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            var args = resBuf.AsArray();
            if (args.Length < 1) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            if (1 < args.Length) { ed.WriteMessage("\n; error: too many arguments "); return null; }
            var arg = resBuf.AsArray();
            if (arg[0].TypeCode != (int)LispDataType.Text) { string ArgType0 = System.Convert.ToString(args[0].Value); ed.WriteMessage("\n; error: bad argument type: stringp " + ArgType0 + " "); return null; }
            var docs = Application.DocumentManager.MdiActiveDocument;
            var db = docs.Database;
            string VAlignment = System.Convert.ToString(args[0].Value);
            try
            {
                using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long VAlignment_Int = System.Convert.ToInt64(VAlignment, 16);
                    Handle VAlignment_Handle = new Handle(VAlignment_Int);
                    string sName = null;
                    // The second list element is always this empty string, because nothing in the
                    // method assigns tName.
                    string tName = "";
                    var xDataList = new System.Collections.Generic.List<string>();
                    ObjectId ID_VA = db.GetObjectId(false, VAlignment_Handle, 0);
                    DBObject dbobj_VA = tr.GetObject(ID_VA, OpenMode.ForRead);
                    if (dbobj_VA is AlignmentVertical)
                    {
                        AlignmentVertical VA_Obj = (AlignmentVertical)tr.GetObject(ID_VA, OpenMode.ForRead);
                        sName = VA_Obj.Name;
                    }
                    tr.Commit();
                    // null means the object was not a vertical alignment; an empty name is treated
                    // the same way and also gives nil.
                    if (sName == null || sName == "") { return null; }
                    else
                    {
                        ResultBuffer outRb = new ResultBuffer();
                        outRb.Add(new TypedValue((int)LispDataType.ListBegin));
                        outRb.Add(new TypedValue((int)LispDataType.Text, sName));
                        outRb.Add(new TypedValue((int)LispDataType.Text, tName));
                        outRb.Add(new TypedValue((int)LispDataType.ListEnd));
                        return outRb;
                    }
                }
            }
            catch { return null; }
        }
        /// <summary>
        /// Called as (smGetVAlignmentHAlignmentHandle handle); accepts either a vertical alignment
        /// or a 3D alignment and returns, as a hex string, the handle of the horizontal alignment
        /// it is based on, or nil.
        /// </summary>
        [LispFunction("smGetVAlignmentHAlignmentHandle")]
        public string smGetVAlignmentHAlignmentHandle(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            var args = resBuf.AsArray();
            if (args.Length < 1) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            if (1 < args.Length) { ed.WriteMessage("\n; error: too many arguments "); return null; }
            var arg = resBuf.AsArray();
            if (arg[0].TypeCode != (int)LispDataType.Text) { string ArgType0 = System.Convert.ToString(args[0].Value); ed.WriteMessage("\n; error: bad argument type: stringp " + ArgType0 + " "); return null; }
            var docs = Application.DocumentManager.MdiActiveDocument;
            var db = docs.Database;
            string VAlignment = System.Convert.ToString(args[0].Value);
            try
            {
                using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long VAlignment_Int = System.Convert.ToInt64(VAlignment, 16);
                    Handle VAlignment_Handle = new Handle(VAlignment_Int);
                    // A default Handle is the not-found marker compared at the end; it stays when
                    // the object is neither of the two accepted types.
                    Handle HAlignment_Handle = new Handle();
                    var xDataList = new System.Collections.Generic.List<string>();
                    ObjectId ID_VA = db.GetObjectId(false, VAlignment_Handle, 0);
                    DBObject dbobj_VA = tr.GetObject(ID_VA, OpenMode.ForRead);
                    if (dbobj_VA is AlignmentVertical)
                    {
                        AlignmentVertical VA_Obj = (AlignmentVertical)tr.GetObject(ID_VA, OpenMode.ForRead);
                        ObjectId Alignment = VA_Obj.BaseHorizontalAlignment;
                        // The cast expects the base id to name an AlignmentHorizontal; if it names
                        // anything else, the exception returns null through the catch.
                        AlignmentHorizontal HA_Obj = (AlignmentHorizontal)tr.GetObject(Alignment, OpenMode.ForRead);
                        HAlignment_Handle = HA_Obj.Handle;
                    }
                    // Performs the same lookup for a 3D alignment, through its own
                    // BaseHorizontalAlignment property.
                    if (dbobj_VA is Alignment3d)
                    {
                        Alignment3d A3d_Obj = (Alignment3d)tr.GetObject(ID_VA, OpenMode.ForRead);
                        ObjectId Alignment = A3d_Obj.BaseHorizontalAlignment;
                        AlignmentHorizontal HA2_Obj = (AlignmentHorizontal)tr.GetObject(Alignment, OpenMode.ForRead);
                        HAlignment_Handle = HA2_Obj.Handle;
                    }
                    tr.Commit();
                    // Handle.ToString gives the hex form, the same notation the argument is parsed
                    // from, so the result can be passed back into these functions.
                    if (HAlignment_Handle == new Handle()) { return null; }
                    else return HAlignment_Handle.ToString();
                }
            }
            catch { return null; }
        }
        /// <summary>
        /// Called as (smGetVAlignment3dAlignmentHandle handle) with a vertical alignment; returns
        /// the handle of the 3D alignment built on it, failing that the handle of its base surface,
        /// or otherwise nil.
        /// </summary>
        [LispFunction("smGetVAlignment3dAlignmentHandle")]
        public string smGetVAlignment3dAlignmentHandle(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            var args = resBuf.AsArray();
            if (args.Length < 1) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            if (1 < args.Length) { ed.WriteMessage("\n; error: too many arguments "); return null; }
            var arg = resBuf.AsArray();
            if (arg[0].TypeCode != (int)LispDataType.Text) { string ArgType0 = System.Convert.ToString(args[0].Value); ed.WriteMessage("\n; error: bad argument type: stringp " + ArgType0 + " "); return null; }
            var docs = Application.DocumentManager.MdiActiveDocument;
            var db = docs.Database;
            string VAlignment = System.Convert.ToString(args[0].Value);
            try
            {
                using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long VAlignment_Int = System.Convert.ToInt64(VAlignment, 16);
                    Handle VAlignment_Handle = new Handle(VAlignment_Int);
                    Handle VAlignment3D_Handle = new Handle();
                    var xDataList = new System.Collections.Generic.List<string>();
                    ObjectId ID_VA = db.GetObjectId(false, VAlignment_Handle, 0);
                    DBObject dbobj_VA = tr.GetObject(ID_VA, OpenMode.ForRead);
                    if (dbobj_VA is AlignmentVertical)
                    {
                        AlignmentVertical VAlignment_Obj = (AlignmentVertical)tr.GetObject(ID_VA, OpenMode.ForRead);
                        Handle VAlignment_H = VAlignment_Obj.Handle;
                        ObjectId Alignment = VAlignment_Obj.BaseHorizontalAlignment;
                        AlignmentHorizontal HAlignment_Obj = (AlignmentHorizontal)tr.GetObject(Alignment, OpenMode.ForRead);
                        // The horizontal alignment indexes its 3D alignments from 0 to
                        // Alignment3dCount - 1, and the loop walks through all of them.
                        int Alignment3dCount = (int)HAlignment_Obj.Alignment3dCount;
                        int VAlignmentCount = (int)HAlignment_Obj.VerticalAlignmentCount;
                        for (uint i = 0; i < Alignment3dCount; i++)
                        {
                            ObjectId Alignment3Did = HAlignment_Obj[i];
                            Alignment3d HAlignment3D_Obj = (Alignment3d)tr.GetObject(Alignment3Did, OpenMode.ForRead);
                            ObjectId VAlignment3did = HAlignment3D_Obj.VerticalAlignment;
                            // VAlignment_Obj is reused for each 3D alignment's vertical alignment,
                            // which is why the original is reopened by ID_VA before the surface
                            // fallback.
                            VAlignment_Obj = (AlignmentVertical)tr.GetObject(VAlignment3did, OpenMode.ForRead);
                            Handle VAlignment_VAH = VAlignment_Obj.Handle;
                            // Handles are compared rather than object references. When several 3D
                            // alignments share this vertical alignment, the last one in index
                            // order wins because the loop does not break.
                            if (VAlignment_H == VAlignment_VAH)
                            {
                                VAlignment3D_Handle = HAlignment3D_Obj.Handle;
                            }
                        }
                        // When no 3D alignment uses this vertical alignment, the result falls back
                        // to the handle of its base surface. A base that is not a TinSurfaceStatic
                        // fails the cast, and the catch returns null.
                        if (VAlignment3D_Handle == new Handle())
                        {
                            VAlignment_Obj = (AlignmentVertical)tr.GetObject(ID_VA, OpenMode.ForRead);
                            ObjectId Surface_ID = VAlignment_Obj.BaseSurface;
                            TinSurfaceStatic VASurface_Obj = (TinSurfaceStatic)tr.GetObject(Surface_ID, OpenMode.ForRead);
                            VAlignment3D_Handle = VASurface_Obj.Handle;
                        }
                    }
                    tr.Commit();
                    // An object that is not a vertical alignment never enters the branch above and
                    // returns nil here.
                    if (VAlignment3D_Handle == new Handle()) { return null; }
                    else return VAlignment3D_Handle.ToString();
                }
            }
            catch { return null; }
        }
        /// <summary>
        /// Called as (smGetVA3AlignmentType handle) with a 3D or vertical alignment; returns the
        /// vertical alignment's Type as the enum member's name, or nil for any other object.
        /// </summary>
        [LispFunction("smGetVA3AlignmentType")]
        public string smGetVA3AlignmentType(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            var args = resBuf.AsArray();
            if (args.Length < 1) { ed.WriteMessage("\n; error: too few arguments "); return null; }
            if (1 < args.Length) { ed.WriteMessage("\n; error: too many arguments "); return null; }
            var arg = resBuf.AsArray();
            if (arg[0].TypeCode != (int)LispDataType.Text) { string ArgType0 = System.Convert.ToString(args[0].Value); ed.WriteMessage("\n; error: bad argument type: stringp " + ArgType0 + " "); return null; }
            var docs = Application.DocumentManager.MdiActiveDocument;
            var db = docs.Database;
            string VAlignment = System.Convert.ToString(args[0].Value);
            try
            {
                using (var tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    long VAlignment_Int = System.Convert.ToInt64(VAlignment, 16);
                    Handle VAlignment_Handle = new Handle(VAlignment_Int);
                    string VerticalAlignmentType = null;
                    ObjectId ID_VA = db.GetObjectId(false, VAlignment_Handle, 0);
                    DBObject dbobj_VA = tr.GetObject(ID_VA, OpenMode.ForRead);
                    // A 3D alignment is followed to its VerticalAlignment, so both kinds of input
                    // report a vertical alignment's type.
                    if (dbobj_VA is Alignment3d)
                    {
                        Alignment3d A3d_Obj = (Alignment3d)tr.GetObject(ID_VA, OpenMode.ForRead);
                        ObjectId Alignment = A3d_Obj.VerticalAlignment;
                        AlignmentVertical VA_Obj = (AlignmentVertical)tr.GetObject(Alignment, OpenMode.ForRead);
                        VerticalAlignmentType = VA_Obj.Type.ToString();
                    }
                    else if (dbobj_VA is AlignmentVertical)
                    {
                        AlignmentVertical VA_Obj = (AlignmentVertical)tr.GetObject(ID_VA, OpenMode.ForRead);
                        VerticalAlignmentType = VA_Obj.Type.ToString();
                    }
                    tr.Commit();
                    // The Type enum's ToString gives its member name; null remains only when
                    // neither branch ran.
                    if (VerticalAlignmentType == null || VerticalAlignmentType == "") { return null; }
                    else return VerticalAlignmentType;
                }
            }
            catch { return null; }
        }
    }
}
