/*
 * Exposes file-system, dialog, message-box and clipboard helpers to the CAD program's LISP
 * interpreter as functions named SMDOS_*. Each exported method takes the LISP arguments as a
 * ResultBuffer and checks their count and, in most cases, their type codes. On bad input it writes
 * a "; error:" message and returns null, false or -1. Otherwise it calls .NET file or Windows
 * Forms APIs and packs the results back into LISP list tokens. Functions that take a path with a
 * wildcard first run it through ParsePath, which leaves the folder and pattern parts in two shared
 * static fields that the caller reads immediately afterwards. The attribute functions translate
 * between FileAttributes flags and a 0 to 15 mode number.
 */
using System;
using System.Linq;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Bricscad.EditorInput;
using System.Windows.Forms;
using System.IO;
using System.Windows.Controls;
using System.Reflection;
using Teigha.Runtime;
using Teigha.GraphicsInterface;

namespace VellaVo.CADTool
{
    /// <summary>
    /// Every public method is static and marked LispFunction, so the methods are reached through
    /// those attributes and no instance of the class is ever created; the only shared state is the
    /// pair of fields below.
    /// </summary>
    class SMDosLib
    {
        /// <summary>
        /// Folder part left by the most recent ParsePath call. It is the current directory for an
        /// empty input and stays null when parsing throws. Because it is static, the next ParsePath
        /// call overwrites it, so callers copy it into a local straight away.
        /// </summary>
        static string txtPath = "";
        /// <summary>
        /// File-name or wildcard part left by the latest ParsePath call, never empty once the call
        /// returns: a missing name becomes "*.*". Callers pass it as the search pattern to
        /// Directory.GetFiles or GetDirectories.
        /// </summary>
        static string txtFileSpec = "";
        // SM_GETDIR
        [LispFunction("SMDOS_GETDIR")]
        public static string SMDOS_GETDIR(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Shows a folder browser and returns the chosen folder path, or null (nil in LISP) on
            // cancel or rejected arguments. Up to four optional arguments are read by position.
            // The second, a string, becomes the initially selected folder. The third, a string,
            // replaces the description text. The presence of a fourth turns on the new-folder
            // button. A first argument, when present, must be a string.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            // Create path string
            string path = "";
            // Create TypedValues and Array for results 
            ResultBuffer acResult = new ResultBuffer();
            // Get user path or the local directory
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // Set the help text description for the FolderBrowserDialog
            fbd.Description = "Select a folder";
            DialogResult result;
            // A null buffer is the zero-argument call; an empty SelectedPath leaves the starting
            // folder to the dialog.
            if (null == resBuf)
            {
                fbd.SelectedPath = path;
            }
            else
            {
                // If no argument is given then it is assumed that the path is an empty string ("")
                // This will be upto the OS to determine the startup directory
                // Check to make sure we have enough arguments
                Array resBufArr = resBuf.AsArray();
                int resBufArrLength = resBufArr.Length;
                // Five or more arguments are rejected before any indexing. Counts of 1 to 4 fall
                // through to the cascading checks below, where each block runs once the count
                // reaches its position; for example, three arguments run the checks for positions
                // one, two and three but skip the fourth-argument block.
                if (4 < resBufArrLength)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] oTvs = resBuf.AsArray();
                // Check the datatype of the path
                if (1 == resBufArrLength || 2 == resBufArrLength || 3 == resBufArrLength || 4 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[0].TypeCode)
                    {
                        // TypedValue.Value is read by reflection and turned into text only to echo
                        // the bad argument; an integer 5 passed where a string is expected prints
                        // "; error: bad argument type: stringp 5".
                        string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                }
                if (2 == resBufArrLength || 3 == resBufArrLength || 4 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[1].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    // The second argument, for example "C:\Projects", becomes the folder
                    // highlighted when the browser opens.
                    fbd.SelectedPath = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                }
                if (3 == resBufArrLength || 4 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[2].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    // The third argument replaces the default "Select a folder" text shown above
                    // the folder tree.
                    fbd.Description = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                }
                if (4 == resBufArrLength)
                {
                    // Only the argument count is tested here; the fourth value's type and content
                    // are not read.
                    fbd.ShowNewFolderButton = true;
                }
            }
            // Show the only the computers and all drives 
            fbd.RootFolder = Environment.SpecialFolder.MyComputer;
            // The tree is rooted at the computer node, which lists the drives, whatever arguments
            // were given; ShowDialog blocks the command until the dialog closes.
            result = fbd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                path = fbd.SelectedPath;
                return path;
            }
            else
            {
                // Cancel, or closing the window, returns null, which the LISP caller sees as nil.
                return null;
            }
        }
        // SM_DIR
        [LispFunction("SMDOS_DIR")]
        public static ResultBuffer SMDOS_DIR(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Lists the names of the files in one folder that match a path pattern; for example,
            // "C:\Data\*.dwg" gives a sorted list such as ("a.dwg" "b.dwg"). Subfolders are not
            // searched. Exactly one string argument is required. The result is nil when nothing
            // matches, the folder is missing, or any exception arises.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            ResultBuffer acResult = new ResultBuffer();
            string inPath = "";
            string path = null;
            // Check to make sure we have atleast one argument
            if (null == resBuf)
            {
                // No argument at all arrives as a null buffer, so this is the usual zero-argument
                // case; the length check below prints the same message.
                acEd.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            Array resBufArr = resBuf.AsArray();
            if (resBufArr.Length < 1)
            {
                acEd.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (1 < resBufArr.Length)
            {
                acEd.WriteMessage("\n; error: too many arguments ");
                return null;
            }
            TypedValue[] oTvs = resBuf.AsArray();
            // Check the datatype of the path
            if ((short)LispDataType.Text != oTvs[0].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                // Clear up and return
                return null;
            }
            inPath = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
            // The argument is split through the shared fields. "C:\Data\*.dwg" gives folder
            // "C:\Data" and pattern "*.dwg". A bare "*.dwg" uses the current directory. "" means
            // every file of the current directory. inPath is reused to hold the pattern.
            ParsePath(inPath);
            path = txtPath;
            inPath = txtFileSpec;
            try
            {
                // Get all the files in the current default directory if it is not null
                string[] sFiles = Directory.GetFiles(path, inPath, SearchOption.TopDirectoryOnly);
                // No match gives null rather than an empty list.
                if (0 != sFiles.Length)
                {
                    // Sort the list of files
                    Array.Sort(sFiles);
                    int nCntr = sFiles.Length;
                    // Return the file list
                    acResult.Add(new TypedValue((int)LispDataType.ListBegin));
                    // Get the files
                    for (int i = 0; i < nCntr; i++)
                    {
                        string strFile = sFiles[i];
                        // Strip the path and get only the file name
                        strFile = Path.GetFileName(strFile);
                        // Only the bare name goes into the list, so the caller must join it with
                        // its own folder to open the file.
                        acResult.Add(new TypedValue((int)LispDataType.Text, strFile));
                    }
                    // Need to end it
                    acResult.Add(new TypedValue((int)LispDataType.ListEnd));
                    // The tokens form a flat list: ListBegin, one Text per file, then ListEnd.
                    return acResult;
                }
                else
                {
                    // No files found
                    return null;
                }
            }
            catch
            {
                // Any failure returns null with no message, such as a missing folder, an invalid
                // pattern, or a null folder left by ParsePath (GetFiles throws on a null path).
                return null;
            }
        }
        // SS_DIRTREE
        [LispFunction("SMDOS_DIRTREE")]
        public static ResultBuffer SMDOS_DIRTREE(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Returns the given folder followed by every folder below it at any depth, each ending
            // in a backslash. For "C:\Data" with subfolders A and A\B, the result is ("C:\Data\"
            // "C:\Data\A\" "C:\Data\A\B\"). Takes exactly one string argument.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            ResultBuffer acResult = new ResultBuffer();
            // Check to make sure we have atleast one argument
            if (null == resBuf)
            {
                acEd.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            Array resBufArr = resBuf.AsArray();
            if (resBufArr.Length < 1)
            {
                acEd.WriteMessage("\n; error: too few arguments ");
                return null;
            }
            else if (1 < resBufArr.Length)
            {
                acEd.WriteMessage("\n; error: too many arguments ");
                return null;
            }
            TypedValue[] oTvs = resBuf.AsArray();
            // Check the datatype of the path
            if ((short)LispDataType.Text != oTvs[0].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                // Clear up and return
                return null;
            }
            // The argument is used as given, without ParsePath, so it must name a folder;
            // wildcards are not split off.
            string path = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
            try
            {
                // Get all the directories in the current path if it is not null
                string[] sDirs = Directory.GetDirectories(path, "*", SearchOption.AllDirectories);
                // A folder without subfolders returns null rather than a one-element list holding
                // only itself.
                if (0 != sDirs.Length)
                {
                    // Return the directory list
                    acResult.Add(new TypedValue((int)LispDataType.ListBegin));
                    // Add the current path folder and append the trailing "\" if it is missing
                    if (!path.EndsWith("\\"))
                    {
                        // Normalises the root entry to match the subfolder entries, which all get
                        // a backslash appended below; "C:\Data" and "C:\Data\" both become
                        // "C:\Data\".
                        path = path + "\\";
                    }
                    // Add the selected path properties
                    acResult.Add(new TypedValue((int)LispDataType.Text, path));
                    // Sort the list of directories
                    Array.Sort(sDirs);
                    // Sorting the full paths puts each parent ahead of its own subfolders, since a
                    // parent path is a prefix of theirs.
                    int nCntr = sDirs.Length;
                    // Get the directories
                    for (int i = 0; i < nCntr; i++)
                    {
                        // GetDirectories returns full paths without a trailing separator;
                        // appending one makes every entry ready for a file name to be added.
                        string strDir = sDirs[i] + "\\";
                        acResult.Add(new TypedValue((int)LispDataType.Text, strDir));
                    }
                    // Need to end it
                    acResult.Add(new TypedValue((int)LispDataType.ListEnd));
                    // Return the directories
                    return acResult;
                }
                else
                {
                    // No directories found
                    return null;
                }
            }
            catch
            {
                // An exception anywhere in the recursive walk, such as access denied on one
                // subfolder, discards the whole list and returns null.
                return null;
            }
        }
        //SM_ATTRIB
        [LispFunction("SMDOS_ATTRIB")]
        public static ResultBuffer SMDOS_ATTRIB(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Reads or sets the Windows attributes of the files that match a pattern in one
            // folder, and returns a list of (name . mode) pairs. The mode packs read-only as 1,
            // hidden as 2, system as 4 and archive as 8, so a read-only archived file reports 9.
            // With one argument the modes are only read. A second argument, an integer from -1 to
            // 15, is first written to every matching file. No argument means every file in the
            // current directory.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            ResultBuffer acResult = new ResultBuffer();
            // Default pattern; ParsePath replaces it in each branch that has a path argument.
            string fileSpec = "*.*";
            string path = null;
            Array resBufArr = null;
            TypedValue[] oTvs = null;
            // -1 is also the value reported for files whose attributes fall outside the sixteen
            // combinations handled below.
            int nMode = -1;
            // True only when a mode argument was given; it switches the loop from reporting to
            // writing.
            bool bSetAttrib = false;
            int nResBufArr = 0;
            if (null == resBuf)
            {
                // Default to the current directory if none was provided
                ParsePath("");
                // ParsePath("") yields the current directory and "*.*", so the call without
                // arguments covers every file there.
                path = txtPath;
                fileSpec = txtFileSpec;
            }
            else
            {
                resBufArr = resBuf.AsArray();
                // Check to make sure we have atleast one argument
                oTvs = resBuf.AsArray();
                nResBufArr = resBufArr.Length;
                if (2 < nResBufArr)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }
                else if (1 == nResBufArr || 2 == nResBufArr)
                {
                    // Check the datatype of the path
                    if ((short)LispDataType.Text != oTvs[0].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    fileSpec = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                    // The first argument goes through ParsePath; for example, "C:\Data\*.dwg"
                    // becomes folder "C:\Data" and pattern "*.dwg".
                    ParsePath(fileSpec);
                    path = txtPath;
                    fileSpec = txtFileSpec;
                }
                // The mode must be a LISP short integer; any other type code is rejected with a
                // fixnump message.
                if (2 == nResBufArr)
                {
                    // Check the datatype of the file for attribute mode
                    if ((short)LispDataType.Int16 != oTvs[1].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                        acEd.WriteMessage("\n; error: bad argument type: fixnump: \"" + strArgO + "\" ");
                        // Clear up and return
                        return null;
                    }
                    string strArgO1 = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                    // The value is read back through its text form and parsed as a 16-bit integer;
                    // for example, 9 becomes "9" and then 9.
                    nMode = Convert.ToInt16(strArgO1);
                    bSetAttrib = true;
                    // The accepted range is -1 to 15. bSetAttrib is already set at this point, but
                    // an out-of-range value returns at once, so no file is touched.
                    if (-1 > nMode || 15 < nMode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                        acEd.WriteMessage("\n; error: bad argument value: bit mode: \"" + strArgO + "\" ");
                        // Clear up and return
                        return null;
                    }
                }
            }
            try
            {
                // Get all the files in the current default directory if it is not null
                string[] sFiles;
                // Only the top folder is searched; a folder with no matching file returns null.
                sFiles = Directory.GetFiles(path, fileSpec, SearchOption.TopDirectoryOnly);
                if (0 != sFiles.Length)
                {
                    // Sort the list of files
                    Array.Sort(sFiles);
                    int nCntr = sFiles.Length;
                    acResult.Add(new TypedValue((int)LispDataType.ListBegin));
                    // Get the files and attributes
                    for (int i = 0; i < nCntr; i++)
                    {
                        // The full path is rebuilt from the parsed folder and the bare name;
                        // folder "C:\Data" and name "a.dwg" give "C:\Data\a.dwg".
                        string strFile = sFiles[i];
                        // Strip the path and get only the file name
                        strFile = Path.GetFileName(strFile);
                        // Retrieve the file path
                        string strFilePath = path + "\\" + strFile;
                        // Get the file attributes
                        FileAttributes attrib = File.GetAttributes(strFilePath);
                        // NotContentIndexed is masked out before comparing, so an archived file
                        // that is also excluded from indexing still reports 8. Any other extra
                        // flag, such as Compressed or Encrypted, makes every exact comparison
                        // below fail.
                        if ((attrib & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                        {
                            attrib = RemoveAttribute(attrib, FileAttributes.NotContentIndexed);
                        }
                        // Return what we have
                        if (!bSetAttrib)
                        {
                            // In reporting mode the attribute set must equal one of the sixteen
                            // combinations exactly. Each branch's number is ReadOnly 1 + Hidden 2
                            // + System 4 + Archive 8; for example, Hidden|System gives 6. Normal
                            // appears only when no other flag is set, which gives 0.
                            if (FileAttributes.Normal == attrib)
                            {
                                nMode = 0;
                            }
                            else if (FileAttributes.ReadOnly == attrib)
                            {
                                nMode = 1;
                            }
                            else if (FileAttributes.Hidden == attrib)
                            {
                                nMode = 2;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.Hidden) == attrib)
                            {
                                nMode = 3;
                            }
                            else if (FileAttributes.System == attrib)
                            {
                                nMode = 4;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.System) == attrib)
                            {
                                nMode = 5;
                            }
                            else if ((FileAttributes.Hidden | FileAttributes.System) == attrib)
                            {
                                nMode = 6;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System) == attrib)
                            {
                                nMode = 7;
                            }
                            else if (FileAttributes.Archive == attrib)
                            {
                                nMode = 8;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.Archive) == attrib)
                            {
                                nMode = 9;
                            }
                            else if ((FileAttributes.Hidden | FileAttributes.Archive) == attrib)
                            {
                                nMode = 10;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive) == attrib)
                            {
                                nMode = 11;
                            }
                            else if ((FileAttributes.System | FileAttributes.Archive) == attrib)
                            {
                                nMode = 12;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Archive) == attrib)
                            {
                                nMode = 13;
                            }
                            else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive) == attrib)
                            {
                                nMode = 14;
                            }
                            else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive) == attrib)
                            {
                                nMode = 15;
                            }
                            else
                            {
                                // Anything else, for example a file also marked Temporary, reports
                                // -1. In reporting mode every file assigns nMode afresh, so no
                                // value carries over from the previous file.
                                nMode = -1;
                            }
                        }
                        else
                        {
                            // In writing mode the same number is decoded in the other direction.
                            // Mode -1 matches no branch, so the files keep their attributes and
                            // each pair reports -1.
                            if (0 == nMode)
                            {
                                // FileAttributes.Normal is valid only on its own, so mode 0 sets
                                // it alone. The mode reported back is the requested number, not a
                                // re-read of the file.
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                attrib = FileAttributes.Normal;
                            }
                            else if (1 == nMode)
                            {
                                // SetAttributes replaces the whole set, so the final call leaves
                                // exactly the target combination; for example, mode 5 leaves
                                // ReadOnly and System and drops Hidden or Archive if they were
                                // present.
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.ReadOnly);
                            }
                            else if (2 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.Hidden);
                            }
                            else if (3 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.ReadOnly | FileAttributes.Hidden);
                            }
                            else if (4 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.System);
                            }
                            else if (5 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.ReadOnly | FileAttributes.System);
                            }
                            else if (6 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.Hidden | FileAttributes.System);
                            }
                            else if (7 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
                            }
                            else if (8 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.Archive);
                            }
                            else if (9 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.ReadOnly | FileAttributes.Archive);
                            }
                            else if (10 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.Hidden | FileAttributes.Archive);
                            }
                            else if (11 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
                            }
                            else if (12 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.System | FileAttributes.Archive);
                            }
                            else if (13 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Archive);
                            }
                            else if (14 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
                            }
                            else if (15 == nMode)
                            {
                                File.SetAttributes(strFilePath, FileAttributes.Normal);
                                File.SetAttributes(strFilePath, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
                            }
                        }
                        // Build our returned list
                        acResult.Add(new TypedValue((int)LispDataType.ListBegin));
                        // Each file adds ListBegin, name, mode and DottedPair, which closes the
                        // entry as a pair such as ("a.dwg" . 9); the outer ListBegin and ListEnd
                        // wrap all the pairs.
                        acResult.Add(new TypedValue((int)LispDataType.Text, strFile));
                        acResult.Add(new TypedValue((int)LispDataType.Int16, nMode));
                        acResult.Add(new TypedValue((int)LispDataType.DottedPair));
                    }
                    // Need to end it
                    acResult.Add(new TypedValue((int)LispDataType.ListEnd));
                    return acResult;
                }
                else
                {
                    // No attrib found
                    return null;
                }
            }
            catch
            {
                // Any I/O or permission error, whether reading or setting one file's attributes,
                // abandons the list and returns null; attributes already written to earlier files
                // stay changed.
                return null;
            }
        }
        // Remove an attribute or attributes
        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            // Clears the given flags with a mask: removing NotContentIndexed from
            // Archive|NotContentIndexed leaves Archive. Flags not present are unaffected, so
            // callers need not test for them first.
            return attributes & ~attributesToRemove;
        }
        // Parse the input path to get the required path and file specification
        private static void ParsePath(string path)
        {
            // Initialize the class helpers
            txtPath = null;
            // Both shared fields are reset first so nothing from an earlier call survives; txtPath
            // stays null if the parsing below throws.
            txtFileSpec = "";
            // Get the local default and root paths
            string CWD = "";
            // Environment.CurrentDirectory is the process working directory; if reading it throws,
            // the My Documents folder is used instead.
            try
            {
                // Get local default directory
                CWD = Environment.CurrentDirectory;
            }
            catch
            {
                CWD = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            // Declared outside the try so the catch can still use whatever file part was extracted
            // before an exception.
            string fileSpec = "";
            // Worked cases: "C:\Data\*.dwg" gives "C:\Data" and "*.dwg". "plan.dwg" has no folder
            // part, so it uses the current directory with "plan.dwg". "C:\Data\" has an empty file
            // part, so it becomes "C:\Data" with "*.*". A path the Path methods reject throws, and
            // the catch keeps only a pattern, leaving txtPath null.
            try
            {
                // First, check to see if the supplied path was an empty string
                if ("" == path)
                {
                    // Set the path to the current directory
                    txtPath = CWD;
                    // An empty argument selects every file of the current directory.
                    txtFileSpec = "*.*";
                }
                else
                {
                    // Get the root path
                    string root = Path.GetPathRoot(path);
                    // Get the directory path
                    string dirPath = Path.GetDirectoryName(path);
                    // Set the input path
                    txtPath = "" == dirPath ? CWD : dirPath;
                    // Get the file specification
                    fileSpec = Path.GetFileName(path);
                    // Set the file specification
                    if ("" == fileSpec)
                        txtFileSpec = "*.*";
                    else
                        txtFileSpec = fileSpec;
                }
            }
            catch (System.Exception)
            {
                // Oops, bad input path or no file specification
                if ("" == fileSpec)
                    txtFileSpec = "*.*";
                else
                    txtFileSpec = fileSpec;
            }
        }
        // SM_DIRATTRIB
        [LispFunction("SMDOS_DIRATTRIB")]
        public static ResultBuffer SMDOS_DIRATTRIB(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Reads or sets folder attributes in two ways. An argument ending in a backslash, such
            // as "C:\Data\Sub\", names one folder and returns (("Sub" . mode)). Any other
            // argument, such as "C:\Data\S*", is split by ParsePath, and each matching immediate
            // subfolder gets a pair. The mode uses the same 1/2/4/8 packing as SMDOS_ATTRIB, with
            // the Directory flag expected on top of it.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            ResultBuffer acResult = new ResultBuffer();
            string path = "";
            string fileSpec = "";
            Array resBufArr = null;
            TypedValue[] oTvs = null;
            int nMode = -1;
            bool bSetAttrib = false;
            int nResBufArr = 0;
            if (null == resBuf)
            {
                // Default to the current directory if none was provided
                ParsePath("");
                // fileSpec stays empty here, so the no-argument call takes the single-folder
                // branch on the current directory.
                path = txtPath;
            }
            else
            {
                resBufArr = resBuf.AsArray();
                // Check to make sure we have atleast one argument
                oTvs = resBuf.AsArray();
                nResBufArr = resBufArr.Length;
                if (2 < nResBufArr)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }
                else if (1 == nResBufArr || 2 == nResBufArr)
                {
                    string lastChar;
                    // Check the datatype of the path
                    if ((short)LispDataType.Text != oTvs[0].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    path = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                    // ParsePath runs for every argument, but its results are used only when the
                    // argument does not end in a backslash, which is checked next. Math.Max keeps
                    // Substring valid for an empty argument, whose last character is then "" and
                    // so selects pattern mode.
                    ParsePath(path);
                    // Check for ending character "\"
                    lastChar = path.Substring(Math.Max(path.Length - 1, 0));
                    // Single mode
                    if (lastChar == "\\")
                    {
                        // Only if a single directory is provided then strip the file specification
                        fileSpec = "";
                    }
                    else
                    {
                        // Pattern mode: "C:\Data\S*" becomes folder "C:\Data" and pattern "S*". An
                        // argument without a wildcard, such as "C:\Data\Sub", becomes a pattern
                        // that matches that one subfolder name.
                        path = txtPath;
                        fileSpec = txtFileSpec;
                    }
                }
                // The optional mode is validated exactly as for files: a LISP short from -1 to 15.
                if (2 == nResBufArr)
                {
                    // Check the datatype of the file for attribute mode
                    if ((short)LispDataType.Int16 != oTvs[1].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                        acEd.WriteMessage("\n; error: bad argument type: fixnump: \"" + strArgO + "\" ");
                        // Clear up and return
                        return null;
                    }
                    string strArgO1 = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                    nMode = Convert.ToInt16(strArgO1);
                    bSetAttrib = true;
                    if (-1 > nMode || 15 < nMode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                        acEd.WriteMessage("\n; error: bad argument value: bit mode: \"" + strArgO + "\" ");
                        // Clear up and return
                        return null;
                    }
                }
            }
            try
            {
                // Get all the directories in the current path if it is not null
                if ("" != fileSpec)
                {
                    // Pattern mode searches only the immediate subfolders of path; no match gives
                    // null.
                    string[] sDirs = Directory.GetDirectories(path, fileSpec);
                    if (0 != sDirs.Length)
                    {
                        // Sort the list of directories
                        Array.Sort(sDirs);
                        int nCntr = sDirs.Length;
                        // Return the directories list
                        acResult.Add(new TypedValue((int)LispDataType.ListBegin));
                        // Get the directories and attributes
                        for (int i = 0; i < nCntr; i++)
                        {
                            // The appended backslash makes GetDirectoryName below return the
                            // folder itself: "C:\Data\Sub\" gives "C:\Data\Sub", whose last part
                            // is "Sub".
                            string strDir = sDirs[i] + "\\";
                            // Get the file attributes
                            FileAttributes attrib = File.GetAttributes(strDir);
                            // Remove the non content indexed attribute
                            if ((attrib & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                            {
                                attrib = RemoveAttribute(attrib, FileAttributes.NotContentIndexed);
                            }
                            // Return what we have
                            if (!bSetAttrib)
                            {
                                // Folder attributes carry the Directory flag, so each combination
                                // is compared with that flag added. A plain folder, Directory
                                // alone, reports 0; Hidden|Directory|Archive reports 10.
                                if (FileAttributes.Directory == attrib)
                                {
                                    nMode = 0;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Directory) == attrib)
                                {
                                    nMode = 1;
                                }
                                else if ((FileAttributes.Hidden | FileAttributes.Directory) == attrib)
                                {
                                    nMode = 2;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory) == attrib)
                                {
                                    nMode = 3;
                                }
                                else if ((FileAttributes.System | FileAttributes.Directory) == attrib)
                                {
                                    nMode = 4;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory) == attrib)
                                {
                                    nMode = 5;
                                }
                                else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == attrib)
                                {
                                    nMode = 6;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == attrib)
                                {
                                    nMode = 7;
                                }
                                else if ((FileAttributes.Directory | FileAttributes.Archive) == attrib)
                                {
                                    nMode = 8;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                                {
                                    nMode = 9;
                                }
                                else if ((FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                                {
                                    nMode = 10;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                                {
                                    nMode = 11;
                                }
                                else if ((FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                                {
                                    nMode = 12;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                                {
                                    nMode = 13;
                                }
                                else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                                {
                                    nMode = 14;
                                }
                                else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                                {
                                    nMode = 15;
                                }
                                else
                                {
                                    // A folder carrying any other flag, for example ReparsePoint,
                                    // reports -1.
                                    nMode = -1;
                                }
                            }
                            else
                            {
                                // Writing mirrors the file version, passing Directory alongside
                                // most requested sets. Mode -1 matches no branch and leaves
                                // folders untouched.
                                if (0 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    attrib = FileAttributes.Normal;
                                }
                                else if (1 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.ReadOnly | FileAttributes.Directory);
                                }
                                else if (2 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.Hidden | FileAttributes.Directory);
                                }
                                else if (3 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory);
                                }
                                else if (4 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.System | FileAttributes.Directory);
                                }
                                else if (5 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory);
                                }
                                else if (6 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                                }
                                else if (7 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                                }
                                else if (8 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (9 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.ReadOnly | FileAttributes.Archive);
                                }
                                else if (10 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (11 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (12 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (13 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (14 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                }
                                else if (15 == nMode)
                                {
                                    File.SetAttributes(strDir, FileAttributes.Directory | FileAttributes.Normal);
                                    File.SetAttributes(strDir, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                                }
                            }
                            // Build our returned directory name
                            string strDir1 = Path.GetFileName(Path.GetDirectoryName(strDir));
                            // Each folder contributes a (name . mode) pair built as in
                            // SMDOS_ATTRIB; the outer list holds one pair per matching folder, in
                            // sorted order.
                            acResult.Add(new TypedValue((int)LispDataType.ListBegin));
                            acResult.Add(new TypedValue((int)LispDataType.Text, strDir1));
                            acResult.Add(new TypedValue((int)LispDataType.Int16, nMode));
                            acResult.Add(new TypedValue((int)LispDataType.DottedPair));
                        }
                        // Need to end it
                        acResult.Add(new TypedValue((int)LispDataType.ListEnd));
                        return acResult;
                    }
                    else
                    {
                        // No directories found
                        return null;
                    }
                }
                else
                {
                    // Single mode
                    FileAttributes attrib = File.GetAttributes(path);
                    // Remove the non content indexed attribute
                    if ((attrib & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                    {
                        attrib = RemoveAttribute(attrib, FileAttributes.NotContentIndexed);
                    }
                    // Return what we have
                    if (!bSetAttrib)
                    {
                        // Single mode reports the folder named by the argument itself, using the
                        // same exact-match table as pattern mode; for example, ReadOnly|Directory
                        // gives 1.
                        if (FileAttributes.Directory == attrib)
                        {
                            nMode = 0;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Directory) == attrib)
                        {
                            nMode = 1;
                        }
                        else if ((FileAttributes.Hidden | FileAttributes.Directory) == attrib)
                        {
                            nMode = 2;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory) == attrib)
                        {
                            nMode = 3;
                        }
                        else if ((FileAttributes.System | FileAttributes.Directory) == attrib)
                        {
                            nMode = 4;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory) == attrib)
                        {
                            nMode = 5;
                        }
                        else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == attrib)
                        {
                            nMode = 6;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory) == attrib)
                        {
                            nMode = 7;
                        }
                        else if ((FileAttributes.Directory | FileAttributes.Archive) == attrib)
                        {
                            nMode = 8;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                        {
                            nMode = 9;
                        }
                        else if ((FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                        {
                            nMode = 10;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                        {
                            nMode = 11;
                        }
                        else if ((FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                        {
                            nMode = 12;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                        {
                            nMode = 13;
                        }
                        else if ((FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                        {
                            nMode = 14;
                        }
                        else if ((FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive) == attrib)
                        {
                            nMode = 15;
                        }
                        else
                        {
                            nMode = -1;
                        }
                    }
                    else
                    {
                        // Writing applies to that one folder only; its subfolders and files keep
                        // their own flags.
                        if (0 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            attrib = FileAttributes.Normal;
                        }
                        else if (1 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.ReadOnly | FileAttributes.Directory);
                        }
                        else if (2 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.Hidden | FileAttributes.Directory);
                        }
                        else if (3 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory);
                        }
                        else if (4 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.System | FileAttributes.Directory);
                        }
                        else if (5 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory);
                        }
                        else if (6 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                        }
                        else if (7 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory);
                        }
                        else if (8 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (9 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.ReadOnly | FileAttributes.Archive);
                        }
                        else if (10 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (11 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (12 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (13 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (14 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                        }
                        else if (15 == nMode)
                        {
                            File.SetAttributes(path, FileAttributes.Directory | FileAttributes.Normal);
                            File.SetAttributes(path, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory | FileAttributes.Archive);
                        }
                    }
                    // Build our returned directory name
                    string strDir1 = Path.GetFileName(path.TrimEnd('\\', '/'));
                    // The name is taken after trimming trailing separators: "C:\Data\Sub\" gives
                    // "Sub". The doubled ListBegin wraps the single pair in a list, so the shape
                    // matches pattern mode: (("Sub" . 1)).
                    acResult.Add(new TypedValue((int)LispDataType.ListBegin));
                    acResult.Add(new TypedValue((int)LispDataType.ListBegin));
                    acResult.Add(new TypedValue((int)LispDataType.Text, strDir1));
                    acResult.Add(new TypedValue((int)LispDataType.Int16, nMode));
                    acResult.Add(new TypedValue((int)LispDataType.DottedPair));
                    acResult.Add(new TypedValue((int)LispDataType.ListEnd));
                    return acResult;
                }
            }
            catch
            {
                // A missing folder, a refused attribute change, or a null path left by ParsePath
                // all end in null.
                return null;
            }
        }
        // SM_OPENP
        [LispFunction("SMDOS_OPENP")]
        public static bool SMDOS_OPENP(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Tells whether a file is held open elsewhere by trying to open it for reading with no
            // sharing. It returns true (T) when that open fails with an IOException, and false
            // (nil) when the file does not exist or the open succeeds. The first argument's value
            // is converted to text and used as the file path.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            ResultBuffer acResult = new ResultBuffer();
            Array resBufArr = null;
            TypedValue[] oTvs = null;
            int nResBufArr = 0;
            // Check to make sure we have atleast one argument
            if (null == resBuf)
            {
                acEd.WriteMessage("\n; error: too few arguments ");
                return false;
            }
            resBufArr = resBuf.AsArray();
            oTvs = resBuf.AsArray();
            nResBufArr = resBufArr.Length;
            if (2 < nResBufArr)
            {
                acEd.WriteMessage("\n; error: too many arguments ");
                return false;
            }
            // Declared outside the try so the finally block can close a stream that was opened
            // before any later exception.
            FileStream fs = null;
            try
            {
                string file = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                FileInfo fileInfo = new FileInfo(file);
                // A missing file returns false directly; the finally block still runs, with fs
                // null.
                if (!fileInfo.Exists) return false;
                // FileShare.None asks for exclusive access, so the open fails with a
                // sharing-violation IOException while any other handle to the file is open.
                fs = fileInfo.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
            }
            catch (IOException)
            {
                // Any IOException here counts as "open elsewhere".
                return true;
            }
            finally
            {
                // Closing at once releases the exclusive handle, so this probe does not itself
                // keep the file locked.
                if (fs != null) fs.Close();
            }
            // Reached only when the exclusive open succeeded, meaning no other handle was open.
            return false;
        }
        // SM_GETFILED
        [LispFunction("SMDOS_GETFILED")]
        public static string SMDOS_GETFILED(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Shows a Windows Forms open-file dialog for one file and returns its full path, or
            // null on cancel. Up to three optional string arguments are read by position: dialog
            // title, starting folder and filter.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            // Create path string
            string path = "";
            // Get user path or the local directory
            OpenFileDialog fd = new OpenFileDialog();
            // Set the default title for the OpenFileDialog
            fd.Title = "Select a file";
            fd.AddExtension = true;
            // CheckPathExists makes the dialog refuse a typed name whose folder does not exist;
            // AddExtension lets it append the filter's extension to a typed name that has none.
            fd.CheckPathExists = true;
            DialogResult result;
            if (null == resBuf)
            {
                // An empty InitialDirectory leaves the starting folder to the dialog.
                fd.InitialDirectory = "";
            }
            else
            {
                // If no argument is given then it is assumed that the path is an empty string ("")
                // This will be upto the OS to determine the startup directory
                // Check to make sure we have enough arguments
                Array resBufArr = resBuf.AsArray();
                int resBufArrLength = resBufArr.Length;
                if (3 < resBufArrLength)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] oTvs = resBuf.AsArray();
                // Check the datatype of the resbuff
                if (1 == resBufArrLength || 2 == resBufArrLength || 3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[0].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    fd.Title = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                }
                if (2 == resBufArrLength || 3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[1].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    fd.InitialDirectory = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                }
                if (3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[2].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    // The filter uses the Windows Forms layout of label and pattern pairs
                    // separated by bars, for example "Drawings (*.dwg)|*.dwg|All files (*.*)|*.*".
                    fd.Filter = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                }
            }
            result = fd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // FileName holds the full path of the selected file.
                path = fd.FileName;
                return path;
            }
            else
            {
                // Any result other than OK returns null.
                return null;
            }
        }
        // SM_GETFILEM
        [LispFunction("SMDOS_GETFILEM")]
        public static ResultBuffer SMDOS_GETFILEM(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Multi-select version of the dialog, taking the same three optional arguments. It
            // returns a list whose first item is the folder with a trailing backslash, followed by
            // the bare file names, for example ("C:\Data\" "a.dwg" "b.dwg"). Cancel gives null.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            // Create TypedValues and Array for results 
            ResultBuffer acResult = new ResultBuffer();
            // Get user path or the local directory
            OpenFileDialog fd = new OpenFileDialog();
            // Set the default title for the OpenFileDialog
            fd.Title = "Select files";
            fd.AddExtension = true;
            fd.CheckPathExists = true;
            fd.Multiselect = true;
            DialogResult result;
            if (null == resBuf)
            {
                fd.InitialDirectory = "";
            }
            else
            {
                // If no argument is given then it is assumed that the path is an empty string ("")
                // This will be upto the OS to determine the startup directory
                // Check to make sure we have enough arguments
                Array resBufArr = resBuf.AsArray();
                int resBufArrLength = resBufArr.Length;
                if (3 < resBufArrLength)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] oTvs = resBuf.AsArray();
                // Check the datatype of the resbuff
                if (1 == resBufArrLength || 2 == resBufArrLength || 3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[0].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    fd.Title = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                }
                if (2 == resBufArrLength || 3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[1].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    fd.InitialDirectory = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                }
                if (3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[2].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    fd.Filter = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                }
            }
            result = fd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // FileNames gives full paths; sorting them orders the names listed after the
                // folder entry.
                string[] sFiles = fd.FileNames;
                // Sort the list of files
                Array.Sort(sFiles);
                int nCntr = sFiles.Length;
                // With no names, the buffer returned holds no tokens at all.
                if (0 < nCntr)
                {
                    // Return the file list
                    acResult.Add(new TypedValue((int)LispDataType.ListBegin));
                    // Get the first file and retrieve the path and add it to our return list
                    string strFile = sFiles[0];
                    // Strip the path
                    string strFilePath = Path.GetDirectoryName(strFile) + "\\";
                    // The folder entry is taken from the first sorted name only; "C:\Data\a.dwg"
                    // gives "C:\Data" plus the appended backslash.
                    acResult.Add(new TypedValue((int)LispDataType.Text, strFilePath));
                    // Get the files
                    for (int i = 0; i < nCntr; i++)
                    {
                        string strFile1 = sFiles[i];
                        // Strip the path and get only the file name
                        strFile1 = Path.GetFileName(strFile1);
                        acResult.Add(new TypedValue((int)LispDataType.Text, strFile1));
                    }
                    // Need to end it
                    acResult.Add(new TypedValue((int)LispDataType.ListEnd));
                }
                return acResult;
            }
            else
            {
                return null;
            }
        }
        // SM_GETFILEDE
        [LispFunction("SMDOS_GETFILEDE")]
        public static string SMDOS_GETFILEDE(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Takes the same three optional string arguments as SMDOS_GETFILED, but asks through
            // the editor's GetFileNameForOpen prompt, with the fixed caption "Browse to file". It
            // returns the chosen path, or null when the prompt ends with any status other than OK.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            // Create path string
            string path = "";
            // Open file dialog from Bricscad prompt along the lines of AutoCAD GETFILED
            PromptOpenFileOptions pv;
            string dialogTitle = "Select a file";
            // null leaves the starting folder to the prompt when no second argument is given.
            string initialDirectory = null;
            string filter = "";
            string dialogCaption = "Browse to file";
            if (null == resBuf)
            {
                // Without arguments only the default title is set; filter, folder and caption keep
                // the defaults of the options object.
                pv = new PromptOpenFileOptions(dialogTitle);
            }
            else
            {
                // If no argument is given then it is assumed that the path is an empty string ("")
                // This will be upto the OS to determine the startup directory
                // Check to make sure we have enough arguments
                Array resBufArr = resBuf.AsArray();
                int resBufArrLength = resBufArr.Length;
                if (3 < resBufArrLength)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] oTvs = resBuf.AsArray();
                // Check the datatype of the resbuff
                if (1 == resBufArrLength || 2 == resBufArrLength || 3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[0].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    dialogTitle = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                }
                if (2 == resBufArrLength || 3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[1].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    initialDirectory = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                }
                if (3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[2].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    filter = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                }
                pv = new PromptOpenFileOptions(dialogTitle);
                // Options are filled only after all arguments have passed their checks; an omitted
                // third argument leaves the filter as an empty string.
                pv.Filter = filter;
                pv.InitialDirectory = initialDirectory;
                pv.DialogCaption = dialogCaption;
            }
            // A cancelled or escaped prompt comes back with a status other than OK.
            PromptFileNameResult result = acEd.GetFileNameForOpen(pv);
            if (result.Status == PromptStatus.OK)
            {
                path = result.StringResult;
                return path;
            }
            else
            {
                return null;
            }
        }
        // SM_GETFILEDN
        [LispFunction("SMDOS_GETFILEDN")]
        public static string SMDOS_GETFILEDN(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Save counterpart of SMDOS_GETFILEDE, using PromptSaveFileOptions and
            // GetFileNameForSave with the same arguments and defaults. It returns the name chosen
            // for saving, or null.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            // Create path string
            string path = "";
            // Save file dialog from Bricscad prompt along the lines of AutoCAD GETFILED
            PromptSaveFileOptions pv;
            string dialogTitle = "Select a file";
            string initialDirectory = null;
            string filter = "";
            string dialogCaption = "Browse to file";
            if (null == resBuf)
            {
                pv = new PromptSaveFileOptions(dialogTitle);
            }
            else
            {
                // If no argument is given then it is assumed that the path is an empty string ("")
                // This will be upto the OS to determine the startup directory
                // Check to make sure we have enough arguments
                Array resBufArr = resBuf.AsArray();
                int resBufArrLength = resBufArr.Length;
                if (3 < resBufArrLength)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] oTvs = resBuf.AsArray();
                // Check the datatype of the resbuff
                if (1 == resBufArrLength || 2 == resBufArrLength || 3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[0].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    dialogTitle = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                }
                if (2 == resBufArrLength || 3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[1].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    initialDirectory = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                }
                if (3 == resBufArrLength)
                {
                    if ((short)LispDataType.Text != oTvs[2].TypeCode)
                    {
                        string strArgO = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                        acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                        // Clear up and return
                        return null;
                    }
                    filter = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                }
                pv = new PromptSaveFileOptions(dialogTitle);
                pv.Filter = filter;
                pv.InitialDirectory = initialDirectory;
                pv.DialogCaption = dialogCaption;
            }
            // Status OK is the only case that yields a path.
            PromptFileNameResult result = acEd.GetFileNameForSave(pv);
            if (result.Status == PromptStatus.OK)
            {
                path = result.StringResult;
                return path;
            }
            else
            {
                return null;
            }
        }
        // SM_MSGBOX
        [LispFunction("SMDOS_MSGBOX")]
        public static int SMDOS_MSGBOX(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Shows a Windows Forms message box and returns a number for the button pressed: 0
            // Abort, 1 Cancel, 2 Ignore, 3 No, 4 OK, 5 Retry, 6 Yes, or -1 for bad arguments. The
            // arguments are a message string, a title string, a button set 0 to 5, an icon 0 to 5,
            // and an optional default button 1 to 3.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            ResultBuffer acResult = new ResultBuffer();
            string strMsg = "";
            string strTitle = "";
            int nArrLength = 0;
            DialogResult result = DialogResult.None;
            // The button and icon defaults are replaced by the mappings below, because the range
            // checks admit only values that have a branch. mbDefBtn keeps Button1 when the fifth
            // argument is absent.
            MessageBoxButtons mbButtons = MessageBoxButtons.YesNo;
            MessageBoxIcon mbIcon = MessageBoxIcon.None;
            MessageBoxDefaultButton mbDefBtn = MessageBoxDefaultButton.Button1;
            if (null == resBuf)
            {
                acEd.WriteMessage("\n; error: too few arguments ");
                return -1;
            }
            Array resBufArr = resBuf.AsArray();
            nArrLength = resBufArr.Length;
            // Check to make sure we have atleast four arguments
            if (nArrLength < 4)
            {
                // Only four or five arguments are accepted.
                acEd.WriteMessage("\n; error: too few arguments ");
                return -1;
            }
            else if (5 < nArrLength)
            {
                acEd.WriteMessage("\n; error: too many arguments ");
                return -1;
            }
            TypedValue[] oTvs = resBuf.AsArray();
            // Check the datatype of the message, title, mode, and default button string(s)
            // Message box message
            if ((short)LispDataType.Text != oTvs[0].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                // Clear up and return
                return -1;
            }
            strMsg = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
            // Title
            if ((short)LispDataType.Text != oTvs[1].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                // Clear up and return
                return -1;
            }
            strTitle = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
            // Button mode
            if ((short)LispDataType.Int16 != oTvs[2].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                acEd.WriteMessage("\n; error: bad argument type: fixnump " + strArgO + " ");
                // Clear up and return
                return -1;
            }
            string strArgO1 = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
            // Convert.ToInt16 with base 10 parses the text form of the value; for example, 4
            // becomes "4" and then 4.
            int nMode = Convert.ToInt16(strArgO1, 10);
            // Button sets: 0 Abort/Retry/Ignore, 1 OK, 2 OK/Cancel, 3 Retry/Cancel, 4 Yes/No, 5
            // Yes/No/Cancel.
            if (0 > nMode || 5 < nMode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                acEd.WriteMessage("\n; error: bad argument value: button mode: \"" + strArgO + "\" ");
                // Clear up and return
                return -1;
            }
            // Set the button mode based on the input
            if (0 == nMode)
                mbButtons = MessageBoxButtons.AbortRetryIgnore;
            else if (1 == nMode)
                mbButtons = MessageBoxButtons.OK;
            else if (2 == nMode)
                mbButtons = MessageBoxButtons.OKCancel;
            else if (3 == nMode)
                mbButtons = MessageBoxButtons.RetryCancel;
            else if (4 == nMode)
                mbButtons = MessageBoxButtons.YesNo;
            else if (5 == nMode)
                mbButtons = MessageBoxButtons.YesNoCancel;
            // Button icon
            if ((short)LispDataType.Int16 != oTvs[3].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(3).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(3), null));
                acEd.WriteMessage("\n; error: bad argument type: fixnump " + strArgO + " ");
                // Clear up and return
                return -1;
            }
            string strArgO2 = Convert.ToString(resBufArr.GetValue(3).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(3), null));
            int nIcon = Convert.ToInt16(strArgO2, 10);
            // Icons: 0 and 3 both show Information, 1 shows Warning, 2 and 5 both show Error, and
            // 4 shows Question.
            if (0 > nIcon || 5 < nIcon)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(3).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(3), null));
                acEd.WriteMessage("\n; error: bad argument value: icon mode: \"" + strArgO + "\" ");
                // Clear up and return
                return -1;
            }
            // Set the icon based on the input
            if (0 == nIcon)
                mbIcon = MessageBoxIcon.Information;
            else if (1 == nIcon)
                mbIcon = MessageBoxIcon.Warning;
            else if (2 == nIcon)
                mbIcon = MessageBoxIcon.Error;
            else if (3 == nIcon)
                mbIcon = MessageBoxIcon.Information;
            else if (4 == nIcon)
                mbIcon = MessageBoxIcon.Question;
            else if (5 == nIcon)
                mbIcon = MessageBoxIcon.Error;
            // Check to see if we have a 5 or 6 element
            if (5 == nArrLength || 6 == nArrLength || 7 == nArrLength)
            {
                // Default button
                if ((short)LispDataType.Int16 != oTvs[4].TypeCode)
                {
                    string strArgO = Convert.ToString(resBufArr.GetValue(4).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(4), null));
                    acEd.WriteMessage("\n; error: bad argument type: fixnump " + strArgO + " ");
                    // Clear up and return
                    return -1;
                }
                string strArgO3 = Convert.ToString(resBufArr.GetValue(4).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(4), null));
                int nDefBtn = Convert.ToInt16(strArgO3, 10);
                // The default button counts from the left, 1 to 3; for example, 2 on a Yes/No box
                // makes No the button that Enter presses.
                if (1 > nDefBtn || 3 < nDefBtn)
                {
                    string strArgO = Convert.ToString(resBufArr.GetValue(4).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(4), null));
                    acEd.WriteMessage("\n; error: bad argument value: default button mode: \"" + strArgO + "\" ");
                    // Clear up and return
                    return -1;
                }
                // Direct translation for which button to default to
                if (nDefBtn == 1)
                    mbDefBtn = MessageBoxDefaultButton.Button1;
                else if (nDefBtn == 2)
                    mbDefBtn = MessageBoxDefaultButton.Button2;
                else if (nDefBtn == 3)
                    mbDefBtn = MessageBoxDefaultButton.Button3;
            }   // Function call based on the number of arguments
            // Only the five-argument call passes a default button; with four arguments,
            // MessageBox.Show uses the first button.
            if (4 == nArrLength)
            {
                result = System.Windows.Forms.MessageBox.Show(strMsg, strTitle, mbButtons, mbIcon);
            }
            else if (5 == nArrLength)
            {
                result = System.Windows.Forms.MessageBox.Show(strMsg, strTitle, mbButtons, mbIcon, mbDefBtn);
            }
            // ABORT
            if (result == System.Windows.Forms.DialogResult.Abort)
            {
                // Result codes are numbered in alphabetical order of the button names, Abort
                // through Yes, not in their order on screen.
                return 0;
            }
            // CANCEL
            else if (result == System.Windows.Forms.DialogResult.Cancel)
            {
                return 1;
            }
            // IGNORE
            else if (result == System.Windows.Forms.DialogResult.Ignore)
            {
                return 2;
            }
            // NO
            else if (result == System.Windows.Forms.DialogResult.No)
            {
                return 3;
            }
            // OK
            else if (result == System.Windows.Forms.DialogResult.OK)
            {
                return 4;
            }
            // RETRY
            else if (result == System.Windows.Forms.DialogResult.Retry)
            {
                return 5;
            }
            // Yes
            else if (result == System.Windows.Forms.DialogResult.Yes)
            {
                return 6;
            }
            else
            {
                // DialogResult.None, or any other value, gives -1, the same value used for
                // argument errors.
                return -1;
            }
        }
        // SM_COPY
        [LispFunction("SMDOS_COPY")]
        public static bool SMDOS_COPY(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Copies the files that match a source pattern to a destination and returns true only
            // when every copy is confirmed. It takes two strings: a source such as
            // "C:\Data\*.dwg", and a destination that is either a folder ending in a backslash or
            // a full target file name. Several matches are copied only into a folder, while a
            // single match may also be renamed. Creation and last-write times are carried over,
            // and each copy is checked by size and write time.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            // bSuccess stays false on every early return, so nil means either bad arguments or a
            // failed or skipped copy.
            bool bSuccess = false;
            string inPathFrom = "";
            string pathFrom = null;
            string inPathTo = "";
            string pathTo = null;
            // Check to make sure we have atleast two arguments
            if (null == resBuf)
            {
                acEd.WriteMessage("\n; error: too few arguments ");
                return bSuccess;
            }
            Array resBufArr = resBuf.AsArray();
            if (resBufArr.Length < 2)
            {
                acEd.WriteMessage("\n; error: too few arguments ");
                return bSuccess;
            }
            else if (2 < resBufArr.Length)
            {
                acEd.WriteMessage("\n; error: too many arguments ");
                return bSuccess;
            }
            TypedValue[] oTvs = resBuf.AsArray();
            // Check the datatype of the path
            if ((short)LispDataType.Text != oTvs[0].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                // Clear up and return
                return bSuccess;
            }
            inPathFrom = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
            ParsePath(inPathFrom);
            // Source split: "C:\Data\*.dwg" gives folder "C:\Data" and pattern "*.dwg". Both are
            // copied into locals before the second ParsePath call overwrites the shared fields.
            pathFrom = txtPath;
            inPathFrom = txtFileSpec;
            if ((short)LispDataType.Text != oTvs[1].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                // Clear up and return
                return bSuccess;
            }
            inPathTo = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
            // Destination: "C:\Out\" is kept whole as the folder, with no target name.
            // "C:\Out\plan2.dwg" becomes folder "C:\Out" and name "plan2.dwg". ParsePath runs in
            // both cases, but its results are used only in the second.
            ParsePath(inPathTo);
            string lastChar;
            lastChar = inPathTo.Substring(Math.Max(inPathTo.Length - 1, 0));
            // It is a directory
            if (lastChar == "\\")
            {
                pathTo = inPathTo;
                inPathTo = "";
            }
            else
            {
                pathTo = txtPath;
                inPathTo = txtFileSpec;
            }
            // Copies happen only when exactly one file matches, or when several match and the
            // destination is a folder (inPathTo empty); && binds tighter than || in the test
            // below. Several matches with a single target name, or no match at all, return false
            // without copying anything.
            try
            {
                // Get all the files in the current default directory if it is not null
                string[] sFiles = Directory.GetFiles(pathFrom, inPathFrom, SearchOption.TopDirectoryOnly);
                // Perform it for all files found in single directory or for folders found only
                if (1 == sFiles.Length || 1 < sFiles.Length && "" == inPathTo)
                {
                    // Sort the list of files
                    Array.Sort(sFiles);
                    int nCntr = sFiles.Length;
                    // Get the files
                    for (int i = 0; i < nCntr; i++)
                    {
                        string filePathTo = "";
                        string pathTo2 = "";
                        string strFile = sFiles[i];
                        // Strip the path and get only the file name
                        string strFile1 = Path.GetFileName(strFile);
                        if ("" == inPathTo)
                        {
                            pathTo2 = strFile1;
                            // Into a folder the source name is kept; otherwise the given target
                            // name is used, so pathTo "C:\Out" and "plan2.dwg" give
                            // "C:\Out\plan2.dwg".
                            filePathTo = pathTo + "\\" + pathTo2;
                        }
                        else
                        {
                            pathTo2 = inPathTo;
                            filePathTo = pathTo + "\\" + pathTo2;
                        }
                        // Create the directory in case the layout does not have one
                        Directory.CreateDirectory(pathTo);
                        // Get the creation time and last write time stamps
                        DateTime oCreationTimeStamp = File.GetCreationTime(strFile);
                        // The destination folder has just been created if it was missing, which
                        // has no effect when it already exists. The source's creation and write
                        // times are read before the copy so they can be stamped onto the copy
                        // afterwards.
                        DateTime oLastWriteTimeStamp = File.GetLastWriteTime(strFile);
                        // Copy the files from source to destination directory
                        File.Copy(strFile, filePathTo, true);
                        // Set the creation time and last write time stamps
                        File.SetCreationTime(filePathTo, oCreationTimeStamp);
                        // File.Copy with overwrite true replaces an existing target; the write
                        // time restored here is what the size-and-time check below compares.
                        File.SetLastWriteTime(filePathTo, oLastWriteTimeStamp);
                        // Verify if it does now exists in the new destination
                        string[] sFilesCheck = Directory.GetFiles(pathTo, pathTo2, SearchOption.TopDirectoryOnly);
                        // It should now exist so exit if it is not found or return false for fail
                        if (!(1 == sFilesCheck.Length))
                        {
                            // The destination search uses the target name as a pattern and must
                            // find exactly one file; otherwise the copy counts as failed and the
                            // remaining files are skipped.
                            return false;
                        }
                        // Verify that the time stamps are the same as the original
                        // Get the file infos
                        DirectoryInfo oSourceDir = new DirectoryInfo(pathFrom + "\\");
                        FileInfo[] oSFilesInfo = oSourceDir.GetFiles(strFile1, SearchOption.TopDirectoryOnly);
                        // Source and destination are looked up again through DirectoryInfo to get
                        // fresh FileInfo objects; index 0 is the single match for each name.
                        FileInfo oSrcFileInfo = oSFilesInfo[0];
                        DirectoryInfo oDestinationDir = new DirectoryInfo(pathTo + "\\");
                        FileInfo[] oDFilesInfo = oDestinationDir.GetFiles(pathTo2, SearchOption.TopDirectoryOnly);
                        // A copy counts only if it exists with the same length and last-write time
                        // as its source. The first mismatch returns false, and files already
                        // copied stay in place.
                        FileInfo oDstFileInfo = oDFilesInfo[0];
                        // Check that the destination file was really copied and also check the lengths and timestamps of the source and destination
                        if (true == oDstFileInfo.Exists && oSrcFileInfo.Length == oDstFileInfo.Length && oSrcFileInfo.LastWriteTime == oDstFileInfo.LastWriteTime)
                        {
                            // OK
                        }
                        else
                        {
                            // Files are not equal
                            return false;
                        }
                    }
                    // Reached only after every matching file has passed both checks.
                    bSuccess = true;
                    return bSuccess;
                }
                else
                {
                    // No files found
                    return bSuccess;
                }
            }
            catch
            {
                // Any exception, such as a locked target, a missing source folder or a refused
                // write, returns false; copies finished before it remain.
                return bSuccess;
            }
        }
        // SM_DELETE
        [LispFunction("SMDOS_DELETE")]
        public static bool SMDOS_DELETE(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Deletes every file that matches a pattern in one folder, for example
            // "C:\Temp\*.bak", and returns true only if each deletion succeeded. It takes exactly
            // one string argument. No match, bad arguments or a failed search give false.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            bool bSuccess = false;
            string inPath = "";
            string path = null;
            // Check to make sure we have atleast one argument
            if (null == resBuf)
            {
                acEd.WriteMessage("\n; error: too few arguments ");
                return bSuccess;
            }
            Array resBufArr = resBuf.AsArray();
            if (resBufArr.Length < 1)
            {
                acEd.WriteMessage("\n; error: too few arguments ");
                return bSuccess;
            }
            else if (1 < resBufArr.Length)
            {
                acEd.WriteMessage("\n; error: too many arguments ");
                return bSuccess;
            }
            TypedValue[] oTvs = resBuf.AsArray();
            // Check the datatype of the path
            if ((short)LispDataType.Text != oTvs[0].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                // Clear up and return
                return bSuccess;
            }
            inPath = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
            ParsePath(inPath);
            // Folder and pattern come from ParsePath as in SMDOS_DIR, so "" selects every file of
            // the current directory.
            path = txtPath;
            inPath = txtFileSpec;
            try
            {
                // Get all the files in the current default directory if it is not null
                string[] sFiles = Directory.GetFiles(path, inPath, SearchOption.TopDirectoryOnly);
                // It is is a multifile delete or single file delete
                if (1 == sFiles.Length || 1 < sFiles.Length)
                {
                    // Sort the list of files
                    Array.Sort(sFiles);
                    int nCntr = sFiles.Length;
                    // Success is assumed, then the flag is cleared on any failed deletion while
                    // the rest are still tried; one locked file does not stop the others from
                    // being removed.
                    bSuccess = true;
                    // Delete the files
                    for (int i = 0; i < nCntr; i++)
                    {
                        string strFile = sFiles[i];
                        // Possible session stale delete check
                        try
                        {
                            // Delete the file
                            File.Delete(strFile);
                        }
                        // File sessions could be stale and now allow you to delete the file
                        catch
                        {
                            // return false so that the LISP code can catch the failure
                            bSuccess = false;
                        }
                    }
                    // True only if no deletion threw.
                    return bSuccess;
                }
                else
                {
                    // No files found
                    return bSuccess;
                }
            }
            catch
            {
                // Errors from the search itself, such as a missing folder, return false before
                // anything is deleted.
                return bSuccess;
            }
        }
        // SM_CLIPBOARD
        [LispFunction("SMDOS_CLIPBOARD")]
        public static string SMDOS_CLIPBOARD(ResultBuffer resBuf)
        {
            // Get the current document and editor
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Reads or writes the Windows clipboard text. With no argument it returns the current
            // text. With one string it replaces the clipboard contents with that text and returns
            // it, or returns null if the clipboard cannot be written.
            Bricscad.EditorInput.Editor acEd = acDoc.Editor;
            string clipData = "";
            if (null == resBuf)
            {
                clipData = Clipboard.GetText();
                // Clipboard text equal to the literal "DOS_CLIPBOARD" comes back as an empty
                // string; any other text is returned as it is.
                if (clipData == "DOS_CLIPBOARD")
                    return "";
                else
                    return clipData;
            }
            else
            {
                // Set the clipboard to the supplied text
                Array resBufArr = resBuf.AsArray();
                // More than one argument is an error; a single non-string argument is rejected
                // below.
                if (1 < resBufArr.Length)
                {
                    acEd.WriteMessage("\n; error: too many arguments ");
                    return null;
                }
                TypedValue[] oTvs = resBuf.AsArray();
                // Check the datatype of the text
                if ((short)LispDataType.Text != oTvs[0].TypeCode)
                {
                    string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                    acEd.WriteMessage("\n; error: bad argument type: stringp " + strArgO + " ");
                    // Clear up and return
                    return null;
                }
                // Populate the clipboard


                try
                {
                    // Clearing first removes every stored format, so only the new text remains on
                    // the clipboard.
                    Clipboard.Clear();
                    string clipText = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                    Clipboard.SetText(clipText);
                    return clipText;
                }
                catch
                {
                    // Clipboard calls can throw, for instance while another program holds the
                    // clipboard open; the failure is reported as null.
                    return null;
                }
            }
        }
        // SM_MSGBOXEX
        [LispFunction("SMDOS_MSGBOXEX")]
        public static int SMDOS_MSGBOXEX(ResultBuffer resBuf)
        {
            // A simpler message box that requires exactly five arguments: message and title
            // strings, a button count from 1 to 3, and an icon from 0 to 5 mapped as in
            // SMDOS_MSGBOX. It returns the same 0 to 6 codes, or -1 on bad input. Error messages
            // go through EditorUtils.Write instead of the active document's editor.
            string strMsg;
            string strTitle;
            DialogResult result;
            MessageBoxButtons mbButtons = MessageBoxButtons.YesNo;
            MessageBoxIcon mbIcon = MessageBoxIcon.None;
            MessageBoxDefaultButton mbDefBtn = MessageBoxDefaultButton.Button1;
            if (null == resBuf)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return -1;
            }
            Array resBufArr = resBuf.AsArray();
            int nArrLength = resBufArr.Length;
            // Check to make sure we have exactly five arguments
            if (nArrLength < 5)
            {
                EditorUtils.Write("\n; error: too few arguments ");
                return -1;
            }
            else if (5 < nArrLength)
            {
                EditorUtils.Write("\n; error: too many arguments ");
                return -1;
            }
            TypedValue[] oTvs = resBuf.AsArray();
            // Check the datatype of the message, title, mode, etc.
            // Message box message
            if ((short)LispDataType.Text != oTvs[0].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
                EditorUtils.Write("\n; error: bad argument type: stringp " + strArgO + " ");
                // Clear up and return
                return -1;
            }
            strMsg = Convert.ToString(resBufArr.GetValue(0).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(0), null));
            // Title
            if ((short)LispDataType.Text != oTvs[1].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
                EditorUtils.Write("\n; error: bad argument type: stringp " + strArgO + " ");
                // Clear up and return
                return -1;
            }
            strTitle = Convert.ToString(resBufArr.GetValue(1).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(1), null));
            // Number of buttons
            if ((short)LispDataType.Int16 != oTvs[2].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                EditorUtils.Write("\n; error: bad argument type: fixnump " + strArgO + " ");
                // Clear up and return
                return -1;
            }
            string strArgO1 = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
            int nMode = Convert.ToInt16(strArgO1, 10);
            // Button counts: 1 shows OK, 2 shows Yes/No, 3 shows Yes/No/Cancel; anything outside 1
            // to 3 is rejected.
            if (1 > nMode || 3 < nMode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(2).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(2), null));
                EditorUtils.Write("\n; error: bad argument value: button count: \"" + strArgO + "\" ");
                // Clear up and return
                return -1;
            }
            // Set the button mode based on the input
            if (1 == nMode)
                mbButtons = MessageBoxButtons.OK;
            else if (2 == nMode)
                mbButtons = MessageBoxButtons.YesNo;
            else if (3 == nMode)
                mbButtons = MessageBoxButtons.YesNoCancel;
            // Button icon
            if ((short)LispDataType.Int16 != oTvs[3].TypeCode)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(3).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(3), null));
                EditorUtils.Write("\n; error: bad argument type: fixnump " + strArgO + " ");
                // Clear up and return
                return -1;
            }
            string strArgO2 = Convert.ToString(resBufArr.GetValue(3).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(3), null));
            int nIcon = Convert.ToInt16(strArgO2, 10);
            if (0 > nIcon || 5 < nIcon)
            {
                string strArgO = Convert.ToString(resBufArr.GetValue(3).GetType().InvokeMember("Value", BindingFlags.GetProperty, null, resBufArr.GetValue(3), null));
                EditorUtils.Write("\n; error: bad argument value: icon mode: \"" + strArgO + "\" ");
                // Clear up and return
                return -1;
            }
            // Set the icon based on the input
            if (0 == nIcon)
                mbIcon = MessageBoxIcon.Information;
            else if (1 == nIcon)
                mbIcon = MessageBoxIcon.Warning;
            else if (2 == nIcon)
                mbIcon = MessageBoxIcon.Error;
            else if (3 == nIcon)
                mbIcon = MessageBoxIcon.Information;
            else if (4 == nIcon)
                mbIcon = MessageBoxIcon.Question;
            else if (5 == nIcon)
                mbIcon = MessageBoxIcon.Error;
            // Show blocks until the box closes. With the three button sets allowed here, only OK,
            // Yes, No or Cancel can come back, so codes 0, 2 and 5 do not occur.
            result = System.Windows.Forms.MessageBox.Show(strMsg, strTitle, mbButtons, mbIcon, mbDefBtn);
            // ABORT
            if (result == System.Windows.Forms.DialogResult.Abort)
            {
                return 0;
            }
            // CANCEL
            else if (result == System.Windows.Forms.DialogResult.Cancel)
            {
                return 1;
            }
            // IGNORE
            else if (result == System.Windows.Forms.DialogResult.Ignore)
            {
                return 2;
            }
            // NO
            else if (result == System.Windows.Forms.DialogResult.No)
            {
                return 3;
            }
            // OK
            else if (result == System.Windows.Forms.DialogResult.OK)
            {
                return 4;
            }
            // RETRY
            else if (result == System.Windows.Forms.DialogResult.Retry)
            {
                return 5;
            }
            // Yes
            else if (result == System.Windows.Forms.DialogResult.Yes)
            {
                return 6;
            }
            else
            {
                // Any other result maps to -1.
                return -1;
            }
        }
    }
}
