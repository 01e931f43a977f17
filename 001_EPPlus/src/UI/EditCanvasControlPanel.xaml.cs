/*
 * Code-behind for a canvas control panel that exposes two button-visibility flags and a
 * reset-scale routed command, whose handler resets the canvas zoom of the EditViewControl taken
 * from DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
    /// <summary>
    /// EditCanvasControlPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class EditCanvasControlPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// A single static command object shared by every panel instance.
        /// </summary>
        static public RoutedCommand ResetScaleCommand = new RoutedCommand();
        EPPlus.Util.LogUtil _logUtil = EPPlus.Util.LogUtil.GetInstance();
        public EditCanvasControlPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both visibility flags default to false.
        /// </summary>
        static public readonly DependencyProperty IsImageDateTimeButtonVisibleProperty =
            DependencyProperty.Register("IsImageDateTimeButtonVisible", typeof(bool), typeof(EditCanvasControlPanel), new FrameworkPropertyMetadata(false, null));
        public bool IsImageDateTimeButtonVisible
        {
            get { return (bool)GetValue(IsImageDateTimeButtonVisibleProperty); }
            set { SetValue(IsImageDateTimeButtonVisibleProperty, value); }
        }

        static public readonly DependencyProperty IsDiscSettingButtonVisibleProperty =
            DependencyProperty.Register("IsDiscSettingButtonVisible", typeof(bool), typeof(EditCanvasControlPanel), new FrameworkPropertyMetadata(false, null));
        public bool IsDiscSettingButtonVisible
        {
            get { return (bool)GetValue(IsDiscSettingButtonVisibleProperty); }
            set { SetValue(IsDiscSettingButtonVisibleProperty, value); }
        }

        /// <summary>
        /// DataContext must be an EditViewControl: another type throws InvalidCastException and
        /// null throws NullReferenceException. The call is wrapped in start and end log entries.
        /// </summary>
        private void ResetScale_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");
            var editViewControl = (EditViewControl)DataContext;

            editViewControl.CanvasRectInfo.ResetScale();
            _logUtil.I("E");
        }
    }
}
