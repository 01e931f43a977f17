/*
 * Plain holder for one outgoing mail's sender, subject, body, recipient addresses and attachment
 * paths, all kept as strings. Subclasses are filled through AddRecipient, AddAttachment and the
 * setters, then override Send, which throws NotImplementedException here.
 */
using System;
using System.Collections.Generic;

namespace Mivolix.Mail
{
	internal class MailActionBase
	{
		private List<string> _toList = new List<string>();
		private List<string> _attachmentList = new List<string>();
		private string _subject;
		private string _body;
		private string _sender;

		public MailActionBase()
		{
		}

		public void AddRecipient(string to)
		{
			_toList.Add(to);
		}

		public void AddAttachment(string file)
		{
			_attachmentList.Add(file);
		}

		public string Subject
		{
			get { return _subject; }
			set { _subject = value; }
		}

		public string Body
		{
			get { return _body; }
			set { _body = value; }
		}

		public string Sender
		{
			get { return _sender; }
			set { _sender = value; }
		}

		/// <summary>
		/// Yields lazily from the live list, so adding an attachment while a caller is still
		/// enumerating makes the enumeration throw.
		/// </summary>
		public IEnumerable<string> Attachments
		{
			get
			{
				foreach (var item in _attachmentList)
				{
					yield return item;
				}
			}
		}

		public IEnumerable<string> ToAddresses
		{
			get
			{
				foreach (var item in _toList)
				{
					yield return item;
				}
			}
		}

		public virtual void Send()
		{
			throw new NotImplementedException();
		}
	}
}
