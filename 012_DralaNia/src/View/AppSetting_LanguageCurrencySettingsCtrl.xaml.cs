/*
 * Lets the user pick the OCR language and the default currency. The language combo lists every
 * AccountingOcrLanguage value, and the currency combo lists a fixed set plus any saved currency
 * outside it. Each selection handler writes the choice straight into AppGlobalSettings.
 * IsCanadianReceiptExist queries the receipt database each time it is read.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Mivolix.OCR.Accounting;

namespace DralaNia.View
{
    /// <summary>
    /// The OCR language and the default currency of new receipts, kept in the global settings.
    /// </summary>
    public partial class AppSetting_LanguageCurrencySettingsCtrl : AppSetting_BaseTabCtrl
    {
        /// <summary>
        /// The currencies the program's regions use.
        /// </summary>
        static readonly string[] Currencies = { "USD", "CAD", "AUD", "NZD" };

        public AppSetting_LanguageCurrencySettingsCtrl()
        {
            InitializeComponent();

            LanguageCombo.ItemsSource = Enum.GetValues(typeof(AccountingOcrLanguage));
            LanguageCombo.SelectedItem = AppGlobalSettings.Instance.OCRLanguage;

            // A saved currency outside the fixed list, such as "EUR", is appended so the combo can
            // still select it. A null or empty saved value adds nothing and leaves the combo with
            // no selection.
            var currencies = Currencies.ToList();
            if (!string.IsNullOrEmpty(AppGlobalSettings.Instance.DefaultCurrency) && !currencies.Contains(AppGlobalSettings.Instance.DefaultCurrency))
            {
                currencies.Add(AppGlobalSettings.Instance.DefaultCurrency);
            }
            CurrencyCombo.ItemsSource = currencies;
            CurrencyCombo.SelectedItem = AppGlobalSettings.Instance.DefaultCurrency;
        }

        public string SelectedCurrency
        {
            get { return CurrencyCombo.SelectedItem as string; }
        }

        /// <summary>
        /// True when a receipt in the database is in Canadian dollars, so its tax columns are kept.
        /// </summary>
        public bool IsCanadianReceiptExist
        {
            get
            {
                // Any exception while opening or reading the database makes the answer false.
                try
                {
                    using (var dataBase = new ReceiptDB.ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                    {
                        // This is an exact, case-sensitive match on "CAD", and Any stops at the
                        // first match.
                        return dataBase.Receipts().Any(x => x.Currency == "CAD");
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The pattern test skips a null or non-language selection, so the setting is left
            // unchanged.
            if (LanguageCombo.SelectedItem is AccountingOcrLanguage language)
            {
                AppGlobalSettings.Instance.OCRLanguage = language;
            }
        }

        private void CurrencyCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection is ignored, so this handler never sets the default currency to
            // empty.
            if (!string.IsNullOrEmpty(SelectedCurrency))
            {
                AppGlobalSettings.Instance.DefaultCurrency = SelectedCurrency;
            }
        }
    }
}
