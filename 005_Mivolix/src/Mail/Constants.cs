/*
 * Element names for the mail action's settings XML, kept as string constants nested in
 * XmlElements. Each constant's value is spelled exactly like its own identifier, so an identifier
 * seen in code matches the element name.
 */
namespace Mivolix.Mail
{
	/// <summary>
	/// Names used in the action's settings file.
	/// </summary>
	internal static class Constants
	{
		internal static class XmlElements
		{
			public const string MailAction = "MailAction";
			public const string File = "File";
			public const string Id = "Id";
			public const string Name = "Name";
			public const string Subject = "Subject";
			public const string Body = "Body";
			public const string MaxTotalFileSize = "MaxTotalFileSize";
			public const string UseFileSizeLimitation = "UseFileSizeLimitation";
			public const string UseManualSending = "UseManualSending";
			public const string Recipients = "Recipients";
			public const string Count = "Count";
			public const string Recipient = "Recipient";
		}
	}
}
