/*
 * Exposes LISP-callable functions that read or change horizontal alignments in the active drawing.
 * Each function takes the alignment's handle as a hexadecimal string and checks the argument count
 * and types, printing Lisp-style errors to the command line. It then resolves the handle to an
 * object inside a transaction and, except in smGetAlignmentProperties, follows an Alignment3d to
 * its base horizontal alignment. Results go back as ResultBuffers whose ListBegin/ListEnd markers
 * form nested Lisp lists. The functions share no state and can be called in any order.
 */
namespace VellaVo.BCTools
{
    using System;
    using System.Linq;
    using Teigha.DatabaseServices;
    using Teigha.Runtime;
    using Teigha.Colors;
    using Teigha.Geometry;
    using Bricscad.Civil;
    using Bricscad.ApplicationServices;
    using Application = Bricscad.ApplicationServices.Application;
    using Bricscad.EditorInput;

    public partial class SMAlignment {
        /////////////////////////////////////////////////////////////////////////////////////////
        //     Manages Properties of Horizontal Alignments
        //     PRODUCE OUTPUT like this
        // (
        //         1<  short  CurveElementColor
        //         5<  short  LineElementColor   
        //        50<  short  TangentExtensionColor
        //       250<  short  ElementExtensionColor
        //         2<  int    Style
        //       "0"<  string Layer
        // )
        /////////////////////////////////////////////////////////////////////////////////////////

        //this function takes the handle of an object, which must be an AlignmentHorizontal
        [LispFunction("smGetAlignmentProperties")]
        public ResultBuffer smGetAlignmentProperties(ResultBuffer resBuf) {
            // The editor is fetched first so that every validation failure below can report on the
            // command line of the active document.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // This buffer is returned on every path, including errors, so a failure gives the
            // caller an empty result instead of null; it is filled only after the object is
            // confirmed as a horizontal alignment.
            ResultBuffer _AlignmentProperties = new ResultBuffer();
            // The four colour slots start at -1 but are always overwritten before the output is
            // built, so these defaults never reach the caller.
            short _CurveElementColor = -1;
            short _LineElementColor = -1;
            short _TangentExtensionColor = -1;
            short _ElementExtensionColor = -1;
            // Style stays -1 when the alignment's visual style matches none of the switch cases
            // below, and that -1 is then returned as is.
            int _Style = (-1);
            string _Layer = "";
            EntityColor _EC;
            // Parameter1= AlignmentHorizontal Handle as String

            if (resBuf == null) {
                // A call with no arguments at all arrives as a null buffer, so this branch is the
                // zero-argument case.
                ed.WriteMessage("\n; error: too few arguments ");
                return _AlignmentProperties;                                
            }

            //here we handle the argument we send back
            Array _Param = resBuf.AsArray();

            // Exactly one argument is accepted; a call such as (smGetAlignmentProperties "1A3" 5)
            // stops here with the too-many message.
            if (_Param.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ");
                return _AlignmentProperties;                                
            } else if (_Param.Length > 1) {
                ed.WriteMessage("\n; error: too many arguments ");
                return _AlignmentProperties;                                
            }            
            //we now dealing with the argument, Here we validate arg1 is a string
            TypedValue[] _args = resBuf.AsArray();
            // the argument Parameter1 is a string
            if (_args[0].TypeCode != (int)LispDataType.Text) {                
                // The rejected value is echoed in the message, so passing the integer 5 prints
                // "bad argument type: stringp 5".
                string invalidValue = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + invalidValue + " ");
                return _AlignmentProperties;                                
            } else {
                // here get you the drawing that is currently open
                Document doc = Application.DocumentManager.MdiActiveDocument;
                // here get you the document that is currently open
                Database acCurDb = doc.Database;
                // here you retrieve the arg1
                string _handle = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                // A handle string that is not hexadecimal, a handle with no object behind it, or a
                // failing property read all land in the catch below, which still returns the empty
                // buffer.
                try {
                    // here we start a trans.
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction()) {
                        // int64Value
                        var value = Convert.ToInt64(_handle, 16);
                        // get handle to an obj from its value
                        Handle handle = new Handle(value);
                        // get obj Id to an obj from its handle
                        ObjectId objId = acCurDb.GetObjectId(false, handle, 0);
                        // get the object
                        DBObject _AlignmentH = (DBObject)trans.GetObject(objId, OpenMode.ForRead);
                        // Only a plain horizontal alignment is accepted here; unlike the other
                        // functions in this class, an Alignment3d is not redirected to its base
                        // alignment and ends in the error branch.
                        if (_AlignmentH is AlignmentHorizontal) {
                            // The same id is opened again in the same transaction to get a typed
                            // reference to the object just tested.
                            AlignmentHorizontal _myAlign = (AlignmentHorizontal)(DBObject)trans.GetObject(objId, OpenMode.ForRead);
                            // get CurveElement Color
                            _EC = _myAlign.CurveElementColor;
                            // Each EntityColor is reduced to its ColorIndex as a short; the four
                            // reads below follow the same pattern, one for each coloured part of
                            // the alignment.
                            _CurveElementColor = _EC.ColorIndex;
                            // get LineElement Color
                            _EC = _myAlign.LineElementColor;
                            _LineElementColor = _EC.ColorIndex;
                            // get TangentExtension Color
                            _EC = _myAlign.TangentExtensionColor;
                            _TangentExtensionColor = _EC.ColorIndex;
                            // get ElementExtension Color
                            _EC = _myAlign.ElementExtensionColor;
                            _ElementExtensionColor = _EC.ColorIndex;
                            // get Style
                            HAVisualStyle _hav;
                            _hav = _myAlign.Style;
                            // Maps the visual style to 0–3 in the order of the cases;
                            // RuralAsphalt, for example, gives 2, which matches the sample output
                            // in the header comment.
                            switch (_hav) {
                                // Urban Road (Asphalt)
                                case HAVisualStyle.UrbanAsphalt:
                                    _Style = 0;
                                    break;
                                // suburban road
                                case HAVisualStyle.SuburbanAsphalt:
                                    _Style = 1;
                                    break;
                                // rural road
                                case HAVisualStyle.RuralAsphalt:
                                    _Style = 2;
                                    break;
                                // rustic dirt road
                                case HAVisualStyle.RusticDirt:
                                    _Style = 3;
                                    break;
                            }
                            // The layer is returned by name, e.g. "0" for an alignment on the
                            // default layer.
                            _Layer = _myAlign.Layer;
                            //
                            _AlignmentProperties.Add(new TypedValue((int)LispDataType.ListBegin));
                            //
                            _AlignmentProperties.Add(new TypedValue((int)LispDataType.Int16, _CurveElementColor));
                            // The order of these adds is the layout callers receive: curve, line,
                            // tangent-extension and element-extension colours, then style, then
                            // layer.
                            _AlignmentProperties.Add(new TypedValue((int)LispDataType.Int16, _LineElementColor));
                            _AlignmentProperties.Add(new TypedValue((int)LispDataType.Int16, _TangentExtensionColor));
                            _AlignmentProperties.Add(new TypedValue((int)LispDataType.Int16, _ElementExtensionColor));
                            // Style is held as an int but narrowed to short so that all five
                            // numbers share the Int16 type code; every value it can take, -1 to 3,
                            // fits without loss.
                            _AlignmentProperties.Add(new TypedValue((int)LispDataType.Int16, (short)_Style));
                            _AlignmentProperties.Add(new TypedValue((int)LispDataType.Text, _Layer));
                            //
                            _AlignmentProperties.Add(new TypedValue((int)LispDataType.ListEnd));

                        } else {
                            // The buffer is still empty at this point, so the caller gets an empty
                            // result along with this message.
                            ed.WriteMessage("\nError: Object is not a Horizontal Alignment. ");
                            // Returning inside the using block disposes the transaction without
                            // Commit; since the object was only read, nothing is lost.
                            return _AlignmentProperties;                            
                        }
                        // committing changes on the database
                        trans.Commit();
                        // Commit runs before the return; the transaction only read objects, so
                        // committing just ends it normally.
                        return _AlignmentProperties;                        
                    }

                } catch (System.Exception ex) {
                    // The text here is whatever the failing call reported, for example the format
                    // error from Convert.ToInt64 when the handle contains a non-hex character.
                    ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                    return _AlignmentProperties;                    
                }
            }
        }
        /// <summary>
        /// Returns the name of a horizontal alignment, or of the base horizontal alignment of an
        /// Alignment3d, as a bare Lisp string; every failure returns null.
        /// </summary>
        [LispFunction("smGetAlignmentName")]
        //this function takes the handle of an object, which must be an AlignmentHorizontal or an Alignment3d
        public ResultBuffer smGetAlignmentName(ResultBuffer resBuf) {
            // Same start as the other functions: the editor is needed for the argument error
            // messages below.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Parameter1= AlignmentHorizontal Handle as String

            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                // Unlike smGetAlignmentProperties, the error paths here return null rather than an
                // empty buffer.
                return null;
            }

            //here we handle the argument we send back
            Array _Param = resBuf.AsArray();

            // Exactly one argument, the handle string, is accepted.
            if (_Param.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            } else if (_Param.Length > 1) {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }
            //we now dealing with the argument, Here we validate arg1 is a string
            TypedValue[] _args = resBuf.AsArray();
            // the argument Parameter1 is a string
            if (_args[0].TypeCode != (int)LispDataType.Text) {                
                // The rejected value is echoed after "stringp" in the same form as Lisp's own
                // error text.
                string invalidValue = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + invalidValue + " ");
                return null;
            } else {
                // here get you the drawing that is currently open
                Document doc = Application.DocumentManager.MdiActiveDocument;
                // here get you the document that is currently open
                Database acCurDb = doc.Database;
                // here you retrieve the arg1
                string _handle = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                // Errors from parsing the handle or opening the object are caught below and turn
                // into a null result.
                try {
                    // here we start a trans.
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction()) {
                        // The name stays empty when the object is neither kind of alignment, and
                        // the check after commit then returns null.
                        string _name = "";
                        // int64Value
                        var value = Convert.ToInt64(_handle, 16);
                        // get handle to an obj from its value
                        Handle handle = new Handle(value);
                        // get obj Id to an obj from its handle
                        ObjectId objId = acCurDb.GetObjectId(false, handle, 0);
                        // get the object
                        DBObject _entity = (DBObject)trans.GetObject(objId, OpenMode.ForRead);
                        // A horizontal alignment is read directly.
                        if (_entity is AlignmentHorizontal) {
                            AlignmentHorizontal _alignH = (AlignmentHorizontal)(DBObject)trans.GetObject(objId, OpenMode.ForRead);
                            _name = _alignH.Name;
                        }
                        else if (_entity is Alignment3d) {
                            Alignment3d _myal3d = (Alignment3d)(DBObject)trans.GetObject(objId, OpenMode.ForRead);
                            // BaseHorizontalAlignment gives the ObjectId of the horizontal
                            // alignment the 3D alignment refers to, and that alignment's name is
                            // the one reported.
                            ObjectId _oid = _myal3d.BaseHorizontalAlignment;
                            AlignmentHorizontal _alignH = (AlignmentHorizontal)(DBObject)trans.GetObject(_oid, OpenMode.ForRead);
                            _name = _alignH.Name;
                        }
                        // committing changes on the database
                        trans.Commit();
                        // Empty and null names both give null, so an unnamed alignment looks the
                        // same to the caller as a wrong object type.
                        if (_name == "" || _name == null) { return null; }
                        // A single TypedValue without ListBegin/ListEnd, so Lisp receives a plain
                        // string, not a one-element list.
                        ResultBuffer _alignmentName = new ResultBuffer(new TypedValue((int)LispDataType.Text, _name));
                        return _alignmentName;
                    }

                } catch (System.Exception ex) {
                    // The exception text is printed and null is returned.
                    ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns a list of name, description, starting station and length for a horizontal
        /// alignment, or for the base horizontal alignment of an Alignment3d.
        /// </summary>
        [LispFunction("smGetAlignmentNameDescSta")]
        //this function takes the handle of an object, which must be an AlignmentHorizontal or an Alignment3d
        public ResultBuffer smGetAlignmentNameDescSta(ResultBuffer resBuf) {
            // The editor is fetched for the argument error messages.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Parameter1= AlignmentHorizontal Handle as String

            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                // Like the other readers that follow an Alignment3d, errors here return null.
                return null;
            }

            //here we handle the argument we send back
            Array _Param = resBuf.AsArray();

            // Exactly one argument, the handle string, is accepted.
            if (_Param.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            } else if (_Param.Length > 1) {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }
            //we now dealing with the argument, Here we validate arg1 is a string
            TypedValue[] _args = resBuf.AsArray();
            // the argument Parameter1 is a string
            if (_args[0].TypeCode != (int)LispDataType.Text) {                
                // The rejected value is echoed after "stringp".
                string invalidValue = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + invalidValue + " ");
                return null;
            } else {
                // here get you the drawing that is currently open
                Document doc = Application.DocumentManager.MdiActiveDocument;
                // here get you the document that is currently open
                Database acCurDb = doc.Database;
                // here you retrieve the arg1
                string _handle = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                // Handle parsing and object lookup failures land in the catch below and return
                // null.
                try {
                    // here we start a trans.
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction()) {
                        // These defaults cannot reach the output: if no alignment is found the
                        // name stays empty and the function returns null.
                        string _name = "";
                        string _desc = "";
                        double _sta = 0.0;
                        double _length = 0;
                        // Stays null for any object that is neither an AlignmentHorizontal nor an
                        // Alignment3d.
                        AlignmentHorizontal _alignH = null;
                        // int64Value
                        var value = Convert.ToInt64(_handle, 16);
                        // get handle to an obj from its value
                        Handle handle = new Handle(value);
                        // get obj Id to an obj from its handle
                        ObjectId objId = acCurDb.GetObjectId(false, handle, 0);
                        // get the object
                        DBObject _entity = (DBObject)trans.GetObject(objId, OpenMode.ForRead);
                        if (_entity is AlignmentHorizontal) {
                            // A horizontal alignment is used directly.
                            _alignH = (AlignmentHorizontal)(DBObject)trans.GetObject(objId, OpenMode.ForRead);
                        }
                        else if (_entity is Alignment3d) {
                            Alignment3d _myal3d = (Alignment3d)(DBObject)trans.GetObject(objId, OpenMode.ForRead);
                            // For a 3D alignment, the data comes from the horizontal alignment it
                            // is based on.
                            ObjectId _oid = _myal3d.BaseHorizontalAlignment;
                            // Opened read-only, since this function only reports values.
                            _alignH = (AlignmentHorizontal)(DBObject)trans.GetObject(_oid, OpenMode.ForRead);
                        }
                        if (_alignH != null) {
                            // The starting station is taken from the alignment's station equation
                            // collection, not from its geometry.
                            StationEquationCollection _seq = _alignH.StationEquations;
                            _name = _alignH.Name;
                            _desc = _alignH.Description;
                            _sta = _seq.StartingStation;
                            // The station goes through SMMath.Round with 8 as the second argument
                            // before output; the length below is returned without it.
                            _sta = SMMath.Round(_sta, 8);
                            _length = _alignH.Length;
                        }                       
                        // committing changes on the database
                        trans.Commit();
                        // Only the name is required; an empty description is still returned as "".
                        if (_name == "" || _name == null) { return null; }
                        // The list is built after Commit from values already copied into locals,
                        // so it no longer depends on the transaction.
                        ResultBuffer _properties = new ResultBuffer();
                        _properties.Add(new TypedValue((int)LispDataType.ListBegin));
                        // The layout is name, description, starting station, length, for example
                        // ("Main" "" 0.0 350.0).
                        _properties.Add(new TypedValue((int)LispDataType.Text, _name));
                        _properties.Add(new TypedValue((int)LispDataType.Text, _desc));
                        _properties.Add(new TypedValue((int)LispDataType.Double, _sta));
                        _properties.Add(new TypedValue((int)LispDataType.Double, _length));
                        _properties.Add(new TypedValue((int)LispDataType.ListEnd));
                        return _properties;
                    }

                } catch (System.Exception ex) {
                    ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                    return null;
                }
            }
        }
        /// <summary>
        /// Sets the name and description and, optionally, the starting station of a horizontal
        /// alignment, or of the base alignment of an Alignment3d; takes (handle name description
        /// [station]).
        /// </summary>
        [LispFunction("smSetAlignmentNameDescSta")]
        //this function takes the handle of an object, which must be an AlignmentHorizontal or an Alignment3d
        public ResultBuffer smSetAlignmentNameDescSta(ResultBuffer resBuf) {
            // The editor is fetched for the argument error messages.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Parameter1= AlignmentHorizontal Handle as String

            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            //here we handle the argument we send back
            Array _Param = resBuf.AsArray();

            // Three or four arguments are accepted; the fourth is the optional station value.
            if (_Param.Length < 3) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            } else if (_Param.Length > 4) {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }
            //we now dealing with the arguments, Here we validate their types
            TypedValue[] _args = resBuf.AsArray();
            // _size decides whether the fourth argument is type-checked and applied.
            int _size = _args.Length;
            // the arguments are strings.
            if (_args[0].TypeCode != (int)LispDataType.Text) {                
                // The checks run in argument order and only the first failing one is reported.
                string invalidValue = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + invalidValue + " ");
                return null;
            }
            else if (_args[1].TypeCode != (int)LispDataType.Text) {                
                string invalidValue = Convert.ToString(((TypedValue)_Param.GetValue(1)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + invalidValue + " ");
                return null;
            }
            else if (_args[2].TypeCode != (int)LispDataType.Text) {                 
                string invalidValue = Convert.ToString(((TypedValue)_Param.GetValue(2)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + invalidValue + " ");
                return null;
            }
            else if (_size == 4 && _args[3].TypeCode != (int)LispDataType.Double) {                
                // The fourth argument must have the Double type code, so a Lisp integer such as
                // 1000 is rejected here with the numberp message while 1000.0 passes.
                string invalidValue = Convert.ToString(((TypedValue)_Param.GetValue(3)).Value);
                ed.WriteMessage("\n; error: bad argument type: numberp " + invalidValue + " ");
                return null;
            } else {
                // here get you the drawing that is currently open
                Document doc = Application.DocumentManager.MdiActiveDocument;
                // here get you the document that is currently open
                Database acCurDb = doc.Database;
                // Stays null when the handle resolves to neither alignment type, and then nothing
                // is changed.
                AlignmentHorizontal _alignH = null;
                // here you retrieve the arg1
                string _handle = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                // here you retrieve the arg2
                string _name = Convert.ToString(((TypedValue)_Param.GetValue(1)).Value);
                // Any text, including "", is accepted as the description.
                string _desc = Convert.ToString(((TypedValue)_Param.GetValue(2)).Value);
                // -99999 marks the station as not given; a real fourth argument of exactly -99999
                // is treated as if it were absent.
                double _rsd = -99999;
                if (_size == 4) {
                    // Read only when four arguments were passed, after the type check above has
                    // confirmed a Double.
                    _rsd = Convert.ToDouble(((TypedValue)_Param.GetValue(3)).Value);
                }
                // Any exception, for example from a bad handle or a rejected property value, is
                // caught below; the transaction is then disposed without Commit, so none of the
                // changes are kept.
                try {
                    // here we start a trans.
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction()) {
                        // int64Value
                        var value = Convert.ToInt64(_handle, 16);
                        // get handle to an obj from its value
                        Handle handle = new Handle(value);
                        // get obj Id to an obj from its handle
                        ObjectId objId = acCurDb.GetObjectId(false, handle, 0);
                        // get the object
                        DBObject _entity = (DBObject)trans.GetObject(objId, OpenMode.ForRead);
                        if (_entity is AlignmentHorizontal) {
                            // Opened ForWrite directly, because its name, description and station
                            // equations are changed below.
                            _alignH = (AlignmentHorizontal)(DBObject)trans.GetObject(objId, OpenMode.ForWrite);
                        }
                        else if (_entity is Alignment3d) {
                            // The 3D alignment is only read to get its base id; the 3D alignment
                            // itself is not modified.
                            Alignment3d _myal3d = (Alignment3d)(DBObject)trans.GetObject(objId, OpenMode.ForRead);
                            ObjectId _oid = _myal3d.BaseHorizontalAlignment;
                            // The edits go to the base horizontal alignment, opened ForWrite.
                            _alignH = (AlignmentHorizontal)(DBObject)trans.GetObject(_oid, OpenMode.ForWrite);
                        }
                        // If no alignment was resolved, the commit below has nothing to save and
                        // the call returns null without a message.
                        if (_alignH != null) {
                            // The name and description are applied together in one transaction, so
                            // they are saved or dropped together.
                            _alignH.Name = _name;
                            _alignH.Description = _desc;
                            if (_size == 4 && _rsd != -99999) {
                                StationEquationCollection _seq = _alignH.StationEquations;
                                // The new raw starting station is RefStartingLength plus the given
                                // value; for example, a RefStartingLength of 0 and an argument of
                                // 1000.0 give 1000.
                                double _rsta = _seq.RefStartingLength + _rsd;
                                _seq.RefRawStartingStation = _rsta;
                                // The changed collection is assigned back through the
                                // StationEquations property so that the alignment holds the new
                                // raw starting station.
                                _alignH.StationEquations = _seq;
                            }
                        }
                        // committing changes on the database
                        trans.Commit();
                        // null is returned on success as on failure, so callers can tell the
                        // outcome only from the printed messages.
                        return null;
                    }

                } catch (System.Exception ex) {
                    ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                    return null;
                }
            }
        }
        /// <summary>
        /// Lists each line, curve and spiral of a horizontal alignment, or of the base alignment of
        /// an Alignment3d, as one sublist, in the order the elements are linked.
        /// </summary>
        [LispFunction("smGetAlignmentData")]
        //this function takes the handle of an AlignmentHorizontal or an Alignment3d
        public ResultBuffer smGetAlignmentData(ResultBuffer resBuf) {
            // The editor is fetched for the argument error messages.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Parameter1= AlignmentHorizontal Handle as String

            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            //here we handle the argument we send back
            Array _Param = resBuf.AsArray();

            // Exactly one argument, the handle string, is accepted.
            if (_Param.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            } else if (_Param.Length > 1) {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }
            //we now dealing with the argument, Here we validate arg1 is a string
            TypedValue[] _args = resBuf.AsArray();
            // the argument Parameter1 is a string
            if (_args[0].TypeCode != (int)LispDataType.Text) {                
                // The rejected value is echoed after "stringp".
                string invalidValue = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + invalidValue + " ");
                return null;
            } else {
                // here get you the drawing that is currently open
                Document doc = Application.DocumentManager.MdiActiveDocument;
                // here get you the document that is currently open
                Database acCurDb = doc.Database;
                // here you retrieve the arg1
                string _handle = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                // Handle and lookup failures are caught below and return null.
                try {
                    // here we start a trans.
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction()) {
                        // int64Value
                        var value = Convert.ToInt64(_handle, 16);
                        // get handle to an obj from its value
                        Handle handle = new Handle(value);
                        // _data collects the whole nested list, and _cnt counts the element
                        // sublists written so the empty case can be detected at the end.
                        ResultBuffer _data = new ResultBuffer();
                        int _cnt = 0;
                        // get obj Id to an obj from its handle
                        ObjectId objId = acCurDb.GetObjectId(false, handle, 0);
                        // get the object
                        DBObject _entity = (DBObject)trans.GetObject(objId, OpenMode.ForRead);
                        // Scratch values; _cs is reused for each curve's and spiral's start
                        // station.
                        double _x = 0;
                        double _y = 0;
                        double _cs = 0;
                        double _ce = 0;
                        double _cl = 0;
                        // Holds the element currently visited in the loop below.
                        AlignmentHorizontalElement _ehe = null;
                        // Stays null for other object types, which skips the loop and leads to a
                        // null result.
                        AlignmentHorizontal _AlignH = null;
                        if (_entity is AlignmentHorizontal) {
                            _AlignH = (AlignmentHorizontal)(DBObject)trans.GetObject(objId, OpenMode.ForRead);
                        }
                        else if (_entity is Alignment3d) {
                            Alignment3d _myal3d = (Alignment3d)(DBObject)trans.GetObject(objId, OpenMode.ForRead);
                            ObjectId _oid = _myal3d.BaseHorizontalAlignment;
                            _AlignH = (AlignmentHorizontal)(DBObject)trans.GetObject(_oid, OpenMode.ForRead);
                        }
                        if (_AlignH != null) {
                            // Element ids form a linked chain: the walk starts at FirstHAElementId
                            // and follows NextElementId until it returns 0.
                            ulong HAElementID = _AlignH.FirstHAElementId;
                            ulong HAElementID2 = _AlignH.LastHAElementId;
                            ulong _id = HAElementID;
                            Point3d _pstStart = _AlignH.StartPoint;
                            // The 3D start point is reduced to 2D because GetStationOffsetAtPoint
                            // takes a Point2d; it writes station and offset into _cs and _x by
                            // reference.
                            Point2d _pstart = new Point2d(_pstStart.X, _pstStart.Y);
                            _AlignH.GetStationOffsetAtPoint(_pstart, ref _cs, ref _x);
                            // The outer list is opened before the loop and closed after it; if no
                            // element matches, _cnt stays 0 and null is returned instead of an
                            // empty list.
                            _data.Add(new TypedValue((int)LispDataType.ListBegin));
                            while (_id != 0) {
                                // get_HAElement looks up the element stored under the current id.
                                _ehe = _AlignH.get_HAElement(_id);
                                HAElementType HAType = _ehe.ElementType;
                                // A line gives six items: start station, end station, length,
                                // start point, end point and the code 1, with no midpoint.
                                if (_ehe is AlignmentHorizontalLine) {
                                    AlignmentHorizontalLine _line = (AlignmentHorizontalLine)_ehe;
                                    _data.Add(new TypedValue((int)LispDataType.ListBegin));
                                    _data.Add(new TypedValue((int)LispDataType.Double, _line.StartStation));
                                    _data.Add(new TypedValue((int)LispDataType.Double, _line.EndStation));
                                    _data.Add(new TypedValue((int)LispDataType.Double, _line.Length));
                                    // Point2d values are sent with the Point2d type code and reach
                                    // Lisp as 2D points.
                                    _data.Add(new TypedValue((int)LispDataType.Point2d, _line.StartPoint));
                                    _data.Add(new TypedValue((int)LispDataType.Point2d, _line.EndPoint));
                                    _data.Add(new TypedValue((int)LispDataType.Int32, 1));
                                    _data.Add(new TypedValue((int)LispDataType.ListEnd));
                                    ++_cnt;
                                }
                                else if (_ehe is AlignmentHorizontalCurve) {
                                    AlignmentHorizontalCurve _curve = (AlignmentHorizontalCurve)_ehe;
                                    // The midpoint station is the start plus half the length; for
                                    // example, StartStation 100 and Length 50 give 125.
                                    _cl = _curve.Length;
                                    _cs = _curve.StartStation;
                                    _ce = _cs + (_cl / 2);
                                    // GetPointAtStation gives the point on the alignment at that
                                    // midpoint station.
                                    Point2d _pt = _AlignH.GetPointAtStation(_ce);
                                    Point2d _ps = _curve.StartPoint;
                                    Point2d _pe = _curve.EndPoint;
                                    // The 2D points are given z = 0 because smArc3cw takes
                                    // Point3d; they are passed in the order start, midpoint, end.
                                    Point3d _p1 = new Point3d(_ps.X, _ps.Y, 0);
                                    Point3d _p2 = new Point3d(_pe.X, _pe.Y, 0);
                                    Point3d _p3 = new Point3d(_pt.X, _pt.Y, 0);
                                    _data.Add(new TypedValue((int)LispDataType.ListBegin));
                                    _data.Add(new TypedValue((int)LispDataType.Double, _curve.StartStation));
                                    _data.Add(new TypedValue((int)LispDataType.Double, _curve.EndStation));
                                    _data.Add(new TypedValue((int)LispDataType.Double, _curve.Length));
                                    _data.Add(new TypedValue((int)LispDataType.Point2d, _curve.StartPoint));
                                    _data.Add(new TypedValue((int)LispDataType.Point2d, _curve.EndPoint));
                                    // 2 for a clockwise arc, -2 otherwise
                                    if (SMMath.smArc3cw(_p1, _p3, _p2)) { _data.Add(new TypedValue((int)LispDataType.Int32, 2)); } else { _data.Add(new TypedValue((int)LispDataType.Int32, -2)); }                                    
                                    // A curve sublist has a seventh item: the midpoint found
                                    // above.
                                    _data.Add(new TypedValue((int)LispDataType.Point2d, _pt));
                                    _data.Add(new TypedValue((int)LispDataType.ListEnd));
                                    ++_cnt;
                                }
                                else if (_ehe is AlignmentHorizontalSpiral) {
                                    // A spiral uses the same midpoint-by-half-length rule as a
                                    // curve but gets the fixed code 3, with no direction test.
                                    AlignmentHorizontalSpiral _spiral = (AlignmentHorizontalSpiral)_ehe;
                                    _cl = _spiral.Length;
                                    _cs = _spiral.StartStation;
                                    _ce = _cs + (_cl / 2);
                                    Point2d _pt = _AlignH.GetPointAtStation(_ce);
                                    _data.Add(new TypedValue((int)LispDataType.ListBegin));
                                    _data.Add(new TypedValue((int)LispDataType.Double, _spiral.StartStation));
                                    _data.Add(new TypedValue((int)LispDataType.Double, _spiral.EndStation));
                                    _data.Add(new TypedValue((int)LispDataType.Double, _spiral.Length));
                                    _data.Add(new TypedValue((int)LispDataType.Point2d, _spiral.StartPoint));
                                    _data.Add(new TypedValue((int)LispDataType.Point2d, _spiral.EndPoint));
                                    // 3 marks a spiral
                                    _data.Add(new TypedValue((int)LispDataType.Int32, 3));
                                    _data.Add(new TypedValue((int)LispDataType.Point2d, _pt));
                                    _data.Add(new TypedValue((int)LispDataType.ListEnd));
                                    ++_cnt;
                                }
                                // The walk advances after every element, including any that are
                                // not a line, curve or spiral; those add nothing to the output.
                                _id = _ehe.NextElementId;
                            }
                            _data.Add(new TypedValue((int)LispDataType.ListEnd));

                        }

                        // committing changes on the database
                        trans.Commit();
                        // null is returned both when no element matched and when the handle was
                        // not an alignment.
                        if (_cnt == 0) {
                            return null;
                        } else {
                            return _data;
                        }
                    }

                } catch (System.Exception ex) {
                    ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns the station equations of a horizontal alignment, or of the base alignment of an
        /// Alignment3d, as a list of (raw station, forward station, type code) sublists.
        /// </summary>
        [LispFunction("smGetAlignmentStaEqu")]
        //this function takes the handle of an AlignmentHorizontal or an Alignment3d
        public ResultBuffer smGetAlignmentStaEqu(ResultBuffer resBuf) {
            // The editor is fetched for the argument error messages.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Parameter1= AlignmentHorizontal Handle as String

            if (resBuf == null) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            }

            //here we handle the argument we send back
            Array _Param = resBuf.AsArray();

            // Exactly one argument, the handle string, is accepted.
            if (_Param.Length < 1) {
                ed.WriteMessage("\n; error: too few arguments ");
                return null;
            } else if (_Param.Length > 1) {
                ed.WriteMessage("\n; error: too many arguments ");
                return null;
            }
            //we now dealing with the argument, Here we validate arg1 is a string
            TypedValue[] _args = resBuf.AsArray();
            // the argument Parameter1 is a string
            if (_args[0].TypeCode != (int)LispDataType.Text) {                
                // The rejected value is echoed after "stringp".
                string invalidValue = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                ed.WriteMessage("\n; error: bad argument type: stringp " + invalidValue + " ");
                return null;
            } else {
                // here get you the drawing that is currently open
                Document doc = Application.DocumentManager.MdiActiveDocument;
                // here get you the document that is currently open
                Database acCurDb = doc.Database;
                // here you retrieve the arg1
                string _handle = Convert.ToString(((TypedValue)_Param.GetValue(0)).Value);
                // Handle and lookup failures are caught below and return null.
                try {
                    // here we start a trans.
                    using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction()) {
                        // int64Value
                        var value = Convert.ToInt64(_handle, 16);
                        // get handle to an obj from its value
                        Handle handle = new Handle(value);
                        ResultBuffer _data = new ResultBuffer();
                        // ulong matches the type of the collection's Count and of the index passed
                        // to get_Equation.
                        ulong _cnt = 0;
                        // get obj Id to an obj from its handle
                        ObjectId objId = acCurDb.GetObjectId(false, handle, 0);
                        // get the object
                        DBObject _entity = (DBObject)trans.GetObject(objId, OpenMode.ForRead);
                        AlignmentHorizontal _AlignH = null;
                        // Declared outside the branches so the loop after Commit can read the
                        // collection fetched here.
                        StationEquationCollection _seq = null;
                        if (_entity is AlignmentHorizontal) {
                            _AlignH = (AlignmentHorizontal)(DBObject)trans.GetObject(objId, OpenMode.ForRead);
                        }
                        else if (_entity is Alignment3d) {
                            Alignment3d _myal3d = (Alignment3d)(DBObject)trans.GetObject(objId, OpenMode.ForRead);
                            ObjectId _oid = _myal3d.BaseHorizontalAlignment;
                            _AlignH = (AlignmentHorizontal)(DBObject)trans.GetObject(_oid, OpenMode.ForRead);
                        }
                        if (_AlignH != null) {
                            _seq = _AlignH.StationEquations;
                            // Count stays 0 when no alignment was found, which gives the same null
                            // result as an alignment with no equations.
                            _cnt = _seq.Count;
                        }

                        // committing changes on the database
                        trans.Commit();
                        if (_cnt == 0) {
                            return null;
                        } else {
                            _data.Add(new TypedValue((int)LispDataType.ListBegin));
                            ulong _i = 0;
                            // Equations are listed from index 0 to Count − 1, in collection order.
                            while (_i < _cnt) {
                                StationEquation _eq = _seq.get_Equation(_i);
                                double _rsta = _eq.RawStation;
                                // Both stations go through SMMath.Round with 8 as the second
                                // argument before output.
                                _rsta = SMMath.Round(_rsta, 8);
                                double _fsta = _eq.StationForward;
                                _fsta = SMMath.Round(_fsta, 8);

                                // The type code is chosen from the enum's name: "Increasing" maps
                                // to 1, and any other name maps to 2.
                                string _type = _eq.EquationType.ToString();
                                int _itype = 1;
                                if (_type == "Increasing") _itype = 1; else _itype = 2;
                                _data.Add(new TypedValue((int)LispDataType.ListBegin));
                                // Each sublist is raw station, forward station, type code, for
                                // example (1000.0 1200.0 1).
                                _data.Add(new TypedValue((int)LispDataType.Double, _rsta));
                                _data.Add(new TypedValue((int)LispDataType.Double, _fsta));
                                _data.Add(new TypedValue((int)LispDataType.Int32, _itype));
                                _data.Add(new TypedValue((int)LispDataType.ListEnd));
                                ++_i;
                            }
                            // Closes the outer list that holds all equation sublists.
                            _data.Add(new TypedValue((int)LispDataType.ListEnd));
                            return _data;
                        }
                    }

                } catch (System.Exception ex) {
                    // The exception text is printed and null is returned.
                    ed.WriteMessage("\nException Message is  : " + ex.Message.ToString());
                    return null;
                }
            }
        }
    }
}
