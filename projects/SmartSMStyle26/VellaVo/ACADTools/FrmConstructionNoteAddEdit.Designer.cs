namespace VellaVo.ACADTools
{
    partial class FrmConstructionNoteAddEdit
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.gb_note = new System.Windows.Forms.GroupBox();
            this.lbl_convert = new System.Windows.Forms.Label();
            this.btn_convert = new System.Windows.Forms.Button();
            this.cb_convert = new System.Windows.Forms.CheckBox();
            this.eh_note = new System.Windows.Forms.Integration.ElementHost();
            this.tb_tag = new System.Windows.Forms.TextBox();
            this.lbl_note = new System.Windows.Forms.Label();
            this.lbl_tag = new System.Windows.Forms.Label();
            this.btn_help = new System.Windows.Forms.Button();
            this.lbl_error = new System.Windows.Forms.Label();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_save = new System.Windows.Forms.Button();
            this.gb_note.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_note
            // 
            this.gb_note.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gb_note.Controls.Add(this.lbl_convert);
            this.gb_note.Controls.Add(this.btn_convert);
            this.gb_note.Controls.Add(this.cb_convert);
            this.gb_note.Controls.Add(this.eh_note);
            this.gb_note.Controls.Add(this.tb_tag);
            this.gb_note.Controls.Add(this.lbl_note);
            this.gb_note.Controls.Add(this.lbl_tag);
            this.gb_note.Location = new System.Drawing.Point(12, 12);
            this.gb_note.Name = "gb_note";
            this.gb_note.Size = new System.Drawing.Size(794, 124);
            this.gb_note.TabIndex = 16;
            this.gb_note.TabStop = false;
            this.gb_note.Text = "Note";
            // 
            // lbl_convert
            // 
            this.lbl_convert.AutoSize = true;
            this.lbl_convert.Location = new System.Drawing.Point(87, 70);
            this.lbl_convert.Name = "lbl_convert";
            this.lbl_convert.Size = new System.Drawing.Size(168, 13);
            this.lbl_convert.TabIndex = 11;
            this.lbl_convert.Text = "Note to lowercase for spell check.";
            // 
            // btn_convert
            // 
            this.btn_convert.Location = new System.Drawing.Point(6, 65);
            this.btn_convert.Name = "btn_convert";
            this.btn_convert.Size = new System.Drawing.Size(75, 23);
            this.btn_convert.TabIndex = 3;
            this.btn_convert.Text = "Convert";
            this.btn_convert.UseVisualStyleBackColor = true;
            this.btn_convert.Click += new System.EventHandler(this.Btn_convert_Click);
            // 
            // cb_convert
            // 
            this.cb_convert.AutoSize = true;
            this.cb_convert.Location = new System.Drawing.Point(9, 42);
            this.cb_convert.Name = "cb_convert";
            this.cb_convert.Size = new System.Drawing.Size(200, 17);
            this.cb_convert.TabIndex = 2;
            this.cb_convert.Text = "Convert Note to uppercase on Save.";
            this.cb_convert.UseVisualStyleBackColor = true;
            // 
            // eh_note
            // 
            this.eh_note.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.eh_note.Location = new System.Drawing.Point(90, 94);
            this.eh_note.Name = "eh_note";
            this.eh_note.Size = new System.Drawing.Size(698, 21);
            this.eh_note.TabIndex = 4;
            this.eh_note.Text = "Note";
            this.eh_note.Child = null;
            // 
            // tb_tag
            // 
            this.tb_tag.Location = new System.Drawing.Point(90, 16);
            this.tb_tag.MaxLength = 11;
            this.tb_tag.Name = "tb_tag";
            this.tb_tag.Size = new System.Drawing.Size(78, 20);
            this.tb_tag.TabIndex = 1;
            this.tb_tag.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Tb_tag_KeyPress);
            // 
            // lbl_note
            // 
            this.lbl_note.AutoSize = true;
            this.lbl_note.Location = new System.Drawing.Point(6, 94);
            this.lbl_note.Name = "lbl_note";
            this.lbl_note.Size = new System.Drawing.Size(33, 13);
            this.lbl_note.TabIndex = 9;
            this.lbl_note.Text = "Note:";
            // 
            // lbl_tag
            // 
            this.lbl_tag.AutoSize = true;
            this.lbl_tag.Location = new System.Drawing.Point(6, 19);
            this.lbl_tag.Name = "lbl_tag";
            this.lbl_tag.Size = new System.Drawing.Size(29, 13);
            this.lbl_tag.TabIndex = 8;
            this.lbl_tag.Text = "Tag:";
            // 
            // btn_help
            // 
            this.btn_help.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_help.Location = new System.Drawing.Point(731, 142);
            this.btn_help.Name = "btn_help";
            this.btn_help.Size = new System.Drawing.Size(75, 23);
            this.btn_help.TabIndex = 7;
            this.btn_help.Text = "Help";
            this.btn_help.UseVisualStyleBackColor = true;
            this.btn_help.Click += new System.EventHandler(this.Btn_help_Click);
            // 
            // lbl_error
            // 
            this.lbl_error.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lbl_error.AutoSize = true;
            this.lbl_error.Location = new System.Drawing.Point(9, 147);
            this.lbl_error.Name = "lbl_error";
            this.lbl_error.Size = new System.Drawing.Size(32, 13);
            this.lbl_error.TabIndex = 10;
            this.lbl_error.Text = "Error:";
            // 
            // btn_cancel
            // 
            this.btn_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_cancel.Location = new System.Drawing.Point(650, 142);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_cancel.TabIndex = 6;
            this.btn_cancel.Text = "Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.Btn_cancel_Click);
            // 
            // btn_save
            // 
            this.btn_save.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_save.Location = new System.Drawing.Point(569, 142);
            this.btn_save.Name = "btn_save";
            this.btn_save.Size = new System.Drawing.Size(75, 23);
            this.btn_save.TabIndex = 5;
            this.btn_save.Text = "Save";
            this.btn_save.UseVisualStyleBackColor = true;
            this.btn_save.Click += new System.EventHandler(this.Btn_save_Click);
            // 
            // FrmConstructionNoteAddEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(818, 174);
            this.Controls.Add(this.btn_save);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.lbl_error);
            this.Controls.Add(this.btn_help);
            this.Controls.Add(this.gb_note);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(834, 213);
            this.Name = "frmConstructionNoteAddEdit";
            this.ShowIcon = false;
            this.Text = "Add a Construction Note";
            this.Load += new System.EventHandler(this.FrmConstructionNoteAddEdit_Load);
            this.Shown += new System.EventHandler(this.FrmConstructionNoteAddEdit_Shown);
            this.gb_note.ResumeLayout(false);
            this.gb_note.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox gb_note;
        private System.Windows.Forms.TextBox tb_tag;
        private System.Windows.Forms.Label lbl_note;
        private System.Windows.Forms.Label lbl_tag;
        private System.Windows.Forms.Button btn_help;
        private System.Windows.Forms.Label lbl_error;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_save;
        private System.Windows.Forms.Integration.ElementHost eh_note;
        private System.Windows.Forms.CheckBox cb_convert;
        private System.Windows.Forms.Label lbl_convert;
        private System.Windows.Forms.Button btn_convert;
    }
}
