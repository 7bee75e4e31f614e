/*
 * Gives AutoLISP a set of file, folder, clipboard and message-box functions, each registered
 * through the LispFunction attribute and called with a ResultBuffer of Lisp arguments. Each entry
 * point first checks argument count and types, writes an AutoLISP-style "; error:" line through
 * EditorUtils.Write on bad input, and returns nil, false or -1. The listing, attribute, copy and
 * delete functions send a path argument through ParsePath, which splits it into a folder and a
 * wildcard pattern and stores both in two static fields that the caller must read straight away,
 * before any other ParsePath call overwrites them. Results go back to Lisp as ResultBuffers in
 * which ListBegin, ListEnd and DottedPair markers build lists of strings or ("name" . code) pairs.
 * File and folder attributes travel as a 0–15 code: 1 read-only, 2 hidden, 4 system, 8 archive,
 * summed.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using System.Windows.Forms;

namespace VellaVo.ACADTools
{
    /// <summary>
    /// Holds only static members; the two static fields below carry ParsePath results from one
    /// statement to the next inside a single call, so each caller reads them right after calling
    /// ParsePath.
    /// </summary>
    class SMDosLib
    {
        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_GETDIR
        ////////////////////////////////////////////////////////////////////////////////////////////
        [LispFunction("SMDOS_GETDIR")]
        public static string SMDOS_GETDIR(ResultBuffer resBuf)
        {
            // Stays empty when no arguments are passed, so the dialog opens with an empty
            // SelectedPath and picks its own starting folder.
            string resDir = "";
            // A new dialog is built on every call; its Description is the fallback prompt and is
            // replaced only when a third argument is given.
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Select a folder";
            DialogResult result;

            // AutoCAD passes a null ResultBuffer when the Lisp call has no arguments at all, so
            // this branch is the zero-argument case.
            if (resBuf == null)
            {
                fbd.SelectedPath = resDir;
            }
            else
            {
                // The buffer is turned into an array twice: argsx as a plain Array, read through
                // GetValue to fetch values, and args as TypedValue[], read for TypeCode checks;
                // both hold the same items in the same order.
                Array argsx = resBuf.AsArray();
                int argNum = argsx.Length;
                // Accepts one to four arguments; position one must be text, position two sets the
                // start folder, position three the description, and a fourth of any type turns on
                // the New Folder button.
                if (argNum > 4)
                {
                    EditorUtils.Write("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] args = resBuf.AsArray();
                // The first argument has to be a string; otherwise its value is echoed in a
                // stringp error and the call returns nil before any dialog appears.
                if (argNum == 1 || argNum == 2 || argNum == 3 || argNum == 4)
                {
                    if (args[0].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(0)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }
                }
                // Only calls with two or more arguments get here, so the second position is
                // present before it is indexed.
                if (argNum == 2 || argNum == 3 || argNum == 4)
                {
                    if (args[1].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(1)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    // The second argument becomes the folder that is highlighted when the dialog
                    // opens, e.g. "C:\Projects".
                    fbd.SelectedPath = Convert.ToString(((TypedValue)argsx.GetValue(1)).Value);
                }
                // With three or four arguments the third one must also be text and replaces the
                // default "Select a folder" description.
                if (argNum == 3 || argNum == 4)
                {
                    if (args[2].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(2)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    fbd.Description = Convert.ToString(((TypedValue)argsx.GetValue(2)).Value);
                }
                // Only the count is checked here; the fourth argument's type and value are never
                // read, so (SMDOS_GETDIR "x" "C:\\" "Pick" nil) also enables the button.
                if (argNum == 4)
                {
                    fbd.ShowNewFolderButton = true;
                }
            }

            // Show the FolderBrowserDialog.
            fbd.RootFolder = Environment.SpecialFolder.MyComputer;
            // ShowDialog blocks until the user closes the dialog; RootFolder is set to My Computer
            // just before, so the whole machine can be browsed.
            result = fbd.ShowDialog();
            // OK returns the chosen folder path as a Lisp string; Cancel or closing the window
            // goes to the else branch.
            if (result == DialogResult.OK)
            {
                resDir = fbd.SelectedPath;
                return resDir;
            }
            else
            {
                // A null string reaches Lisp as nil, which callers can test to detect a cancelled
                // dialog.
                return null;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_DIR
        ////////////////////////////////////////////////////////////////////////////////////////////
        [LispFunction("SMDOS_DIR")]
        public static ResultBuffer SMDOS_DIR(ResultBuffer resBuf)
        {
            // Stays empty unless at least one file matches, because a result with no matches is
            // returned as nil and not as an empty list.
            ResultBuffer resBufNames = new ResultBuffer();
            string path;
            string filespec;

            // Exactly one argument is required: a path that may end in a wildcard pattern.
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            Array args = resBuf.AsArray();
            int ArgNum = args.Length;
            // Both the too-few and too-many cases return nil after printing the matching error
            // text.
            if (ArgNum < 1)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            else if (ArgNum > 1)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            // TypedValue[] copy used only for the TypeCode check; the value itself is read through
            // the plain array.
            TypedValue[] argsx = resBuf.AsArray();
            if (argsx[0].TypeCode != (int)LispDataType.Text)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                return null;
            }
            // The raw argument, e.g. "C:\Data\*.dwg", is read as text and then split by ParsePath.
            path = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            // ParsePath("C:\Data\*.dwg") leaves txtPath "C:\Data" and txtFileSpec "*.dwg"; a bare
            // "*.dwg" has no folder part, so txtPath becomes the STARTINFOLDER value.
            ParsePath(path);

            // Both shared fields are copied into locals at once, before any other ParsePath call
            // can replace them.
            path = txtPath;
            filespec = txtFileSpec;

            try
            {
                // Lists only the top folder with the pattern; a missing folder, a bad pattern or a
                // null txtPath throws, and the catch below turns that into nil.
                string[] fileEntries = Directory.GetFiles(path, filespec);
                if (fileEntries.Length > 0)
                {
                    // The full paths are sorted with the default string comparer; since all share
                    // one folder, this orders them by file name.
                    Array.Sort(fileEntries);
                    int cntFileEntries = fileEntries.Length;
                    // ListBegin and ListEnd bracket the text items, so Lisp receives one list such
                    // as ("a.dwg" "b.dwg").
                    resBufNames.Add(new TypedValue((int)LispDataType.ListBegin));
                    for (int i = 0; i < cntFileEntries; i++)
                    {
                        string fname = fileEntries[i];
                        // Path.GetFileName drops the folder, so only bare names with their
                        // extensions are returned.
                        fname = Path.GetFileName(fname);
                        resBufNames.Add(new TypedValue((int)LispDataType.Text, fname));
                    }

                    resBufNames.Add(new TypedValue((int)LispDataType.ListEnd));

                    return resBufNames;
                }
                else
                {
                    // No matching files gives nil, the same value a failing call gives, so callers
                    // cannot tell the two apart from the result alone.
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_DIRTREE
        ////////////////////////////////////////////////////////////////////////////////////////////
        [LispFunction("SMDOS_DIRTREE")]
        public static ResultBuffer SMDOS_DIRTREE(ResultBuffer resBuf)
        {
            // Filled only when the folder has at least one subfolder.
            ResultBuffer resBufNames = new ResultBuffer();
            string path;

            // One argument is required: the root folder whose whole subtree is listed.
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            Array args = resBuf.AsArray();
            int ArgNum = args.Length;
            if (ArgNum < 1)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return null;
            }
            else if (ArgNum > 1)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return null;
            }
            TypedValue[] argsx = resBuf.AsArray();
            if (argsx[0].TypeCode != (int)LispDataType.Text)
            {
                string str = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str + " ");
                return null;
            }
            // Unlike SMDOS_DIR, the path is used as given and is not passed through ParsePath, so
            // no wildcard is split off.
            path = Convert.ToString(((TypedValue)args.GetValue(0)).Value);

            try
            {
                // AllDirectories walks every level below the root with the "*" pattern; if any
                // folder in the walk throws, for instance on access denied, the whole call ends in
                // the catch and returns nil.
                string[] directoryEntries = Directory.GetDirectories(path, "*", System.IO.SearchOption.AllDirectories);              
                // A root with no subfolders returns nil; the root itself is listed only when at
                // least one subfolder exists.
                if (directoryEntries.Length > 0)
                {
                    resBufNames.Add(new TypedValue((int)LispDataType.ListBegin));
                    // The root is given a trailing backslash and added before sorting, so it
                    // always comes first: "C:\Proj" gives ("C:\Proj\" "C:\Proj\A\" "C:\Proj\A\B\"
                    // …).
                    if (!path.EndsWith("\\"))
                    {
                        path = path + "\\";
                    }
                    resBufNames.Add(new TypedValue((int)LispDataType.Text, path));

                    // Sorting full paths puts each folder straight before its own subfolders,
                    // because a parent path is a prefix of its children.
                    Array.Sort(directoryEntries);
                    int cntDirEntries = directoryEntries.Length;
                    for (int i = 0; i < cntDirEntries; i++)
                    {
                        // Each subfolder also gets a trailing backslash, so every entry in the
                        // list ends the same way as the root.
                        string dname = directoryEntries[i] + "\\";
                        resBufNames.Add(new TypedValue((int)LispDataType.Text, dname));
                    }

                    resBufNames.Add(new TypedValue((int)LispDataType.ListEnd));

                    return resBufNames;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_ATTRIB
        ////////////////////////////////////////////////////////////////////////////////////////////

        [LispFunction("SMDOS_ATTRIB")]
        public static ResultBuffer SMDOS_ATTRIB(ResultBuffer resBuf)
        {
            // Collects one ("name" . code) pair per matching file.
            ResultBuffer resBufAttribs = new ResultBuffer();

            // Defaults to every file; replaced by ParsePath output whenever a path is given or no
            // arguments are passed.
            string filespec = "*.*";
            string entry = "";
            Array args;
            TypedValue[] argsx;
            // newBitMode starts at -1 and is the value reported per file; isSetBit picks between
            // reading codes and writing the given code to every match.
            int newBitMode = -1;
            bool isSetBit = false;

            // With no arguments ParsePath("") sets txtPath to the start folder and txtFileSpec to
            // "*.*", so every file in that folder is reported.
            if (resBuf == null)                         // file name is missing
            {
                ParsePath("");
                entry = txtPath;
                filespec = txtFileSpec;
            }
            else
            {
                // Both arrays are built from the same buffer; argsx is read for TypeCode checks
                // and args through GetValue.
                args = resBuf.AsArray();
                argsx = resBuf.AsArray();
                int ArgNum = args.Length;
                // At most two arguments: a path or pattern, and an optional code to set.
                if (ArgNum > 2)
                {
                    EditorUtils.Write("\n; error: too many arguments ");
                    return null;
                }
                // The first argument, when present, is a path and pattern such as "C:\Data\*.dwg"
                // and is split by ParsePath into entry and filespec.
                if (ArgNum == 1 || ArgNum == 2)                 // we have a filename
                {
                    if (argsx[0].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }
                    filespec = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                    ParsePath(filespec);
                    entry = txtPath;
                    filespec = txtFileSpec;
                }

                // A second argument switches the call from reading attributes to setting them on
                // every matching file.
                if (ArgNum == 2)                        // bit mode
                {
                    // The code must be a Lisp integer (Int16); a real or a string is rejected with
                    // a fixnump error.
                    if (argsx[1].TypeCode != (int)LispDataType.Int16)
                    {
                        string str1 = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                        EditorUtils.Write("\n; error: bad argument type: fixnump: \"" + str1 + "\" ");
                        return null;
                    }

                    // The value goes through text and back: 9 becomes "9", and Convert.ToInt16
                    // with base 10 turns it into 9.
                    string strModeBit = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                    newBitMode = Convert.ToInt16(strModeBit, 10);
                    isSetBit = true;

                    // Accepts -1 to 15; -1 passes this check and sets isSetBit, but no set branch
                    // below matches it, so no file is changed and each file is reported with -1.
                    if (newBitMode < -1 || newBitMode > 15)
                    {
                        string str1 = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                        EditorUtils.Write("\n; error: bad argument value: bit mode: \"" + str1 + "\" ");
                        return null;
                    }
                }
            }

            try
            {
                // TopDirectoryOnly keeps the match to the named folder; subfolders are not
                // searched.
                string[] fileEntries = Directory.GetFiles(entry, filespec, SearchOption.TopDirectoryOnly);
                if (fileEntries.Length > 0)
                {
                    // Sorting the full paths gives a name-ordered result, as all matches share one
                    // folder.
                    Array.Sort(fileEntries);
                    int cntFileEntries = fileEntries.Length;
                    // Outer list that holds all the pairs; it is closed by the ListEnd after the
                    // loop.
                    resBufAttribs.Add(new TypedValue((int)LispDataType.ListBegin));
                    for (int i = 0; i < cntFileEntries; i++)
                    {
                        string fname = fileEntries[i];
                        fname = Path.GetFileName(fname);
                        // The full path is rebuilt from the folder and the bare name, e.g.
                        // "C:\Data" + '\' + "a.dwg".
                        string file = entry + '\\' + fname;
                        FileAttributes fa = File.GetAttributes(file);

                        // NotContentIndexed is cleared only from the local copy fa, not from the
                        // file, so that flag alone does not stop a file from matching one of the
                        // combinations below.
                        if ((fa & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                        {
                            fa = RemoveAttribute(fa, FileAttributes.NotContentIndexed);
                        }

                        // Read mode maps the exact flag set to a code where read-only is 1, hidden
                        // 2, system 4 and archive 8; read-only plus archive gives 1 + 8 = 9.
                        if (isSetBit == false)      // get attrib
                        {
                            // Each test is an exact equality, so any extra flag (compressed,
                            // encrypted and the like) misses every branch and ends as -1.
                            if (FileAttributes.Normal == fa)
                            {
                                newBitMode = 0;
                            }
                            else if (FileAttributes.ReadOnly == fa)
                            {
                                newBitMode = 1;
                            }
                            else if (FileAttributes.Hidden == fa)
                            {
                                newBitMode = 2;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.Hidden) == fa)
                            {
                                newBitMode = 3;
                            }
                            else if (FileAttributes.System == fa)
                            {
                                newBitMode = 4;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.System) == fa)
                            {
                                newBitMode = 5;
                            }
                            else if ((FileAttributes.Hidden | FileAttributes.System) == fa)
                            {
                                newBitMode = 6;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System) == fa)
                            {
                                newBitMode = 7;
                            }
                            else if (FileAttributes.Archive == fa)
                            {
                                newBitMode = 8;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.Archive) == fa)
                            {
                                newBitMode = 9;
                            }
                            else if ((FileAttributes.Hidden | FileAttributes.Archive) == fa)
                            {
                                newBitMode = 10;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive) == fa)
                            {
                                newBitMode = 11;
                            }
                            else if ((FileAttributes.System | FileAttributes.Archive) == fa)
                            {
                                newBitMode = 12;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Archive) == fa)
                            {
                                newBitMode = 13;
                            }
                            else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive) == fa)
                            {
                                newBitMode = 14;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive) == fa)
                            {
                                newBitMode = 15;
                            }
                            else
                            {
                                // -1 marks a flag set that has no code in this table.
                                newBitMode = -1;
                            }
                        }
                        else                            // set attrib
                        {
                            // Set mode first resets the file to Normal, which clears every other
                            // flag, then writes the wanted combination; mode 6 therefore leaves
                            // the file hidden and system only.
                            if (newBitMode == 0)
                            {
                                // Mode 0 ends with Normal alone, so no second SetAttributes call
                                // is needed.
                                File.SetAttributes(file, FileAttributes.Normal);
                                fa = FileAttributes.Normal;
                            }
                            else if (1 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                // Read-only is applied after the Normal reset; writing it first
                                // would be cleared by the reset.
                                File.SetAttributes(file, FileAttributes.ReadOnly);
                            }
                            else if (2 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.SetAttributes(file, FileAttributes.Hidden);
                            }
                            else if (3 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                // Mode 3 = 1 + 2, read-only and hidden.
                                File.SetAttributes(file, FileAttributes.ReadOnly | FileAttributes.Hidden);
                            }
                            else if (4 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                // Mode 4 is system alone.
                                File.SetAttributes(file, FileAttributes.System);
                            }
                            else if (5 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.SetAttributes(file, FileAttributes.ReadOnly | FileAttributes.System);
                            }
                            else if (6 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.SetAttributes(file, FileAttributes.Hidden | FileAttributes.System);
                            }
                            else if (7 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                // Mode 7 = 1 + 2 + 4, the three flags without archive.
                                File.SetAttributes(file, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
                            }
                            else if (8 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                // Mode 8 is archive alone; every code from 8 upward includes
                                // archive.
                                File.SetAttributes(file, FileAttributes.Archive);
                            }
                            else if (9 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.SetAttributes(file, FileAttributes.ReadOnly | FileAttributes.Archive);
                            }
                            else if (10 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.SetAttributes(file, FileAttributes.Hidden | FileAttributes.Archive);
                            }
                            else if (11 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.SetAttributes(file, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
                            }
                            else if (12 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.SetAttributes(file, FileAttributes.System | FileAttributes.Archive);
                            }
                            else if (13 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.SetAttributes(file, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Archive);
                            }
                            else if (14 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.SetAttributes(file, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
                            }
                            else if (15 == newBitMode)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                // Mode 15 = 1 + 2 + 4 + 8, all four flags.
                                File.SetAttributes(file, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
                            }
                        }

                        // ListBegin, the name, the code and the DottedPair marker form one pair;
                        // the result looks like (("a.dwg" . 1) ("b.dwg" . 8)).
                        resBufAttribs.Add(new TypedValue((int)LispDataType.ListBegin));
                        resBufAttribs.Add(new TypedValue((int)LispDataType.Text, fname));
                        // In set mode the code reported is the one that was requested, not one
                        // read back from the file after the change.
                        resBufAttribs.Add(new TypedValue((int)LispDataType.Int16, newBitMode));
                        resBufAttribs.Add(new TypedValue((int)LispDataType.DottedPair));
                    }

                    // Closes the outer list opened before the loop.
                    resBufAttribs.Add(new TypedValue((int)LispDataType.ListEnd));

                    return resBufAttribs;
                }
                else
                {
                    // No file matched the pattern, so nil is returned and no attribute is touched.
                    return null;
                }
            }
            catch
            {
                // Any exception, such as a SetAttributes failure on a later file, drops the whole
                // list and returns nil; changes already made to earlier files stay in place.
                return null;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // RemoveAttribute               
        ////////////////////////////////////////////////////////////////////////////////////////////

        static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            // Clears the given bits with AND NOT: Archive|NotContentIndexed with NotContentIndexed
            // removed leaves Archive.
            return attributes & ~attributesToRemove;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // ParsePath               
        ////////////////////////////////////////////////////////////////////////////////////////////
        static string txtPath = "";
        /// <summary>
        /// txtPath and txtFileSpec carry ParsePath's output back to the caller; they are static, so
        /// every call replaces what the previous one left.
        /// </summary>
        static string txtFileSpec = "";
        /// <summary>
        /// Splits a path into a folder and a file pattern; it returns nothing and writes both
        /// results into the two static fields above.
        /// </summary>
        static void ParsePath(string path)
        {
            // Reset at the start of every call; txtPath stays null if the split below throws, and
            // the Directory calls that callers make with it then throw into their own catch
            // blocks.
            txtPath = null;
            txtFileSpec = "";

            string startInDir;

            try
            {
                // STARTINFOLDER is read as a string; if reading or casting fails, the user's
                // Documents folder is the fallback.
                startInDir = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("STARTINFOLDER");
            }
            catch
            {
                startInDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }

            // Declared outside the try so the catch block can still see how far the split got.
            string justName = "";
            try
            {
                // An empty path means the start folder and all files: txtPath gets the start
                // folder, txtFileSpec gets "*.*".
                if (path == "")                         // nothing is passed, so, return the default in dir
                {
                    txtPath = startInDir;
                    txtFileSpec = "*.*";
                }
                else
                {
                    string root1 = Path.GetPathRoot(path);
                    // "C:\A\b.dwg" gives "C:\A"; a bare "b.dwg" gives "", which is replaced by the
                    // start folder.
                    string dirPath = Path.GetDirectoryName(path);
                    txtPath = dirPath == "" ? startInDir : dirPath;
                    // "C:\A\" has an empty file-name part, so the pattern falls back to "*.*" and
                    // every file in C:\A matches.
                    justName = Path.GetFileName(path);
                    if (justName == "")
                        txtFileSpec = "*.*";
                    else
                        txtFileSpec = justName;
                }
            }
            catch
            {
                // If the split throws, txtPath is left null while txtFileSpec still gets the name
                // read so far, or "*.*" if none was read.
                if (justName == "")
                    txtFileSpec = "*.*";
                else
                    txtFileSpec = justName;
            }
        }
        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_DIRATTRIB
        ////////////////////////////////////////////////////////////////////////////////////////////

        [LispFunction("SMDOS_DIRATTRIB")]
        public static ResultBuffer SMDOS_DIRATTRIB(ResultBuffer resBuf)
        {
            // Gets either one pair per matching subfolder or a single pair for the given path.
            ResultBuffer resBufAttribs = new ResultBuffer();

            // An empty filespec means report the path itself; any other value is a pattern for
            // subfolders of entry.
            string entry = "";
            // Stays empty unless the first argument is present and has no trailing backslash.
            string filespec = "";
            Array args;
            TypedValue[] argsx;
            int newBitMode = -1;
            bool isSetBit = false;

            // With no arguments entry becomes the start folder and filespec stays empty, so that
            // folder itself is reported.
            if (resBuf == null)                         // folder name is missing
            {
                ParsePath("");
                entry = txtPath;
            }
            else
            {
                args = resBuf.AsArray();
                argsx = resBuf.AsArray();
                int ArgNum = args.Length;
                if (ArgNum > 2)
                {
                    EditorUtils.Write("\n; error: too many arguments ");
                    return null;
                }
                if (ArgNum == 1 || ArgNum == 2)                 // we have a folder name
                {
                    if (argsx[0].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    // The raw argument is kept in entry first, because the trailing-backslash test
                    // below needs the text as typed.
                    entry = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                    // ParsePath runs in both cases, but its results are used only when the
                    // argument has no trailing backslash.
                    ParsePath(entry);

                    // Math.Max keeps Substring in range for an empty string, which gives "".
                    // "C:\Proj\" reports C:\Proj itself; "C:\Proj\*" lists its subfolders;
                    // "C:\Proj" becomes folder "C:\" with pattern "Proj", so it reaches the same
                    // folder through the subfolder branch.
                    string lastChar = entry.Substring(Math.Max(entry.Length - 1, 0));
                    if (lastChar == @"\")
                    {
                        filespec = "";
                    }
                    else
                    {
                        entry = txtPath;
                        filespec = txtFileSpec;
                    }
                }

                // A second argument sets the code on each matching folder, or on the single path,
                // instead of reading it.
                if (ArgNum == 2)                        // bit mode
                {
                    if (argsx[1].TypeCode != (int)LispDataType.Int16)
                    {
                        string str1 = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                        EditorUtils.Write("\n; error: bad argument type: fixnump: \"" + str1 + "\" ");
                        return null;
                    }

                    string strModeBit = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                    // Same text round trip as in SMDOS_ATTRIB: the integer is printed, then parsed
                    // back in base 10.
                    newBitMode = Convert.ToInt16(strModeBit, 10);
                    isSetBit = true;

                    // -1 to 15 pass; -1 turns on set mode but matches no set branch, so nothing
                    // changes and -1 is reported.
                    if (newBitMode < -1 || newBitMode > 15)
                    {
                        string str1 = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                        EditorUtils.Write("\n; error: bad argument value: bit mode: \"" + str1 + "\" ");
                        return null;
                    }
                }
            }

            try
            {
                // Non-empty filespec: list subfolders of entry that match the pattern, one level
                // deep.
                if ("" != filespec)                 // returning attribs of specific subdirectories
                {
                    // Only direct subfolders are matched; no recursion happens here.
                    string[] dirEntries = Directory.GetDirectories(entry, filespec);
                    if (dirEntries.Length > 0)
                    {
                        // Sorting full paths under one parent orders the result by folder name.
                        Array.Sort(dirEntries);
                        int cntFileEntries = dirEntries.Length;
                        resBufAttribs.Add(new TypedValue((int)LispDataType.ListBegin));
                        for (int i = 0; i < cntFileEntries; i++)
                        {
                            // A trailing backslash is appended so the name step below can strip it
                            // with GetDirectoryName.
                            string folder = dirEntries[i] + "\\";
                            FileAttributes fa = File.GetAttributes(folder);

                            // As for files, NotContentIndexed is cleared only in the local value
                            // so it does not stop a folder from matching a code.
                            if ((fa & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                            {
                                fa = RemoveAttribute(fa, FileAttributes.NotContentIndexed);
                            }

                            // Uses the same 1/2/4/8 codes as for files, but every comparison
                            // includes the Directory flag, since folders always report it.
                            if (isSetBit == false)      // get attrib
                            {
                                if (FileAttributes.Directory == fa)      // 0
                                {
                                    newBitMode = 0;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Directory) == fa)        // 1
                                {
                                    newBitMode = 1;
                                }
                                else if ((FileAttributes.Hidden | FileAttributes.Directory) == fa)        // 2
                                {
                                    newBitMode = 2;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory) == fa)       // 3
                                {
                                    newBitMode = 3;
                                }
                                else if ((FileAttributes.System | FileAttributes.Directory) == fa)       // 4
                                {
                                    newBitMode = 4;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory) == fa)       // 5
                                {
                                    newBitMode = 5;
                                }
                                else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == fa)       // 6
                                {
                                    newBitMode = 6;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == fa)      // 7
                                {
                                    newBitMode = 7;
                                }
                                else if ((FileAttributes.Directory | FileAttributes.Archive) == fa)      // 8
                                {
                                    newBitMode = 8;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Directory | FileAttributes.Archive) == fa)      // 9
                                {
                                    newBitMode = 9;
                                }
                                else if ((FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == fa)     // 10
                                {
                                    newBitMode = 10;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == fa)        // 11
                                {
                                    newBitMode = 11;
                                }
                                else if ((FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fa)       // 12
                                {
                                    newBitMode = 12;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fa)        // 13
                                {
                                    newBitMode = 13;
                                }
                                else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fa)       // 14
                                {
                                    newBitMode = 14;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fa)      // 15
                                {
                                    newBitMode = 15;
                                }
                                else
                                {
                                    // Any flag set outside the table, such as a compressed or
                                    // reparse-point folder, reports -1.
                                    newBitMode = -1;
                                }
                            }
                            else                        // set attrib
                            {
                                // Set mode first writes Directory|Normal to clear the other flags,
                                // then writes the combination for the code.
                                if (newBitMode == 0)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    fa = FileAttributes.Normal;
                                }
                                else if (1 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.ReadOnly | FileAttributes.Directory);
                                }
                                else if (2 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.Hidden | FileAttributes.Directory);
                                }
                                else if (3 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory);
                                }
                                else if (4 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.System | FileAttributes.Directory);
                                }
                                else if (5 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory);
                                }
                                else if (6 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                                }
                                else if (7 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                                }
                                else if (8 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (9 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.ReadOnly | FileAttributes.Archive);
                                }
                                else if (10 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (11 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (12 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (13 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (14 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (15 == newBitMode)
                                {
                                    File.SetAttributes(folder, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(folder, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                }
                            }


                            // "C:\Proj\A\" loses only its trailing separator in GetDirectoryName,
                            // giving "C:\Proj\A", and GetFileName then returns "A".
                            string nameOnly = Path.GetFileName(Path.GetDirectoryName(folder));

                            // One ("name" . code) pair per folder, built the same way as in
                            // SMDOS_ATTRIB.
                            resBufAttribs.Add(new TypedValue((int)LispDataType.ListBegin));
                            resBufAttribs.Add(new TypedValue((int)LispDataType.Text, nameOnly));
                            resBufAttribs.Add(new TypedValue((int)LispDataType.Int16, newBitMode));
                            resBufAttribs.Add(new TypedValue((int)LispDataType.DottedPair));
                        }

                        resBufAttribs.Add(new TypedValue((int)LispDataType.ListEnd));

                        // Result shape: (("A" . 0) ("B" . 2)), one pair per matching subfolder.
                        return resBufAttribs;
                    }
                    else
                    {
                        // No matching subfolder gives nil.
                        return null;
                    }

                }
                else                            // returning attribs of the given path 
                {
                    // Single-path branch: the attributes of entry itself. If entry names a file,
                    // the Directory flag is missing, so read mode matches no branch and reports
                    // -1.
                    FileAttributes fa = File.GetAttributes(entry);

                    if ((fa & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                    {
                        fa = RemoveAttribute(fa, FileAttributes.NotContentIndexed);
                    }

                    // Same exact-match table as the subfolder branch.
                    if (isSetBit == false)      // get attrib
                    {
                        if (FileAttributes.Directory == fa)      // 0
                        {
                            newBitMode = 0;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Directory) == fa)        // 1
                        {
                            newBitMode = 1;
                        }
                        else if ((FileAttributes.Hidden | FileAttributes.Directory) == fa)        // 2
                        {
                            newBitMode = 2;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory) == fa)       // 3
                        {
                            newBitMode = 3;
                        }
                        else if ((FileAttributes.System | FileAttributes.Directory) == fa)       // 4
                        {
                            newBitMode = 4;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory) == fa)       // 5
                        {
                            newBitMode = 5;
                        }
                        else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == fa)       // 6
                        {
                            newBitMode = 6;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == fa)      // 7
                        {
                            newBitMode = 7;
                        }
                        else if ((FileAttributes.Directory | FileAttributes.Archive) == fa)      // 8
                        {
                            newBitMode = 8;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Directory | FileAttributes.Archive) == fa)      // 9
                        {
                            newBitMode = 9;
                        }
                        else if ((FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == fa)     // 10
                        {
                            newBitMode = 10;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == fa)        // 11
                        {
                            newBitMode = 11;
                        }
                        else if ((FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fa)       // 12
                        {
                            newBitMode = 12;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fa)        // 13
                        {
                            newBitMode = 13;
                        }
                        else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fa)       // 14
                        {
                            newBitMode = 14;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == fa)      // 15
                        {
                            newBitMode = 15;
                        }
                        else
                        {
                            newBitMode = -1;
                        }
                    }
                    else                        // set attrib
                    {
                        // Same reset-then-write order as above, applied to entry.
                        if (newBitMode == 0)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            fa = FileAttributes.Normal;
                        }
                        else if (1 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.ReadOnly | FileAttributes.Directory);
                        }
                        else if (2 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.Hidden | FileAttributes.Directory);
                        }
                        else if (3 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory);
                        }
                        else if (4 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.System | FileAttributes.Directory);
                        }
                        else if (5 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory);
                        }
                        else if (6 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                        }
                        else if (7 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                        }
                        else if (8 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (9 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.ReadOnly | FileAttributes.Archive);
                        }
                        else if (10 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (11 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (12 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (13 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (14 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (15 == newBitMode)
                        {
                            File.SetAttributes(entry, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(entry, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                        }
                    }


                    // Trailing slashes are trimmed first so GetFileName has a last part to return:
                    // "C:\Proj\" becomes "C:\Proj", then "Proj".
                    string nameOnly = Path.GetFileName(entry.TrimEnd('\\', '/'));

                    // Two ListBegin markers open the outer list and the pair; DottedPair closes
                    // the pair and ListEnd the outer list, giving (("Proj" . 0)), the same shape
                    // the subfolder branch returns.
                    resBufAttribs.Add(new TypedValue((int)LispDataType.ListBegin));
                    resBufAttribs.Add(new TypedValue((int)LispDataType.ListBegin));
                    resBufAttribs.Add(new TypedValue((int)LispDataType.Text, nameOnly));
                    resBufAttribs.Add(new TypedValue((int)LispDataType.Int16, newBitMode));
                    resBufAttribs.Add(new TypedValue((int)LispDataType.DottedPair));
                    resBufAttribs.Add(new TypedValue((int)LispDataType.ListEnd));

                    return resBufAttribs;
                }
            }
            catch
            {
                // Any exception in either branch, including a missing path, returns nil.
                return null;
            }
        }
        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_OPENP               
        ////////////////////////////////////////////////////////////////////////////////////////////
        [LispFunction("SMDOS_OPENP")]
        public static bool SMDOS_OPENP(ResultBuffer resBuf)
        {
            // Returns T in Lisp when the file exists but cannot be opened exclusively, and nil
            // otherwise, including when arguments are wrong.
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return false;
            }

            Array args = resBuf.AsArray();
            int argNum = args.Length;
            // Up to two arguments pass this check; only the first is read below.
            if (argNum > 2)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return false;
            }

            // Declared outside the try so the finally block can close it.
            FileStream stream = null;
            try
            {
                // No type check is made; the value is converted to text whatever its Lisp type,
                // and the "" + prefix turns a null conversion into "".
                String filePath = "" + Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                FileInfo file = new FileInfo(filePath);
                // A missing file is reported as not open (false), not as an error.
                if (!file.Exists) return false;
                // FileShare.None asks for exclusive access; if another process holds the file
                // open, the open throws IOException and the file counts as locked.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                // Only IOException maps to true; other exception types are not handled in this
                // method.
                return true;
            }
            finally
            {
                // The finally block closes the stream when the open succeeded, so the test itself
                // does not leave the file locked; it also runs on the return inside the catch.
                if (stream != null)
                    stream.Close();
            }
            //file is not locked
            return false;
        }
        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_GETFILED
        ////////////////////////////////////////////////////////////////////////////////////////////
        [LispFunction("SMDOS_GETFILED")]
        public static string SMDOS_GETFILED(ResultBuffer resBuf)
        {
            // Built with a default title; the three optional arguments replace the title, start
            // folder and filter in that order.
            OpenFileDialog ofd = new OpenFileDialog
            {
                Title = "Select a file",
                AddExtension = true,
                CheckPathExists = true
            };
            string resFileName;
            DialogResult result;

            // With no arguments the start folder is left empty, so the dialog picks its own.
            if (resBuf == null)
            {
                ofd.InitialDirectory = "";
            }
            else
            {
                Array argsx = resBuf.AsArray();
                int argNum = argsx.Length;
                // At most three arguments: title, start folder and filter.
                if (argNum > 3)
                {
                    EditorUtils.Write("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] args = resBuf.AsArray();
                if (argNum == 1 || argNum == 2 || argNum == 3)
                {
                    if (args[0].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(0)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    // The first argument replaces the default "Select a file" title.
                    ofd.Title = Convert.ToString(((TypedValue)argsx.GetValue(0)).Value);
                }
                if (argNum == 2 || argNum == 3)
                {
                    if (args[1].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(1)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    // The second argument is the folder the dialog opens in.
                    ofd.InitialDirectory = Convert.ToString(((TypedValue)argsx.GetValue(1)).Value);
                }
                if (argNum == 3)
                {
                    if (args[2].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(2)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    // The filter uses the WinForms "Label|pattern" form, e.g.
                    // "Drawings|*.dwg|All|*.*"; text without the pipe pairs makes the setter throw
                    // an ArgumentException, which is not caught in this method.
                    ofd.Filter = Convert.ToString(((TypedValue)argsx.GetValue(2)).Value);
                }
            }

            // Blocks until the user closes the dialog; only OK returns a path.
            result = ofd.ShowDialog();
            if (result == DialogResult.OK)
            {
                // FileName is the full path of the chosen file.
                resFileName = ofd.FileName;
                return resFileName;
            }
            else
            {
                return null;
            }
        }
        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_GETFILEM
        ////////////////////////////////////////////////////////////////////////////////////////////
        [LispFunction("SMDOS_GETFILEM")]
        public static ResultBuffer SMDOS_GETFILEM(ResultBuffer resBuf)
        {
            // The result list's head is the folder, followed by the bare file names.
            ResultBuffer resBufNames = new ResultBuffer();

            // Same options as SMDOS_GETFILED, plus Multiselect so several files can be picked at
            // once.
            OpenFileDialog ofd = new OpenFileDialog
            {
                Title = "Select files",
                AddExtension = true,
                CheckPathExists = true,
                Multiselect = true
            };
            string[] resFileName;
            DialogResult result;

            if (resBuf == null)
            {
                ofd.InitialDirectory = "";
            }
            else
            {
                Array argsx = resBuf.AsArray();
                int argNum = argsx.Length;
                // Same three optional arguments as SMDOS_GETFILED: title, start folder and filter.
                if (argNum > 3)
                {
                    EditorUtils.Write("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] args = resBuf.AsArray();
                if (argNum == 1 || argNum == 2 || argNum == 3)
                {
                    if (args[0].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(0)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    ofd.Title = Convert.ToString(((TypedValue)argsx.GetValue(0)).Value);
                }
                if (argNum == 2 || argNum == 3)
                {
                    if (args[1].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(1)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    ofd.InitialDirectory = Convert.ToString(((TypedValue)argsx.GetValue(1)).Value);
                }
                if (argNum == 3)
                {
                    if (args[2].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(2)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    ofd.Filter = Convert.ToString(((TypedValue)argsx.GetValue(2)).Value);
                }
            }

            result = ofd.ShowDialog();
            if (result == DialogResult.OK)
            {
                // FileNames holds full paths of all selected files; sorting them orders the names
                // alphabetically.
                resFileName = ofd.FileNames;
                Array.Sort(resFileName);
                int cntFileEntries = resFileName.Length;
                // With no names the list markers are skipped and an empty buffer is returned.
                if (cntFileEntries > 0)
                {
                    int i;

                    resBufNames.Add(new TypedValue((int)LispDataType.ListBegin));
                    // The folder comes from the first sorted path and gets a trailing backslash;
                    // picking a.dwg and b.dwg in C:\Data gives ("C:\Data\" "a.dwg" "b.dwg").
                    string fileFull = resFileName[0];
                    string folder = Path.GetDirectoryName(fileFull) + '\\';
                    resBufNames.Add(new TypedValue((int)LispDataType.Text, folder));
                    for (i = 0; i < cntFileEntries; i++)
                    {
                        string fname = resFileName[i];
                        // Each selected file is added as a bare name, to be joined with the folder
                        // at the head of the list.
                        fname = Path.GetFileName(fname);
                        resBufNames.Add(new TypedValue((int)LispDataType.Text, fname));
                    }
                    resBufNames.Add(new TypedValue((int)LispDataType.ListEnd));
                }
                // Cancel returns nil through the else branch; OK always returns this buffer.
                return resBufNames;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Same three optional arguments as SMDOS_GETFILED, but the file is picked through the
        /// AutoCAD Editor's open-file prompt instead of a WinForms dialog.
        /// </summary>
        [LispFunction("SMDOS_GETFILEDE")]
        public static string SMDOS_GETFILEDE(ResultBuffer resBuf)
        {
            // Reads the active drawing's Editor, so a document has to be open when Lisp calls
            // this.
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            string resFileName_AsAutoCADStyle;

            // Defaults for prompt, start folder, filter and caption; the filter and caption are
            // applied only when arguments are given.
            string ToPrompt = "Select a file";
            string InDir = null;
            string Filter = "";
            string dialogCaption = "Browse to file";

            PromptOpenFileOptions pfo;

            // With no arguments the options carry only the default prompt; filter, start folder
            // and caption keep the Editor's own values.
            if (resBuf == null)
            {
                pfo = new PromptOpenFileOptions(ToPrompt);
            }
            else
            {
                Array argsx = resBuf.AsArray();
                int argNum = argsx.Length;
                // At most three arguments: prompt, start folder and filter.
                if (argNum > 3)
                {
                    EditorUtils.Write("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] args = resBuf.AsArray();
                if (argNum == 1 || argNum == 2 || argNum == 3)
                {
                    if (args[0].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(0)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    // The first argument replaces the prompt text given to PromptOpenFileOptions.
                    ToPrompt = Convert.ToString(((TypedValue)argsx.GetValue(0)).Value);
                }
                if (argNum == 2 || argNum == 3)
                {
                    if (args[1].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(1)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }
                    // The second argument sets the start folder; without it InDir stays null.
                    InDir = Convert.ToString(((TypedValue)argsx.GetValue(1)).Value);
                }
                if (argNum == 3)
                {
                    if (args[2].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(2)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    Filter = Convert.ToString(((TypedValue)argsx.GetValue(2)).Value);
                }

                // Options are built only after every argument is checked, so a type error returns
                // nil before anything is shown.
                PromptOpenFileOptions pfox = new PromptOpenFileOptions(ToPrompt);
                pfox.Filter = Filter;
                pfox.InitialDirectory = InDir;
                // The dialog caption is fixed; no argument changes it.
                pfox.DialogCaption = dialogCaption;
                pfo = pfox;
            }

            // Only PromptStatus.OK returns a name; cancel and any other status return nil.
            PromptFileNameResult pfr = ed.GetFileNameForOpen(pfo);
            if (pfr.Status == PromptStatus.OK)
            {
                resFileName_AsAutoCADStyle = pfr.StringResult;
                return resFileName_AsAutoCADStyle;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Save-side twin of SMDOS_GETFILEDE with the same argument layout; it uses
        /// PromptSaveFileOptions and GetFileNameForSave.
        /// </summary>
        [LispFunction("SMDOS_GETFILEDN")]
        public static string SMDOS_GETFILEDN(ResultBuffer resBuf)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            string resFileName_AsAutoCADStyle;

            string ToPrompt = "Select a file";
            string InDir = null;
            string Filter = "";
            string dialogCaption = "Browse to file";

            PromptSaveFileOptions pfo;

            if (resBuf == null)
            {
                // No arguments: only the default prompt is set on the save options.
                pfo = new PromptSaveFileOptions(ToPrompt);
            }
            else
            {
                Array argsx = resBuf.AsArray();
                int argNum = argsx.Length;
                if (argNum > 3)
                {
                    EditorUtils.Write("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] args = resBuf.AsArray();
                if (argNum == 1 || argNum == 2 || argNum == 3)
                {
                    if (args[0].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(0)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    ToPrompt = Convert.ToString(((TypedValue)argsx.GetValue(0)).Value);
                }
                if (argNum == 2 || argNum == 3)
                {
                    if (args[1].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(1)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }
                    InDir = Convert.ToString(((TypedValue)argsx.GetValue(1)).Value);
                }
                if (argNum == 3)
                {
                    if (args[2].TypeCode != (int)LispDataType.Text)
                    {
                        string str1 = Convert.ToString(((TypedValue)argsx.GetValue(2)).Value);
                        EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                        return null;
                    }

                    Filter = Convert.ToString(((TypedValue)argsx.GetValue(2)).Value);
                }

                // Options are assembled after all checks, as in the open variant.
                PromptSaveFileOptions pfox = new PromptSaveFileOptions(ToPrompt);
                pfox.Filter = Filter;
                pfox.InitialDirectory = InDir;
                pfox.DialogCaption = dialogCaption;
                pfo = pfox;
            }

            // Asks for a file name to save; only OK returns StringResult.
            PromptFileNameResult pfr = ed.GetFileNameForSave(pfo);
            if (pfr.Status == PromptStatus.OK)
            {
                resFileName_AsAutoCADStyle = pfr.StringResult;
                return resFileName_AsAutoCADStyle;
            }
            else
            {
                return null;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_MSGBOX
        ////////////////////////////////////////////////////////////////////////////////////////////
        [LispFunction("SMDOS_MSGBOX")]
        public static int SMDOS_MSGBOX(ResultBuffer resBuf)
        {
            // The message text shown in the box.
            string msgStr;       // message
            string capStr;       // caption
            // Starts as None so a call that reaches no Show call maps to -1 at the end.
            DialogResult result = DialogResult.None;
            int btnModeInt;      // buton mode - MessabeBoxButtons 0 - 5
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            int iconInt;         // icon mode - Symbol := Information | Question | Warning | Error | Stop | Hand
            MessageBoxIcon iconMode = MessageBoxIcon.None;
            int defBtnModeInt;   // default button mode
            MessageBoxDefaultButton defButton = MessageBoxDefaultButton.Button1;

            // Needs at least four arguments: message, caption, button mode and icon mode; a fifth,
            // the default button, is optional.
            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return -1;
            }
            Array args = resBuf.AsArray();
            int ArgNum = args.Length;
            // Fewer than four or more than five arguments print an error and return -1.
            if (ArgNum < 4)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return -1;
            }
            else if (ArgNum > 5)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return -1;
            }
            TypedValue[] argsx = resBuf.AsArray();
            if (argsx[0].TypeCode != (int)LispDataType.Text)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                return -1;
            }
            msgStr = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            // The caption is the second argument and must also be text.
            if (argsx[1].TypeCode != (int)LispDataType.Text)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                return -1;
            }
            capStr = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
            // Button and icon modes must be Lisp integers; reals are rejected with a fixnump
            // error.
            if (argsx[2].TypeCode != (int)LispDataType.Int16)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                EditorUtils.Write("\n; error: bad argument type: fixnump " + str1 + " ");
                return -1;
            }
            string strModeBtn = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
            // The integer is printed and parsed back in base 10, giving the same number.
            btnModeInt = Convert.ToInt16(strModeBtn, 10);
            // Button modes run 0 to 5; anything else prints an error and returns -1.
            if (btnModeInt < 0 || btnModeInt > 5)
            {
                EditorUtils.Write("\n; error: bad argument value: button mode: \"" + strModeBtn + "\" ");
                return -1;
            }

            // 0 AbortRetryIgnore, 1 OK, 2 OKCancel, 3 RetryCancel, 4 YesNo, 5 YesNoCancel.
            if (btnModeInt == 0)        // MessageBoxButtons.AbortRetryIgnore;
            {
                buttons = MessageBoxButtons.AbortRetryIgnore;
            }
            else if (1 == btnModeInt)   // MessageBoxButtons.OK
            {
                buttons = MessageBoxButtons.OK;
            }
            else if (2 == btnModeInt)   // MessageBoxButtons.OKCancel
            {
                buttons = MessageBoxButtons.OKCancel;
            }
            else if (3 == btnModeInt)   // MessageBoxButtons.RetryCancel;
            {
                buttons = MessageBoxButtons.RetryCancel;
            }
            else if (4 == btnModeInt)   // MessageBoxButtons.YesNo;
            {
                buttons = MessageBoxButtons.YesNo;
            }
            else if (5 == btnModeInt)   // MessageBoxButtons.YesNoCancel;
            {
                buttons = MessageBoxButtons.YesNoCancel;
            }

            if (argsx[3].TypeCode != (int)LispDataType.Int16)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(3)).Value);
                EditorUtils.Write("\n; error: bad argument type: fixnump " + str1 + " ");
                return -1;
            }
            string strModeIcon = Convert.ToString(((TypedValue)args.GetValue(3)).Value);
            // Icon codes run 0 to 5 and are checked the same way as button codes.
            iconInt = Convert.ToInt16(strModeIcon, 10);
            if (iconInt < 0 || iconInt > 5)
            {
                EditorUtils.Write("\n; error: bad argument value: icon mode: \"" + strModeIcon + "\" ");
                return -1;
            }

            // 0 Information, 1 Exclamation, 2 Error, 3 Asterisk, 4 Question, 5 Stop; in WinForms
            // Information and Asterisk share one value, as do Error and Stop, so codes 0 and 3
            // show the same icon, and so do 2 and 5.
            if (iconInt == 0)
            {
                iconMode = MessageBoxIcon.Information;
            }
            else if (1 == iconInt)
            {
                iconMode = MessageBoxIcon.Exclamation;
            }
            else if (2 == iconInt)
            {
                iconMode = MessageBoxIcon.Error;
            }
            else if (3 == iconInt)
            {
                iconMode = MessageBoxIcon.Asterisk;
            }
            else if (4 == iconInt)
            {
                iconMode = MessageBoxIcon.Question;
            }
            else if (5 == iconInt)
            {
                iconMode = MessageBoxIcon.Stop;
            }

            // After the count check above, only a five-argument call enters this block.
            if (5 == ArgNum || 6 == ArgNum || 7 == ArgNum)
            {
                if (argsx[4].TypeCode != (int)LispDataType.Int16)
                {
                    string str1 = Convert.ToString(((TypedValue)args.GetValue(4)).Value);
                    EditorUtils.Write("\n; error: bad argument type: fixnump " + str1 + " ");
                    return -1;
                }
                string strModeDefBtn = Convert.ToString(((TypedValue)args.GetValue(4)).Value);
                defBtnModeInt = Convert.ToInt16(strModeDefBtn, 10);
                // Default button 1 to 3 names the first, second or third button; other values
                // print an error and return -1.
                if (defBtnModeInt < 1 || defBtnModeInt > 3)
                {
                    EditorUtils.Write("\n; error: bad argument value: default button mode: \"" + strModeDefBtn + "\" ");
                    return -1;
                }

                if (1 == defBtnModeInt)             // default button 1
                    defButton = MessageBoxDefaultButton.Button1;
                else if (2 == defBtnModeInt)        // default button 2
                    defButton = MessageBoxDefaultButton.Button2;
                else if (3 == defBtnModeInt)        // default button 3
                    defButton = MessageBoxDefaultButton.Button3;
            }

            // Four arguments use the overload without a default button; five pass the chosen one.
            if (ArgNum == 4)
            {
                result = MessageBox.Show(msgStr, capStr, buttons, iconMode);
            }
            else if (ArgNum == 5)
            {
                result = MessageBox.Show(msgStr, capStr, buttons, iconMode, defButton);
            }

            // Result codes: Abort 0, Cancel 1, Ignore 2, No 3, OK 4, Retry 5, Yes 6, anything else
            // -1. With YesNoCancel, pressing No returns 3.
            if (result == DialogResult.Abort)
            {
                return 0;
            }
            else if (result == DialogResult.Cancel)
            {
                return 1;
            }
            else if (result == DialogResult.Ignore)
            {
                return 2;
            }
            else if (result == DialogResult.No)
            {
                return 3;
            }
            else if (result == DialogResult.OK)
            {
                return 4;
            }
            else if (result == DialogResult.Retry)
            {
                return 5;
            }
            else if (result == DialogResult.Yes)
            {
                return 6;
            }
            else
            {
                return -1;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_COPY
        ////////////////////////////////////////////////////////////////////////////////////////////
        [LispFunction("SMDOS_COPY")]
        public static bool SMDOS_COPY(ResultBuffer resBuf)
        {
            // Returned as false on every failure path; set to true only after every copied file is
            // checked.
            bool res = false;
            string filespec;
            string pathToCopy;
            string filenameNew;
            string pathNew;

            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return res;
            }
            Array args = resBuf.AsArray();
            int ArgNum = args.Length;
            // Exactly two arguments: source path or pattern, and destination folder or file.
            if (ArgNum < 2)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return res;
            }
            else if (ArgNum > 2)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return res;
            }
            TypedValue[] argsx = resBuf.AsArray();
            if (argsx[0].TypeCode != (int)LispDataType.Text)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                return res;
            }
            // The source may hold a wildcard; ParsePath splits "C:\Src\*.dwg" into folder "C:\Src"
            // and pattern "*.dwg".
            filespec = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            ParsePath(filespec);
            // Source results are copied out before the second ParsePath call replaces the shared
            // fields.
            pathToCopy = txtPath;
            filespec = txtFileSpec;
            if (argsx[1].TypeCode != (int)LispDataType.Text)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                return res;
            }
            filenameNew = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
            // The destination is parsed as well; its results are read only when it has no trailing
            // backslash.
            ParsePath(filenameNew);
            // "D:\Out\" (trailing backslash) is a target folder that keeps each source name;
            // "D:\Out\new.dwg" gives folder "D:\Out" and new name "new.dwg".
            string lastChar = filenameNew.Substring(Math.Max(filenameNew.Length - 1, 0));
            if (lastChar == @"\")
            {
                pathNew = filenameNew;
                filenameNew = "";
            }
            else
            {
                pathNew = txtPath;
                filenameNew = txtFileSpec;
            }

            try
            {
                // Source matches in the top folder only.
                string[] fileEntries = Directory.GetFiles(pathToCopy, filespec);
                // && binds tighter than ||: copy when there is exactly one match, or several
                // matches going to a folder. Several matches with a single target name, or no
                // match, return false without copying.
                if (fileEntries.Length == 1 || fileEntries.Length > 1 && filenameNew == "")
                {
                    Array.Sort(fileEntries);
                    int cntFileEntries = fileEntries.Length;
                    for (int j = 0; j < cntFileEntries; j++)
                    {
                        string file1 = fileEntries[j];
                        string fnameOnly = Path.GetFileName(file1);
                        string file,fname;
                        // An empty target name keeps the source name; otherwise the single match
                        // is copied under the new name.
                        if ("" == filenameNew)
                        {
                            fname = fnameOnly;
                            file = pathNew + '\\' + fname;
                        }
                        else
                        {
                            fname = filenameNew;
                            file = pathNew + '\\' + fname;
                        }
                        // Creates the target folder and any missing parents; it does nothing if
                        // the folder already exists.
                        Directory.CreateDirectory(pathNew);

                        // Both timestamps are read before the copy so they can be written back
                        // onto the new file.
                        DateTime createTime = File.GetCreationTime(file1);
                        DateTime writeTime = File.GetLastWriteTime(file1);

                        // The last argument true lets File.Copy overwrite an existing target.
                        File.Copy(file1, file, true);

                        // The copy is given the source's creation and last-write times, so the
                        // check below compares like with like.
                        File.SetCreationTime(file, createTime);
                        File.SetLastWriteTime(file, writeTime);

                        // The target folder is listed again by name; anything other than exactly
                        // one hit stops with false.
                        string[] fileEntriesCheck = Directory.GetFiles(pathNew, fname);
                        if (!(fileEntriesCheck.Length == 1))
                        {
                            return false;
                        }

                        // Source and copy are looked up by name and compared by length and
                        // last-write time; a mismatch returns false, and files copied earlier in
                        // the loop stay in place.
                        var dirTest = new DirectoryInfo(pathToCopy + "\\");
                        FileInfo[] fsTest = dirTest.GetFiles(fnameOnly);
                        FileInfo fTest = fsTest[0];

                        var dir = new DirectoryInfo(pathNew + "\\");
                        FileInfo[] fs = dir.GetFiles(fname);
                        FileInfo f = fs[0];
                        if (f.Exists && fTest.Length == f.Length && fTest.LastWriteTime == f.LastWriteTime)
                        {
                        }
                        else
                        {
                            return false;
                        }
                    }
                    // Reached only when every file passed both checks.
                    res = true;
                    return res;
                }
                else
                {
                    return res;
                }
            }
            catch
            {
                // Any exception, such as a missing source folder or an access error, returns
                // false; earlier copies are not undone.
                return res;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_DELETE 
        ////////////////////////////////////////////////////////////////////////////////////////////

        [LispFunction("SMDOS_DELETE")]
        public static bool SMDOS_DELETE(ResultBuffer resBuf)
        {
            // false for bad arguments, no matches, or any file that could not be deleted.
            bool res = false;
            string path;
            string[] fileEntries; 

            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return res;
            }
            Array args = resBuf.AsArray();
            int ArgNum = args.Length;
            if (ArgNum < 1)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return res;
            }
            else if (ArgNum > 1)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return res;
            }
            TypedValue[] argsx = resBuf.AsArray();
            if (argsx[0].TypeCode != (int)LispDataType.Text)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                return res;
            }
            // The path may include a wildcard; ParsePath splits it into folder and pattern.
            path = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            
            ParsePath(path);
            // Shared fields are read right after ParsePath, before anything else can change them.
            path = txtPath;
            string filespec = txtFileSpec;

            try
            {
                 // Only the top folder is matched; subfolders are neither searched nor removed.
                 fileEntries = Directory.GetFiles(path, filespec);
                 // Deletion runs when at least one file matches.
                 if (fileEntries.Length == 1 || fileEntries.Length > 1)
                 {
                     Array.Sort(fileEntries);
                     int cntFileEntries = fileEntries.Length;
                     // res starts true and drops to false on the first failed delete, but the loop
                     // carries on with the remaining files. With three matches where the second is
                     // read-only, the first and third are deleted and the call returns false.
                     res = true;
                     for (int i = 0; i < cntFileEntries; i++)
                     {
                         string fname = fileEntries[i];

                         try
                         {
                             File.Delete(fname);
                         }
                         catch
                         {
                             res = false;
                         }
                     }
                     return res;
                 }
                 else
                 {
                     // No match returns false without touching anything.
                     return res;
                 }
             }
            catch
            {
                // Errors from listing, such as a missing folder or a null txtPath, return false.
                return res;
                
             }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_CLIPBOARD
        ////////////////////////////////////////////////////////////////////////////////////////////
        [LispFunction("SMDOS_CLIPBOARD")]
        public static string SMDOS_CLIPBOARD(ResultBuffer resBuf)
        {
            // Holds text read from the clipboard when no argument is given.
            string clpStr;

            // No argument means read: Clipboard.GetText returns an empty string when the clipboard
            // holds no text.
            if (resBuf == null)
            {
                clpStr = Clipboard.GetText();
                // Clipboard text equal to this exact literal is reported as an empty string
                // instead of itself.
                if (clpStr == "DOS_CLIPBOARD")
                {
                    return "";
                }
                else
                {
                    return clpStr;
                }
            }
            else
            {
                Array args = resBuf.AsArray();

                int ArgNum = args.Length;
                // One argument means write; more than one prints an error and returns nil.
                if (ArgNum > 1)
                {
                    EditorUtils.Write("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] argsx = resBuf.AsArray();
                if (argsx[0].TypeCode != (int)LispDataType.Text)
                {
                    string str1 = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                    EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                    return null;
                }
            
                try
                {
                    // The clipboard is cleared first, then filled with the new text; if SetText
                    // throws, for example on an empty string, the catch returns nil with the
                    // clipboard already cleared.
                    Clipboard.Clear();
                    string clipText = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                    Clipboard.SetText(clipText);

                    // Returns the text that was written, so Lisp can use the call's value
                    // directly.
                    return clipText;
                }
                catch
                {
                    return null;
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // SMDOS_MSGBOXEX
        ////////////////////////////////////////////////////////////////////////////////////////////
        [LispFunction("SMDOS_MSGBOXEX")]
        public static int SMDOS_MSGBOXEX(ResultBuffer resBuf)
        {
            // Message text shown in the box.
            string msgStr;       // message
            string capStr;       // caption
            DialogResult result;
            int btnModeInt;      // buton mode - MessabeBoxButtons 0 - 5
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            int iconInt;         // icon mode - Symbol := Information | Question | Warning | Error | Stop | Hand
            MessageBoxIcon iconMode = MessageBoxIcon.None;
            MessageBoxDefaultButton defButton = MessageBoxDefaultButton.Button1;

            if (resBuf == null)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return -1;
            }
            Array args = resBuf.AsArray();
            int ArgNum = args.Length;
            // Exactly five arguments are required, with the same first four positions as
            // SMDOS_MSGBOX.
            if (ArgNum < 5)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return -1;
            }
            else if (ArgNum > 5)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return -1;
            }
            TypedValue[] argsx = resBuf.AsArray();
            if (argsx[0].TypeCode != (int)LispDataType.Text)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                return -1;
            }
            msgStr = Convert.ToString(((TypedValue)args.GetValue(0)).Value);
            if (argsx[1].TypeCode != (int)LispDataType.Text)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
                EditorUtils.Write("\n; error: bad argument type: stringp " + str1 + " ");
                return -1;
            }
            capStr = Convert.ToString(((TypedValue)args.GetValue(1)).Value);
            // The third argument here is a button count, not the 0–5 button mode of SMDOS_MSGBOX.
            if (argsx[2].TypeCode != (int)LispDataType.Int16)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
                EditorUtils.Write("\n; error: bad argument type: fixnump " + str1 + " ");
                return -1;
            }
            string strModeBtn = Convert.ToString(((TypedValue)args.GetValue(2)).Value);
            btnModeInt = Convert.ToInt16(strModeBtn, 10);
            // 1, 2 or 3 buttons map to OK, YesNo and YesNoCancel; other values print an error and
            // return -1.
            if (btnModeInt < 1 || btnModeInt > 3)
            {
                EditorUtils.Write("\n; error: bad argument value: button count: \"" + strModeBtn + "\" ");
                return -1;
            }

            if (btnModeInt == 1)        // one button
            {
                buttons = MessageBoxButtons.OK; 
            }
            else if (2 == btnModeInt)   // two buttons
            {
                buttons = MessageBoxButtons.YesNo;
            }
            else if (3 == btnModeInt)   // three buttons
            {
                buttons = MessageBoxButtons.YesNoCancel;
            }

            if (argsx[3].TypeCode != (int)LispDataType.Int16)
            {
                string str1 = Convert.ToString(((TypedValue)args.GetValue(3)).Value);
                EditorUtils.Write("\n; error: bad argument type: fixnump " + str1 + " ");
                return -1;
            }
            string strModeIcon = Convert.ToString(((TypedValue)args.GetValue(3)).Value);
            // Same icon table and range check as SMDOS_MSGBOX.
            iconInt = Convert.ToInt16(strModeIcon, 10);
            if (iconInt < 0 || iconInt > 5)
            {
                EditorUtils.Write("\n; error: bad argument value: icon mode: \"" + strModeIcon + "\" ");
                return -1;
            }

            if (iconInt == 0)
            {
                iconMode = MessageBoxIcon.Information;
            }
            else if (1 == iconInt)
            {
                iconMode = MessageBoxIcon.Exclamation;
            }
            else if (2 == iconInt)
            {
                iconMode = MessageBoxIcon.Error;
            }
            else if (3 == iconInt)
            {
                iconMode = MessageBoxIcon.Asterisk;
            }
            else if (4 == iconInt)
            {
                iconMode = MessageBoxIcon.Question;
            }
            else if (5 == iconInt)
            {
                iconMode = MessageBoxIcon.Stop;
            }
 
            // The first button is always the default in this variant.
            defButton = MessageBoxDefaultButton.Button1;

            // Shows the box modally and waits for a button.
            result = MessageBox.Show(msgStr, capStr, buttons, iconMode, defButton);

            // Uses the same result codes as SMDOS_MSGBOX; with these button sets only 1, 3, 4, 6
            // or -1 can come back.
            if (result == DialogResult.Abort)
            {
                return 0;
            }
            else if (result == DialogResult.Cancel)
            {
                return 1;
            }
            else if (result == DialogResult.Ignore)
            {
                return 2;
            }
            else if (result == DialogResult.No)
            {
                return 3;
            }
            else if (result == DialogResult.OK)
            {
                return 4;
            }
            else if (result == DialogResult.Retry)
            {
                return 5;
            }
            else if (result == DialogResult.Yes)
            {
                return 6;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Overload for .NET callers, not registered with Lisp; caption comes before message here,
        /// and the Show call below swaps them into the order MessageBox.Show expects.
        /// </summary>
        public static int SMDOS_MSGBOXEX(string caption, string message, System.Collections.Generic.List<string> buttonList, int icon, int cntButtons)
        {

            DialogResult result;
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon iconMode = MessageBoxIcon.None;

            MessageBoxDefaultButton defButton = MessageBoxDefaultButton.Button1;

            // 1 gives OK, 2 YesNo, 3 YesNoCancel; any other count keeps the YesNo default, and no
            // error is raised.
            if (cntButtons == 1)        // one button
            {
                buttons = MessageBoxButtons.OK;
            }
            else if (2 == cntButtons)   // two buttons
            {
                buttons = MessageBoxButtons.YesNo;
            }
            else if (3 == cntButtons)   // three buttons
            {
                buttons = MessageBoxButtons.YesNoCancel;
            }

            // Same 0–5 icon table; a code outside it leaves the box with no icon.
            if (icon == 0)
            {
                iconMode = MessageBoxIcon.Information;
            }
            else if (1 == icon)
            {
                iconMode = MessageBoxIcon.Exclamation;
            }
            else if (2 == icon)
            {
                iconMode = MessageBoxIcon.Error;
            }
            else if (3 == icon)
            {
                iconMode = MessageBoxIcon.Asterisk;
            }
            else if (4 == icon)
            {
                iconMode = MessageBoxIcon.Question;
            }
            else if (5 == icon)
            {
                iconMode = MessageBoxIcon.Stop;
            }

            defButton = MessageBoxDefaultButton.Button1;

            // Message and caption are passed in MessageBox.Show's order, the reverse of this
            // method's parameters.
            result = MessageBox.Show(message, caption, buttons, iconMode, defButton);

            // Same result codes as the Lisp versions: Cancel 1, No 3, OK 4, Yes 6, and -1 for any
            // other result.
            if (result == DialogResult.Abort)
            {
                return 0;
            }
            else if (result == DialogResult.Cancel)
            {
                return 1;
            }
            else if (result == DialogResult.Ignore)
            {
                return 2;
            }
            else if (result == DialogResult.No)
            {
                return 3;
            }
            else if (result == DialogResult.OK)
            {
                return 4;
            }
            else if (result == DialogResult.Retry)
            {
                return 5;
            }
            else if (result == DialogResult.Yes)
            {
                return 6;
            }
            else
            {
                return -1;
            }
        }
   }
}
