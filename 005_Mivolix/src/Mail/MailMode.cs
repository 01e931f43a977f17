namespace Mivolix.Mail
{
	/// <summary>
	/// How a mail is sent. The names are written to the account file and read back with Enum.Parse.
	/// </summary>
	public enum MailMode
	{
		NONE,
		SMTP,
		MAPI,
		EXTENDED_MAPI
	}
}
