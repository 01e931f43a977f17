namespace DocumentCaptureCore.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DocumentCaptureCore.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Label_TakeNoAction {
            get {
                return ResourceManager.GetString("Label_TakeNoAction", resourceCulture);
            }
        }
        
        internal static string Message_PDFSplitError {
            get {
                return ResourceManager.GetString("Message_PDFSplitError", resourceCulture);
            }
        }
        
        internal static string String_AppName {
            get {
                return ResourceManager.GetString("String_AppName", resourceCulture);
            }
        }
        
        internal static string String_OpenFolder {
            get {
                return ResourceManager.GetString("String_OpenFolder", resourceCulture);
            }
        }
        
        internal static string String_Unsorted {
            get {
                return ResourceManager.GetString("String_Unsorted", resourceCulture);
            }
        }
    }
}
