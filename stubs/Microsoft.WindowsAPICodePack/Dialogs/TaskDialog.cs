// Stand-in for the Windows API Code Pack's task dialog (Microsoft.WindowsAPICodePack.Dialogs), the
// Vista-style message box. Here it is a small Windows Forms window with the caption, the
// instruction, the text (its <a href="...">...</a> parts as links) and an OK button; clicking a
// link raises HyperlinkClick with the link's href.
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class TaskDialogHyperlinkClickedEventArgs : EventArgs
    {
        public TaskDialogHyperlinkClickedEventArgs(string linkText)
        {
            LinkText = linkText;
        }

        /// <summary>The href of the clicked link.</summary>
        public string LinkText { get; }
    }

    public enum TaskDialogResult
    {
        Ok = 1,
        Close = 8,
    }

    public class TaskDialog : IDisposable
    {
        public IntPtr OwnerWindowHandle { get; set; }
        public string Caption { get; set; }
        public string InstructionText { get; set; }
        public string Text { get; set; }
        /// <summary>Without it the links show as plain text.</summary>
        public bool HyperlinksEnabled { get; set; }

        public event EventHandler<TaskDialogHyperlinkClickedEventArgs> HyperlinkClick;

        public TaskDialogResult Show()
        {
            var text = new LinkLabel { AutoSize = true, MaximumSize = new Size(400, 0), Dock = DockStyle.Top, Padding = new Padding(0, 8, 0, 8) };
            var plain = string.Empty;
            var last = 0;
            foreach (Match link in Regex.Matches(Text ?? string.Empty, "<a href=\"([^\"]*)\">(.*?)</a>"))
            {
                plain += Text.Substring(last, link.Index - last);
                if (HyperlinksEnabled)
                {
                    text.Links.Add(plain.Length, link.Groups[2].Value.Length, link.Groups[1].Value);
                }
                plain += link.Groups[2].Value;
                last = link.Index + link.Length;
            }
            text.Text = plain + (Text ?? string.Empty).Substring(last);
            text.LinkClicked += (sender, e) => HyperlinkClick?.Invoke(this, new TaskDialogHyperlinkClickedEventArgs((string)e.Link.LinkData));

            using (var form = new Form { Text = Caption, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, FormBorderStyle = FormBorderStyle.FixedDialog, Padding = new Padding(12), StartPosition = FormStartPosition.CenterParent })
            {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(ok);
                form.Controls.Add(text);
                form.Controls.Add(new Label { Text = InstructionText, AutoSize = true, Dock = DockStyle.Top, Font = new Font(form.Font, FontStyle.Bold) });
                form.AcceptButton = ok;
                var owner = OwnerWindowHandle == IntPtr.Zero ? null : new CommonOpenFileDialog.Owner(OwnerWindowHandle);
                return form.ShowDialog(owner) == DialogResult.OK ? TaskDialogResult.Ok : TaskDialogResult.Close;
            }
        }

        public void Dispose()
        {
        }
    }
}
