/*
 * Exposes a Lisp function that checks its arguments in AutoLISP error style, opens the
 * construction note form modally and hands the edited tag and note back to Lisp. The argument
 * checks build a list of tags already in use. ShowNoteDialog copies header, tag, note and that
 * list into the form's public fields, then reads tag, note and canceled back after the form
 * closes. Every argument error and any exception from the dialog returns null.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;


namespace VellaVo.ACADTools
{
    public class ConstructionNotes
    {
        /// <summary>
        /// Construction Notes - Lisp interface for Construction Note Add Edit returnes tag and note.
        /// </summary>
        [LispFunction("ConstructionNotesAddEdd")]
        public static ResultBuffer ConstructionNotesAddEdit(ResultBuffer resBuf)
        {
            ResultBuffer returnNote = new ResultBuffer();
            // Stays empty when the fourth argument is nil. The form rejects any tag found in this
            // list.
            List<string> tag_lst = new List<string>();
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            Array resBufArray = resBuf.AsArray();
            int argLen = resBufArray.Length;
            // The expected call shape is header, tag, note, then either nil or a list of strings,
            // so fewer than four buffer items means an argument is missing.
            if (argLen < 4)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            TypedValue[] tvArray = resBuf.AsArray();
            // With exactly four items the fourth must be nil, because a real list adds ListBegin
            // and ListEnd items and raises the count.
            if (argLen == 4 && tvArray[3].TypeCode != (int)LispDataType.Nil)
            {
                var sValue = Convert.ToString(((TypedValue)resBufArray.GetValue(3)).Value);
                EditorUtils.Write("\n; error: bad argument type: listp " + sValue + " ");
                return null;
            }
            if (4 < argLen)
            {
                // A list fills the buffer from index 3 to the last item, so its strings sit at
                // indexes 4 through argLen - 2. For (ConstructionNotesAddEdd "Edit" "A1" "Pipe"
                // '("A2" "A3")), argLen is 7 and the loop reads indexes 4 and 5, giving tag_lst
                // A2, A3.
                if (tvArray[3].TypeCode == (int)LispDataType.ListBegin && tvArray[argLen - 1].TypeCode == (int)LispDataType.ListEnd)
                {
                    for (int i = 4; i < argLen-1; i++)
                    {
                        if (tvArray[i].TypeCode != (int)LispDataType.Text)
                        {
                            EditorUtils.Write("\n; error: bad argument type: no a list of strings ");
                            return null;
                        }
                        var str_arg = Convert.ToString(((TypedValue)resBufArray.GetValue(i)).Value);
                        tag_lst.Add(str_arg);
                    }
                }
                else
                {
                    // Reached when item 3 is not ListBegin or the last item is not ListEnd, for
                    // example when extra arguments follow the list.
                    var sValue = Convert.ToString(((TypedValue)resBufArray.GetValue(3)).Value);
                    EditorUtils.Write("\n; error: bad argument type: listp " + sValue + " ");
                    return null;
                }    
            }
            // The three leading strings are checked only after the list, so a bad list is reported
            // before a bad header, tag or note.
            if (tvArray[0].TypeCode != (int)LispDataType.Text)
            {
                var str_arg = Convert.ToString(((TypedValue)resBufArray.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str_arg + " ");
                return null;
            }
            if (tvArray[1].TypeCode != (int)LispDataType.Text)
            {
                var str_arg = Convert.ToString(((TypedValue)resBufArray.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str_arg + " ");
                return null;
            }
            if (tvArray[2].TypeCode != (int)LispDataType.Text)
            {
                var str_arg = Convert.ToString(((TypedValue)resBufArray.GetValue(2)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str_arg + " ");
                return null;
            }
            var header = Convert.ToString(((TypedValue)resBufArray.GetValue(0)).Value);
            var tag = Convert.ToString(((TypedValue)resBufArray.GetValue(1)).Value);
            var note = Convert.ToString(((TypedValue)resBufArray.GetValue(2)).Value);
            // Only the dialog is guarded. Its exceptions are written to the command line and the
            // function returns null.
            try
            {
                returnNote = ShowNoteDialog(header, tag, note, tag_lst);
            }
            catch (System.Exception ermsg)
            {
                returnNote = null;
                EditorUtils.Write("\nException Message is  : " + ermsg.Message.ToString());
            }
            return returnNote;
        }

        /// <summary>
        /// The dialog in a method of its own: the form holds WPF fields, so a runtime without WPF (Mono)
        /// fails here, inside the caller's try, and still runs the caller's argument checks.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static ResultBuffer ShowNoteDialog(string header, string tag, string note, List<string> tag_lst)
        {
            ResultBuffer returnNote = new ResultBuffer();
            // The public fields must be set before ShowModalDialog, because the form copies them
            // into its controls in its Load handler.
            FrmConstructionNoteAddEdit frm_construction_note_add = new FrmConstructionNoteAddEdit();
            frm_construction_note_add.header = header;
            frm_construction_note_add.tag = tag;
            frm_construction_note_add.note = note;
            frm_construction_note_add.tag_lst = tag_lst;
            Application.ShowModalDialog(frm_construction_note_add);
            // canceled starts true in the form and only a successful Save clears it, so closing
            // the window any other way counts as a cancel.
            if (!frm_construction_note_add.canceled)
            {
                tag = frm_construction_note_add.tag;
                note = frm_construction_note_add.note;
                // On success this returns a two-item Lisp list with the tag first and the note
                // second, such as ("A1" "PIPE NOTE").
                returnNote.Add(new TypedValue((int)LispDataType.ListBegin));
                returnNote.Add(new TypedValue((int)LispDataType.Text, tag));
                returnNote.Add(new TypedValue((int)LispDataType.Text, note));
                returnNote.Add(new TypedValue((int)LispDataType.ListEnd));
            }
            else
            { 
               returnNote = null;
            }
            frm_construction_note_add.Dispose();
            return returnNote;
        }
    }
}
