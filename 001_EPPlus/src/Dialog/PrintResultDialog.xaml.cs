/*
 * Modal window reporting a print outcome: OK closes it with DialogResult true, and the
 * close-window command handler passes the window to Port.SystemCommands.CloseWindow.
 */
using EPPlus.Port;
using System.Windows;
using System.Windows.Input;

namespace EPPlus.Dialog
{
  /// <summary>
  /// Interaction logic for PrintResultDialog.xaml
  /// </summary>
  public partial class PrintResultDialog : Window
  {
    public PrintResultDialog()
    {
      InitializeComponent();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();

    }
    public void SystemCommand_CloseWindow(object sender, ExecutedRoutedEventArgs e)
    {
      Port.SystemCommands.CloseWindow(this);
    }

  }
}
