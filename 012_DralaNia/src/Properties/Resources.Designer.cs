namespace DralaNia.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DralaNia.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ErrorMessage_Api_Limit {
            get {
                return ResourceManager.GetString("ErrorMessage_Api_Limit", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Database_FailsOpen_LoadNew {
            get {
                return ResourceManager.GetString("ErrorMessage_Database_FailsOpen_LoadNew", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Export_BeforeConversionMonth {
            get {
                return ResourceManager.GetString("ErrorMessage_Export_BeforeConversionMonth", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Export_CompanyFile_Password {
            get {
                return ResourceManager.GetString("ErrorMessage_Export_CompanyFile_Password", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Export_MyobDesktop_NotInstalled {
            get {
                return ResourceManager.GetString("ErrorMessage_Export_MyobDesktop_NotInstalled", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Export_NoItem {
            get {
                return ResourceManager.GetString("ErrorMessage_Export_NoItem", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Export_QuickbooksDesktop_NotInstalled {
            get {
                return ResourceManager.GetString("ErrorMessage_Export_QuickbooksDesktop_NotInstalled", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Export_QuickbooksDesktop_NotRunning {
            get {
                return ResourceManager.GetString("ErrorMessage_Export_QuickbooksDesktop_NotRunning", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Fails_ApplicationInitialize {
            get {
                return ResourceManager.GetString("ErrorMessage_Fails_ApplicationInitialize", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Fails_ExportDB {
            get {
                return ResourceManager.GetString("ErrorMessage_Fails_ExportDB", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Fails_ImportDB {
            get {
                return ResourceManager.GetString("ErrorMessage_Fails_ImportDB", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Fails_ImportFile {
            get {
                return ResourceManager.GetString("ErrorMessage_Fails_ImportFile", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Fails_LoadImage {
            get {
                return ResourceManager.GetString("ErrorMessage_Fails_LoadImage", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Fails_LoadImage_EncryptPDF {
            get {
                return ResourceManager.GetString("ErrorMessage_Fails_LoadImage_EncryptPDF", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Fails_LoadImage_UnsupportPDF {
            get {
                return ResourceManager.GetString("ErrorMessage_Fails_LoadImage_UnsupportPDF", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Myob_Classification {
            get {
                return ResourceManager.GetString("ErrorMessage_Myob_Classification", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Myob_Classification_retry {
            get {
                return ResourceManager.GetString("ErrorMessage_Myob_Classification_retry", resourceCulture);
            }
        }
        
        public static string ErrorMessage_MyobA_Classification {
            get {
                return ResourceManager.GetString("ErrorMessage_MyobA_Classification", resourceCulture);
            }
        }
        
        public static string ErrorMessage_MyobA_Classification_retry {
            get {
                return ResourceManager.GetString("ErrorMessage_MyobA_Classification_retry", resourceCulture);
            }
        }
        
        public static string ErrorMessage_MyobE_Classification {
            get {
                return ResourceManager.GetString("ErrorMessage_MyobE_Classification", resourceCulture);
            }
        }
        
        public static string ErrorMessage_MyobE_Classification_retry {
            get {
                return ResourceManager.GetString("ErrorMessage_MyobE_Classification_retry", resourceCulture);
            }
        }
        
        public static string ErrorMessage_OutofMemory {
            get {
                return ResourceManager.GetString("ErrorMessage_OutofMemory", resourceCulture);
            }
        }
        
        public static string ErrorMessage_QB_BankAccount_Required {
            get {
                return ResourceManager.GetString("ErrorMessage_QB_BankAccount_Required", resourceCulture);
            }
        }
        
        public static string ErrorMessage_QB_CreditcardAccount_Required {
            get {
                return ResourceManager.GetString("ErrorMessage_QB_CreditcardAccount_Required", resourceCulture);
            }
        }
        
        public static string ErrorMessage_QBO_CannotExport_WithSelectedSalesTax {
            get {
                return ResourceManager.GetString("ErrorMessage_QBO_CannotExport_WithSelectedSalesTax", resourceCulture);
            }
        }
        
        public static string ErrorMessage_QBO_NotSelectSalesTax {
            get {
                return ResourceManager.GetString("ErrorMessage_QBO_NotSelectSalesTax", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Xero_Classification {
            get {
                return ResourceManager.GetString("ErrorMessage_Xero_Classification", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Xero_Classification_retry {
            get {
                return ResourceManager.GetString("ErrorMessage_Xero_Classification_retry", resourceCulture);
            }
        }
        
        public static string ErrorMessage_Xero_ConnectionTimeOut {
            get {
                return ResourceManager.GetString("ErrorMessage_Xero_ConnectionTimeOut", resourceCulture);
            }
        }
        
        public static string HelpUrl {
            get {
                return ResourceManager.GetString("HelpUrl", resourceCulture);
            }
        }
        
        public static string ItemLabel_CardType {
            get {
                return ResourceManager.GetString("ItemLabel_CardType", resourceCulture);
            }
        }
        
        public static string ItemLabel_Classification {
            get {
                return ResourceManager.GetString("ItemLabel_Classification", resourceCulture);
            }
        }
        
        public static string ItemLabel_Date_Issued {
            get {
                return ResourceManager.GetString("ItemLabel_Date_Issued", resourceCulture);
            }
        }
        
        public static string ItemLabel_DueDate {
            get {
                return ResourceManager.GetString("ItemLabel_DueDate", resourceCulture);
            }
        }
        
        public static string ItemLabel_Exported_Not {
            get {
                return ResourceManager.GetString("ItemLabel_Exported_Not", resourceCulture);
            }
        }
        
        public static string ItemLabel_Exported_QuickbooksDesktop {
            get {
                return ResourceManager.GetString("ItemLabel_Exported_QuickbooksDesktop", resourceCulture);
            }
        }
        
        public static string ItemLabel_Exported_QuickbooksOnline {
            get {
                return ResourceManager.GetString("ItemLabel_Exported_QuickbooksOnline", resourceCulture);
            }
        }
        
        public static string ItemLabel_Exported_Quicken {
            get {
                return ResourceManager.GetString("ItemLabel_Exported_Quicken", resourceCulture);
            }
        }
        
        public static string ItemLabel_Exported_TurboTax {
            get {
                return ResourceManager.GetString("ItemLabel_Exported_TurboTax", resourceCulture);
            }
        }
        
        public static string ItemLabel_Exported_Xero {
            get {
                return ResourceManager.GetString("ItemLabel_Exported_Xero", resourceCulture);
            }
        }
        
        public static string ItemLabel_InvoiceNumber {
            get {
                return ResourceManager.GetString("ItemLabel_InvoiceNumber", resourceCulture);
            }
        }
        
        public static string ItemLabel_PaymentAccount {
            get {
                return ResourceManager.GetString("ItemLabel_PaymentAccount", resourceCulture);
            }
        }
        
        public static string ItemLabel_PaymentMethod {
            get {
                return ResourceManager.GetString("ItemLabel_PaymentMethod", resourceCulture);
            }
        }
        
        public static string ItemLabel_SubClassification {
            get {
                return ResourceManager.GetString("ItemLabel_SubClassification", resourceCulture);
            }
        }
        
        public static string ItemLabel_Tax_Category {
            get {
                return ResourceManager.GetString("ItemLabel_Tax_Category", resourceCulture);
            }
        }
        
        public static string ItemLabel_Tax_GST {
            get {
                return ResourceManager.GetString("ItemLabel_Tax_GST", resourceCulture);
            }
        }
        
        public static string ItemLabel_Tax_HST {
            get {
                return ResourceManager.GetString("ItemLabel_Tax_HST", resourceCulture);
            }
        }
        
        public static string ItemLabel_Tax_Other {
            get {
                return ResourceManager.GetString("ItemLabel_Tax_Other", resourceCulture);
            }
        }
        
        public static string ItemLabel_Tax_PST {
            get {
                return ResourceManager.GetString("ItemLabel_Tax_PST", resourceCulture);
            }
        }
        
        public static string ItemLabel_Tax_QST {
            get {
                return ResourceManager.GetString("ItemLabel_Tax_QST", resourceCulture);
            }
        }
        
        public static string ItemLabel_Terms {
            get {
                return ResourceManager.GetString("ItemLabel_Terms", resourceCulture);
            }
        }
        
        public static string ItemLabel_Tip {
            get {
                return ResourceManager.GetString("ItemLabel_Tip", resourceCulture);
            }
        }
        
        public static string ItemLabel_Total {
            get {
                return ResourceManager.GetString("ItemLabel_Total", resourceCulture);
            }
        }
        
        public static string ItemLabel_Vendor {
            get {
                return ResourceManager.GetString("ItemLabel_Vendor", resourceCulture);
            }
        }
        
        public static string MainWindow_Caption {
            get {
                return ResourceManager.GetString("MainWindow_Caption", resourceCulture);
            }
        }
        
        public static string MainWindowTitle {
            get {
                return ResourceManager.GetString("MainWindowTitle", resourceCulture);
            }
        }
        
        public static string Menu_About {
            get {
                return ResourceManager.GetString("Menu_About", resourceCulture);
            }
        }
        
        public static string Message_Confirm_Combine {
            get {
                return ResourceManager.GetString("Message_Confirm_Combine", resourceCulture);
            }
        }
        
        public static string Message_Confirm_CreateNewFolder {
            get {
                return ResourceManager.GetString("Message_Confirm_CreateNewFolder", resourceCulture);
            }
        }
        
        public static string Message_Confirm_Delete {
            get {
                return ResourceManager.GetString("Message_Confirm_Delete", resourceCulture);
            }
        }
        
        public static string Message_Confirm_ImportDB {
            get {
                return ResourceManager.GetString("Message_Confirm_ImportDB", resourceCulture);
            }
        }
        
        public static string Message_Database_FailsOpen_Invalid {
            get {
                return ResourceManager.GetString("Message_Database_FailsOpen_Invalid", resourceCulture);
            }
        }
        
        public static string Message_Database_FailsOpen_OldVersion {
            get {
                return ResourceManager.GetString("Message_Database_FailsOpen_OldVersion", resourceCulture);
            }
        }
        
        public static string MESSAGE_LICENSE_CONNECTION_ERR {
            get {
                return ResourceManager.GetString("MESSAGE_LICENSE_CONNECTION_ERR", resourceCulture);
            }
        }
        
        public static string Progress_Analyzing {
            get {
                return ResourceManager.GetString("Progress_Analyzing", resourceCulture);
            }
        }
        
        public static string Progress_Combine {
            get {
                return ResourceManager.GetString("Progress_Combine", resourceCulture);
            }
        }
        
        public static string Progress_Connecting {
            get {
                return ResourceManager.GetString("Progress_Connecting", resourceCulture);
            }
        }
        
        public static string Progress_Delete {
            get {
                return ResourceManager.GetString("Progress_Delete", resourceCulture);
            }
        }
        
        public static string Progress_Duplicate {
            get {
                return ResourceManager.GetString("Progress_Duplicate", resourceCulture);
            }
        }
        
        public static string Progress_Exporting {
            get {
                return ResourceManager.GetString("Progress_Exporting", resourceCulture);
            }
        }
        
        public static string Progress_Importing {
            get {
                return ResourceManager.GetString("Progress_Importing", resourceCulture);
            }
        }
        
        public static string Progress_OpeningQuickBooks {
            get {
                return ResourceManager.GetString("Progress_OpeningQuickBooks", resourceCulture);
            }
        }
        
        public static string Progress_Processing {
            get {
                return ResourceManager.GetString("Progress_Processing", resourceCulture);
            }
        }
        
        public static string Progress_Saving {
            get {
                return ResourceManager.GetString("Progress_Saving", resourceCulture);
            }
        }
        
        public static string Progress_Sending {
            get {
                return ResourceManager.GetString("Progress_Sending", resourceCulture);
            }
        }
        
        public static string QBO_Connect_IconName {
            get {
                return ResourceManager.GetString("QBO_Connect_IconName", resourceCulture);
            }
        }
        
        public static string Quickbooks_Online_LoginFailed {
            get {
                return ResourceManager.GetString("Quickbooks_Online_LoginFailed", resourceCulture);
            }
        }
        
        public static string Quickbooks_Online_LoginWindowTitle {
            get {
                return ResourceManager.GetString("Quickbooks_Online_LoginWindowTitle", resourceCulture);
            }
        }
        
        public static string Quicken_Account_Cash {
            get {
                return ResourceManager.GetString("Quicken_Account_Cash", resourceCulture);
            }
        }
        
        public static string SaveFileDialog_OverWrite_MsgFormat {
            get {
                return ResourceManager.GetString("SaveFileDialog_OverWrite_MsgFormat", resourceCulture);
            }
        }
        
        public static string SaveFileDialog_Title {
            get {
                return ResourceManager.GetString("SaveFileDialog_Title", resourceCulture);
            }
        }
        
        public static string SaveImage_FileNamePrefix_Invoice {
            get {
                return ResourceManager.GetString("SaveImage_FileNamePrefix_Invoice", resourceCulture);
            }
        }
        
        public static string SaveImage_FileNamePrefix_Receipt {
            get {
                return ResourceManager.GetString("SaveImage_FileNamePrefix_Receipt", resourceCulture);
            }
        }
        
        public static string SaveImage_FileNameScheme_None {
            get {
                return ResourceManager.GetString("SaveImage_FileNameScheme_None", resourceCulture);
            }
        }
        
        public static string SettingTab_Classification_ImportQuicken_Label {
            get {
                return ResourceManager.GetString("SettingTab_Classification_ImportQuicken_Label", resourceCulture);
            }
        }
        
        public static string String_TransferSuccess {
            get {
                return ResourceManager.GetString("String_TransferSuccess", resourceCulture);
            }
        }
        
        public static string Text_Connected {
            get {
                return ResourceManager.GetString("Text_Connected", resourceCulture);
            }
        }
        
        public static string Text_Disconnected {
            get {
                return ResourceManager.GetString("Text_Disconnected", resourceCulture);
            }
        }
        
        public static string Text_History {
            get {
                return ResourceManager.GetString("Text_History", resourceCulture);
            }
        }
        
        public static string Text_Suggest {
            get {
                return ResourceManager.GetString("Text_Suggest", resourceCulture);
            }
        }
        
        public static string WarningMessage_Export {
            get {
                return ResourceManager.GetString("WarningMessage_Export", resourceCulture);
            }
        }
        
        public static string WarningMessage_Export_ContainUnreviewed {
            get {
                return ResourceManager.GetString("WarningMessage_Export_ContainUnreviewed", resourceCulture);
            }
        }
        
        public static string WarningMessage_Export_TurboTax {
            get {
                return ResourceManager.GetString("WarningMessage_Export_TurboTax", resourceCulture);
            }
        }
        
        public static string WarningMessage_MyobA_Supplier_Created {
            get {
                return ResourceManager.GetString("WarningMessage_MyobA_Supplier_Created", resourceCulture);
            }
        }
        
        public static string WarningMessage_MyobA_Supplier_Created2 {
            get {
                return ResourceManager.GetString("WarningMessage_MyobA_Supplier_Created2", resourceCulture);
            }
        }
        
        public static string WarningReason_Export_CanadianDaller {
            get {
                return ResourceManager.GetString("WarningReason_Export_CanadianDaller", resourceCulture);
            }
        }
        
        public static string WarningReason_Export_ClassificationEmpty {
            get {
                return ResourceManager.GetString("WarningReason_Export_ClassificationEmpty", resourceCulture);
            }
        }
        
        public static string WarningReason_Export_PaymentAccountEmpty {
            get {
                return ResourceManager.GetString("WarningReason_Export_PaymentAccountEmpty", resourceCulture);
            }
        }
        
        public static string WarningReason_Export_TaxCategoryEmpty {
            get {
                return ResourceManager.GetString("WarningReason_Export_TaxCategoryEmpty", resourceCulture);
            }
        }
        
        public static string WarningReason_Export_VendorEmpty {
            get {
                return ResourceManager.GetString("WarningReason_Export_VendorEmpty", resourceCulture);
            }
        }
    }
}
