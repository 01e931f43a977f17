/*
 * Splash window whose ProgressValue setter notifies bindings and then pumps the dispatcher. A
 * progress display bound to it can therefore update even while the caller keeps the UI thread busy
 * with startup work. The lifecycle hooks only write log entries.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using EPPlus.Util;

namespace EPPlus.Dialog {
    /// <summary>
    /// SplashWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SplashWindow : Window, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private LogUtil _logUtil = LogUtil.GetInstance();

        public SplashWindow() {
            _logUtil.I("S");

            InitializeComponent();

            _logUtil.I("E");
        }

        protected override void OnSourceInitialized(EventArgs e) {
            _logUtil.I("S");

            base.OnSourceInitialized(e);

            _logUtil.I("E");
        }

        private void Window_Initialized(object sender, EventArgs e) {
            _logUtil.I("");
        }
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            _logUtil.I("");
        }
        private void Window_Activated(object sender, EventArgs e) {
            _logUtil.I("");
        }

        private double _progressValue = 0;
        public double ProgressValue {
            get { return _progressValue; }
            set { _progressValue = value; NotifyPropertyChanged("ProgressValue"); DoEvents(); }
        }

        /// <summary>
        /// Pushes a nested dispatcher frame and queues ExitFrames at Background priority. Because
        /// that priority is below rendering and input, all work pending above it runs before the
        /// frame ends and PushFrame returns.
        /// </summary>
        public void DoEvents() {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Setting Continue to false ends the frame pushed by DoEvents; DoEvents does not read the
        /// null result.
        /// </summary>
        public object ExitFrames(object f) {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }
    }
}
