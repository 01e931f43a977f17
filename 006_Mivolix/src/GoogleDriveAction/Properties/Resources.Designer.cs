namespace GoogleDriveAction.Properties
{
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal class Resources
{
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    internal Resources()
    {
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if ((GoogleDriveAction.Properties.Resources.resourceMan == null))
            {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GoogleDriveAction.Properties.Resources", typeof(Resources).Assembly);
                GoogleDriveAction.Properties.Resources.resourceMan = temp;
            }
            return GoogleDriveAction.Properties.Resources.resourceMan;
        }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
        get
        {
            return GoogleDriveAction.Properties.Resources.resourceCulture;
        }
        set
        {
            GoogleDriveAction.Properties.Resources.resourceCulture = value;
        }
    }

    internal static string CredentialJson
    {
        get
        {
            return ResourceManager.GetString("CredentialJson", resourceCulture);
        }
    }

    internal static string Message_Error_UploadFail
    {
        get
        {
            return ResourceManager.GetString("Message_Error_UploadFail", resourceCulture);
        }
    }
}
}
