/*
 * Dialog that collects a sixteen-character license key in four four-character boxes and activates
 * it through LicenseManager for the last selected scanner. The window is its own DataContext, and
 * both the block-text setters and the TextChanged handlers raise PropertyChanged for
 * IsActivateButtonEnabled, which reads the boxes' current text lengths. Each TextChanged handler
 * normalizes its box with TextBoxStringCheck and moves focus onward once four characters are typed
 * at the end. The first box also accepts a pasted full key and spreads it over all four blocks.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using ScanManager.Properties;

namespace ScanManager
{
    /// <summary>
    /// LicenseCertification.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseCertification : Window, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Backing fields for the four key blocks; ActivateButton_Click joins them in order to form
        /// the key.
        /// </summary>
        private string _firstblocktext;
        private string _secondblocktext;
        private string _thirdblocktext;
        private string _fourthblocktext;
        #endregion Fields

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Computed from the TextBox controls rather than the backing fields, so every setter and
        /// TextChanged handler raises PropertyChanged for it. True only when all four boxes hold
        /// exactly four characters.
        /// </summary>
        public bool IsActivateButtonEnabled
        {
            get
            {
                var firstFilled = FirstLicenseKeyBlock.Text.Length == 4;
                var secondFilled = SecondLicenseKeyBlock.Text.Length == 4;
                var thirdFilled = ThirdLicenseKeyBlock.Text.Length == 4;
                var fourthFilled = FourthLicenseKeyBlock.Text.Length == 4;

                if (firstFilled && secondFilled && thirdFilled && fourthFilled )
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Raises notifications only on a real change, both for the block itself and for
        /// IsActivateButtonEnabled; the other three setters follow the same pattern.
        /// </summary>
        public string FirstBlockText
        {
            get { return _firstblocktext; }
            set
            {
                if (_firstblocktext != value)
                {
                    _firstblocktext = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FirstBlockText)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActivateButtonEnabled)));
                }
            }
        }

        public string SecondBlockText
        {
            get { return _secondblocktext; }
            set
            {
                if (_secondblocktext != value)
                {
                    _secondblocktext = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SecondBlockText)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActivateButtonEnabled)));
                }
            }
        }

        public string ThirdBlockText
        {
            get { return _thirdblocktext; }
            set
            {
                if (_thirdblocktext != value)
                {
                    _thirdblocktext = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThirdBlockText)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActivateButtonEnabled)));
                }
            }
        }

        public string FourthBlockText
        {
            get { return _fourthblocktext; }
            set
            {
                if (_fourthblocktext != value)
                {
                    _fourthblocktext = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FourthBlockText)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActivateButtonEnabled)));
                }
            }
        }

        #endregion Properties

        #region Constructors
        public LicenseCertification()
        {
            this.InitializeComponent();
            // Makes the window's own properties the binding source for its XAML.
            this.DataContext = this;

            // Shows which scanner the license is for; the same last-selected scanner values are
            // used when activating.
            ScannerName.Text = DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerShowName;
            ScannerSerialNo.Text = DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerSerialNumber;
        }

        #endregion Constructors
        #region EventHandlers

        /// <summary>
        /// The key is the four blocks joined without separators, so ABCD, EFGH, IJKL and MNOP give
        /// ABCDEFGHIJKLMNOP. A return of zero means success: a message is shown and the dialog
        /// closes with DialogResult true. Any other code goes to ShowActivateErrorMessage and the
        /// dialog stays open so the key can be corrected.
        /// </summary>
        private async void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            var licenseKey = FirstBlockText + SecondBlockText + ThirdBlockText + FourthBlockText;
            var licInfo = new ReceiptLicense(DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerDSName, DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerSerialNumber);
            licInfo.SerialKey = licenseKey;
            var ret = await LicenseManager.Instance.Activate(licInfo);
            if (ret == 0)
            {
                var caption = Properties.Resources.String_AppName;
                MessageBox.Show(this, Properties.Resources.MESSAGE_LICENSE_ACTIVATE_SUCCESS, caption);
                DialogResult = true;
                Close();
            }
            else {
                LicenseManager.Instance.ShowActivateErrorMessage(Window.GetWindow(this), ret);
                return;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The last box has no box after it, so it only normalizes its text and refreshes the
        /// button state.
        /// </summary>
        private void FourthLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            FourthLicenseKeyBlock = TextBoxStringCheck(FourthLicenseKeyBlock);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActivateButtonEnabled)));
        }

        private void ThirdLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Focus moves to the next box only when this box is full and the caret is at its end,
            // so editing inside a full block does not jump away.
            ThirdLicenseKeyBlock = TextBoxStringCheck(ThirdLicenseKeyBlock);

            if (ThirdLicenseKeyBlock.Text.Length == 4 && ThirdLicenseKeyBlock.CaretIndex == 4)
            {
                FourthLicenseKeyBlock.Focus();
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActivateButtonEnabled)));
        }

        private void SecondLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            SecondLicenseKeyBlock = TextBoxStringCheck(SecondLicenseKeyBlock);

            if (SecondLicenseKeyBlock.Text.Length == 4 && SecondLicenseKeyBlock.CaretIndex == 4)
            {
                ThirdLicenseKeyBlock.Focus();
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActivateButtonEnabled)));
        }

        /// <summary>
        /// Handles both typing and pasting a whole key into the first box. After removing
        /// everything except letters, digits and hyphens, a 16-character result such as
        /// ABCDEFGHIJKLMNOP is split at 0, 4, 8 and 12. A 19-character hyphenated form such as
        /// ABCD-EFGH-IJKL-MNOP is split at 0, 5, 10 and 15, skipping the hyphens.
        /// </summary>
        private void FirstLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            Regex notSpace = new Regex(@"([^\-a-zA-Z0-9])");
            var strFirst = notSpace.Replace(FirstLicenseKeyBlock.Text, "");
            // Set when a full key was spread over the blocks, so focus is not moved to the second
            // box afterwards.
            bool isPasted = false;

            if (strFirst.Length == 16)
            {
                isPasted = true;
                FirstBlockText = strFirst.Substring(0, 4);
                SecondBlockText = strFirst.Substring(4, 4);
                ThirdBlockText = strFirst.Substring(8, 4);
                FourthBlockText = strFirst.Substring(12, 4);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SecondBlockText)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThirdBlockText)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FourthBlockText)));
            }

            if (strFirst.Length == 19
                && Regex.IsMatch(strFirst, @"\S{4}\-\S{4}\-\S{4}-\S{4}"))
            {
                isPasted = true;
                FirstBlockText = strFirst.Substring(0, 4);
                SecondBlockText = strFirst.Substring(5, 4);
                ThirdBlockText = strFirst.Substring(10, 4);
                FourthBlockText = strFirst.Substring(15, 4);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SecondBlockText)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThirdBlockText)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FourthBlockText)));
            }
            // Normalizing cuts the first box back to its own four characters after a paste.
            FirstLicenseKeyBlock = TextBoxStringCheck(FirstLicenseKeyBlock);

            if (!isPasted && FirstLicenseKeyBlock.Text.Length == 4 && FirstLicenseKeyBlock.CaretIndex == 4)
            {
                SecondLicenseKeyBlock.Focus();
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActivateButtonEnabled)));
        }

        /// <summary>
        /// Strips each character that is not an ASCII letter or digit, keeps at most the first four
        /// and upper-cases them, then writes the result back; for example ab-c1d becomes ABC1. The
        /// caret position read before the rewrite is restored, because replacing Text would
        /// otherwise move it. Returns the same TextBox instance it was given.
        /// </summary>
        public TextBox TextBoxStringCheck(TextBox textbox)
        {
            Regex isAllow = new Regex(@"([^a-zA-Z0-9])");

            var selectionIndex = textbox.SelectionStart;
            var str = isAllow.Replace(textbox.Text, "");
            if (str.Length >= 4)
            {
                str = str.Substring(0, 4);
            }

            str = str.ToUpperInvariant();
            textbox.Text = str;

            textbox.SelectionStart = selectionIndex;

            return textbox;
        }
        #endregion EventHandlers

        #region Private Members

        /// <summary>
        /// In the ActivateLimited or Invalidated state the stored key is prefilled so the user can
        /// retry with Activate focused; the null-conditional length test also skips a missing key.
        /// In other states focus goes to the first box.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (LicenseManager.Instance.ReceiptLicenseStatus == LicenseState.ActivateLimited ||
                LicenseManager.Instance.ReceiptLicenseStatus == LicenseState.Invalidated)
            {
                if (LicenseManager.Instance.ReceiptLicenseSerialKey?.Length == 16)
                {
                    FirstBlockText = LicenseManager.Instance.ReceiptLicenseSerialKey.Substring(0, 4);
                    SecondBlockText = LicenseManager.Instance.ReceiptLicenseSerialKey.Substring(4, 4);
                    ThirdBlockText = LicenseManager.Instance.ReceiptLicenseSerialKey.Substring(8, 4);
                    FourthBlockText = LicenseManager.Instance.ReceiptLicenseSerialKey.Substring(12, 4);
                    ActivateButton.Focus();
                }
            }
            else
            {
                FirstLicenseKeyBlock.Focus();
            }
        }

        #endregion Private Members

    }
}
