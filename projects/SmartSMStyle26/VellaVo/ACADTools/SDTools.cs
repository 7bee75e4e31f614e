/*
 * Validates numeric text typed into Windows Forms text boxes. StrFloat checks a string against a
 * rule set chosen by its bits argument and signals failure by returning true, leaving the message
 * in a static field that ErrString exposes. textboxIsNumber filters keystrokes and, on Enter,
 * calls textBoxFloat, which applies StrFloat and then a begin-to-end range check. textBoxNumber
 * strips invalid characters from text already in a box.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace VellaVo.ACADTools
{
    public class SDTools
    {
        /// <summary>
        /// This field is shared by every caller, and each StrFloat call resets it, so ErrString
        /// must be read right after the call it belongs to.
        /// </summary>
        private static string errString;
        public static string ErrString
        {
            get { return errString; }
        }

        /// <summary>
        /// bits acts as flags: 1 makes an empty string an error, 2 rejects zero and 4 rejects a
        /// minus sign, with true meaning failure. For example, bits 6 accepts "" but rejects "0"
        /// and "-3", while bits 5 accepts "0" but rejects "" and "-3".
        /// </summary>
        public static bool StrFloat(string txt, int bits)
        {
            string e = "";
            errString = "";
            txt = txt.Trim();

            double chk = 0;
            bool iChk = double.TryParse(txt, out chk);
            switch (bits)
            {
                case 2:
                case 3:
                    e = "Value must be nonzero.";
                    break;
                case 4:
                case 5:
                    e = "Value must be positive.";
                    break;
                case 6:
                case 7:
                    e = "Value must be positive and nonzero.";
                    break;
            }
            if (txt == "" && (bits == 1 || bits == 3 || bits == 5 || bits == 7))
            {
                errString = "Requires numeric value.";
                return true;
            }
            else if (txt == "" && (bits == 2 || bits == 4 || bits == 6))
            {
                return false;
            }
            else if (iChk == false)
            {
                errString = "Requires numeric value.";
                return true;
            }
            else if (Convert.ToDouble(txt) == 0.0 && (bits == 1 || bits == 4 || bits == 5))
            {
                return false;
            }
            else if (txt.Contains("-") && (bits == 4 || bits == 5 || bits == 6 || bits == 7))
            {
                errString = e;
                return true;
            }
            else if ((bits == 2 || bits == 3 || bits == 6 || bits == 7) && (0.0 == Convert.ToDouble(txt)))
            {
                errString = e;
                return true;
            }
            return false;        
        }

        /// <summary>
        /// Keeps digits, one decimal point and a single minus, which is allowed only before any
        /// digit or point, and drops spaces. Text is rewritten only when some other character was
        /// found, so "1a.2.3" becomes "1.23".
        /// </summary>
        public static void textBoxNumber(TextBox current)
        {
            string cText = current.Text.Trim();
            string numText = "";
            bool isError = false;
            int counter = 0;
            int decimalPt = 0;
            int negative = 0;
            foreach (char c in cText)
            {
                if (char.IsNumber(c) == true)
                {
                    counter++;
                    numText += c.ToString();
                    continue;
                }
                else if (c == '.' && decimalPt == 0)
                {
                    decimalPt++;
                    numText += c.ToString();
                    continue;
                }
                else if (c == '-' && counter == 0 && negative == 0 && decimalPt == 0)
                {
                    negative++;
                    numText += c.ToString();
                    continue;
                }
                else if (c == ' ')
                {
                    continue;
                }
                isError = true;
            }
            if (isError == true)
            {
                current.Text = numText;
            }
        }
        /// <summary>
        /// This is a KeyPress handler. cText is the text before this key lands, so each check tests
        /// the key against the existing content, and setting e.Handled discards the key.
        /// </summary>
        public static void textboxIsNumber(object sender, KeyPressEventArgs e, object next, Label error, double begin, double end, int precision)
        {
            TextBox current = (TextBox)sender;
            string cText = current.Text;
            string selText = current.SelectedText;
            char ch = e.KeyChar;
            int txtLen = cText.Length;

            bool havePeriod = cText.Contains(".");

            if (char.IsControl(e.KeyChar))
            {
                if (error != null)
                    error.Text = "";
                // The clipboard keys are carried out explicitly and marked handled, so pasted text
                // bypasses the character filter below.
                if (e.KeyChar == 22) //ctrl-v or paste
                {
                    current.Paste();
                    e.Handled = true;
                }
                else if (e.KeyChar == 3) //ctrl-c or copy
                {
                    current.Copy();
                    e.Handled = true;
                }
                else if (e.KeyChar == 24) //ctrl-x or cut
                {
                    current.Cut();
                    e.Handled = true;
                }
                else if (e.KeyChar == 13)
                {
                    bool isErr = textBoxFloat(current, error, begin, end);
                    if (cText != "" && !isErr)
                    {
                        double db = Convert.ToDouble(current.Text);
                        current.Text = db.ToString("F" + precision.ToString());
                        if (next != null)
                        {
                            // Each as-cast gives null when next is a different control type, so
                            // only the block matching next's actual type runs without throwing,
                            // and the other blocks' exceptions are swallowed.
                            try { (next as TextBox).Focus(); (next as TextBox).SelectAll(); }
                            catch { }
                            try { (next as Button).Focus(); }
                            catch { }
                            try { (next as ComboBox).Focus(); (next as ComboBox).SelectAll(); }
                            catch { }
                        }
                    }
                    else
                    {
                        current.SelectAll();
                    }
                }
                return;
            }

            if (Char.IsNumber(ch))
                return;

            // A second point is refused unless the whole text is selected and will be replaced.
            if (ch == '.' && !havePeriod || ch == '.' && cText == selText)
                return;

            if (ch == '-' && txtLen == 0 || ch == '-' && cText == selText) //allow only on first charater
                return;

            e.Handled = true;
        }
        /// <summary>
        /// Returns true when the box holds an invalid or out-of-range value and writes the reason
        /// to error. Values are compared at two decimals, and a value that rounds to a bound is
        /// replaced by the exact bound: with begin 0.125, typing 0.12 rounds both to 0.12, so the
        /// box becomes 0.125.
        /// </summary>
        public static bool textBoxFloat(TextBox tBox, Label error, double begin, double end)
        {
            bool hold = false;
            // A throwaway label lets the writes below run when the caller passes no label.
            if (error == null) error = new Label();

            string txt = tBox.Text.Trim();
            bool isErr = StrFloat(txt, 1);
            if (txt == "")
            {
                hold = true;
                error.Text = "Error: Must enter a value. ";
                tBox.SelectAll();
            }
            else if (isErr)
            {
                hold = true;
                error.Text = ErrString;
                tBox.SelectAll();
            }
            else
            {
                double value = Convert.ToDouble(txt);
                double valueD = Math.Round(value, 2);
                double endD = Math.Round(end, 2);
                double beginD = Math.Round(begin, 2);

                if (beginD == valueD && begin != value)
                {
                    value = begin;
                    tBox.Text = value.ToString();
                    hold = false;
                    error.Text = "";
                }
                else if (endD == valueD && end != value)
                {
                    value = end;
                    tBox.Text = value.ToString();
                    hold = false;
                    error.Text = "";
                }
                else if (beginD <= valueD && valueD <= end)
                {
                    hold = false;
                    error.Text = "";
                }
                else
                {
                    hold = true;
                    error.Text = "Error: Value must be between to " + begin.ToString("F2") + " and " + end.ToString("F2") + ".";
                }
            }
            return hold;
        }
    }
}
