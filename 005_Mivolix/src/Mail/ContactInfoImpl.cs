namespace Mivolix.Mail
{
	/// <summary>
	/// A recipient read back from the settings file.
	/// </summary>
	public class ContactInfoImpl : ContactInfo
	{
	}
}
