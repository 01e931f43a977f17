/*
 * Static helpers for the receipt screens: opening the receipt database with user prompts, locating
 * stored images, copying one ReceiptInfo onto another by reflection, and mapping rotation and
 * document-type enums between the UI, database and OCR layers. They also test receipts against
 * list filters and free search text. The text search runs a fixed table of per-field getters.
 * Dates, amounts and the tax category are formatted with the current culture, so a query matches
 * the formatted text rather than the raw value. Both image-path helpers root names at
 * SpecialPath.ReceiptDBImageFolder.
 */
using Mivolix.OCR.Accounting;
using Mivolix.OCR.Parameter;
using ReceiptDB;
using ReceiptDB.Model;
using DralaNia.View;
using DralaNia.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DralaNia
{
    public class ReceiptUtility
    {
        /// <summary>
        /// Signature of the per-field getters that IsMatchSearchText runs over one receipt.
        /// </summary>
        private delegate string GetReceiptValueString(ReceiptInfo receiptInfo);

        /// <summary>
        /// Opens the database at path and returns whether that succeeded. InitializeDataBase
        /// reports each problem by calling the lambda with an error kind and receives its bool
        /// reply. That reply is true only after a Yes answer, or for an upgrade when skipUpgradeMsg
        /// is set.
        /// </summary>
        public static bool InitializeDataBaseAndShowMessage(string path, bool skipUpgradeMsg = false)
        {
            // Cleared only on FileIsNewer, which already shows its own error box, so the generic
            // failure box at the end is not shown a second time.
            bool isShowShuttodownMessage = true;
            var isInitDB = ReceiptDB.ReceiptDataBase.InitializeDataBase(path, err =>
            {
                bool isContinue = false;

                // Dispatcher.Invoke runs the prompt on the UI thread and blocks until it closes,
                // so isContinue is set before the lambda returns it, even when InitializeDataBase
                // calls back from another thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    switch (err)
                    {
                        // A newer file gets only an OK box, and isContinue stays false.
                        case ReceiptDataBase.InitizaliseError.FileIsNewer:
                            {
                                var msg = Properties.Resources.ErrorMessage_Database_FailsOpen_LoadNew;
                                var title = Properties.Resources.MainWindowTitle;
                                MessageBox.Show(Application.Current.MainWindow, msg, title, MessageBoxButton.OK, MessageBoxImage.Error);
                                isShowShuttodownMessage = false;
                            }
                            break;

                        case ReceiptDataBase.InitizaliseError.UpgradeNeeded:
                            {
                                // With skipUpgradeMsg set, the upgrade is accepted without asking.
                                if (skipUpgradeMsg)
                                {
                                    isContinue = true;
                                }
                                else
                                {
                                    string msg = Properties.Resources.Message_Database_FailsOpen_OldVersion;
                                    string title = Properties.Resources.MainWindowTitle;
                                    // Only a Yes answer sets isContinue; closing the box or
                                    // answering No leaves it false.
                                    if (MessageBox.Show(Application.Current.MainWindow, msg, title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                    {
                                        isContinue = true;
                                    }
                                }
                            }
                            break;

                        case ReceiptDataBase.InitizaliseError.Others:
                        // Others and any error kind not listed ask the same Yes/No question.
                        default:
                            {
                                string msg = Properties.Resources.Message_Database_FailsOpen_Invalid;
                                string title = Properties.Resources.MainWindowTitle;
                                if (MessageBox.Show(Application.Current.MainWindow, msg, title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                {
                                    isContinue = true;
                                }
                            }
                            break;
                    }
                });
                return isContinue;
            });
            // On failure the generic initialization error follows, unless FileIsNewer already
            // reported the problem.
            if (!isInitDB)
            {
                if (isShowShuttodownMessage)
                {
                    string msg = Properties.Resources.ErrorMessage_Fails_ApplicationInitialize;
                    string title = Properties.Resources.MainWindowTitle;
                    Application.Current.Dispatcher.Invoke(() =>
                    MessageBox.Show(Application.Current.MainWindow, msg, title, MessageBoxButton.OK, MessageBoxImage.Error));
                }
            }
            // The result comes straight from InitializeDataBase; the prompts above change it only
            // through the replies they return.
            return isInitDB;
        }

        /// <summary>
        /// Joins a stored image name onto the image store folder. A null info or any exception from
        /// Path.Combine yields an empty string instead of throwing.
        /// </summary>
        public static string ImageFilePath(ImageInfo info)
        {
            try
            {
                return Path.Combine(SpecialPath.ReceiptDBImageFolder, info.ImageFile);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Lazily yields the full paths of a receipt's stored images and skips any image whose file
        /// is not on disk. Because this is an iterator, the database is queried only when the
        /// result is enumerated, and again on each new enumeration.
        /// </summary>
        public static IEnumerable<string> ReceiptFiles(ReceiptDataBase dataBase, ReceiptInfo receiptInfo)
        {
            foreach (var image in dataBase.EnumReceiptImages(receiptInfo.Id))
            {
                string path = Path.Combine(SpecialPath.ReceiptDBImageFolder, image.ImageFile);
                // The file check happens at enumeration time, so a file removed later is not
                // reflected in paths already yielded.
                if (File.Exists(path))
                {
                    yield return path;
                }
            }
        }

        /// <summary>
        /// Copies public properties and fields of srcInfo onto the same-named public properties and
        /// fields of dstInfo by reflection, using the runtime types of both objects. It returns
        /// false without copying when either is null or srcInfo.Equals(dstInfo) holds. It also
        /// returns false when any get or set throws, for example on a destination property without
        /// a setter or a type mismatch, and values copied before that point stay in dstInfo. Names
        /// present on only one side are skipped.
        /// </summary>
        public static bool CopyReceiptInfo(ReceiptInfo srcInfo, ref ReceiptInfo dstInfo)
        {
            if (srcInfo is null || dstInfo is null || srcInfo.Equals(dstInfo)) return false;

            Type dstType = dstInfo.GetType();
            var props = dstType.GetProperties();
            Type srcType = srcInfo.GetType();
            try
            {
                foreach (var dstProp in props)
                {
                    // Names are compared case-sensitively, and the source members are looked up
                    // again for each destination member.
                    var srcProps = srcType.GetProperties().Where(v => v.Name == dstProp.Name);
                    foreach (var srcProp in srcProps)
                    {
                        dstProp.SetValue(dstInfo, srcProp.GetValue(srcInfo));
                    }
                    var srcFields = srcType.GetFields().Where(v => v.Name == dstProp.Name);
                    foreach (var srcField in srcFields)
                    {
                        dstProp.SetValue(dstInfo, srcField.GetValue(srcInfo));
                    }
                }
                // The second pass covers public fields of the destination, read from same-named
                // source properties or fields.
                var dstFields = dstType.GetFields();
                foreach (var dstField in dstFields)
                {
                    var srcProps = srcType.GetProperties().Where(v => v.Name == dstField.Name);
                    foreach (var srcProp in srcProps)
                    {
                        dstField.SetValue(dstInfo, srcProp.GetValue(srcInfo));
                    }
                    var srcFields = srcType.GetFields().Where(v => v.Name == dstField.Name);
                    foreach (var srcField in srcFields)
                    {
                        dstField.SetValue(dstInfo, srcField.GetValue(srcInfo));
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Receipt and Invoice map one to one; every other document type maps to AutoDetection.
        /// </summary>
        public static AccountingOcrType ConvertDBDocumentTypeToOCrType(AccountingDocumentType documentType)
        {
            switch (documentType)
            {
                case AccountingDocumentType.Receipt:
                    return AccountingOcrType.Receipt;
                case AccountingDocumentType.Invoice:
                    return AccountingOcrType.Invoice;
                default:
                    return AccountingOcrType.AutoDetection;
            }
        }

        /// <summary>
        /// Maps the UI rotation to an OCR angle: Rotate90 gives Right, Rotate180 gives UpSideDown,
        /// Rotate270 gives Left, and Rotate0 or any other value gives None.
        /// </summary>
        public static RotationAngle ConvertRotationUItoOCR(Rotation rotate)
        {
            var angle = RotationAngle.None;
            if (rotate == Rotation.Rotate90)
            {
                angle = RotationAngle.Right;
            }
            else if (rotate == Rotation.Rotate180)
            {
                angle = RotationAngle.UpSideDown;
            }
            else if (rotate == Rotation.Rotate270)
            {
                angle = RotationAngle.Left;
            }
            return angle;
        }

        /// <summary>
        /// Maps a stored rotation to the UI value; anything other than Rotate90, Rotate180 or
        /// Rotate270 becomes Rotate0.
        /// </summary>
        public static Rotation ConvertRotationDBtoUI(RotateType rotateType)
        {
            var rotate = Rotation.Rotate0;
            if (rotateType == RotateType.Rotate90)
            {
                rotate = Rotation.Rotate90;
            }
            else if (rotateType == RotateType.Rotate180)
            {
                rotate = Rotation.Rotate180;
            }
            else if (rotateType == RotateType.Rotate270)
            {
                rotate = Rotation.Rotate270;
            }
            return rotate;
        }

        /// <summary>
        /// Inverse of ConvertRotationDBtoUI with the same Rotate0 fallback, so a DB to UI to DB
        /// round trip keeps Rotate90, Rotate180 and Rotate270 unchanged.
        /// </summary>
        public static RotateType ConvertRotationUItoDB(Rotation rotate)
        {
            var rotateType = RotateType.Rotate0;
            if (rotate == Rotation.Rotate90)
            {
                rotateType = RotateType.Rotate90;
            }
            else if (rotate == Rotation.Rotate180)
            {
                rotateType = RotateType.Rotate180;
            }
            else if (rotate == Rotation.Rotate270)
            {
                rotateType = RotateType.Rotate270;
            }
            return rotateType;
        }

        /// <summary>
        /// Degrees for a stored rotation, for example Rotate270 gives 270.0; any other value gives
        /// 0.0.
        /// </summary>
        public static double ConvertRotationDBtoAngle(RotateType rotateType)
        {
            if (rotateType == RotateType.Rotate90)
            {
                return 90.0;
            }
            else if (rotateType == RotateType.Rotate180)
            {
                return 180.0;
            }
            else if (rotateType == RotateType.Rotate270)
            {
                return 270.0;
            }
            return 0.0;
        }

        /// <summary>
        /// Tests a receipt against a list filter. A null receipt matches only All and UnExported;
        /// every other filter needs a non-null receipt, and an unknown filter value falls through
        /// to false.
        /// </summary>
        public static bool IsMatchFilterType(ReceiptInfo receiptInfo, FilterType filterType)
        {
            switch (filterType)
            {
                case FilterType.All:
                    return true;

                case FilterType.NotReviewed:
                    // The <= comparison uses the enum's underlying values, so Initial and any
                    // status with a lower value count as not reviewed.
                    if (!(receiptInfo is null) && receiptInfo.Status <= DocumentStatus.Initial)
                    {
                        return true;
                    }
                    break;

                case FilterType.Reviewed:
                    if (!(receiptInfo is null) && receiptInfo.Status == DocumentStatus.Reviewed)
                    {
                        return true;
                    }
                    break;

                case FilterType.Exported:
                    // Any positive ExportedState counts as exported, and a null receipt reads as 0
                    // here. A negative value matches neither Exported nor UnExported.
                    if ((receiptInfo?.ExportedState ?? 0) > 0)
                    {
                        return true;
                    }
                    break;

                case FilterType.UnExported:
                    if (receiptInfo is null || receiptInfo.ExportedState == 0)
                    {
                        return true;
                    }
                    break;

                case FilterType.Receipt:
                    if (!(receiptInfo is null) && receiptInfo.DocumentType == AccountingDocumentType.Receipt)
                    {
                        return true;
                    }
                    break;

                case FilterType.Invoice:
                    if (!(receiptInfo is null) && receiptInfo.DocumentType == AccountingDocumentType.Invoice)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive substring search over the fields in the table below. A null or empty
        /// searchText matches every receipt; otherwise the first field whose text contains the
        /// query returns true.
        /// </summary>
        public static bool IsMatchSearchText(ReceiptInfo receiptInfo, string searchText)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                return true;
            }

            // Each getter turns one field into the text the search sees; a getter that returns
            // null or empty is skipped. Fields that are not in this array, such as the exported
            // state, cannot be found by search.
            var getReceiptStrings = new GetReceiptValueString[]
            {
                GetCreatedDateString,
                GetModifiedDateString,
                GetDateIssuedString,
                GetVendorString,
                GetInvoiceNoString,
                GetTermsString,
                GetDueDateString,
                GetCategoryString,
                GetSubCategoryString,
                GetCurrencyString,
                GetTotalString,
                GetTaxString,
                GetTax_GSTString,
                GetTax_HSTString,
                GetTax_PSTString,
                GetTax_QSTString,
                GetTax_OtherString,
                GetSalesTaxString,
                GetTaxCategoryString,
                GetTipString,
                GetDescriptionString,
                GetPaymentAccountString,
                GetCardTypeString,
                GetCardNumberString,
                GetCommentsString,
            };

            // ToLower uses the current culture for both the query and each field, so case folds
            // the same way on both sides of Contains.
            searchText = searchText.ToLower();

            foreach (var getReceiptString in getReceiptStrings)
            {
                var text = getReceiptString(receiptInfo);
                if (!string.IsNullOrEmpty(text) && text.ToLower().Contains(searchText))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The "DateTime" parameter selects the converter's format; the modified and due dates pass
        /// the same value, while the issued date passes null.
        /// </summary>
        public static string GetCreatedDateString(ReceiptInfo receiptInfo)
        {
            var converter = new DateTimeToStringConverter();
            return converter.Convert(receiptInfo.CreatedDate, receiptInfo.CreatedDate.GetType(),
                    "DateTime", System.Globalization.CultureInfo.CurrentCulture).ToString();
        }

        public static string GetModifiedDateString(ReceiptInfo receiptInfo)
        {
            var converter = new DateTimeToStringConverter();
            return converter.Convert(receiptInfo.ModifiedDate, receiptInfo.ModifiedDate.GetType(),
                    "DateTime", System.Globalization.CultureInfo.CurrentCulture).ToString();
        }

        /// <summary>
        /// Returns empty when DateIssued has no value, so the converter only ever receives a set
        /// date.
        /// </summary>
        public static string GetDateIssuedString(ReceiptInfo receiptInfo)
        {
            if (receiptInfo.DateIssued.HasValue)
            {
                var converter = new DateTimeToStringConverter();
                return converter.Convert(receiptInfo.DateIssued, receiptInfo.DateIssued.GetType(),
                        null, System.Globalization.CultureInfo.CurrentCulture).ToString();
            }
            return string.Empty;
        }

        public static string GetVendorString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Vendor;
        }

        public static string GetCategoryString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Category;
        }

        public static string GetSubCategoryString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.SubCategory;
        }

        public static string GetCurrencyString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Currency;
        }

        /// <summary>
        /// "N2" gives two decimals with the culture's group separator. For example, 1234.5 becomes
        /// "1,234.50" under en-US, so a search for "1,234" finds it but "1234.5" does not.
        /// </summary>
        public static string GetTotalString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Total.ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
        }

        public static string GetTaxString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Tax.ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
        }

        public static string GetTax_GSTString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Tax_GST.ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
        }

        public static string GetTax_HSTString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Tax_HST.ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
        }

        public static string GetTax_PSTString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Tax_PST.ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
        }

        public static string GetTax_QSTString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Tax_QST.ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
        }

        public static string GetTax_OtherString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Tax_Other.ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
        }

        public static string GetSalesTaxString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.SalesTax;
        }

        /// <summary>
        /// Uses the same converter as the tax-category naming item, so the search text equals that
        /// file-name segment before its "_" prefix and character replacement.
        /// </summary>
        public static string GetTaxCategoryString(ReceiptInfo receiptInfo)
        {
            var converter = new ReceiptTaxCategoryToStringConverter();
            return converter.Convert(receiptInfo.TaxCategory, receiptInfo.TaxCategory.GetType(),
                    null, System.Globalization.CultureInfo.CurrentCulture).ToString();
        }

        /// <summary>
        /// Tip is searchable only on receipts; any other document type, or a null receipt, gives an
        /// empty string.
        /// </summary>
        public static string GetTipString(ReceiptInfo receiptInfo)
        {
            if (!(receiptInfo is null) && receiptInfo.DocumentType == AccountingDocumentType.Receipt)
            {
                return receiptInfo.Tip.ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
            }
            return string.Empty;
        }

        public static string GetCardTypeString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.CardType;
        }

        public static string GetCardNumberString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.CardNumber;
        }

        public static string GetCommentsString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Comments;
        }

        /// <summary>
        /// Hands the whole receipt, not a single field, to ExportedStateConverter.
        /// </summary>
        public static string GetExportedStateString(ReceiptInfo receiptInfo)
        {
            var converter = new ExportedStateConverter();
            return converter.Convert(receiptInfo, receiptInfo.GetType(), null,
                                      System.Globalization.CultureInfo.CurrentCulture).ToString();
        }

        public static string GetInvoiceNoString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.InvoiceNo;
        }

        /// <summary>
        /// Terms count only for invoices; for other types an empty string keeps them out of the
        /// search.
        /// </summary>
        public static string GetTermsString(ReceiptInfo receiptInfo)
        {
            if (!(receiptInfo is null) && receiptInfo.DocumentType == AccountingDocumentType.Invoice)
            {
                return receiptInfo.Terms.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns empty when no due date is set; otherwise the date is formatted with the same
        /// "DateTime" parameter as the created date.
        /// </summary>
        public static string GetDueDateString(ReceiptInfo receiptInfo)
        {
            if (!receiptInfo.DueDate.HasValue) return string.Empty;

            var converter = new DateTimeToStringConverter();
            return converter.Convert(receiptInfo.DueDate, receiptInfo.DueDate.GetType(),
                  "DateTime", System.Globalization.CultureInfo.CurrentCulture).ToString();
        }

        public static string GetDescriptionString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.Description;
        }

        public static string GetPaymentAccountString(ReceiptInfo receiptInfo)
        {
            return receiptInfo.PaymentAccount;
        }

        /// <summary>
        /// EnumToStringConverter receives the value together with a prefix as its parameter;
        /// GetTaxTypeString follows the same pattern with its own prefix.
        /// </summary>
        public static string GetExpenseTypeString(ExpenseType expenseType)
        {
            var converter = new EnumToStringConverter();
            return converter.Convert(expenseType, expenseType.GetType(),
                                     "ItemLabel_ExpenseType_",
                                     System.Globalization.CultureInfo.CurrentCulture).ToString();
        }

        public static string GetTaxTypeString(TaxType taxType)
        {
            var converter = new EnumToStringConverter();
            return converter.Convert(taxType, taxType.GetType(),
                                     "ItemLabel_TaxType_",
                                     System.Globalization.CultureInfo.CurrentCulture).ToString();
        }

        /// <summary>
        /// Returns the stored rectangle for the field whose name matches a case label exactly. An
        /// unknown name or a null receipt gives null, so callers must handle a missing rectangle.
        /// </summary>
        public static DBRect GetDBRect(ReceiptInfo receiptInfo, string propertyName)
        {
            DBRect dbRect = null;
            switch (propertyName)
            {
                case "Vendor":
                    dbRect = receiptInfo?.VendorRect;
                    break;

                case "DateIssued":
                    dbRect = receiptInfo?.DateIssuedRect;
                    break;

                case "Total":
                    dbRect = receiptInfo?.TotalRect;
                    break;

                case "Tax":
                    dbRect = receiptInfo?.TaxRect;
                    break;

                case "Tax_GST":
                    dbRect = receiptInfo?.Tax_GSTRect;
                    break;

                case "Tax_HST":
                    dbRect = receiptInfo?.Tax_HSTRect;
                    break;

                case "Tax_PST":
                    dbRect = receiptInfo?.Tax_PSTRect;
                    break;

                case "Tax_QST":
                    dbRect = receiptInfo?.Tax_QSTRect;
                    break;

                case "Tax_Other":
                    dbRect = receiptInfo?.Tax_OtherRect;
                    break;

                case "CardType":
                    dbRect = receiptInfo?.CardTypeRect;
                    break;

                case "CardNumber":
                    dbRect = receiptInfo?.CardNumberRect;
                    break;

                case "InvoiceNo":
                    dbRect = receiptInfo?.InvoiceNoRect;
                    break;

                case "Terms":
                    dbRect = receiptInfo?.TermsRect;
                    break;

                case "DueDate":
                    dbRect = receiptInfo?.DueDateRect;
                    break;
                default:
                    break;
            }
            return dbRect;
        }

        /// <summary>
        /// Looks up the file-name prefix for saved images in the resources; any type other than
        /// Receipt or Invoice gives an empty prefix.
        /// </summary>
        public static string GetSaveImagePrefix(AccountingDocumentType documentType)
        {
            string name = string.Empty;
            if (documentType == AccountingDocumentType.Receipt)
                name = Properties.Resources.SaveImage_FileNamePrefix_Receipt;
            else if (documentType == AccountingDocumentType.Invoice)
                name = Properties.Resources.SaveImage_FileNamePrefix_Invoice;

            return name;
        }
    }
}
