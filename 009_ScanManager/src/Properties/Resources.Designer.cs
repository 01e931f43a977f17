namespace ScanManager.Properties {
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ScanManager.Properties.Resources", typeof(Resources).Assembly);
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
        
        public static string ACTION_BACK {
            get {
                return ResourceManager.GetString("ACTION_BACK", resourceCulture);
            }
        }
        
        public static string ACTION_DESC {
            get {
                return ResourceManager.GetString("ACTION_DESC", resourceCulture);
            }
        }
        
        public static string ACTION_DESTINATION_SETTING {
            get {
                return ResourceManager.GetString("ACTION_DESTINATION_SETTING", resourceCulture);
            }
        }
        
        public static string ACTION_DESTINATIONS {
            get {
                return ResourceManager.GetString("ACTION_DESTINATIONS", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_ACCOUNTLABEL {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_ACCOUNTLABEL", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_BCC {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_BCC", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_BODY {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_BODY", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_CC {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_CC", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_DESC {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_DESC", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_DESC1 {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_DESC1", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_NOBODY {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_NOBODY", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_NORECEPIENT {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_NORECEPIENT", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_SAVESETTING {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_SAVESETTING", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_SETTING {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_SETTING", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_SIZEOVER {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_SIZEOVER", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_SUBJECT {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_SUBJECT", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_TITLE {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_TITLE", resourceCulture);
            }
        }
        
        public static string ACTION_GMAIL_TO {
            get {
                return ResourceManager.GetString("ACTION_GMAIL_TO", resourceCulture);
            }
        }
        
        public static string ACTION_GOOGLE_LOGIN {
            get {
                return ResourceManager.GetString("ACTION_GOOGLE_LOGIN", resourceCulture);
            }
        }
        
        public static string ACTION_NOTICE_RECEIPT {
            get {
                return ResourceManager.GetString("ACTION_NOTICE_RECEIPT", resourceCulture);
            }
        }
        
        public static string ACTION_NOTICE_RECEIPT_DESC {
            get {
                return ResourceManager.GetString("ACTION_NOTICE_RECEIPT_DESC", resourceCulture);
            }
        }
        
        public static string ACTION_NOTICE_RECEIPT_NO_CREDIT {
            get {
                return ResourceManager.GetString("ACTION_NOTICE_RECEIPT_NO_CREDIT", resourceCulture);
            }
        }
        
        public static string ACTION_TITLE {
            get {
                return ResourceManager.GetString("ACTION_TITLE", resourceCulture);
            }
        }
        
        public static string ADD_DEVICE_BY_IPADDRESS_DESC {
            get {
                return ResourceManager.GetString("ADD_DEVICE_BY_IPADDRESS_DESC", resourceCulture);
            }
        }
        
        public static string ADD_DEVICE_BY_IPADDRESS_LINK {
            get {
                return ResourceManager.GetString("ADD_DEVICE_BY_IPADDRESS_LINK", resourceCulture);
            }
        }
        
        public static string Analysing_Label {
            get {
                return ResourceManager.GetString("Analysing_Label", resourceCulture);
            }
        }
        
        public static string APP_CONFIG {
            get {
                return ResourceManager.GetString("APP_CONFIG", resourceCulture);
            }
        }
        
        public static string BEFORE_RECEIPTTRIAL_PERIOD {
            get {
                return ResourceManager.GetString("BEFORE_RECEIPTTRIAL_PERIOD", resourceCulture);
            }
        }
        
        public static string BUTTON_RE_AUTHENTICATE {
            get {
                return ResourceManager.GetString("BUTTON_RE_AUTHENTICATE", resourceCulture);
            }
        }
        
        public static string BUTTON_RUN_AS_READONLY {
            get {
                return ResourceManager.GetString("BUTTON_RUN_AS_READONLY", resourceCulture);
            }
        }
        
        public static string CANCEL {
            get {
                return ResourceManager.GetString("CANCEL", resourceCulture);
            }
        }
        
        public static string CLOSE {
            get {
                return ResourceManager.GetString("CLOSE", resourceCulture);
            }
        }
        
        public static string CONFIG_ALL_ACTION {
            get {
                return ResourceManager.GetString("CONFIG_ALL_ACTION", resourceCulture);
            }
        }
        
        public static string CONFIG_APP_SETTING {
            get {
                return ResourceManager.GetString("CONFIG_APP_SETTING", resourceCulture);
            }
        }
        
        public static string CONFIG_CHECK_ON {
            get {
                return ResourceManager.GetString("CONFIG_CHECK_ON", resourceCulture);
            }
        }
        
        public static string CONFIG_DESTINATION {
            get {
                return ResourceManager.GetString("CONFIG_DESTINATION", resourceCulture);
            }
        }
        
        public static string CONFIG_DEVICE_SETTING {
            get {
                return ResourceManager.GetString("CONFIG_DEVICE_SETTING", resourceCulture);
            }
        }
        
        public static string CONFIG_DEVICE_SETTING_DESC {
            get {
                return ResourceManager.GetString("CONFIG_DEVICE_SETTING_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_ENHANCEMENT {
            get {
                return ResourceManager.GetString("CONFIG_ENHANCEMENT", resourceCulture);
            }
        }
        
        public static string CONFIG_ENHANCEMENT_AUTO {
            get {
                return ResourceManager.GetString("CONFIG_ENHANCEMENT_AUTO", resourceCulture);
            }
        }
        
        public static string CONFIG_ENHANCEMENT_AUTO_DESC {
            get {
                return ResourceManager.GetString("CONFIG_ENHANCEMENT_AUTO_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_ENHANCEMENT_REDEYE {
            get {
                return ResourceManager.GetString("CONFIG_ENHANCEMENT_REDEYE", resourceCulture);
            }
        }
        
        public static string CONFIG_ENHANCEMENT_REDEYE_DESC {
            get {
                return ResourceManager.GetString("CONFIG_ENHANCEMENT_REDEYE_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_ENHANCEMENT_RESTORE {
            get {
                return ResourceManager.GetString("CONFIG_ENHANCEMENT_RESTORE", resourceCulture);
            }
        }
        
        public static string CONFIG_ENHANCEMENT_RESTORE_DESC {
            get {
                return ResourceManager.GetString("CONFIG_ENHANCEMENT_RESTORE_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_AUTOMATIC_DESC {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_AUTOMATIC_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_COUNTER {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_COUNTER", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_DATE_DESC {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_DATE_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_DEFAULT_SUBJECT {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_DEFAULT_SUBJECT", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_EXAMPLE {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_EXAMPLE", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_FIRST {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_FIRST", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_FORMAT {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_FORMAT", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_NONE {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_NONE", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_OCRLANG {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_OCRLANG", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_SETTING {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_SETTING", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_SUBJECT_DESC {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_SUBJECT_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_FILENAME_TIME {
            get {
                return ResourceManager.GetString("CONFIG_FILENAME_TIME", resourceCulture);
            }
        }
        
        public static string CONFIG_LICENSE_ACTIVATE {
            get {
                return ResourceManager.GetString("CONFIG_LICENSE_ACTIVATE", resourceCulture);
            }
        }
        
        public static string CONFIG_LICENSE_DEACTIVATE {
            get {
                return ResourceManager.GetString("CONFIG_LICENSE_DEACTIVATE", resourceCulture);
            }
        }
        
        public static string CONFIG_LICENSE_SETTING_TAB {
            get {
                return ResourceManager.GetString("CONFIG_LICENSE_SETTING_TAB", resourceCulture);
            }
        }
        
        public static string CONFIG_LICENSE_STATUS {
            get {
                return ResourceManager.GetString("CONFIG_LICENSE_STATUS", resourceCulture);
            }
        }
        
        public static string CONFIG_LICENSE_STATUS_ACTIVATED {
            get {
                return ResourceManager.GetString("CONFIG_LICENSE_STATUS_ACTIVATED", resourceCulture);
            }
        }
        
        public static string CONFIG_LICENSE_STATUS_NOT_ACTIVATED {
            get {
                return ResourceManager.GetString("CONFIG_LICENSE_STATUS_NOT_ACTIVATED", resourceCulture);
            }
        }
        
        public static string CONFIG_NETWORK_SCAN_SETTING {
            get {
                return ResourceManager.GetString("CONFIG_NETWORK_SCAN_SETTING", resourceCulture);
            }
        }
        
        public static string CONFIG_OPEN_FOLDER_AFTERFINISH {
            get {
                return ResourceManager.GetString("CONFIG_OPEN_FOLDER_AFTERFINISH", resourceCulture);
            }
        }
        
        public static string CONFIG_OTHER_SETTING {
            get {
                return ResourceManager.GetString("CONFIG_OTHER_SETTING", resourceCulture);
            }
        }
        
        public static string CONFIG_PC_CHANGE {
            get {
                return ResourceManager.GetString("CONFIG_PC_CHANGE", resourceCulture);
            }
        }
        
        public static string CONFIG_PC_NAME {
            get {
                return ResourceManager.GetString("CONFIG_PC_NAME", resourceCulture);
            }
        }
        
        public static string CONFIG_PC_NAME_WITH_STRING_TYPE {
            get {
                return ResourceManager.GetString("CONFIG_PC_NAME_WITH_STRING_TYPE", resourceCulture);
            }
        }
        
        public static string CONFIG_SAVE_DETAIL {
            get {
                return ResourceManager.GetString("CONFIG_SAVE_DETAIL", resourceCulture);
            }
        }
        
        public static string CONFIG_SAVE_JPEG {
            get {
                return ResourceManager.GetString("CONFIG_SAVE_JPEG", resourceCulture);
            }
        }
        
        public static string CONFIG_SAVE_PDF {
            get {
                return ResourceManager.GetString("CONFIG_SAVE_PDF", resourceCulture);
            }
        }
        
        public static string CONFIG_SAVE_SETTING {
            get {
                return ResourceManager.GetString("CONFIG_SAVE_SETTING", resourceCulture);
            }
        }
        
        public static string CONFIG_SAVE_TIFF {
            get {
                return ResourceManager.GetString("CONFIG_SAVE_TIFF", resourceCulture);
            }
        }
        
        public static string CONFIG_SCAN_SETTING {
            get {
                return ResourceManager.GetString("CONFIG_SCAN_SETTING", resourceCulture);
            }
        }
        
        public static string CONFIG_SCAN_SETTING_DESC {
            get {
                return ResourceManager.GetString("CONFIG_SCAN_SETTING_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_SCAN_TYPE_ADVANCED {
            get {
                return ResourceManager.GetString("CONFIG_SCAN_TYPE_ADVANCED", resourceCulture);
            }
        }
        
        public static string CONFIG_SCAN_TYPE_ADVANCED_DESC {
            get {
                return ResourceManager.GetString("CONFIG_SCAN_TYPE_ADVANCED_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_SCAN_TYPE_AUTO {
            get {
                return ResourceManager.GetString("CONFIG_SCAN_TYPE_AUTO", resourceCulture);
            }
        }
        
        public static string CONFIG_SCAN_TYPE_AUTO_DESC {
            get {
                return ResourceManager.GetString("CONFIG_SCAN_TYPE_AUTO_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_SCAN_TYPE_CUSTOM {
            get {
                return ResourceManager.GetString("CONFIG_SCAN_TYPE_CUSTOM", resourceCulture);
            }
        }
        
        public static string CONFIG_SCAN_TYPE_CUSTOM_DESC {
            get {
                return ResourceManager.GetString("CONFIG_SCAN_TYPE_CUSTOM_DESC", resourceCulture);
            }
        }
        
        public static string CONFIG_SCAN_TYPE_CUSTOM_SETTING {
            get {
                return ResourceManager.GetString("CONFIG_SCAN_TYPE_CUSTOM_SETTING", resourceCulture);
            }
        }
        
        public static string CONFIG_SCANMANAGER {
            get {
                return ResourceManager.GetString("CONFIG_SCANMANAGER", resourceCulture);
            }
        }
        
        public static string CONFIG_SCANNER {
            get {
                return ResourceManager.GetString("CONFIG_SCANNER", resourceCulture);
            }
        }
        
        public static string CONFIG_SCANNER_CHANGE {
            get {
                return ResourceManager.GetString("CONFIG_SCANNER_CHANGE", resourceCulture);
            }
        }
        
        public static string CONFIG_SCANNER_SETTING {
            get {
                return ResourceManager.GetString("CONFIG_SCANNER_SETTING", resourceCulture);
            }
        }
        
        public static string CONFIG_SELECT_SCANAPP {
            get {
                return ResourceManager.GetString("CONFIG_SELECT_SCANAPP", resourceCulture);
            }
        }
        
        public static string CONFIG_SELECT_SCANAPP_DESC {
            get {
                return ResourceManager.GetString("CONFIG_SELECT_SCANAPP_DESC", resourceCulture);
            }
        }
        
        public static string CROP_ANGLE_TOOLTIP {
            get {
                return ResourceManager.GetString("CROP_ANGLE_TOOLTIP", resourceCulture);
            }
        }
        
        public static string CROP_ASPECT_CUSTOM {
            get {
                return ResourceManager.GetString("CROP_ASPECT_CUSTOM", resourceCulture);
            }
        }
        
        public static string CROP_ASPECT_LANDSCAPE {
            get {
                return ResourceManager.GetString("CROP_ASPECT_LANDSCAPE", resourceCulture);
            }
        }
        
        public static string CROP_ASPECT_PORTRAIT {
            get {
                return ResourceManager.GetString("CROP_ASPECT_PORTRAIT", resourceCulture);
            }
        }
        
        public static string CROP_ASPECT_RATIO {
            get {
                return ResourceManager.GetString("CROP_ASPECT_RATIO", resourceCulture);
            }
        }
        
        public static string CROP_ASPECT_SOURCEIMAGE {
            get {
                return ResourceManager.GetString("CROP_ASPECT_SOURCEIMAGE", resourceCulture);
            }
        }
        
        public static string CROP_ASPECT_SQUARE {
            get {
                return ResourceManager.GetString("CROP_ASPECT_SQUARE", resourceCulture);
            }
        }
        
        public static string CROP_ASPECT_WIDESCREEN {
            get {
                return ResourceManager.GetString("CROP_ASPECT_WIDESCREEN", resourceCulture);
            }
        }
        
        public static string CROP_WINDOW_CAPTION {
            get {
                return ResourceManager.GetString("CROP_WINDOW_CAPTION", resourceCulture);
            }
        }
        
        public static string CROP_WINDOW_DESC {
            get {
                return ResourceManager.GetString("CROP_WINDOW_DESC", resourceCulture);
            }
        }
        
        public static string CROP_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("CROP_WINDOW_TITLE", resourceCulture);
            }
        }
        
        public static string DEVICE_ADD_SCANNER {
            get {
                return ResourceManager.GetString("DEVICE_ADD_SCANNER", resourceCulture);
            }
        }
        
        public static string DEVICE_CONNECTED {
            get {
                return ResourceManager.GetString("DEVICE_CONNECTED", resourceCulture);
            }
        }
        
        public static string DEVICE_IPADDRESS {
            get {
                return ResourceManager.GetString("DEVICE_IPADDRESS", resourceCulture);
            }
        }
        
        public static string DEVICE_NETWORKCONNECTION {
            get {
                return ResourceManager.GetString("DEVICE_NETWORKCONNECTION", resourceCulture);
            }
        }
        
        public static string DEVICE_NONE {
            get {
                return ResourceManager.GetString("DEVICE_NONE", resourceCulture);
            }
        }
        
        public static string DEVICE_NOTFOUND {
            get {
                return ResourceManager.GetString("DEVICE_NOTFOUND", resourceCulture);
            }
        }
        
        public static string DEVICE_PAIR {
            get {
                return ResourceManager.GetString("DEVICE_PAIR", resourceCulture);
            }
        }
        
        public static string DEVICE_PAIR_BY_IPADDRESS_DESC {
            get {
                return ResourceManager.GetString("DEVICE_PAIR_BY_IPADDRESS_DESC", resourceCulture);
            }
        }
        
        public static string DEVICE_PAIR_DESC {
            get {
                return ResourceManager.GetString("DEVICE_PAIR_DESC", resourceCulture);
            }
        }
        
        public static string DEVICE_PAIR_FROM_OTHER_PC_DESC {
            get {
                return ResourceManager.GetString("DEVICE_PAIR_FROM_OTHER_PC_DESC", resourceCulture);
            }
        }
        
        public static string DEVICE_PAIR_INITIAL {
            get {
                return ResourceManager.GetString("DEVICE_PAIR_INITIAL", resourceCulture);
            }
        }
        
        public static string DEVICE_PAIR_NO_SUPPORT {
            get {
                return ResourceManager.GetString("DEVICE_PAIR_NO_SUPPORT", resourceCulture);
            }
        }
        
        public static string DEVICE_PAIR_TO_OTHER {
            get {
                return ResourceManager.GetString("DEVICE_PAIR_TO_OTHER", resourceCulture);
            }
        }
        
        public static string DEVICE_PAIR_TO_THIS {
            get {
                return ResourceManager.GetString("DEVICE_PAIR_TO_THIS", resourceCulture);
            }
        }
        
        public static string DEVICE_SCANNER {
            get {
                return ResourceManager.GetString("DEVICE_SCANNER", resourceCulture);
            }
        }
        
        public static string DEVICE_SEARCH {
            get {
                return ResourceManager.GetString("DEVICE_SEARCH", resourceCulture);
            }
        }
        
        public static string DEVICE_SELECT_SCANNER {
            get {
                return ResourceManager.GetString("DEVICE_SELECT_SCANNER", resourceCulture);
            }
        }
        
        public static string DEVICE_STATUS {
            get {
                return ResourceManager.GetString("DEVICE_STATUS", resourceCulture);
            }
        }
        
        public static string DEVICE_USBCONNECTION {
            get {
                return ResourceManager.GetString("DEVICE_USBCONNECTION", resourceCulture);
            }
        }
        
        public static string DigitNumber_Text {
            get {
                return ResourceManager.GetString("DigitNumber_Text", resourceCulture);
            }
        }
        
        public static string DISPLAY_RECEIPT_TRIAL {
            get {
                return ResourceManager.GetString("DISPLAY_RECEIPT_TRIAL", resourceCulture);
            }
        }
        
        public static string DISPLAY_RECEIPT_TRIAL_DESC {
            get {
                return ResourceManager.GetString("DISPLAY_RECEIPT_TRIAL_DESC", resourceCulture);
            }
        }
        
        public static string DONT_SHOW_AGAIN {
            get {
                return ResourceManager.GetString("DONT_SHOW_AGAIN", resourceCulture);
            }
        }
        
        public static string DURING_RECEIPTTRIAL {
            get {
                return ResourceManager.GetString("DURING_RECEIPTTRIAL", resourceCulture);
            }
        }
        
        public static string EDIT {
            get {
                return ResourceManager.GetString("EDIT", resourceCulture);
            }
        }
        
        public static string EDIT_ADD_SCAN {
            get {
                return ResourceManager.GetString("EDIT_ADD_SCAN", resourceCulture);
            }
        }
        
        public static string EDIT_AUTO_DOCUMENT_DESC {
            get {
                return ResourceManager.GetString("EDIT_AUTO_DOCUMENT_DESC", resourceCulture);
            }
        }
        
        public static string EDIT_AUTO_ENHANCE {
            get {
                return ResourceManager.GetString("EDIT_AUTO_ENHANCE", resourceCulture);
            }
        }
        
        public static string EDIT_AUTO_NEXT {
            get {
                return ResourceManager.GetString("EDIT_AUTO_NEXT", resourceCulture);
            }
        }
        
        public static string EDIT_AUTO_PHOTO_DESC {
            get {
                return ResourceManager.GetString("EDIT_AUTO_PHOTO_DESC", resourceCulture);
            }
        }
        
        public static string EDIT_CHANGE {
            get {
                return ResourceManager.GetString("EDIT_CHANGE", resourceCulture);
            }
        }
        
        public static string EDIT_COMBINE {
            get {
                return ResourceManager.GetString("EDIT_COMBINE", resourceCulture);
            }
        }
        
        public static string EDIT_COMBINE_DISABLED_TOOLTIP {
            get {
                return ResourceManager.GetString("EDIT_COMBINE_DISABLED_TOOLTIP", resourceCulture);
            }
        }
        
        public static string EDIT_COMBINE_STITCH_AUTO {
            get {
                return ResourceManager.GetString("EDIT_COMBINE_STITCH_AUTO", resourceCulture);
            }
        }
        
        public static string EDIT_COMBINE_STITCH_AUTO_DESC {
            get {
                return ResourceManager.GetString("EDIT_COMBINE_STITCH_AUTO_DESC", resourceCulture);
            }
        }
        
        public static string EDIT_COMBINE_STITCH_NORMAL {
            get {
                return ResourceManager.GetString("EDIT_COMBINE_STITCH_NORMAL", resourceCulture);
            }
        }
        
        public static string EDIT_COMBINE_STITCH_NORMAL_DESC {
            get {
                return ResourceManager.GetString("EDIT_COMBINE_STITCH_NORMAL_DESC", resourceCulture);
            }
        }
        
        public static string EDIT_COMBINE_TOOLTIP {
            get {
                return ResourceManager.GetString("EDIT_COMBINE_TOOLTIP", resourceCulture);
            }
        }
        
        public static string EDIT_CROP {
            get {
                return ResourceManager.GetString("EDIT_CROP", resourceCulture);
            }
        }
        
        public static string EDIT_CROP_TOOLTIP {
            get {
                return ResourceManager.GetString("EDIT_CROP_TOOLTIP", resourceCulture);
            }
        }
        
        public static string EDIT_DELETE {
            get {
                return ResourceManager.GetString("EDIT_DELETE", resourceCulture);
            }
        }
        
        public static string EDIT_DESC {
            get {
                return ResourceManager.GetString("EDIT_DESC", resourceCulture);
            }
        }
        
        public static string EDIT_REMOVE_RED_EYE {
            get {
                return ResourceManager.GetString("EDIT_REMOVE_RED_EYE", resourceCulture);
            }
        }
        
        public static string EDIT_RESET_ALL {
            get {
                return ResourceManager.GetString("EDIT_RESET_ALL", resourceCulture);
            }
        }
        
        public static string EDIT_RESTORE_COLOR {
            get {
                return ResourceManager.GetString("EDIT_RESTORE_COLOR", resourceCulture);
            }
        }
        
        public static string EDIT_ROTATE_LEFT {
            get {
                return ResourceManager.GetString("EDIT_ROTATE_LEFT", resourceCulture);
            }
        }
        
        public static string EDIT_ROTATE_RIGHT {
            get {
                return ResourceManager.GetString("EDIT_ROTATE_RIGHT", resourceCulture);
            }
        }
        
        public static string EDIT_SCANINFO {
            get {
                return ResourceManager.GetString("EDIT_SCANINFO", resourceCulture);
            }
        }
        
        public static string EDIT_SCANNIING_LABEL {
            get {
                return ResourceManager.GetString("EDIT_SCANNIING_LABEL", resourceCulture);
            }
        }
        
        public static string EDIT_SELECT_ACTION {
            get {
                return ResourceManager.GetString("EDIT_SELECT_ACTION", resourceCulture);
            }
        }
        
        public static string EDIT_TITLE {
            get {
                return ResourceManager.GetString("EDIT_TITLE", resourceCulture);
            }
        }
        
        public static string EDIT_TITLE_AUTO_DOCUMENT {
            get {
                return ResourceManager.GetString("EDIT_TITLE_AUTO_DOCUMENT", resourceCulture);
            }
        }
        
        public static string EDIT_TITLE_AUTO_PHOTO {
            get {
                return ResourceManager.GetString("EDIT_TITLE_AUTO_PHOTO", resourceCulture);
            }
        }
        
        public static string EDIT_TO_NEXT_RECEIPT {
            get {
                return ResourceManager.GetString("EDIT_TO_NEXT_RECEIPT", resourceCulture);
            }
        }
        
        public static string EDIT_USE_THUMBNAIL {
            get {
                return ResourceManager.GetString("EDIT_USE_THUMBNAIL", resourceCulture);
            }
        }
        
        public static string EDIT_USEDUPLEX {
            get {
                return ResourceManager.GetString("EDIT_USEDUPLEX", resourceCulture);
            }
        }
        
        public static string EDIT_USESIMPLEX {
            get {
                return ResourceManager.GetString("EDIT_USESIMPLEX", resourceCulture);
            }
        }
        
        public static string END_RECEIPTTRIAL {
            get {
                return ResourceManager.GetString("END_RECEIPTTRIAL", resourceCulture);
            }
        }
        
        public static string ENTER_LICENSE_KEY {
            get {
                return ResourceManager.GetString("ENTER_LICENSE_KEY", resourceCulture);
            }
        }
        
        public static string ERROR_LICENSE_DISABLED {
            get {
                return ResourceManager.GetString("ERROR_LICENSE_DISABLED", resourceCulture);
            }
        }
        
        public static string ERROR_LICENSE_OFFLINE {
            get {
                return ResourceManager.GetString("ERROR_LICENSE_OFFLINE", resourceCulture);
            }
        }
        
        public static string ERROR_OPTION_READ_ONLY {
            get {
                return ResourceManager.GetString("ERROR_OPTION_READ_ONLY", resourceCulture);
            }
        }
        
        public static string FileNameLabel_Text {
            get {
                return ResourceManager.GetString("FileNameLabel_Text", resourceCulture);
            }
        }
        
        public static string FolderLabel_Text {
            get {
                return ResourceManager.GetString("FolderLabel_Text", resourceCulture);
            }
        }
        
        public static string HELP {
            get {
                return ResourceManager.GetString("HELP", resourceCulture);
            }
        }
        
        public static string HelpUrl {
            get {
                return ResourceManager.GetString("HelpUrl", resourceCulture);
            }
        }
        
        public static string HelpUrlConnect {
            get {
                return ResourceManager.GetString("HelpUrlConnect", resourceCulture);
            }
        }
        
        public static string HelpUrlWithPhoto {
            get {
                return ResourceManager.GetString("HelpUrlWithPhoto", resourceCulture);
            }
        }
        
        public static string HelpUrlWithReceipt {
            get {
                return ResourceManager.GetString("HelpUrlWithReceipt", resourceCulture);
            }
        }
        
        public static string IDS_MIVOLIX_PRIVACY_STATEMENT_URL {
            get {
                return ResourceManager.GetString("IDS_MIVOLIX_PRIVACY_STATEMENT_URL", resourceCulture);
            }
        }
        
        public static string IDS_GOOGLE_PRIVACY_POLICIES_URL {
            get {
                return ResourceManager.GetString("IDS_GOOGLE_PRIVACY_POLICIES_URL", resourceCulture);
            }
        }
        
        public static string IDS_USE_SURVEY {
            get {
                return ResourceManager.GetString("IDS_USE_SURVEY", resourceCulture);
            }
        }
        
        public static string IDS_USE_SURVEY_MSG_1 {
            get {
                return ResourceManager.GetString("IDS_USE_SURVEY_MSG_1", resourceCulture);
            }
        }
        
        public static string IDS_USE_SURVEY_MSG_2 {
            get {
                return ResourceManager.GetString("IDS_USE_SURVEY_MSG_2", resourceCulture);
            }
        }
        
        public static string IDS_USE_SURVEY_MSG_3 {
            get {
                return ResourceManager.GetString("IDS_USE_SURVEY_MSG_3", resourceCulture);
            }
        }
        
        public static string IDS_USE_SURVEY_MSG_4 {
            get {
                return ResourceManager.GetString("IDS_USE_SURVEY_MSG_4", resourceCulture);
            }
        }
        
        public static string IDS_USE_SURVEY_MSG_5 {
            get {
                return ResourceManager.GetString("IDS_USE_SURVEY_MSG_5", resourceCulture);
            }
        }
        
        public static string IDS_USE_SURVEY_MSG_6 {
            get {
                return ResourceManager.GetString("IDS_USE_SURVEY_MSG_6", resourceCulture);
            }
        }
        
        public static string IDS_USE_SURVEY_MSG_7 {
            get {
                return ResourceManager.GetString("IDS_USE_SURVEY_MSG_7", resourceCulture);
            }
        }
        
        public static string IDS_USE_SURVEY_TITLE {
            get {
                return ResourceManager.GetString("IDS_USE_SURVEY_TITLE", resourceCulture);
            }
        }
        
        public static string LAUNCH_DESC {
            get {
                return ResourceManager.GetString("LAUNCH_DESC", resourceCulture);
            }
        }
        
        public static string LAUNCH_DESC_WO_RECEIPT {
            get {
                return ResourceManager.GetString("LAUNCH_DESC_WO_RECEIPT", resourceCulture);
            }
        }
        
        public static string LAUNCH_MANAGE {
            get {
                return ResourceManager.GetString("LAUNCH_MANAGE", resourceCulture);
            }
        }
        
        public static string LAUNCH_MONO_HIGHSPEED {
            get {
                return ResourceManager.GetString("LAUNCH_MONO_HIGHSPEED", resourceCulture);
            }
        }
        
        public static string LAUNCH_OPEN {
            get {
                return ResourceManager.GetString("LAUNCH_OPEN", resourceCulture);
            }
        }
        
        public static string LAUNCH_PAPERSIZE {
            get {
                return ResourceManager.GetString("LAUNCH_PAPERSIZE", resourceCulture);
            }
        }
        
        public static string LAUNCH_PAPERSIZE_CUSTOM {
            get {
                return ResourceManager.GetString("LAUNCH_PAPERSIZE_CUSTOM", resourceCulture);
            }
        }
        
        public static string LAUNCH_PAPERSIZE_LEGAL {
            get {
                return ResourceManager.GetString("LAUNCH_PAPERSIZE_LEGAL", resourceCulture);
            }
        }
        
        public static string LAUNCH_PAPERSIZE_LETTER {
            get {
                return ResourceManager.GetString("LAUNCH_PAPERSIZE_LETTER", resourceCulture);
            }
        }
        
        public static string LAUNCH_PAPERSIZE_MAXIMUM {
            get {
                return ResourceManager.GetString("LAUNCH_PAPERSIZE_MAXIMUM", resourceCulture);
            }
        }
        
        public static string LAUNCH_PAPERSIZE_TABLOID {
            get {
                return ResourceManager.GetString("LAUNCH_PAPERSIZE_TABLOID", resourceCulture);
            }
        }
        
        public static string LAUNCH_RECEIPT_DESC {
            get {
                return ResourceManager.GetString("LAUNCH_RECEIPT_DESC", resourceCulture);
            }
        }
        
        public static string LAUNCH_RECEIPT_DESC2 {
            get {
                return ResourceManager.GetString("LAUNCH_RECEIPT_DESC2", resourceCulture);
            }
        }
        
        public static string LAUNCH_RECEIPT_MANAGE {
            get {
                return ResourceManager.GetString("LAUNCH_RECEIPT_MANAGE", resourceCulture);
            }
        }
        
        public static string LAUNCH_RECEIPTS {
            get {
                return ResourceManager.GetString("LAUNCH_RECEIPTS", resourceCulture);
            }
        }
        
        public static string LAUNCH_SCANMODE_ADVANCED {
            get {
                return ResourceManager.GetString("LAUNCH_SCANMODE_ADVANCED", resourceCulture);
            }
        }
        
        public static string LAUNCH_SCANMODE_CUSTOM {
            get {
                return ResourceManager.GetString("LAUNCH_SCANMODE_CUSTOM", resourceCulture);
            }
        }
        
        public static string LAUNCH_SCANNER {
            get {
                return ResourceManager.GetString("LAUNCH_SCANNER", resourceCulture);
            }
        }
        
        public static string LAUNCH_SCANSTART {
            get {
                return ResourceManager.GetString("LAUNCH_SCANSTART", resourceCulture);
            }
        }
        
        public static string LAUNCH_START_DESC {
            get {
                return ResourceManager.GetString("LAUNCH_START_DESC", resourceCulture);
            }
        }
        
        public static string LAUNCH_START_DOUBLE {
            get {
                return ResourceManager.GetString("LAUNCH_START_DOUBLE", resourceCulture);
            }
        }
        
        public static string LAUNCH_START_DOUBLE_DESC {
            get {
                return ResourceManager.GetString("LAUNCH_START_DOUBLE_DESC", resourceCulture);
            }
        }
        
        public static string LAUNCH_START_MENU {
            get {
                return ResourceManager.GetString("LAUNCH_START_MENU", resourceCulture);
            }
        }
        
        public static string LAUNCH_START_SINGLE {
            get {
                return ResourceManager.GetString("LAUNCH_START_SINGLE", resourceCulture);
            }
        }
        
        public static string LAUNCH_START_SINGLE_DESC {
            get {
                return ResourceManager.GetString("LAUNCH_START_SINGLE_DESC", resourceCulture);
            }
        }
        
        public static string LICENCEKEY_CERTIFICATION_SETTING {
            get {
                return ResourceManager.GetString("LICENCEKEY_CERTIFICATION_SETTING", resourceCulture);
            }
        }
        
        public static string LICENCEKEY_CERTIFICATION_SETTING2 {
            get {
                return ResourceManager.GetString("LICENCEKEY_CERTIFICATION_SETTING2", resourceCulture);
            }
        }
        
        public static string LICENSE_MANAGEMENT {
            get {
                return ResourceManager.GetString("LICENSE_MANAGEMENT", resourceCulture);
            }
        }
        
        public static string LICENSE_MANAGEMENT_LIST {
            get {
                return ResourceManager.GetString("LICENSE_MANAGEMENT_LIST", resourceCulture);
            }
        }
        
        public static string LICENSE_NOT_REQUIRED {
            get {
                return ResourceManager.GetString("LICENSE_NOT_REQUIRED", resourceCulture);
            }
        }
        
        public static string LIST_LABEL_LICENSE_KEY {
            get {
                return ResourceManager.GetString("LIST_LABEL_LICENSE_KEY", resourceCulture);
            }
        }
        
        public static string LIST_LABEL_MODEL {
            get {
                return ResourceManager.GetString("LIST_LABEL_MODEL", resourceCulture);
            }
        }
        
        public static string LIST_LABEL_SERIAL_NO {
            get {
                return ResourceManager.GetString("LIST_LABEL_SERIAL_NO", resourceCulture);
            }
        }
        
        public static string LIST_LABEL_STATUS {
            get {
                return ResourceManager.GetString("LIST_LABEL_STATUS", resourceCulture);
            }
        }
        
        public static string LoginButton_Text {
            get {
                return ResourceManager.GetString("LoginButton_Text", resourceCulture);
            }
        }
        
        public static string MENU_SCAN_DOUBLE {
            get {
                return ResourceManager.GetString("MENU_SCAN_DOUBLE", resourceCulture);
            }
        }
        
        public static string MENU_SCAN_SINGLE {
            get {
                return ResourceManager.GetString("MENU_SCAN_SINGLE", resourceCulture);
            }
        }
        
        public static string MESSAGE_ANALYZE_IN_PROGRESS {
            get {
                return ResourceManager.GetString("MESSAGE_ANALYZE_IN_PROGRESS", resourceCulture);
            }
        }
        
        public static string MESSAGE_CLOSE_APP {
            get {
                return ResourceManager.GetString("MESSAGE_CLOSE_APP", resourceCulture);
            }
        }
        
        public static string MESSAGE_CLOSE_WINDOW {
            get {
                return ResourceManager.GetString("MESSAGE_CLOSE_WINDOW", resourceCulture);
            }
        }
        
        public static string MESSAGE_COMMUNICATION_ERROR {
            get {
                return ResourceManager.GetString("MESSAGE_COMMUNICATION_ERROR", resourceCulture);
            }
        }
        
        public static string MESSAGE_CROP_CONFIRM {
            get {
                return ResourceManager.GetString("MESSAGE_CROP_CONFIRM", resourceCulture);
            }
        }
        
        public static string MESSAGE_DELETE_IMAGE {
            get {
                return ResourceManager.GetString("MESSAGE_DELETE_IMAGE", resourceCulture);
            }
        }
        
        public static string MESSAGE_DEVICE_ADDITION_LIMIT_ERROR {
            get {
                return ResourceManager.GetString("MESSAGE_DEVICE_ADDITION_LIMIT_ERROR", resourceCulture);
            }
        }
        
        public static string Message_DiskSpaceNoEnough {
            get {
                return ResourceManager.GetString("Message_DiskSpaceNoEnough", resourceCulture);
            }
        }
        
        public static string MESSAGE_DOWNLOAD_OCR_COMP_PRO {
            get {
                return ResourceManager.GetString("MESSAGE_DOWNLOAD_OCR_COMP_PRO", resourceCulture);
            }
        }
        
        public static string MESSAGE_DOWNLOAD_OCR_FAIL {
            get {
                return ResourceManager.GetString("MESSAGE_DOWNLOAD_OCR_FAIL", resourceCulture);
            }
        }
        
        public static string MESSAGE_DRIVER_NOTINSTALLED {
            get {
                return ResourceManager.GetString("MESSAGE_DRIVER_NOTINSTALLED", resourceCulture);
            }
        }
        
        public static string MESSAGE_EDIT_COMBINE_OVERSIZE_ERROR {
            get {
                return ResourceManager.GetString("MESSAGE_EDIT_COMBINE_OVERSIZE_ERROR", resourceCulture);
            }
        }
        
        public static string MESSAGE_EDIT_COMBINE_RESOLUTION_ERROR {
            get {
                return ResourceManager.GetString("MESSAGE_EDIT_COMBINE_RESOLUTION_ERROR", resourceCulture);
            }
        }
        
        public static string MESSAGE_EDIT_CROP_SMALLSIZE_ERROR {
            get {
                return ResourceManager.GetString("MESSAGE_EDIT_CROP_SMALLSIZE_ERROR", resourceCulture);
            }
        }
        
        public static string MESSAGE_EDIT_RESET {
            get {
                return ResourceManager.GetString("MESSAGE_EDIT_RESET", resourceCulture);
            }
        }
        
        public static string Message_Error_ImageProcess {
            get {
                return ResourceManager.GetString("Message_Error_ImageProcess", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_INSUFFICIENT_SCOPE {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_INSUFFICIENT_SCOPE", resourceCulture);
            }
        }
        
        public static string MESSAGE_ERROR_NOTSUPPORT_16BIT {
            get {
                return ResourceManager.GetString("MESSAGE_ERROR_NOTSUPPORT_16BIT", resourceCulture);
            }
        }
        
        public static string MESSAGE_ES2_NOTINSTALLED {
            get {
                return ResourceManager.GetString("MESSAGE_ES2_NOTINSTALLED", resourceCulture);
            }
        }
        
        public static string MESSAGE_FAILS_TO_LOAD_ENCRYPT_PDF {
            get {
                return ResourceManager.GetString("MESSAGE_FAILS_TO_LOAD_ENCRYPT_PDF", resourceCulture);
            }
        }
        
        public static string Message_FileFormatLimitation {
            get {
                return ResourceManager.GetString("Message_FileFormatLimitation", resourceCulture);
            }
        }
        
        public static string MESSAGE_FIRST_PUSH_SCN_FOR_DCP {
            get {
                return ResourceManager.GetString("MESSAGE_FIRST_PUSH_SCN_FOR_DCP", resourceCulture);
            }
        }
        
        public static string MESSAGE_FOR_FF_MODEL {
            get {
                return ResourceManager.GetString("MESSAGE_FOR_FF_MODEL", resourceCulture);
            }
        }
        
        public static string MESSAGE_INSTALL_EVERNOTE {
            get {
                return ResourceManager.GetString("MESSAGE_INSTALL_EVERNOTE", resourceCulture);
            }
        }
        
        public static string MESSAGE_INSTALL_OCR_FAIL {
            get {
                return ResourceManager.GetString("MESSAGE_INSTALL_OCR_FAIL", resourceCulture);
            }
        }
        
        public static string MESSAGE_INUSE_ERROR {
            get {
                return ResourceManager.GetString("MESSAGE_INUSE_ERROR", resourceCulture);
            }
        }
        
        public static string MESSAGE_LICENSE_ACTIVATE_FAILED {
            get {
                return ResourceManager.GetString("MESSAGE_LICENSE_ACTIVATE_FAILED", resourceCulture);
            }
        }
        
        public static string MESSAGE_LICENSE_ACTIVATE_SUCCESS {
            get {
                return ResourceManager.GetString("MESSAGE_LICENSE_ACTIVATE_SUCCESS", resourceCulture);
            }
        }
        
        public static string MESSAGE_LICENSE_ACTIVATED_OTHER {
            get {
                return ResourceManager.GetString("MESSAGE_LICENSE_ACTIVATED_OTHER", resourceCulture);
            }
        }
        
        public static string MESSAGE_LICENSE_CONNECTION_ERR {
            get {
                return ResourceManager.GetString("MESSAGE_LICENSE_CONNECTION_ERR", resourceCulture);
            }
        }
        
        public static string MESSAGE_LICENSE_DEACTIVATE_FAILED {
            get {
                return ResourceManager.GetString("MESSAGE_LICENSE_DEACTIVATE_FAILED", resourceCulture);
            }
        }
        
        public static string MESSAGE_LICENSE_SERVER_BUSY {
            get {
                return ResourceManager.GetString("MESSAGE_LICENSE_SERVER_BUSY", resourceCulture);
            }
        }
        
        public static string MESSAGE_LICENSE_SERVER_MAINTENANCE {
            get {
                return ResourceManager.GetString("MESSAGE_LICENSE_SERVER_MAINTENANCE", resourceCulture);
            }
        }
        
        public static string Message_LoadingDevice {
            get {
                return ResourceManager.GetString("Message_LoadingDevice", resourceCulture);
            }
        }
        
        public static string MESSAGE_MEMORY_ERROR {
            get {
                return ResourceManager.GetString("MESSAGE_MEMORY_ERROR", resourceCulture);
            }
        }
        
        public static string MESSAGE_OCR_IN_PROGRESS {
            get {
                return ResourceManager.GetString("MESSAGE_OCR_IN_PROGRESS", resourceCulture);
            }
        }
        
        public static string Message_PDFLoadError {
            get {
                return ResourceManager.GetString("Message_PDFLoadError", resourceCulture);
            }
        }
        
        public static string MESSAGE_RECEIPT_SCANNED_USE_SIMPLEX {
            get {
                return ResourceManager.GetString("MESSAGE_RECEIPT_SCANNED_USE_SIMPLEX", resourceCulture);
            }
        }
        
        public static string Message_SameNameExist {
            get {
                return ResourceManager.GetString("Message_SameNameExist", resourceCulture);
            }
        }
        
        public static string MESSAGE_SAVE_IN_PROGRESS {
            get {
                return ResourceManager.GetString("MESSAGE_SAVE_IN_PROGRESS", resourceCulture);
            }
        }
        
        public static string Message_SaveFileError {
            get {
                return ResourceManager.GetString("Message_SaveFileError", resourceCulture);
            }
        }
        
        public static string MESSAGE_SCAN_FAIL {
            get {
                return ResourceManager.GetString("MESSAGE_SCAN_FAIL", resourceCulture);
            }
        }
        
        public static string MESSAGE_SCANNER_CONNECTED_USB {
            get {
                return ResourceManager.GetString("MESSAGE_SCANNER_CONNECTED_USB", resourceCulture);
            }
        }
        
        public static string MESSAGE_SCANNER_CONNECTED_WIFI {
            get {
                return ResourceManager.GetString("MESSAGE_SCANNER_CONNECTED_WIFI", resourceCulture);
            }
        }
        
        public static string MESSAGE_SCANNER_DISCONNECTED {
            get {
                return ResourceManager.GetString("MESSAGE_SCANNER_DISCONNECTED", resourceCulture);
            }
        }
        
        public static string MESSAGE_SCANNER_IN_USE_USB {
            get {
                return ResourceManager.GetString("MESSAGE_SCANNER_IN_USE_USB", resourceCulture);
            }
        }
        
        public static string MESSAGE_SCANNER_IN_USE_WIFI {
            get {
                return ResourceManager.GetString("MESSAGE_SCANNER_IN_USE_WIFI", resourceCulture);
            }
        }
        
        public static string MESSAGE_SCANNER_PAIRING_OTHER {
            get {
                return ResourceManager.GetString("MESSAGE_SCANNER_PAIRING_OTHER", resourceCulture);
            }
        }
        
        public static string MESSAGE_SCANTOCOMPUTER_DISABLE {
            get {
                return ResourceManager.GetString("MESSAGE_SCANTOCOMPUTER_DISABLE", resourceCulture);
            }
        }
        
        public static string MESSAGE_STITCH_AUTO_FAIL {
            get {
                return ResourceManager.GetString("MESSAGE_STITCH_AUTO_FAIL", resourceCulture);
            }
        }
        
        public static string MESSAGE_STITCH_CONFIRM {
            get {
                return ResourceManager.GetString("MESSAGE_STITCH_CONFIRM", resourceCulture);
            }
        }
        
        public static string MESSAGE_TRANSFER_IN_PROGRESS {
            get {
                return ResourceManager.GetString("MESSAGE_TRANSFER_IN_PROGRESS", resourceCulture);
            }
        }
        
        public static string Message_UnknownError {
            get {
                return ResourceManager.GetString("Message_UnknownError", resourceCulture);
            }
        }
        
        public static string Message_UnsupportedScanner {
            get {
                return ResourceManager.GetString("Message_UnsupportedScanner", resourceCulture);
            }
        }
        
        public static string NETWORK_PROFILE_SETTING_DESC {
            get {
                return ResourceManager.GetString("NETWORK_PROFILE_SETTING_DESC", resourceCulture);
            }
        }
        
        public static string NO {
            get {
                return ResourceManager.GetString("NO", resourceCulture);
            }
        }
        
        public static string NO_CREDIT_CARD_REQUIRED {
            get {
                return ResourceManager.GetString("NO_CREDIT_CARD_REQUIRED", resourceCulture);
            }
        }
        
        public static string OkButton_Text {
            get {
                return ResourceManager.GetString("OkButton_Text", resourceCulture);
            }
        }
        
        public static string OPEN_RECEIPT_READ_ONLY {
            get {
                return ResourceManager.GetString("OPEN_RECEIPT_READ_ONLY", resourceCulture);
            }
        }
        
        public static string PAIRING_PASSWORD_CACHE_TEXT {
            get {
                return ResourceManager.GetString("PAIRING_PASSWORD_CACHE_TEXT", resourceCulture);
            }
        }
        
        public static string PAIRING_PASSWORD_DESCRIPTION {
            get {
                return ResourceManager.GetString("PAIRING_PASSWORD_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string PAIRING_PASSWORD_ERROR {
            get {
                return ResourceManager.GetString("PAIRING_PASSWORD_ERROR", resourceCulture);
            }
        }
        
        public static string PAIRING_PASSWORD_LABEL {
            get {
                return ResourceManager.GetString("PAIRING_PASSWORD_LABEL", resourceCulture);
            }
        }
        
        public static string PAIRING_PASSWORD_TEXT {
            get {
                return ResourceManager.GetString("PAIRING_PASSWORD_TEXT", resourceCulture);
            }
        }
        
        public static string PAIRING_PASSWORD_TITLE {
            get {
                return ResourceManager.GetString("PAIRING_PASSWORD_TITLE", resourceCulture);
            }
        }
        
        public static string Preview_FitWidth {
            get {
                return ResourceManager.GetString("Preview_FitWidth", resourceCulture);
            }
        }
        
        public static string Preview_FitWindow {
            get {
                return ResourceManager.GetString("Preview_FitWindow", resourceCulture);
            }
        }
        
        public static string Preview_NextImage {
            get {
                return ResourceManager.GetString("Preview_NextImage", resourceCulture);
            }
        }
        
        public static string Preview_PreviusImage {
            get {
                return ResourceManager.GetString("Preview_PreviusImage", resourceCulture);
            }
        }
        
        public static string Preview_ZoomIn {
            get {
                return ResourceManager.GetString("Preview_ZoomIn", resourceCulture);
            }
        }
        
        public static string Preview_ZoomOut {
            get {
                return ResourceManager.GetString("Preview_ZoomOut", resourceCulture);
            }
        }
        
        public static string Processing_Label {
            get {
                return ResourceManager.GetString("Processing_Label", resourceCulture);
            }
        }
        
        public static string PURCHASE {
            get {
                return ResourceManager.GetString("PURCHASE", resourceCulture);
            }
        }
        
        public static string RECOMMEND_RECEIPTTRIAL_SELECTACTIONDLG {
            get {
                return ResourceManager.GetString("RECOMMEND_RECEIPTTRIAL_SELECTACTIONDLG", resourceCulture);
            }
        }
        
        public static string SAVE_CREATE_NEW_FOLDER {
            get {
                return ResourceManager.GetString("SAVE_CREATE_NEW_FOLDER", resourceCulture);
            }
        }
        
        public static string SAVE_DATA_TO_PC {
            get {
                return ResourceManager.GetString("SAVE_DATA_TO_PC", resourceCulture);
            }
        }
        
        public static string SAVE_DROPBOX_DESC_WIN {
            get {
                return ResourceManager.GetString("SAVE_DROPBOX_DESC_WIN", resourceCulture);
            }
        }
        
        public static string SAVE_DROPBOX_LOGIN {
            get {
                return ResourceManager.GetString("SAVE_DROPBOX_LOGIN", resourceCulture);
            }
        }
        
        public static string SAVE_DROPBOX_LOGIN_DESC {
            get {
                return ResourceManager.GetString("SAVE_DROPBOX_LOGIN_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_DROPBOX_LOGOUT {
            get {
                return ResourceManager.GetString("SAVE_DROPBOX_LOGOUT", resourceCulture);
            }
        }
        
        public static string SAVE_DROPBOX_TITLE {
            get {
                return ResourceManager.GetString("SAVE_DROPBOX_TITLE", resourceCulture);
            }
        }
        
        public static string SAVE_DROPBOX_UPLOAD {
            get {
                return ResourceManager.GetString("SAVE_DROPBOX_UPLOAD", resourceCulture);
            }
        }
        
        public static string SAVE_EMAIL_DESC {
            get {
                return ResourceManager.GetString("SAVE_EMAIL_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_EMAIL_TITLE {
            get {
                return ResourceManager.GetString("SAVE_EMAIL_TITLE", resourceCulture);
            }
        }
        
        public static string SAVE_EMAIL_UPLOAD {
            get {
                return ResourceManager.GetString("SAVE_EMAIL_UPLOAD", resourceCulture);
            }
        }
        
        public static string SAVE_EVERNOTE_DESC {
            get {
                return ResourceManager.GetString("SAVE_EVERNOTE_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_EVERNOTE_NOTEBOOK {
            get {
                return ResourceManager.GetString("SAVE_EVERNOTE_NOTEBOOK", resourceCulture);
            }
        }
        
        public static string SAVE_EVERNOTE_TITLE {
            get {
                return ResourceManager.GetString("SAVE_EVERNOTE_TITLE", resourceCulture);
            }
        }
        
        public static string SAVE_EVERNOTE_UPLOAD {
            get {
                return ResourceManager.GetString("SAVE_EVERNOTE_UPLOAD", resourceCulture);
            }
        }
        
        public static string SAVE_EXCEL_BUTTON {
            get {
                return ResourceManager.GetString("SAVE_EXCEL_BUTTON", resourceCulture);
            }
        }
        
        public static string SAVE_EXCEL_DESC {
            get {
                return ResourceManager.GetString("SAVE_EXCEL_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_EXCEL_FORMAT {
            get {
                return ResourceManager.GetString("SAVE_EXCEL_FORMAT", resourceCulture);
            }
        }
        
        public static string SAVE_EXCEL_TITLE {
            get {
                return ResourceManager.GetString("SAVE_EXCEL_TITLE", resourceCulture);
            }
        }
        
        public static string SAVE_GOOGLE_DESC {
            get {
                return ResourceManager.GetString("SAVE_GOOGLE_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_GOOGLE_FOLDER {
            get {
                return ResourceManager.GetString("SAVE_GOOGLE_FOLDER", resourceCulture);
            }
        }
        
        public static string SAVE_GOOGLE_LOGIN {
            get {
                return ResourceManager.GetString("SAVE_GOOGLE_LOGIN", resourceCulture);
            }
        }
        
        public static string SAVE_GOOGLE_LOGIN_DESC {
            get {
                return ResourceManager.GetString("SAVE_GOOGLE_LOGIN_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_GOOGLE_LOGOUT {
            get {
                return ResourceManager.GetString("SAVE_GOOGLE_LOGOUT", resourceCulture);
            }
        }
        
        public static string SAVE_GOOGLE_TITLE {
            get {
                return ResourceManager.GetString("SAVE_GOOGLE_TITLE", resourceCulture);
            }
        }
        
        public static string SAVE_GOOGLE_UPLOAD {
            get {
                return ResourceManager.GetString("SAVE_GOOGLE_UPLOAD", resourceCulture);
            }
        }
        
        public static string SAVE_HISTORY {
            get {
                return ResourceManager.GetString("SAVE_HISTORY", resourceCulture);
            }
        }
        
        public static string SAVE_OCR_LANG_CLEAR {
            get {
                return ResourceManager.GetString("SAVE_OCR_LANG_CLEAR", resourceCulture);
            }
        }
        
        public static string SAVE_OCR_LANG_LABEL {
            get {
                return ResourceManager.GetString("SAVE_OCR_LANG_LABEL", resourceCulture);
            }
        }
        
        public static string SAVE_OCR_LANGUAGE_TITLE {
            get {
                return ResourceManager.GetString("SAVE_OCR_LANGUAGE_TITLE", resourceCulture);
            }
        }
        
        public static string SAVE_ONEDRIVE_FOLDER {
            get {
                return ResourceManager.GetString("SAVE_ONEDRIVE_FOLDER", resourceCulture);
            }
        }
        
        public static string SAVE_ONEDRIVE_LOGIN_DESC {
            get {
                return ResourceManager.GetString("SAVE_ONEDRIVE_LOGIN_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_ONEDRIVE_TITLE {
            get {
                return ResourceManager.GetString("SAVE_ONEDRIVE_TITLE", resourceCulture);
            }
        }
        
        public static string SAVE_OTHER_LANG {
            get {
                return ResourceManager.GetString("SAVE_OTHER_LANG", resourceCulture);
            }
        }
        
        public static string SAVE_PC_DESC {
            get {
                return ResourceManager.GetString("SAVE_PC_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_PC_FILENAME {
            get {
                return ResourceManager.GetString("SAVE_PC_FILENAME", resourceCulture);
            }
        }
        
        public static string SAVE_PC_FILETYPE {
            get {
                return ResourceManager.GetString("SAVE_PC_FILETYPE", resourceCulture);
            }
        }
        
        public static string SAVE_PC_FOLDER {
            get {
                return ResourceManager.GetString("SAVE_PC_FOLDER", resourceCulture);
            }
        }
        
        public static string SAVE_PC_LOCAL {
            get {
                return ResourceManager.GetString("SAVE_PC_LOCAL", resourceCulture);
            }
        }
        
        public static string SAVE_PC_OCRLANG {
            get {
                return ResourceManager.GetString("SAVE_PC_OCRLANG", resourceCulture);
            }
        }
        
        public static string SAVE_PC_REFER {
            get {
                return ResourceManager.GetString("SAVE_PC_REFER", resourceCulture);
            }
        }
        
        public static string SAVE_PC_TITLE {
            get {
                return ResourceManager.GetString("SAVE_PC_TITLE", resourceCulture);
            }
        }
        
        public static string SAVE_POWERPOINT_BUTTON {
            get {
                return ResourceManager.GetString("SAVE_POWERPOINT_BUTTON", resourceCulture);
            }
        }
        
        public static string SAVE_POWERPOINT_DESC {
            get {
                return ResourceManager.GetString("SAVE_POWERPOINT_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_POWERPOINT_TITLE {
            get {
                return ResourceManager.GetString("SAVE_POWERPOINT_TITLE", resourceCulture);
            }
        }
        
        public static string SAVE_PRINT_DESC {
            get {
                return ResourceManager.GetString("SAVE_PRINT_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_PRINT_DO {
            get {
                return ResourceManager.GetString("SAVE_PRINT_DO", resourceCulture);
            }
        }
        
        public static string SAVE_PRINT_TITLE {
            get {
                return ResourceManager.GetString("SAVE_PRINT_TITLE", resourceCulture);
            }
        }
        
        public static string SAVE_SUGGESSTION {
            get {
                return ResourceManager.GetString("SAVE_SUGGESSTION", resourceCulture);
            }
        }
        
        public static string SAVE_WORD_BUTTON {
            get {
                return ResourceManager.GetString("SAVE_WORD_BUTTON", resourceCulture);
            }
        }
        
        public static string SAVE_WORD_DESC {
            get {
                return ResourceManager.GetString("SAVE_WORD_DESC", resourceCulture);
            }
        }
        
        public static string SAVE_WORD_TITLE {
            get {
                return ResourceManager.GetString("SAVE_WORD_TITLE", resourceCulture);
            }
        }
        
        public static string Saving_Label {
            get {
                return ResourceManager.GetString("Saving_Label", resourceCulture);
            }
        }
        
        public static string SEE_MORE_DETAILS {
            get {
                return ResourceManager.GetString("SEE_MORE_DETAILS", resourceCulture);
            }
        }
        
        public static string SERIAL_NO {
            get {
                return ResourceManager.GetString("SERIAL_NO", resourceCulture);
            }
        }
        
        public static string SERVER_MAINTENANCE_REASON {
            get {
                return ResourceManager.GetString("SERVER_MAINTENANCE_REASON", resourceCulture);
            }
        }
        
        public static string SERVER_MAINTENANCE_SCHEDULE {
            get {
                return ResourceManager.GetString("SERVER_MAINTENANCE_SCHEDULE", resourceCulture);
            }
        }
        
        public static string START_FREETRIAL_RECEIPTMANAGER {
            get {
                return ResourceManager.GetString("START_FREETRIAL_RECEIPTMANAGER", resourceCulture);
            }
        }
        
        public static string START_TRIAL {
            get {
                return ResourceManager.GetString("START_TRIAL", resourceCulture);
            }
        }
        
        public static string START_TRIAL_DESC {
            get {
                return ResourceManager.GetString("START_TRIAL_DESC", resourceCulture);
            }
        }
        
        public static string START_TRIAL_TITLE {
            get {
                return ResourceManager.GetString("START_TRIAL_TITLE", resourceCulture);
            }
        }
        
        public static string STATUS_ACTIVATED {
            get {
                return ResourceManager.GetString("STATUS_ACTIVATED", resourceCulture);
            }
        }
        
        public static string STATUS_DISABLED {
            get {
                return ResourceManager.GetString("STATUS_DISABLED", resourceCulture);
            }
        }
        
        public static string STATUS_TRIAL {
            get {
                return ResourceManager.GetString("STATUS_TRIAL", resourceCulture);
            }
        }
        
        public static string STATUS_TRIAL_EXPIRED {
            get {
                return ResourceManager.GetString("STATUS_TRIAL_EXPIRED", resourceCulture);
            }
        }
        
        public static string STATUS_UNKNOWN {
            get {
                return ResourceManager.GetString("STATUS_UNKNOWN", resourceCulture);
            }
        }
        
        public static string STITCH_AUTO_CONFIRM_MSG {
            get {
                return ResourceManager.GetString("STITCH_AUTO_CONFIRM_MSG", resourceCulture);
            }
        }
        
        public static string STITCH_AUTO_WINDOW_DESC {
            get {
                return ResourceManager.GetString("STITCH_AUTO_WINDOW_DESC", resourceCulture);
            }
        }
        
        public static string STITCH_AUTO_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("STITCH_AUTO_WINDOW_TITLE", resourceCulture);
            }
        }
        
        public static string STITCH_HORIZONTAL {
            get {
                return ResourceManager.GetString("STITCH_HORIZONTAL", resourceCulture);
            }
        }
        
        public static string STITCH_VERTICAL {
            get {
                return ResourceManager.GetString("STITCH_VERTICAL", resourceCulture);
            }
        }
        
        public static string STITCH_WINDOW_CAPTION {
            get {
                return ResourceManager.GetString("STITCH_WINDOW_CAPTION", resourceCulture);
            }
        }
        
        public static string STITCH_WINDOW_DESC {
            get {
                return ResourceManager.GetString("STITCH_WINDOW_DESC", resourceCulture);
            }
        }
        
        public static string STITCH_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("STITCH_WINDOW_TITLE", resourceCulture);
            }
        }
        
        public static string String_Add {
            get {
                return ResourceManager.GetString("String_Add", resourceCulture);
            }
        }
        
        public static string String_AddCounterToFile {
            get {
                return ResourceManager.GetString("String_AddCounterToFile", resourceCulture);
            }
        }
        
        public static string String_AllSupportedFile {
            get {
                return ResourceManager.GetString("String_AllSupportedFile", resourceCulture);
            }
        }
        
        public static string String_AppName {
            get {
                return ResourceManager.GetString("String_AppName", resourceCulture);
            }
        }
        
        public static string String_Canceling {
            get {
                return ResourceManager.GetString("String_Canceling", resourceCulture);
            }
        }
        
        public static string String_CancelSaving {
            get {
                return ResourceManager.GetString("String_CancelSaving", resourceCulture);
            }
        }
        
        public static string String_CurrentSetting {
            get {
                return ResourceManager.GetString("String_CurrentSetting", resourceCulture);
            }
        }
        
        public static string String_Downloading {
            get {
                return ResourceManager.GetString("String_Downloading", resourceCulture);
            }
        }
        
        public static string String_FileLoad2_Error {
            get {
                return ResourceManager.GetString("String_FileLoad2_Error", resourceCulture);
            }
        }
        
        public static string String_JobSettings {
            get {
                return ResourceManager.GetString("String_JobSettings", resourceCulture);
            }
        }
        
        public static string String_Lang_AR {
            get {
                return ResourceManager.GetString("String_Lang_AR", resourceCulture);
            }
        }
        
        public static string String_Lang_CS {
            get {
                return ResourceManager.GetString("String_Lang_CS", resourceCulture);
            }
        }
        
        public static string String_Lang_DA {
            get {
                return ResourceManager.GetString("String_Lang_DA", resourceCulture);
            }
        }
        
        public static string String_Lang_DE {
            get {
                return ResourceManager.GetString("String_Lang_DE", resourceCulture);
            }
        }
        
        public static string String_Lang_EL {
            get {
                return ResourceManager.GetString("String_Lang_EL", resourceCulture);
            }
        }
        
        public static string String_Lang_EN {
            get {
                return ResourceManager.GetString("String_Lang_EN", resourceCulture);
            }
        }
        
        public static string String_Lang_ES {
            get {
                return ResourceManager.GetString("String_Lang_ES", resourceCulture);
            }
        }
        
        public static string String_Lang_FI {
            get {
                return ResourceManager.GetString("String_Lang_FI", resourceCulture);
            }
        }
        
        public static string String_Lang_FR {
            get {
                return ResourceManager.GetString("String_Lang_FR", resourceCulture);
            }
        }
        
        public static string String_Lang_HE {
            get {
                return ResourceManager.GetString("String_Lang_HE", resourceCulture);
            }
        }
        
        public static string String_Lang_HU {
            get {
                return ResourceManager.GetString("String_Lang_HU", resourceCulture);
            }
        }
        
        public static string String_Lang_IT {
            get {
                return ResourceManager.GetString("String_Lang_IT", resourceCulture);
            }
        }
        
        public static string String_Lang_JA {
            get {
                return ResourceManager.GetString("String_Lang_JA", resourceCulture);
            }
        }
        
        public static string String_Lang_KO {
            get {
                return ResourceManager.GetString("String_Lang_KO", resourceCulture);
            }
        }
        
        public static string String_Lang_MS {
            get {
                return ResourceManager.GetString("String_Lang_MS", resourceCulture);
            }
        }
        
        public static string String_Lang_NL {
            get {
                return ResourceManager.GetString("String_Lang_NL", resourceCulture);
            }
        }
        
        public static string String_Lang_NO {
            get {
                return ResourceManager.GetString("String_Lang_NO", resourceCulture);
            }
        }
        
        public static string String_Lang_PL {
            get {
                return ResourceManager.GetString("String_Lang_PL", resourceCulture);
            }
        }
        
        public static string String_Lang_PT {
            get {
                return ResourceManager.GetString("String_Lang_PT", resourceCulture);
            }
        }
        
        public static string String_Lang_RO {
            get {
                return ResourceManager.GetString("String_Lang_RO", resourceCulture);
            }
        }
        
        public static string String_Lang_RU {
            get {
                return ResourceManager.GetString("String_Lang_RU", resourceCulture);
            }
        }
        
        public static string String_Lang_SK {
            get {
                return ResourceManager.GetString("String_Lang_SK", resourceCulture);
            }
        }
        
        public static string String_Lang_SV {
            get {
                return ResourceManager.GetString("String_Lang_SV", resourceCulture);
            }
        }
        
        public static string String_Lang_TH {
            get {
                return ResourceManager.GetString("String_Lang_TH", resourceCulture);
            }
        }
        
        public static string String_Lang_TR {
            get {
                return ResourceManager.GetString("String_Lang_TR", resourceCulture);
            }
        }
        
        public static string String_Lang_UK {
            get {
                return ResourceManager.GetString("String_Lang_UK", resourceCulture);
            }
        }
        
        public static string String_Lang_VI {
            get {
                return ResourceManager.GetString("String_Lang_VI", resourceCulture);
            }
        }
        
        public static string String_Lang_ZH_CN {
            get {
                return ResourceManager.GetString("String_Lang_ZH_CN", resourceCulture);
            }
        }
        
        public static string String_Lang_ZH_TW {
            get {
                return ResourceManager.GetString("String_Lang_ZH_TW", resourceCulture);
            }
        }
        
        public static string String_LoginFailed {
            get {
                return ResourceManager.GetString("String_LoginFailed", resourceCulture);
            }
        }
        
        public static string String_NuanceCopyright {
            get {
                return ResourceManager.GetString("String_NuanceCopyright", resourceCulture);
            }
        }
        
        public static string String_OfficePluginDownload {
            get {
                return ResourceManager.GetString("String_OfficePluginDownload", resourceCulture);
            }
        }
        
        public static string String_OverwriterFile {
            get {
                return ResourceManager.GetString("String_OverwriterFile", resourceCulture);
            }
        }
        
        public static string String_PageNumber {
            get {
                return ResourceManager.GetString("String_PageNumber", resourceCulture);
            }
        }
        
        public static string String_PluginDownloadError {
            get {
                return ResourceManager.GetString("String_PluginDownloadError", resourceCulture);
            }
        }
        
        public static string String_Reset {
            get {
                return ResourceManager.GetString("String_Reset", resourceCulture);
            }
        }
        
        public static string String_SameNameFilePrompt {
            get {
                return ResourceManager.GetString("String_SameNameFilePrompt", resourceCulture);
            }
        }
        
        public static string String_ScanSettings {
            get {
                return ResourceManager.GetString("String_ScanSettings", resourceCulture);
            }
        }
        
        public static string String_Subtract {
            get {
                return ResourceManager.GetString("String_Subtract", resourceCulture);
            }
        }
        
        public static string String_TransferSuccess {
            get {
                return ResourceManager.GetString("String_TransferSuccess", resourceCulture);
            }
        }
        
        public static string SWITCH_OFF {
            get {
                return ResourceManager.GetString("SWITCH_OFF", resourceCulture);
            }
        }
        
        public static string SWITCH_ON {
            get {
                return ResourceManager.GetString("SWITCH_ON", resourceCulture);
            }
        }
        
        public static string Text_AboutMenu {
            get {
                return ResourceManager.GetString("Text_AboutMenu", resourceCulture);
            }
        }
        
        public static string Text_Format_SearchablePDF {
            get {
                return ResourceManager.GetString("Text_Format_SearchablePDF", resourceCulture);
            }
        }
        
        public static string TRY_RECEIPT_CONTINUE {
            get {
                return ResourceManager.GetString("TRY_RECEIPT_CONTINUE", resourceCulture);
            }
        }
        
        public static string TRY_RECEIPT_MANAGEMENT {
            get {
                return ResourceManager.GetString("TRY_RECEIPT_MANAGEMENT", resourceCulture);
            }
        }
        
        public static string TRY_RECEIPT_MANAGEMENT_EXPLANATION {
            get {
                return ResourceManager.GetString("TRY_RECEIPT_MANAGEMENT_EXPLANATION", resourceCulture);
            }
        }
        
        public static string TRY_RECEIPT_MANAGEMENT_SUB {
            get {
                return ResourceManager.GetString("TRY_RECEIPT_MANAGEMENT_SUB", resourceCulture);
            }
        }
        
        public static string YES {
            get {
                return ResourceManager.GetString("YES", resourceCulture);
            }
        }
    }
}
