namespace MailAction.Properties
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
            if ((MailAction.Properties.Resources.resourceMan == null))
            {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MailAction.Properties.Resources", typeof(Resources).Assembly);
                MailAction.Properties.Resources.resourceMan = temp;
            }
            return MailAction.Properties.Resources.resourceMan;
        }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
        get
        {
            return MailAction.Properties.Resources.resourceCulture;
        }
        set
        {
            MailAction.Properties.Resources.resourceCulture = value;
        }
    }

    internal static string Caption_Question
    {
        get
        {
            return ResourceManager.GetString("Caption_Question", resourceCulture);
        }
    }

    internal static string Message_EmailSendError
    {
        get
        {
            return ResourceManager.GetString("Message_EmailSendError", resourceCulture);
        }
    }

    internal static string Message_FileSizeLimitationError
    {
        get
        {
            return ResourceManager.GetString("Message_FileSizeLimitationError", resourceCulture);
        }
    }
}
}
