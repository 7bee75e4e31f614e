/*
 * Implements the modal dialog that adds or edits one construction note, with the tag in a WinForms
 * text box and the note in a spell-checked WPF TextBox hosted in an ElementHost. The caller sets
 * header, tag, note and tag_lst before showing it, and the Load handler copies them into the
 * controls. Save validates the input, writes the trimmed tag and note back into the same fields
 * and clears canceled. Key handlers on both boxes give early feedback in lbl_error, and the
 * uppercase checkbox state persists through the ConstructionNoteConvertUpper environment setting.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using System.Globalization;
using System.Windows.Controls;

namespace VellaVo.ACADTools
{
    public partial class FrmConstructionNoteAddEdit : Form
    {
        /// <summary>
        /// Created in Load rather than in the designer, so it is null until the form has loaded.
        /// </summary>
        System.Windows.Controls.TextBox tb_note;
        public string tag = "";
        public string note = "";
        public string header = "Add a Construction Note";
        public bool canceled = true;
        /// <summary>
        /// Holds the tags already in use. Save and the Enter key reject any tag found here, and the
        /// comparison is case-sensitive, so "a1" passes when "A1" is listed.
        /// </summary>
        public List<string> tag_lst = new List<string>();

        public FrmConstructionNoteAddEdit()
        {
            InitializeComponent();
        }

        private void FrmConstructionNoteAddEdit_Load(object sender, EventArgs e)
        {
            string convert_note = SMTools.GetEnv("ConstructionNoteConvertUpper");
            lbl_error.Text ="Info: Enter Note mixed case. Spell check does not work on uppercase words.";
            this.Text = header;
            tb_tag.Text = tag;
            tb_tag.AcceptsReturn = true;
            // Only a stored value of "0" leaves the checkbox clear. An empty value or any other
            // value checks it.
            if (convert_note == "0")
                cb_convert.Checked = false;
            else if (convert_note == "")
                cb_convert.Checked = true;
            else
                cb_convert.Checked = true;
            // AcceptsReturn is false, so Enter does not insert a line break and instead triggers
            // the check in Tb_note_PreviewKeyUp.
            tb_note = new System.Windows.Controls.TextBox { TextWrapping = System.Windows.TextWrapping.Wrap, Text = note, AcceptsTab = false, AcceptsReturn = false };
            tb_note.SpellCheck.IsEnabled = true;
            tb_note.PreviewKeyUp += Tb_note_PreviewKeyUp;
            this.eh_note.Child = tb_note;
        }

        private void FrmConstructionNoteAddEdit_Shown(object sender, EventArgs e)
        {
            this.Focus();
            this.tb_tag.Focus();
        }

        private void Btn_save_Click(object sender, EventArgs e)
        {
            tag = tb_tag.Text;
            tag = tag.Trim();
            note = tb_note.Text;
            note = note.Trim();
            if (cb_convert.Checked)
            {
                note = note.ToUpper();
            }
            // The checks run in the order empty tag, duplicate tag, empty note. Each failure
            // focuses the box at fault, shows the reason and leaves the form open.
            if (tag == "")
            {
                this.tb_tag.Focus();
                lbl_error.Text = "Error: Enter a Tag. ";
                return;
            }
            if (tag_lst.Contains(tag))
            {
                this.tb_tag.Focus();
                tb_tag.SelectAll();
                lbl_error.Text = "Error: Tag: " + tag + " exists. Enter a different Tag. ";
                return;
            }
            if (note == "")
            {
                tb_note.Focus();
                lbl_error.Text = "Error: Enter a Note. ";
                return;
            }
            // The checkbox state is stored only on a successful save, so Cancel keeps the previous
            // setting.
            if (cb_convert.Checked)
            {
                SMTools.SetEnv("ConstructionNoteConvertUpper", "1", "0 1");
            }
            else
            {
                SMTools.SetEnv("ConstructionNoteConvertUpper", "0", "0 1");
            }
            canceled = false;
            this.Close();
        }

        private void Btn_cancel_Click(object sender, EventArgs e)
        {
            canceled = true;
            this.Close();
        }
        private void Btn_help_Click(object sender, EventArgs e)
        {
            // Any header other than the default add title opens the edit help topic.
            if (header == "Add a Construction Note")
            {
                SMDefaults.Help("Construction_Notes_Add");
            }
            else
            {
                SMDefaults.Help("Construction_Notes_Edit");
            }
           
        }

        private void Tb_tag_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r') // enter
            {
                var tag = tb_tag.Text;
                tag = tag.Trim();
                if (tag == "")
                {
                    lbl_error.Text = "Error: Enter a Tag. ";
                    return;
                }
                if (tag_lst.Contains(tag))
                {
                    this.tb_tag.Focus();
                    tb_tag.SelectAll();
                    lbl_error.Text = "Error: Tag: " + tag + " exists. Enter a different Tag. ";
                    return;
                }
                lbl_error.Text = "";
                tb_note.Focus();
            }
            else if (e.KeyChar == 8)
            {
                var tag = tb_tag.Text;
                // KeyPress fires before the backspace removes a character, so a length of 1 means
                // the tag is about to become empty.
                if (tag.Length <= 1)
                {
                    lbl_error.Text = "Error: Enter a Tag. ";
                    return;                                    
                }    
                lbl_error.Text = "";
            }
        }

        private void Tb_note_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var note = tb_note.Text;
                note = note.Trim();
                if (note == "")
                {
                    lbl_error.Text = "Error: Enter a Note. ";
                    return;
                }
                lbl_error.Text = "";
                btn_save.Focus();
            }
            // PreviewKeyUp runs after the key has been applied, so the text here is already
            // shortened, and an empty string means the note is gone.
            if (e.Key == Key.Back)
            {
                var note = tb_note.Text;
                if (note == "")
                {
                    lbl_error.Text = "Error: Enter a Note. ";
                    return;
                }
                lbl_error.Text = "";
            }
        }

        private void Btn_convert_Click(object sender, EventArgs e)
        {
            // A fixed en-US culture gives the same lowercasing whatever the user's culture. If the
            // uppercase checkbox is set, Save converts the note back to uppercase.
            CultureInfo cultureInfo = new CultureInfo("en-US", false);
            TextInfo textInfo = cultureInfo.TextInfo;
            tb_note.Text = textInfo.ToLower(tb_note.Text);
        }
    }
}
