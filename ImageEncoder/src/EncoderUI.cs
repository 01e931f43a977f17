/*
 * Shows a modal WinForms dialog built from an EncoderSettings object. Each setting gets one row
 * with its caption and an editor, and the editor is chosen by the runtime type of the stored
 * value. The editors are kept by key. Only when the dialog ends with OK are their values read back
 * and written into the same settings object with SetValue. Values go out and come back as bool,
 * int or string, matching the types the encoders test for.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// The settings dialog of an encoder: one row per setting, a check box for a bool, a number
    /// box for an int and a text box for a string (masked for a password).
    /// </summary>
    internal class EncoderUI : IFileEncoderUI
    {
        /// <summary>
        /// This object is edited in place: ShowSetting writes the confirmed values into it, and
        /// Settings returns the same object.
        /// </summary>
        private readonly EncoderSettings settings;

        public EncoderUI(EncoderSettings settings)
        {
            this.settings = settings;
        }

        public IFileEncoderSettings Settings
        {
            get { return this.settings; }
        }

        /// <summary>
        /// The settings change only when the user confirms with OK.
        /// </summary>
        public bool ShowSetting(IntPtr owner)
        {
            // The editors are read inside this using block, before the form and its controls are
            // disposed.
            using (var form = new Form())
            {
                form.Text = "Settings";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                // A zero handle means there is no owner window, so the dialog centers on the
                // screen instead of on a parent.
                form.StartPosition = owner == IntPtr.Zero ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
                // Keyed by setting key, so each edited value can be written back under the key it
                // was read from.
                var editors = new Dictionary<string, Control>();
                for (int i = 0; i < this.settings.Count; i++)
                {
                    string key = this.settings.GetKey(i);
                    Control editor = CreateEditor(key, this.settings.GetValue(key));
                    editors[key] = editor;
                    // Row i holds the caption in column 0 and its editor in column 1, in the
                    // settings' own order.
                    table.Controls.Add(new Label { Text = this.settings.GetCaption(key), AutoSize = true, Anchor = AnchorStyles.Left }, 0, i);
                    table.Controls.Add(editor, 1, i);
                }

                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
                // In a RightToLeft flow the first control added sits at the right, so Cancel ends
                // up right of OK.
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                // The buttons take the row after the last setting and span both columns; with
                // JPEG's single setting they land in row 1.
                table.Controls.Add(buttons, 0, this.settings.Count);
                table.SetColumnSpan(buttons, 2);
                form.Controls.Add(table);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                // OwnerWindow wraps the raw handle, so the dialog can be modal to a window that is
                // not a WinForms Form.
                DialogResult result = owner == IntPtr.Zero ? form.ShowDialog() : form.ShowDialog(new OwnerWindow(owner));
                if (result != DialogResult.OK)
                {
                    return false;
                }

                // SetValue ignores unknown keys, and every key here came from the same settings
                // object.
                foreach (var editor in editors)
                {
                    this.settings.SetValue(editor.Key, ReadEditor(editor.Value));
                }

                return true;
            }
        }

        private static Control CreateEditor(string key, object value)
        {
            // A null value is neither bool nor int, so it falls through to an empty text box.
            if (value is bool)
            {
                return new CheckBox { Checked = (bool)value, AutoSize = true };
            }

            if (value is int)
            {
                // The only number setting is the JPEG quality.
                var number = new NumericUpDown { Minimum = 1, Maximum = 100 };
                // NumericUpDown throws for a value outside Minimum to Maximum, so the value is
                // clamped first; a stored 0 shows as 1 and 150 shows as 100.
                number.Value = Math.Max(number.Minimum, Math.Min(number.Maximum, (int)value));
                return number;
            }

            var text = new TextBox { Text = value as string ?? string.Empty, Width = 200 };
            // Keys ending in "Password", as both PDF password settings do, get masked input; the
            // comparison is case-sensitive.
            text.UseSystemPasswordChar = key.EndsWith("Password", StringComparison.Ordinal);
            return text;
        }

        private static object ReadEditor(Control editor)
        {
            if (editor is CheckBox)
            {
                return ((CheckBox)editor).Checked;
            }

            if (editor is NumericUpDown)
            {
                // Cast back to int because the encoders read the quality with an int type test and
                // otherwise fall back to the default.
                return (int)((NumericUpDown)editor).Value;
            }

            return editor.Text;
        }

        /// <summary>
        /// Lets ShowDialog take a native window handle as its owner through the IWin32Window
        /// interface.
        /// </summary>
        private class OwnerWindow : IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                this.Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
