/*
 * Modal editor for a sender block. The constructor wraps the given TemplateSender in a SenderInfo
 * that the root grid binds to, and the toggle switch starts from that object's Show value. OK
 * copies the colour picker's choice into the result's font before closing with true, and Cancel
 * closes with false. Callers read ResultTemplateSender afterwards.
 */
using EPPlus.UI;
using EPPlus.Util;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using static EPPlus.Dialog.PrintProgressDialog;

namespace EPPlus.Dialog
{
  /// <summary>
  /// Interaction logic for SenderEditDialog.xaml
  /// </summary>
  public partial class SenderEditDialog : Window
  {
    readonly SenderInfo _senderInfo = null;

    /// <summary>
    /// Each read writes the toggle's current state into the result's show flag, so the value
    /// returned reflects the toggle at the moment of reading.
    /// </summary>
    public Data.TemplateSender ResultTemplateSender
    {
      get
      {
        _senderInfo.Result.show = this.ShowSenderToggleSwitch.IsChecked == true;
        return _senderInfo.Result;
      }
    }

    public SenderEditDialog(Data.TemplateSender templateSender)
    {
      InitializeComponent();
      _senderInfo = new SenderInfo(templateSender);
      this.RootGrid.DataContext = _senderInfo;
      this.ShowSenderToggleSwitch.IsChecked = _senderInfo.Show;

    }
    /// <summary>
    /// SourceInitialized is the first point at which the native window exists, so the title-bar and
    /// system-menu changes are made here rather than in the constructor.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);

      // TitleBar Icon
      WindowHelper.RemoveIcon(this);

      WindowHelper.HideMinimizeAndMaximizeButtons(this);

      WindowHelper.DeleteSystemMenu(this, 61728);   // 元に戻す

      WindowHelper.DeleteSystemMenu(this, 61440);   // サイズ変更
      WindowHelper.DeleteSystemMenu(this, 61488);   // 最大化
      WindowHelper.DeleteSystemMenu(this, 61472);   // 最小化
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
      _senderInfo.Result.fontInfo.Color = this.ColorPicker.SelectedColor;
      this.DialogResult = true;
      this.Close();

    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

  }
}
