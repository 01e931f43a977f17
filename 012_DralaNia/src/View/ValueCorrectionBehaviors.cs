/*
 * Restricts what users can type or paste into text boxes and editable combo boxes through one
 * attached property that selects a correction mode. Changing the property detaches the previous
 * mode's handlers and attaches the new mode's. Numeric, file and folder modes reject typed text
 * with the validity checks and strip pasted text with the matching clean-up methods, while normal
 * mode only takes over pasting. Every paste handler splices the text into the box itself, cancels
 * the built-in paste and trims the result to MaxLength.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DralaNia.View
{
    public class ValueCorrectionBehaviors
    {
        /// <summary>
        /// Defaults to None, which attaches no handlers; CorrectionChanged runs on each change of
        /// the value, including the first one set from XAML.
        /// </summary>
        public static readonly DependencyProperty CorrectionProperty = DependencyProperty.RegisterAttached(
            "Correction", typeof(ValueCorrectionTypes), typeof(ValueCorrectionBehaviors), new UIPropertyMetadata(ValueCorrectionTypes.None, CorrectionChanged));

        #region Checkup Values
        /// <summary>
        /// Only invalid path characters and the * and ? wildcards are refused, so separators and
        /// drive colons are allowed; an empty string passes.
        /// </summary>
        public static bool IsValidFolderName(string folderName) {
            List<Char> lc = Path.GetInvalidPathChars().ToList();
            lc.Add('*');
            lc.Add('?');
            return lc.Any((char ch) => folderName.Contains(ch)) == false;
        }

        /// <summary>
        /// Removes each refused character instead of rejecting the text, so "C:\a*b" becomes
        /// "C:\ab".
        /// </summary>
        public static string ValidateFolderValue(string value) {
            List<Char> lc = Path.GetInvalidPathChars().ToList();
            lc.Add('*');
            lc.Add('?');
            foreach (char ch in lc) {
                value = value.Replace(ch.ToString(), string.Empty);
            }
            return value;
        }

        /// <summary>
        /// File names use the stricter invalid file-name set, which also refuses separators, colons
        /// and wildcards.
        /// </summary>
        public static bool IsValidFileName(string fileName) {
            return Path.GetInvalidFileNameChars().Any((char ch) => fileName.Contains(ch)) == false;
        }

        public static string ValidateFileNameValue(string value) {
            foreach (char ch in Path.GetInvalidFileNameChars()) {
                value = value.Replace(ch.ToString(), string.Empty);
            }
            return value;
        }

        /// <summary>
        /// Only the character set is checked, not the layout, so "12,5" and "1-2.3" both pass while
        /// "1e5" or a space fails; empty text passes.
        /// </summary>
        public static bool IsValidNumber(string value) {
            Regex r = new Regex(@"[^0-9.,-]+");
            return r.IsMatch(value) == false;
        }

        public static string ValidateNumberValue(string value) {
            // Strips every other character, so pasting "$1 234.50" gives "1234.50".
            Regex r = new Regex(@"[^0-9.,-]");
            return r.Replace(value, string.Empty);
        }
        #endregion

        #region EventHandler
        /// <summary>
        /// Targets that are not Controls are ignored. The old mode's handlers are removed before
        /// the new mode's are added, so switching modes never leaves two filters stacked; None
        /// attaches nothing.
        /// </summary>
        static void CorrectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            var el = sender as Control;
            if (el == null)
                return;

            ValueCorrectionTypes preCorrectionMode = (ValueCorrectionTypes)e.OldValue;
            switch (preCorrectionMode) {
                case ValueCorrectionTypes.Numeric:
                    el.PreviewTextInput -= OnPreviewTextInput_Numeric;
                    el.PreviewKeyDown -= OnPreviewKeyDown_Numeric;
                    DataObject.RemovePastingHandler(el, OnPastingEvnetHandler_Numeric);
                    break;
                case ValueCorrectionTypes.File:
                    el.PreviewTextInput -= OnPreviewTextInput_File;
                    DataObject.RemovePastingHandler(el, OnPastingEvnetHandler_File);
                    break;
                case ValueCorrectionTypes.Folder:
                    el.PreviewTextInput -= OnPreviewTextInput_Folder;
                    DataObject.RemovePastingHandler(el, OnPastingEvnetHandler_Folder);
                    break;
                case ValueCorrectionTypes.Normal:
                    DataObject.RemovePastingHandler(el, OnPastingEvnetHandler_Normal);
                    break;
            }

            ValueCorrectionTypes correctionMode = (ValueCorrectionTypes)e.NewValue;
            switch (correctionMode) {
                case ValueCorrectionTypes.Numeric:
                    el.PreviewTextInput += OnPreviewTextInput_Numeric;
                    el.PreviewKeyDown += OnPreviewKeyDown_Numeric;
                    DataObject.AddPastingHandler(el, OnPastingEvnetHandler_Numeric);
                    break;
                case ValueCorrectionTypes.File:
                    el.PreviewTextInput += OnPreviewTextInput_File;
                    DataObject.AddPastingHandler(el, OnPastingEvnetHandler_File);
                    break;
                case ValueCorrectionTypes.Folder:
                    el.PreviewTextInput += OnPreviewTextInput_Folder;
                    DataObject.AddPastingHandler(el, OnPastingEvnetHandler_Folder);
                    break;
                case ValueCorrectionTypes.Normal:
                    DataObject.AddPastingHandler(el, OnPastingEvnetHandler_Normal);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Text set from code is not limited by MaxLength, so after a paste it is cut back: with
        /// MaxLength 5, "1234567" becomes "12345"; a MaxLength of 0 means no limit. Exceptions are
        /// swallowed.
        /// </summary>
        static void RefreshNumOfChars(DependencyObject sender) {
            try {
                TextBox textBox = GetTextBox(sender);
                if (textBox != null && textBox.MaxLength > 0) {
                    int lengthLimit = (textBox.Text.Length > textBox.MaxLength) ? textBox.MaxLength : textBox.Text.Length;
                    textBox.Text = textBox.Text.Substring(0, lengthLimit);
                }
            } catch {
            }
        }

        /// <summary>
        /// Returns the sender for a TextBox, the template's editable text part for a ComboBox, and
        /// null otherwise, which makes the paste handlers return without acting.
        /// </summary>
        static TextBox GetTextBox(object sender) {
            TextBox textBox;
            if ((textBox = sender as TextBox) != null) {
                return textBox;
            } else {
                ComboBox comboBox;
                if ((comboBox = sender as ComboBox) != null) {
                    return (TextBox)comboBox.Template.FindName("PART_EditableTextBox", comboBox);
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts the clipboard text unchanged but still goes through the shared splice so that
        /// the MaxLength trim applies.
        /// </summary>
        static void OnPastingEvnetHandler_Normal(object sender, DataObjectPastingEventArgs e) {
            TextBox tb = GetTextBox(sender);
            if (tb == null)
                return;

            string clip = e.DataObject.GetData(typeof(String)) as String;

            int ss = tb.SelectionStart;
            int sl = tb.SelectionLength;
            int ci = tb.CaretIndex;

            string t = tb.Text.Substring(0, ss);
            t += tb.Text.Substring(ss + sl); // この時点でtがサイレクト状態後のテキスト

            // 改めて、選択状態を解除した上で、contentに貼られた文字列をキャレットの位置に挿入する
            String value = t.Substring(0, tb.CaretIndex) + clip;
            value += t.Substring(ci);

            tb.Text = value;
            tb.CaretIndex = ci + clip.Length; //貼られた文字列の分、キャレットを進める

            RefreshNumOfChars(sender as DependencyObject);
            // Cancelling the command keeps the built-in paste from inserting the text a second
            // time.
            e.CancelCommand();
        }

        /// <summary>
        /// A typed chunk is rejected whole if it holds any character outside digits, ".", "," and
        /// "-"; setting Handled keeps it out of the box.
        /// </summary>
        static void OnPreviewTextInput_Numeric(object sender, TextCompositionEventArgs e) {
            if (!IsValidNumber(e.Text)) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Space is blocked at key-down so it never reaches the text.
        /// </summary>
        static void OnPreviewKeyDown_Numeric(object sender, KeyEventArgs e) {
            if (e.Key == Key.Space) {
                e.Handled = true;
            }
        }

        static void OnPastingEvnetHandler_Numeric(object sender, DataObjectPastingEventArgs e) {
            TextBox tb = GetTextBox(sender);
            if (tb == null)
                return;

            // With text "1234", no selection, the caret at 2 and clipboard "5x6", the clean-up
            // leaves "56", the text becomes "125634" and the caret moves to 4.
            string clip = ValidateNumberValue(e.DataObject.GetData(typeof(String)) as String);

            int ss = tb.SelectionStart;
            int sl = tb.SelectionLength;
            int ci = tb.CaretIndex;

            string t = tb.Text.Substring(0, ss);
            t += tb.Text.Substring(ss + sl); // この時点でtがサイレクト状態後のテキスト

            // 改めて、選択状態を解除した上で、contentに貼られた文字列をキャレットの位置に挿入する
            String value = t.Substring(0, tb.CaretIndex) + clip;
            value += t.Substring(ci);

            tb.Text = value;
            tb.CaretIndex = ci + clip.Length; //貼られた文字列の分、キャレットを進める

            RefreshNumOfChars(sender as DependencyObject);
            e.CancelCommand();
        }

        /// <summary>
        /// Typed text is refused if it holds any character that is invalid in a file name, such as
        /// "\" or ":".
        /// </summary>
        static void OnPreviewTextInput_File(object sender, TextCompositionEventArgs e) {
            if (!IsValidFileName(e.Text)) {
                e.Handled = true;
            }
        }

        static void OnPastingEvnetHandler_File(object sender, DataObjectPastingEventArgs e) {
            TextBox tb = GetTextBox(sender);
            if (tb == null)
                return;

            // Pasted text loses its invalid file-name characters, so "a:b.txt" pastes as "ab.txt".
            string clip = ValidateFileNameValue(e.DataObject.GetData(typeof(String)) as String);

            int ss = tb.SelectionStart;
            int sl = tb.SelectionLength;
            int ci = tb.CaretIndex;

            string t = tb.Text.Substring(0, ss);
            t += tb.Text.Substring(ss + sl); // この時点でtがサイレクト状態後のテキスト

            // 改めて、選択状態を解除した上で、contentに貼られた文字列をキャレットの位置に挿入する
            String value = t.Substring(0, tb.CaretIndex) + clip;
            value += t.Substring(ci);

            tb.Text = value;
            tb.CaretIndex = ci + clip.Length; //貼られた文字列の分、キャレットを進める

            RefreshNumOfChars(sender as DependencyObject);
            e.CancelCommand();
        }

        /// <summary>
        /// Only invalid path characters and the two wildcards are refused, so typing "\" or ":" is
        /// allowed here.
        /// </summary>
        static void OnPreviewTextInput_Folder(object sender, TextCompositionEventArgs e) {
            if (!IsValidFolderName(e.Text)) {
                e.Handled = true;
            }
        }

        static void OnPastingEvnetHandler_Folder(object sender, DataObjectPastingEventArgs e) {
            TextBox tb = GetTextBox(sender);
            if (tb == null)
                return;

            // Pasted folder text keeps its separators but loses wildcards and invalid path
            // characters.
            string clip = ValidateFolderValue(e.DataObject.GetData(typeof(String)) as String);

            int ss = tb.SelectionStart;
            int sl = tb.SelectionLength;
            int ci = tb.CaretIndex;

            string t = tb.Text.Substring(0, ss);
            t += tb.Text.Substring(ss + sl); // この時点でtがサイレクト状態後のテキスト

            // 改めて、選択状態を解除した上で、contentに貼られた文字列をキャレットの位置に挿入する
            String value = t.Substring(0, tb.CaretIndex) + clip;
            value += t.Substring(ci);

            tb.Text = value;
            tb.CaretIndex = ci + clip.Length; //貼られた文字列の分、キャレットを進める

            RefreshNumOfChars(sender as DependencyObject);
            e.CancelCommand();
        }
        #endregion
    }
}
