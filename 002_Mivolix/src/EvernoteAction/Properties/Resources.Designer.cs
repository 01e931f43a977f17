namespace EvernoteAction.Properties
{
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal class Resources
{
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    public Resources()
    {

    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if ((EvernoteAction.Properties.Resources.resourceMan == null))
            {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvernoteAction.Properties.Resources", typeof(Resources).Assembly);
                EvernoteAction.Properties.Resources.resourceMan = temp;
            }
            return EvernoteAction.Properties.Resources.resourceMan;
        }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
        get
        {
            return EvernoteAction.Properties.Resources.resourceCulture;
        }
        set
        {
            EvernoteAction.Properties.Resources.resourceCulture = value;
        }
    }

    internal static string Message_Error_Overwrite
    {
        get
        {
            return ResourceManager.GetString("Message_Error_Overwrite", resourceCulture);
        }
    }

    internal static string Message_Error_QuotaExceeded
    {
        get
        {
            return ResourceManager.GetString("Message_Error_QuotaExceeded", resourceCulture);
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
