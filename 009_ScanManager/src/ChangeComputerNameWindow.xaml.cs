/*
 * Edits a name stored under key Name of section NSM in NSMInfo.ini in the event manager data
 * folder. On load it reads the stored value into ComputerName and makes the window its own data
 * context; typed and pasted text in the edit box is filtered through IsValidName. OK writes the
 * value back and then sends a registered message to a background window; Cancel just closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;

namespace ScanManager
{
	/// <summary>
	/// Interaction logic for ChangeComputerNameWindow.xaml
	/// </summary>
	public partial class ChangeComputerNameWindow : Window
	{
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern int RegisterWindowMessage(string lpString);
		[DllImport("User32.dll")]
		public static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

		public ChangeComputerNameWindow()
		{
			InitializeComponent();
		}

		private void okButton_click(object sender, RoutedEventArgs e)
		{
			// The save runs before DialogResult is set, because setting it closes the dialog.
			SavePCUniqueIdOfThisPC();
			DialogResult = true;
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private string name;
		public string ComputerName
		{
			get { return name; }
			set { name = value; }
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ComputerName = LoadPCUniqueIdOfThisPC();
			// This paste handler is removed again in Window_Unloaded.
			DataObject.AddPastingHandler(editbox, OnPastingEvnetHandler_Normal);
			// ComputerName raises no change notification, so the data context is set only after
			// the value is loaded, letting bindings read the loaded name.
			this.DataContext = this;
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			DataObject.RemovePastingHandler(editbox, OnPastingEvnetHandler_Normal);
		}

		private static void OnPastingEvnetHandler_Normal(object sender, DataObjectPastingEventArgs e)
		{
			// Rejects the whole paste if any character in the clipboard text is not allowed.
			if (sender is TextBox && !IsValidName(e.DataObject.GetData(typeof(System.String)) as string))
			{
				e.CancelCommand();
			}
		}

		public static string LoadPCUniqueIdOfThisPC()
		{
			string fileName = Path.Combine(SpecialPath.EventManagerDataFolder, "NSMInfo.ini");
			IniDocument iniDocument = new IniDocument();
			iniDocument.Load(fileName);
			string result = iniDocument.GetValueAsString("NSM", "Name", "");
			return result;
		}

		private void SavePCUniqueIdOfThisPC()
		{
			string fileName = Path.Combine(SpecialPath.EventManagerDataFolder, "NSMInfo.ini");
			IniDocument iniDocument = new IniDocument();
			// The existing file is loaded first, so the other content it holds is written back
			// with the new name.
			iniDocument.Load(fileName);
			iniDocument.SetValueAsString("NSM", "Name", this.ComputerName);
			iniDocument.Save(fileName);

			IntPtr processHwnd = FindWindow("ECS", "Mivolix Event Manager Background");
			// After saving, this message is sent to the window found by class and title.
			int _lpMessage = RegisterWindowMessage("Enable Net Server");
			SendMessage(processHwnd.ToInt32(), _lpMessage, 0, 0);
		}

		private void Editbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			if (!IsValidName(e.Text))
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Returns true only if every character is an ASCII letter, a digit or one listed symbol,
		/// so "PC-01" passes, "é1" fails and "" passes.
		/// </summary>
		private static bool IsValidName(string name)
		{
			const string symbleAndSpace = @" !# &${}*+-./@:;<>?[]\?^_'|~";
			for (int i = 0; i < name.Length; i++)
			{
				if (name[i] >= 'a' && name[i] <= 'z')
				{
					continue;
				}
				if (name[i] >= 'A' && name[i] <= 'Z')
				{
					continue;
				}
				if (name[i] >= '0' && name[i] <= '9')
				{
					continue;
				}
				if (-1 != symbleAndSpace.IndexOf(name[i]))
				{
					continue;
				}
				return false;
			}
			return true;
		}
	}
}
