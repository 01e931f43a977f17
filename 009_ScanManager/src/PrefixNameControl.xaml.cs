/*
 * User control for a file-name item made of a fixed string; its view model also becomes its
 * DataContext, and NameTypeId reports the fixed-string naming type. Typed text is rejected whole
 * when it contains any character listed by Path.GetInvalidFileNameChars, by marking the input
 * event handled.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DocumentCaptureCore;

namespace ScanManager
{
	/// <summary>
	/// PrefixNameControl.xaml の相互作用ロジック
	/// </summary>
	public partial class PrefixNameControl : UserControl
	{
		#region Constructors

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PrefixNameControl()
		{
			this.InitializeComponent();
		}
		#endregion Constructors

		private AppSetting_FilenameCtrl viewModel;
		private AppSetting_FilenameCtrl ViewModel
		{
			get
			{
				return viewModel;
			}
			set
			{
				viewModel = value;
				this.DataContext = viewModel;
			}
		}

		public System.Guid NameTypeId { get { return FixedStringCharacterNamingItem.GetTypeId(); } }

		private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var invalidChars = Path.GetInvalidFileNameChars();
			for (int i = 0; i < invalidChars.Length; ++i)
			{
				if (e.Text.IndexOf(invalidChars[i]) >= 0)
				{
					e.Handled = true;
					break;
				}
			}
		}
	}
}
