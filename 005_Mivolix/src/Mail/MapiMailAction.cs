/*
 * Mail action whose Send returns at once without sending; Send does not use the private path
 * property.
 */
namespace Mivolix.Mail
{
	class MapiMailAction : MailActionBase
	{
		private string _outlookPashFile;

		public MapiMailAction()
		{
		}

		private string OutlookPashFile
		{
			get
			{
				return _outlookPashFile;
			}

			set
			{
				_outlookPashFile = value;
			}
		}

		public override void Send()
		{
			return;
		}
	}
}
