namespace GmailAction.Properties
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
            if ((GmailAction.Properties.Resources.resourceMan == null))
            {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GmailAction.Properties.Resources", typeof(Resources).Assembly);
                GmailAction.Properties.Resources.resourceMan = temp;
            }
            return GmailAction.Properties.Resources.resourceMan;
        }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
        get
        {
            return GmailAction.Properties.Resources.resourceCulture;
        }
        set
        {
            GmailAction.Properties.Resources.resourceCulture = value;
        }
    }

    internal static string ACTION_GMAIL_CONFIRMNETWORK
    {
        get
        {
            return ResourceManager.GetString("ACTION_GMAIL_CONFIRMNETWORK", resourceCulture);
        }
    }

    internal static string CredentialJson
    {
        get
        {
            return ResourceManager.GetString("CredentialJson", resourceCulture);
        }
    }

    internal static string Message_EmailSendError
    {
        get
        {
            return ResourceManager.GetString("Message_EmailSendError", resourceCulture);
        }
    }
}
}
