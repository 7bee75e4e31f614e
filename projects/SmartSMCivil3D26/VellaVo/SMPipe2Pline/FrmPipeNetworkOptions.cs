using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VellaVo.SMPipe2Pline
{
    /// <summary>
    /// Options of SM_P23DPD: the pipe network to draw, the elevation type and the chord length of curved pipes.
    /// NetworkName stays null when the dialog is cancelled.
    /// </summary>
    public class FrmPipeNetworkOptions : Form
    {
        /// <summary>
        /// The three public fields take the choices only when OK passes the check.
        /// </summary>
        public string NetworkName;
        public string elevType;
        public double chordLength;

        private readonly ComboBox cbo_network = new ComboBox();
        private readonly ComboBox cbo_elevation = new ComboBox();
        private readonly TextBox txt_chord = new TextBox();

        public FrmPipeNetworkOptions(double chordLength, string elevType, List<string> networkNames)
        {
            this.chordLength = chordLength;
            this.elevType = elevType;
            Text = "Pipe Network to 3D Polylines";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 140);

            AddRow("Pipe network:", cbo_network, "cbo_network", 12);
            AddRow("Elevation:", cbo_elevation, "cbo_elevation", 42);
            AddRow("Chord length:", txt_chord, "txt_chord", 72);
            cbo_network.DropDownStyle = ComboBoxStyle.DropDownList;
            cbo_network.Items.AddRange(networkNames.ToArray());
            // Selecting index 0 needs at least one name; the caller only opens the dialog when a
            // network exists.
            cbo_network.SelectedIndex = 0;
            cbo_elevation.DropDownStyle = ComboBoxStyle.DropDownList;
            cbo_elevation.Items.AddRange(new object[] { "Top", "Crown", "Center", "Invert", "Bottom" });
            // Invert is preselected. A stored elevType matching one of the five names, ignoring
            // case, replaces it.
            cbo_elevation.SelectedIndex = 3;
            for (int i = 0; i < cbo_elevation.Items.Count; i++)
            {
                if (string.Equals((string)cbo_elevation.Items[i], elevType, StringComparison.OrdinalIgnoreCase))
                    cbo_elevation.SelectedIndex = i;
            }
            // Shown and parsed with the current culture, so the text round-trips on the same
            // machine.
            txt_chord.Text = chordLength.ToString();

            // OK has no DialogResult of its own, so the form closes only when the click handler
            // sets one after the check.
            Button btn_ok = new Button { Name = "btn_ok", Text = "OK" };
            btn_ok.SetBounds(132, 104, 75, 24);
            btn_ok.Click += btn_ok_Click;
            // Cancel closes without the check and leaves NetworkName null.
            Button btn_cancel = new Button { Name = "btn_cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            btn_cancel.SetBounds(213, 104, 75, 24);
            Controls.Add(btn_ok);
            Controls.Add(btn_cancel);
            AcceptButton = btn_ok;
            CancelButton = btn_cancel;
        }

        private void AddRow(string caption, Control control, string name, int top)
        {
            Label label = new Label { Text = caption };
            // Rows are 30 pixels apart; each label sits 3 pixels lower to line up with its
            // control's text.
            label.SetBounds(12, top + 3, 90, 20);
            control.Name = name;
            control.SetBounds(108, top, 180, 24);
            Controls.Add(label);
            Controls.Add(control);
        }

        // OK takes the choices when the chord length is a positive number; else the length is to be corrected
        private void btn_ok_Click(object sender, EventArgs e)
        {
            double length;
            // For example "0", "-2" or "abc" keeps the dialog open with the text selected.
            if (!double.TryParse(txt_chord.Text, out length) || length <= 0.0)
            {
                txt_chord.Focus();
                txt_chord.SelectAll();
                return;
            }
            chordLength = length;
            elevType = (string)cbo_elevation.SelectedItem;
            NetworkName = (string)cbo_network.SelectedItem;
            DialogResult = DialogResult.OK;
        }
    }
}
