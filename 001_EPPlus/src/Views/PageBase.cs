/*
 * A base page that attaches its overridable Navigating and Navigated hooks to the hosting
 * NavigationService on each load and detaches them on unload. It calls Page_FirstLoaded only on an
 * instance's first load. Closing lets the main window ask the page whether it may close, and by
 * default it allows this.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using EPPlus.Util;

namespace EPPlus.Views
{
    public class PageBase : Page
    {
        /// <summary>
        /// Holds the service subscribed to on load, so Unloaded detaches from that same instance.
        /// </summary>
        private NavigationService _nav;
        private NavigatingCancelEventHandler _navigating_EventHandler;
        private NavigatedEventHandler _navigated_EventHandler;
        private bool _isFirstLoaded = false;

        public bool IsPageActivated
        {
            // True while the page has a UI parent, that is, while a host is showing it.
            get { return (GetUIParentCore() != null); }
        }

        public PageBase()
        {
            Loaded += PageBase_Loaded;
            Unloaded += PageBase_Unloaded;
        }

        private void PageBase_Loaded(object sender, RoutedEventArgs e)
        {
            _navigating_EventHandler = new NavigatingCancelEventHandler(Page_Navigating);
            _navigated_EventHandler = new NavigatedEventHandler(Page_Navigated);

            _nav = NavigationService;
            _nav.Navigating += _navigating_EventHandler;
            _nav.Navigated += _navigated_EventHandler;

            // The flag survives unload, so loading the same instance again does not rerun
            // first-load setup.
            if (!_isFirstLoaded)
            {
                _isFirstLoaded = true;
                Page_FirstLoaded(sender, e);
            }
        }

        private void PageBase_Unloaded(object sender, RoutedEventArgs e)
        {
            _nav.Navigating -= _navigating_EventHandler;
            _nav.Navigated -= _navigated_EventHandler;
        }

        /// <summary>
        /// 最初のLoadedイベント時に一回だけ呼ばれる
        /// Exepcted To Be Overrided : ページ初期化処理用のオーバーライド実装用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Page_FirstLoaded(object sender, RoutedEventArgs e) { }
        protected virtual void Page_Navigating(
            object sender, NavigatingCancelEventArgs e) { }
        protected virtual void Page_Navigated(object sender, NavigationEventArgs e) { }

        internal virtual bool Closing()
        {
            // By default the page never blocks the window from closing.
            return true;
        }

        internal virtual void GetFocus()
        {
            
        }
        public virtual Window GetOwnerWindow()
        {
            return Window.GetWindow(this);
        }
    }
}
