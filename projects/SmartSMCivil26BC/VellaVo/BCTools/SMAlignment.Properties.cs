/*
 * Exposes LISP functions that read and change civil alignment objects in the active drawing: the
 * name and description of a vertical alignment and of the 3D alignments tied to it, and the
 * colors, visual style and layer of vertical and horizontal alignments. Each function first checks
 * the argument count and LISP types in the incoming ResultBuffer. On a mismatch it prints a
 * LISP-style error and returns nil, false or an empty buffer. It then parses the first argument as
 * a hexadecimal entity handle, resolves it in the active document's database, and tests the
 * object's type inside a transaction before reading or writing it. Exceptions in that phase are
 * caught and the function returns its failure value.
 */
using System;
using Teigha.Runtime;
using System.Collections.Generic;
using Bricscad.EditorInput;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Colors;
using Bricscad.Civil;


namespace VellaVo.BCTools
{
    public partial class SMAlignment
    {





        /// <summary>
        /// Takes one argument, the hex handle of a 3D alignment, and returns a LISP list (name
        /// description) read from the vertical alignment that 3D alignment references. Returns nil
        /// on bad arguments, on a handle that cannot be parsed or opened, when the object is not a
        /// 3D alignment, and when the vertical alignment's name is empty.
        /// </summary>
        [LispFunction("smGet3dAlignmentName")]
        public ResultBuffer smGet3dAlignmentName(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // A null buffer is rejected before AsArray is called on it.
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            System.Array arg = resBuf.AsArray();
            if (arg.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (1 < arg.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }
            // A second array of the same values, typed so TypeCode can be read directly; index 0
            // exists because the count check above passed.
            TypedValue[] argt = resBuf.AsArray();
            // Only a LISP string is accepted as the handle; any other value is echoed back in the
            // error message.
            if (argt[0].TypeCode != (short)LispDataType.Text)
            {
                string arg0 = Convert.ToString(((TypedValue)arg.GetValue(0)).Value); ed.WriteMessage("\n; error: bad argument type: stringp " + arg0 + " ");
                return null;
            }
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            string alignhandle = Convert.ToString(((TypedValue)arg.GetValue(0)).Value);
            try
            {
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {

                    // The handle text is hexadecimal, so "2F" becomes 47. A non-hex string throws
                    // a FormatException here, which the outer catch turns into a nil result.
                    Int64 h64 = System.Convert.ToInt64(alignhandle, 16);
                    Handle ah = new Handle(h64);
                    string vaName = null;
                    string vaDescription = "";
                    List<string> operations = new List<string> { };
                    // The handle is resolved in the active document's database; if this lookup or
                    // the open below fails, the outer catch returns nil.
                    ObjectId aid = db.GetObjectId(false, ah, 0);
                    // Opened as a plain DBObject so the type can be tested before casting; any
                    // other object type skips the block and leaves vaName null.
                    DBObject dBObject = tr.GetObject(aid, OpenMode.ForRead);
                    if (dBObject is Alignment3d)
                    {
                        Alignment3d align = (Alignment3d)tr.GetObject(aid, OpenMode.ForRead);
                        // The 3D alignment only stores the ObjectId of its vertical alignment;
                        // name and description come from that vertical alignment, not from the 3D
                        // alignment itself.
                        ObjectId vaid = align.VerticalAlignment;
                        AlignmentVertical VA;
                        VA = (AlignmentVertical)tr.GetObject(vaid, OpenMode.ForRead);
                        vaName = VA.Name;
                        vaDescription = VA.Description;
                    }

                    // Nothing was modified, so the commit only closes the transaction before the
                    // result is built.
                    tr.Commit();
                    // A null name (the object was not a 3D alignment) or an empty name yields nil
                    // rather than a list.
                    if (vaName == null || vaName == "") { return null; } 
                    // The result is ListBegin, name, description, ListEnd, which LISP receives as
                    // a two-string list such as ("VA1" "").
                    ResultBuffer bArray = new ResultBuffer();
                    bArray.Add(new TypedValue((int)LispDataType.ListBegin));                  
                    bArray.Add(new TypedValue((int)LispDataType.Text, vaName));
                    bArray.Add(new TypedValue((int)LispDataType.Text, vaDescription));              
                    bArray.Add(new TypedValue((int)LispDataType.ListEnd));
                    return bArray;
                }
            }
            catch { return null; }

        }





        /// <summary>
        /// Takes three strings: hex handle, new name, new description. From a 3D alignment, that
        /// alignment and its vertical alignment get the new values. From a vertical alignment, that
        /// alignment and every 3D alignment of its base horizontal alignment that references it get
        /// them. Returns true after committing, false on bad arguments or any exception.
        /// </summary>
        [LispFunction("smSetVAAlignmentName")]
        public bool smSetVAAlignmentName(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                
                return false;
            }
            System.Array arg = resBuf.AsArray();
            // Exactly three arguments are required; too few and too many produce different
            // messages.
            if (arg.Length < 3)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                
                return false;
            }
            else if (3 < arg.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");                

                return false;
            }
            TypedValue[] argt = resBuf.AsArray();
            // Each of the three arguments must be a LISP string; the first one that is not is
            // reported and nothing is changed.
            if (argt[0].TypeCode != (short)LispDataType.Text)
            {
                string arg0 = Convert.ToString(((TypedValue)arg.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + arg0 + " "); 

                return false;
            }
            if (argt[1].TypeCode != (short)LispDataType.Text)
            {
                string arg0 = Convert.ToString(((TypedValue)arg.GetValue(1)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + arg0 + " "); 
                
                return false;
            }
            if (argt[2].TypeCode != (short)LispDataType.Text)
            {
                string arg0 = Convert.ToString(((TypedValue)arg.GetValue(2)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + arg0 + " "); 
               
                return false;
            }
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            string alignhandle = Convert.ToString(((TypedValue)arg.GetValue(0)).Value);
            string vaName = Convert.ToString(((TypedValue)arg.GetValue(1)).Value);
            string vaDesc = Convert.ToString(((TypedValue)arg.GetValue(2)).Value);
            try
            {

                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Same hex parsing as in smGet3dAlignmentName: "2F" becomes 47, and a non-hex
                    // handle throws into the catch, returning false.
                    Int64 h64 = Convert.ToInt64(alignhandle, 16);
                    Handle aHandle = new Handle(h64);
                    List<string> operations = new List<string> { };
                    ObjectId aid = db.GetObjectId(false, aHandle, 0);
                    // This read-only open is used only for the type test; each branch reopens the
                    // object for write within the same transaction.
                    DBObject dBObject = tr.GetObject(aid, OpenMode.ForRead);
                    // 3D alignment case: the new values go on both the 3D alignment and the
                    // vertical alignment it references.
                    if (dBObject is Alignment3d)
                    {
                        Alignment3d align = (Alignment3d)tr.GetObject(aid, OpenMode.ForWrite);
                        align.Name = vaName;
                        align.Description = vaDesc;
                        ObjectId vaid = align.VerticalAlignment;
                        AlignmentVertical VA = (AlignmentVertical)tr.GetObject(vaid, OpenMode.ForWrite);
                        VA.Name = vaName;
                        VA.Description = vaDesc;
                    }
                    else if (dBObject is AlignmentVertical)
                    {
                        // Vertical alignment case: rename it first, then carry the same values to
                        // the 3D alignments built on it.
                        AlignmentVertical VA = (AlignmentVertical)tr.GetObject(aid, OpenMode.ForWrite);
                        VA.Name = vaName;
                        VA.Description = vaDesc;
                        // The handle is saved before the loop because the variable VA is
                        // reassigned inside it; comparisons must use the handle of the alignment
                        // being renamed.
                        Handle vaHandle = VA.Handle;
                        // 3D alignments are reached through the base horizontal alignment, which
                        // exposes their count and an indexed accessor.
                        ObjectId haid = VA.BaseHorizontalAlignment;
                        AlignmentHorizontal ha = (AlignmentHorizontal)tr.GetObject(haid, OpenMode.ForRead);
                        uint al3dCount = ha.Alignment3dCount;
                        // Example: with three 3D alignments on the horizontal alignment, two of
                        // them referencing this vertical alignment, those two get the new name and
                        // description, and the third is opened for write but left unchanged.
                        for (uint i = 0; i < al3dCount; i++)
                        {
                            ObjectId al3d = ha.get_Alignment3d(i);
                            Alignment3d align = (Alignment3d)tr.GetObject(al3d, OpenMode.ForWrite);                            
                            ObjectId vaid = align.VerticalAlignment;
                            VA = (AlignmentVertical)tr.GetObject(vaid, OpenMode.ForRead);
                            Handle hset = VA.Handle;
                            // Equal handles mean the same database object, so this 3D alignment
                            // uses the vertical alignment that was just renamed.
                            if (vaHandle == hset)
                            {
                                align.Name = vaName;
                                align.Description = vaDesc;
                            }


                        }
                    }

                    // Also reached when the handle is neither a 3D nor a vertical alignment;
                    // nothing was modified then, but the function still returns true.
                    tr.Commit();
                    return true;
                }
            }
            catch { return false; }

        }







        /// <summary>
        /// Sets display properties of a vertical alignment. Expects a hex handle string followed by
        /// one list of five items: curve color, line color, tangent extension color, style code and
        /// layer name, e.g. (smSetVAlignmentProperties "2F" '(1 3 nil 1 "VA")). Any item may be nil
        /// to leave that property unchanged. Returns false on bad arguments, when the object is not
        /// a vertical alignment, or on an exception before the properties are applied.
        /// </summary>
        [LispFunction("smSetVAlignmentProperties")]
        public bool smSetVAlignmentProperties(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Stays false on every early return; set to true only after all property assignments
            // have run.
            bool correct = false;
            // -1 marks a color that was not supplied; such a color is left as it is on the object.
            short c0 = -1;
            short c1 = -1;
            short c2 = -1;
            // -1 leaves the style unchanged; only codes 1 and 3 are mapped to styles below.
            int vastyle = -1;
            // Empty means no layer change.
            string layer = "";
            string argStr = "";
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return correct;
            }
            System.Array arg = resBuf.AsArray();
            // The list arrives flattened, giving eight values: handle, ListBegin, five items and
            // ListEnd. A list of any other length fails this count check.
            if (arg.Length < 8)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                
                return correct;
            }
            else if (8 < arg.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
                
                return correct;
            }
            TypedValue[] argt = resBuf.AsArray();
            if (argt[0].TypeCode != (short)LispDataType.Text)
            {
                string arg0 = Convert.ToString(((TypedValue)arg.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + arg0 + " ");
                
                return correct;
            }
            // The second value must open the list; otherwise the call is rejected as bad
            // formatting.
            if (((TypedValue)argt[1]).TypeCode == (int)LispDataType.ListBegin)
            {

                // With the count fixed at eight, the list must close on the last value.
                if (((TypedValue)argt[7]).TypeCode == (int)LispDataType.ListEnd)
                {
                    // Each color item accepts an Int16 or nil, and nil keeps the -1 default. The
                    // value is turned into text and parsed back, so 5 becomes "5" and then 5. The
                    // next two colors follow the same rule.
                    if (((TypedValue)argt[2]).TypeCode != (short)LispDataType.Int16)
                    {
                        if (((TypedValue)argt[2]).TypeCode != (short)LispDataType.Nil)
                        {
                            string arg2 = Convert.ToString(((TypedValue)arg.GetValue(2)).Value);
                            ed.WriteMessage("\n; error: bad argument type: numberp " + arg2 + " ");
                           
                            return correct;
                        }
                    }
                    else
                    { argStr = Convert.ToString(((TypedValue)arg.GetValue(2)).Value); c0 = Convert.ToInt16(argStr); }

                    if (((TypedValue)argt[3]).TypeCode != (short)LispDataType.Int16)
                    {
                        if (((TypedValue)argt[3]).TypeCode != (short)LispDataType.Nil)
                        {
                            string arg3 = Convert.ToString(((TypedValue)arg.GetValue(3)).Value);
                            ed.WriteMessage("\n; error: bad argument type: numberp " + arg3 + " ");
                            
                            return correct;
                        }
                    }
                    else
                    { argStr = Convert.ToString(((TypedValue)arg.GetValue(3)).Value); c1 = Convert.ToInt16(argStr); }

                    if (((TypedValue)argt[4]).TypeCode != (short)LispDataType.Int16)
                    {
                        if (((TypedValue)argt[4]).TypeCode != (short)LispDataType.Nil)
                        {
                            string arg4 = Convert.ToString(((TypedValue)arg.GetValue(4)).Value);
                            ed.WriteMessage("\n; error: bad argument type: numberp " + arg4 + " ");
                          
                            return correct;
                        }
                    }
                    else
                    { argStr = Convert.ToString(((TypedValue)arg.GetValue(4)).Value); c2 = Convert.ToInt16(argStr); }

                    // Style code: any Int16 is accepted here, but only 1 and 3 change the style
                    // later.
                    if (((TypedValue)argt[5]).TypeCode != (short)LispDataType.Int16)
                    {
                        if (((TypedValue)argt[5]).TypeCode != (short)LispDataType.Nil)
                        {
                            string arg4 = Convert.ToString(((TypedValue)arg.GetValue(5)).Value);
                            ed.WriteMessage("\n; error: bad argument type: numberp " + arg4 + " ");
                            
                            return correct;
                        }
                    }
                    else
                    {
                        argStr = Convert.ToString(((TypedValue)arg.GetValue(5)).Value); vastyle = Convert.ToInt16(argStr);
                    }
                    // Layer must be a string or nil; an empty string acts like nil because layer
                    // stays empty.
                    if (((TypedValue)argt[6]).TypeCode != (short)LispDataType.Text)
                    {
                        if (((TypedValue)argt[6]).TypeCode != (short)LispDataType.Nil)
                        {
                            string arg6 = Convert.ToString(((TypedValue)arg.GetValue(6)).Value);
                            ed.WriteMessage("\n; error: bad argument type: stringp " + arg6 + " ");
                           
                            return correct;
                        }
                    }
                    else
                    {
                        layer = Convert.ToString(((TypedValue)arg.GetValue(6)).Value);
                    }
                }
                else
                {
                    ed.WriteMessage("\n; error: bad argument type: listp");
                 
                    return correct;
                }
            }
            else
            {
                ed.WriteMessage("\n; error: bad properties formatting ");
               
                return correct;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            string alignhandle = Convert.ToString(((TypedValue)arg.GetValue(0)).Value);
            try
            {

                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Hex handle parsing as in the other functions; a bad handle raises an
                    // exception that the catch below prints, and false is returned.
                    Int64 h64 = Convert.ToInt64(alignhandle, 16);
                    Handle ah = new Handle(h64);
                    ObjectId aid = db.GetObjectId(false, ah, 0);
                    DBObject dBObject = tr.GetObject(aid, OpenMode.ForRead);
                    // Only vertical alignments are changed; any other object is reported and the
                    // transaction is left uncommitted.
                    if (dBObject is AlignmentVertical)
                    {
                        AlignmentVertical align = (AlignmentVertical)tr.GetObject(aid, OpenMode.ForWrite);                        
                        // smGetVAlignmentProperties returns these same two codes, so its output
                        // can be passed back here unchanged.
                        if (vastyle == 1)
                        {
                            align.Style = Bricscad.Civil.VAVisualStyle.DetailLineOfCircularCurve;
                        }
                        else if (vastyle == 3)
                        {
                            align.Style = Bricscad.Civil.VAVisualStyle.DoubleSolidLine;
                        }


                        // Colors are applied as ACI values exactly as given in the list.
                        if (c0 != -1)
                        {
                            align.CurveElementColor = new EntityColor(ColorMethod.ByAci, c0);
                        }
                        if (c1 != -1)
                        {
                            align.LineElementColor = new EntityColor(ColorMethod.ByAci, c1);
                        }
                        if (c2 != -1)
                        {
                            align.TangentExtensionColor = new EntityColor(ColorMethod.ByAci, c2);
                        }                        
                        // A layer assignment that throws is only reported; the color and style
                        // changes are still committed.
                        if (layer != "")
                        {
                            try { align.Layer = layer; } catch { ed.WriteMessage("\nError: Layer not set: " + layer); }
                        }
                        align.Update(true);
                        correct = true;
                    } 
                    else
                    {
                        ed.WriteMessage("\nError: Object is not a Vertical Alignment. ");
                      
                        return correct;
                    }
                    tr.Commit();
                    return correct;
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
               
                return correct;
            }
        }




        /// <summary>
        /// Horizontal counterpart of smSetVAlignmentProperties. It takes a hex handle followed by a
        /// list of six items: four colors (curve, line, tangent extension, element extension), a
        /// style code from 0 to 3 and a layer, e.g. (smSetAlignmentProperties "2F" '(1 2 nil 4 0
        /// "HA")). nil items leave the property unchanged. Returns false on bad arguments, when the
        /// object is not a horizontal alignment, or on an exception before the changes are applied.
        /// </summary>
        [LispFunction("smSetAlignmentProperties")]
        public bool smSetAlignmentProperties(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            bool correct = false;
            short c0 = -1;
            short c1 = -1;
            short c2 = -1;
            short c3 = -1;
            int vastyle = -1;
            string layer = "";
            string argStr = "";
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return correct;

            }
                System.Array arg = resBuf.AsArray();
                // Nine flattened values: handle, ListBegin, six items and ListEnd.
                if (arg.Length < 9)
                {
                    ed.WriteMessage("\n; error: too few arguments ");
                    
                    return correct;
                }
                else if (9 < arg.Length)
                {
                    ed.WriteMessage("\n; error: too many arguments ");
                    
                    return correct;
                }
                TypedValue[] argt = resBuf.AsArray();
                if (argt[0].TypeCode != (short)LispDataType.Text)
                {
                    string arg0 = Convert.ToString(((TypedValue)arg.GetValue(0)).Value);
                    ed.WriteMessage("\n; error: bad argument type: stringp " + arg0 + " ");

                    return correct;
                }
                if (((TypedValue)argt[1]).TypeCode == (int)LispDataType.ListBegin)
                {

                    // The list must close on the ninth value.
                    if (((TypedValue)argt[8]).TypeCode == (int)LispDataType.ListEnd)
                    {
                        if (((TypedValue)argt[2]).TypeCode != (short)LispDataType.Int16)
                        {
                            if (((TypedValue)argt[2]).TypeCode != (short)LispDataType.Nil)
                            {
                                string arg2 = Convert.ToString(((TypedValue)arg.GetValue(2)).Value);
                                ed.WriteMessage("\n; error: bad argument type: numberp " + arg2 + " ");
                               
                                return correct;
                            }
                        }
                        else
                        { argStr = Convert.ToString(((TypedValue)arg.GetValue(2)).Value); c0 = Convert.ToInt16(argStr); }

                        if (((TypedValue)argt[3]).TypeCode != (short)LispDataType.Int16)
                        {
                            if (((TypedValue)argt[3]).TypeCode != (short)LispDataType.Nil)
                            {
                                string arg3 = Convert.ToString(((TypedValue)arg.GetValue(3)).Value);
                                ed.WriteMessage("\n; error: bad argument type: numberp " + arg3 + " ");
                            
                                return correct;
                            }
                        }
                        else
                        { argStr = Convert.ToString(((TypedValue)arg.GetValue(3)).Value); c1 = Convert.ToInt16(argStr); }

                        if (((TypedValue)argt[4]).TypeCode != (short)LispDataType.Int16)
                        {
                            if (((TypedValue)argt[4]).TypeCode != (short)LispDataType.Nil)
                            {
                                string arg4 = Convert.ToString(((TypedValue)arg.GetValue(4)).Value);
                                ed.WriteMessage("\n; error: bad argument type: numberp " + arg4 + " ");
                            
                                return correct;
                            }
                        }
                        else
                        { argStr = Convert.ToString(((TypedValue)arg.GetValue(4)).Value); c2 = Convert.ToInt16(argStr); }

                        // The fourth color, the element extension color, exists only in this
                        // horizontal version.
                        if (((TypedValue)argt[5]).TypeCode != (short)LispDataType.Int16)
                        {
                            if (((TypedValue)argt[5]).TypeCode != (short)LispDataType.Nil)
                            {
                                string arg5 = Convert.ToString(((TypedValue)arg.GetValue(5)).Value);
                                ed.WriteMessage("\n; error: bad argument type: numberp " + arg5 + " ");
                               
                                return correct;
                            }
                        }
                        else
                        { argStr = Convert.ToString(((TypedValue)arg.GetValue(5)).Value); c3 = Convert.ToInt16(argStr); }

                        // Style code at this position; any value outside 0 to 3 is accepted but
                        // leaves the style as it is.
                        if (((TypedValue)argt[6]).TypeCode != (short)LispDataType.Int16)
                        {
                            if (((TypedValue)argt[6]).TypeCode != (short)LispDataType.Nil)
                            {
                                string arg4 = Convert.ToString(((TypedValue)arg.GetValue(6)).Value);
                                ed.WriteMessage("\n; error: bad argument type: numberp " + arg4 + " ");
                               
                                return correct;
                            }
                        }
                        else
                        {
                            argStr = Convert.ToString(((TypedValue)arg.GetValue(6)).Value); vastyle = Convert.ToInt16(argStr);
                        }
                        // Layer, a string or nil; an empty string also means no change.
                        if (((TypedValue)argt[7]).TypeCode != (short)LispDataType.Text)
                        {
                            if (((TypedValue)argt[7]).TypeCode != (short)LispDataType.Nil)
                            {
                                string arg6 = Convert.ToString(((TypedValue)arg.GetValue(7)).Value);
                                ed.WriteMessage("\n; error: bad argument type: stringp " + arg6 + " ");
                                
                                return correct;
                            }
                        }
                        else
                        {
                            layer = Convert.ToString(((TypedValue)arg.GetValue(7)).Value);
                        }
                    }
                    else
                    {
                        ed.WriteMessage("\n; error: bad argument type: listp");
                      
                        return correct;
                    }
                }
                else
                {
                    ed.WriteMessage("\n; error: bad properties formatting ");
                    
                    return correct;
                }

                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                string alignhandle = Convert.ToString(((TypedValue)arg.GetValue(0)).Value);
                try
                {

                    using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                    {
                        Int64 h64 = Convert.ToInt64(alignhandle, 16);
                        Handle ah = new Handle(h64);
                        ObjectId aid = db.GetObjectId(false, ah, 0);
                        DBObject dBObject = tr.GetObject(aid, OpenMode.ForRead);
                        // Only horizontal alignments are accepted here; the vertical setter
                        // handles vertical ones.
                        if (dBObject is AlignmentHorizontal)
                        {
                            AlignmentHorizontal align = (AlignmentHorizontal)tr.GetObject(aid, OpenMode.ForWrite);
                            
                            // Codes map one to one: 0 detail line, 1 detail line with stations, 2
                            // double solid line, 3 double solid line with stations. The same look
                            // therefore has a different code here than in
                            // smSetVAlignmentProperties: a double solid line is 2 here and 3
                            // there.
                            if (vastyle == 0)
                            {
                                align.Style = Bricscad.Civil.HAVisualStyle.DetailLineOfCircularCurve;
                            }
                            else if (vastyle == 1)
                            {
                                align.Style = Bricscad.Civil.HAVisualStyle.DetailLineOfCircularCurveWithStations;
                            }
                            else if (vastyle == 2)
                            {
                                align.Style = Bricscad.Civil.HAVisualStyle.DoubleSolidLine;
                            }
                            else if (vastyle == 3)
                            {
                                align.Style = Bricscad.Civil.HAVisualStyle.DoubleSolidLineWithStations;
                            }
                            
                            if (c0 != -1)
                            {
                                align.CurveElementColor = new EntityColor(ColorMethod.ByAci, c0);
                            }
                            if (c1 != -1)
                            {
                                align.LineElementColor = new EntityColor(ColorMethod.ByAci, c1);
                            }
                            if (c2 != -1)
                            {
                                align.TangentExtensionColor = new EntityColor(ColorMethod.ByAci, c2);
                            }
                            // The element extension color is skipped unless a fourth color was
                            // given.
                            if (c3 != -1)
                            {
                                align.ElementExtensionColor = new EntityColor(ColorMethod.ByAci, c3);
                            }
                            if (layer != "")
                            {
                                // As in the vertical setter, a layer assignment that throws is
                                // only reported and the other changes are still committed.
                                try { align.Layer = layer; } catch { ed.WriteMessage("\nError: Layer not set: " + layer); }
                            }
                            align.Update(true);
                            correct = true;
                        }
                        else
                        {
                            ed.WriteMessage("\nError: Object is not a Horizontal Alignment. ");
                            
                            return correct;
                        }

                        tr.Commit();
                        return correct;
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
             
                    return correct;
                }
 





        }


        /// <summary>
        /// Reads a vertical alignment's display properties and returns them as the list
        /// (curve-color line-color tangent-color style layer). This is the same layout
        /// smSetVAlignmentProperties expects after the handle. On bad arguments, a non-vertical
        /// object or an exception, it returns an empty buffer.
        /// </summary>
        [LispFunction("smGetVAlignmentProperties")]
        public ResultBuffer smGetVAlignmentProperties(ResultBuffer resBuf)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Created up front so every failure path can return it with nothing added.
            ResultBuffer bArray = new ResultBuffer();
            short c0 = -1;
            short c1 = -1;
            short c2 = -1;
            int vastyle = -1;
            string layer = "";
            EntityColor color = new EntityColor();
            if (resBuf == null)
            {
                ed.WriteMessage("\n; error: too few arguments ");
                return bArray;
            }
            // resBuf.AsArray() returns the TypedValues to a standard Array
            System.Array arg = resBuf.AsArray();
            if (arg.Length < 1)
            {
                ed.WriteMessage("\n; error: too few arguments ");
               
                return bArray;
            }
            else if (1 < arg.Length)
            {
                ed.WriteMessage("\n; error: too many arguments ");
               
                return bArray;
            }
            TypedValue[] argt = resBuf.AsArray();
            if (argt[0].TypeCode != (short)LispDataType.Text)
            {
                string arg0 = Convert.ToString(((TypedValue)arg.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + arg0 + " ");
              
                return bArray;
            }


            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            string alignhandle = Convert.ToString(((TypedValue)arg.GetValue(0)).Value);
            try
            {

                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    // Same hex handle parsing; a bad handle ends in the catch with the empty
                    // buffer.
                    Int64 h64 = Convert.ToInt64(alignhandle, 16);
                    Handle ah = new Handle(h64);
                    ObjectId aid = db.GetObjectId(false, ah, 0);
                    DBObject dBObject = tr.GetObject(aid, OpenMode.ForRead);
                    if (dBObject is AlignmentVertical)
                    {
                        AlignmentVertical align = (AlignmentVertical)tr.GetObject(aid, OpenMode.ForRead);
                        
                        // Each color is reduced to its ACI number through ColorIndex.
                        color = align.CurveElementColor;
                        c0 = color.ColorIndex;
                        color = align.LineElementColor;
                        c1 = color.ColorIndex;
                        color = align.TangentExtensionColor;
                        c2 = color.ColorIndex;
                        // The style is mapped back to the setter's codes: 1 for the detail line
                        // style, 3 for the double solid line. Any other style stays -1, which the
                        // setter treats as no change.
                        Bricscad.Civil.VAVisualStyle va = align.Style;
                        if (va == Bricscad.Civil.VAVisualStyle.DetailLineOfCircularCurve)
                        {
                            vastyle = 1;
                        }
                        else if (va == Bricscad.Civil.VAVisualStyle.DoubleSolidLine)
                        {
                            vastyle = 3;
                        }
                        
                        layer = align.Layer;
                        // Values are added only after all reads have succeeded, so an exception
                        // leaves the buffer empty.
                        bArray.Add(new TypedValue((int)LispDataType.ListBegin));
                        bArray.Add(new TypedValue((int)LispDataType.Int16, c0));
                        bArray.Add(new TypedValue((int)LispDataType.Int16, c1));
                        bArray.Add(new TypedValue((int)LispDataType.Int16, c2));
                        bArray.Add(new TypedValue((int)LispDataType.Int16, vastyle));                        
                        bArray.Add(new TypedValue((int)LispDataType.Text, layer));
                        bArray.Add(new TypedValue((int)LispDataType.ListEnd));
                    }
                    else
                    {
                        // Returns without committing; the object was only opened for read.
                        ed.WriteMessage("\nError: Object is not a Vertical Alignment. ");
                        return bArray;

                    }
                    tr.Commit();
                    return bArray;
                }
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                
                return bArray;
            }
        }



    }

}
