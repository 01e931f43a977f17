/*
 * Code-behind for the page where the user edits a multi-page printable layout and sends it to the
 * printer. Most state lives in two singletons: ProjectManager holds the pages and the current
 * TemplateDataManager, and PrintManager holds the printer settings and their lists. The page turns
 * that state into dependency properties and change-notifying properties for the XAML to bind to.
 * Every CurrentPage change runs CurrentPageChanged and then MoveContentPage, which resets undo,
 * reloads the page data and rebuilds the EditViewControl through InitEditViewControl. The
 * constructor wires everything, Loaded loads data, and InitializeView runs later on the
 * dispatcher. Printing runs ExecPrint inside a progress dialog and renders each page on an
 * off-screen canvas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.UI;
using EPPlus.Util;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace EPPlus.Views
{
    /// <summary>
    /// EditContentPage.xaml の相互作用ロジック
    /// </summary>
    public partial class EditContentPage : PageBase, INotifyPropertyChanged
    {
        #region static fields
        /// <summary>
        /// Read once, when the type is first used. It is the default for MaxPage and the page
        /// capacity passed to ProjectManager.Initialize when a saved file is loaded and when the
        /// user leaves the page.
        /// </summary>
        public static int MAX_EDITCONTENTPAGE = AppConfig.MaxEditPageNum;
        #endregion

        #region private fields
        private LogUtil logUtil = LogUtil.GetInstance();
        /// <summary>
        /// Task of the most recent asynchronous printer-settings check.
        /// PrintManager_CheckPrinterSettingsASync does not start a new check while this task is
        /// still running.
        /// </summary>
        private Task _mismatchCheckTask;
        private Visibility _textFieldCanvasVisibility = Visibility.Collapsed;
        /// <summary>
        /// True only while EditViewControl_SelectChanged binds a newly selected text frame.
        /// TextTypeCheckBox_Checked reads it to tell a binding-driven check from a user click.
        /// </summary>
        private bool _isTextSelectChanged;
        /// <summary>
        /// Created on the first read of KeyboardInputCommand and reused after that.
        /// </summary>
        private ICommand _keyboardInputCommand;
        private double _textFieldWidth;
        private string _textFieldFontSize;
        private string _textFieldFontFamily;
        /// <summary>
        /// Starts true. EditContentPage_Loaded sets it to false after opening a saved file in edit
        /// mode, and no code in this class sets it back to true.
        /// </summary>
        private bool _isGoBackEnabled = true;
        #endregion

        #region public fields

        /// <summary>
        /// Raised for the plain CLR properties below. Each one uses a cached static
        /// PropertyChangedEventArgs, so a notification allocates nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Commands
        /// <summary>
        /// Routed commands handled by the matching *_Executed and *_CanExecute methods below.
        /// Initialize attaches the previous and next commands to the pager buttons.
        /// </summary>
        public static RoutedCommand PreviousPageCommand = new RoutedCommand();
        public static RoutedCommand NextPageCommand = new RoutedCommand();
        public static RoutedCommand DeletePageCommand = new RoutedCommand();
        public static RoutedCommand InsertPageCommand = new RoutedCommand();
        public static RoutedCommand AppendPageCommand = new RoutedCommand();
        public static RoutedCommand ManageSendeeCommand = new RoutedCommand();
        public static RoutedCommand SelectFileCommand = new RoutedCommand();
        public static RoutedCommand DiscSettingsCommand = new RoutedCommand();
        public static RoutedCommand GoSelectFilePageCommand = new RoutedCommand();
        public static RoutedCommand GoSelectLayoutPageCommand = new RoutedCommand();
        #endregion

        #region enums
        /// <summary>
        /// Names the settings panel shown next to the canvas. Each member has a *SettingsVisibility
        /// property, which is Visible only while DisplayedSettingsControl holds that member, so
        /// only one panel is shown at a time.
        /// </summary>
        public enum SettingsControl
        {
            PrintSettings,
            TextSettings,
            ImageSettings,
            BackgroundSettings,
            DiscSettings,
            StampSettings,
            LayoutSettings,
        }
        #endregion

        #endregion

        #region properties

        /// <summary>
        /// False while a page switch is queued or running, true once the page is rebuilt.
        /// InitEditViewControl copies TemplateDataManager.IsLoaded into it.
        /// </summary>
        public static readonly DependencyProperty IsTemplateLoadedProperty =
            DependencyProperty.Register("IsTemplateLoaded", typeof(bool),
                typeof(EditContentPage), new FrameworkPropertyMetadata(false, null));

        public bool IsTemplateLoaded
        {
            get { return (bool)GetValue(IsTemplateLoadedProperty); }
            set { SetValue(IsTemplateLoadedProperty, value); }
        }

        /// <summary>
        /// Set to true when an image item is selected, unless archive-disabled mode is on. Cleared
        /// when the item is deselected and at the start of every MoveContentPage, so the flag never
        /// carries over from the previous page.
        /// </summary>
        public static readonly DependencyProperty IsImageEditItemSelectedProperty =
            DependencyProperty.Register("IsImageEditItemSelected", typeof(bool),
            typeof(EditContentPage), new FrameworkPropertyMetadata(false, null));
        public bool IsImageEditItemSelected
        {
            get { return (bool)GetValue(IsImageEditItemSelectedProperty); }
            set { SetValue(IsImageEditItemSelectedProperty, value); }
        }

        /// <summary>
        /// Holds the PrintManager singleton so XAML can bind to it. The setter is private, and only
        /// Initialize assigns it.
        /// </summary>
        public static readonly DependencyProperty PrintManagerProperty =
            DependencyProperty.Register("PrintManager", typeof(PrintManager), typeof(EditContentPage));
        public PrintManager PrintManager
        {
            get { return (PrintManager)GetValue(PrintManagerProperty); }
            private set { SetValue(PrintManagerProperty, value); }
        }

        /// <summary>
        /// One-based number of the page being edited. Initialize binds it two-way to the pager, so
        /// a change from either side runs CurrentPageChanged through the static callback.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(int), typeof(EditContentPage),
                new FrameworkPropertyMetadata(1, OnCurrentPagePropertyChanged));
        public int CurrentPage
        {
            get { return (int)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        /// <summary>
        /// Static callback that the dependency property system requires. It forwards the change to
        /// the instance method CurrentPageChanged.
        /// </summary>
        private static void OnCurrentPagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditContentPage page = d as EditContentPage;
            if (page != null)
            {
                page.CurrentPageChanged();
            }
        }

        /// <summary>
        /// Starts at MAX_EDITCONTENTPAGE. Initialize, and Loaded in edit mode, replace it with
        /// ProjectManager.MaxPage.
        /// </summary>
        public static readonly DependencyProperty MaxPageProperty =
            DependencyProperty.Register("MaxPage", typeof(int), typeof(EditContentPage),
                new FrameworkPropertyMetadata(MAX_EDITCONTENTPAGE, null));
        public int MaxPage
        {
            get { return (int)GetValue(MaxPageProperty); }
            set { SetValue(MaxPageProperty, value); }
        }

        /// <summary>
        /// Number of pages in the project, read again from ProjectManager after a load, append or
        /// delete, and in every MoveContentPage.
        /// </summary>
        public static readonly DependencyProperty PageCountProperty =
            DependencyProperty.Register("PageCount", typeof(int), typeof(EditContentPage),
                new FrameworkPropertyMetadata(1, null));
        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            set { SetValue(PageCountProperty, value); }
        }

        /// <summary>
        /// A pulse flag bound two-way to the pager. MoveContentPage sets it to true and back to
        /// false at once, which asks for a pager redraw when the page number itself did not change.
        /// </summary>
        public static readonly DependencyProperty RefreshProperty =
            DependencyProperty.Register("Refresh", typeof(bool),
            typeof(EditContentPage), new FrameworkPropertyMetadata(false, null));
        public bool Refresh
        {
            get { return (bool)GetValue(RefreshProperty); }
            set { SetValue(RefreshProperty, value); }
        }

        /// <summary>
        /// Exposes the named EditViewControl element as a dependency property, so bindings can
        /// reach it by path. Assigned once, in Initialize.
        /// </summary>
        public static readonly DependencyProperty EditViewControlForBindProperty =
            DependencyProperty.Register("EditViewControlForBind", typeof(EditViewControl),
                typeof(EditContentPage), new FrameworkPropertyMetadata(null));
        public EditViewControl EditViewControlForBind
        {
            get { return (EditViewControl)GetValue(EditViewControlForBindProperty); }
            set { SetValue(EditViewControlForBindProperty, value); }
        }

        /// <summary>
        /// Initialize binds this from PrintManager.IsBorderless. The default of true stays only
        /// until that binding delivers PrintManager's value, and every later value runs
        /// OnIsBorderlessPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsBorderlessProperty =
            DependencyProperty.Register("IsBorderless", typeof(bool), typeof(EditContentPage),
                new FrameworkPropertyMetadata(true, OnIsBorderlessPropertyChanged));
        public bool IsBorderless
        {
            get { return (bool)GetValue(IsBorderlessProperty); }
            set { SetValue(IsBorderlessProperty, value); }
        }

        /// <summary>
        /// Copies the new borderless value into the canvas geometry (CanvasRectInfo.IsEdgeless),
        /// then refreshes every date-time view so each is drawn against the updated canvas
        /// rectangle.
        /// </summary>
        private static void OnIsBorderlessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditContentPage page = d as EditContentPage;
            // Checks which property changed. This callback is registered only for
            // IsBorderlessProperty.
            if (e.Property != IsBorderlessProperty)
            {
                return;
            }
            page.EditViewControl.CanvasRectInfo.IsEdgeless = (bool)e.NewValue;
            page.EditViewControl.RefreshAllDateTimeView();
        }

        public static readonly DependencyProperty IsBorderSettingSupportedProperty =
            DependencyProperty.Register("IsBorderSettingSupported", typeof(bool), typeof(EditContentPage),
                new FrameworkPropertyMetadata(true));
        public bool IsBorderSettingSupported
        {
            get { return (bool)GetValue(IsBorderSettingSupportedProperty); }
            set { SetValue(IsBorderSettingSupportedProperty, value); }
        }

        /// <summary>
        /// Controls whether photo date-time stamps can be shown. InitializeView and
        /// InitEditViewControl set it from the template kind, and InitEditViewControl uses it to
        /// gate EditViewControl.ShowDateTimeView.
        /// </summary>
        public static readonly DependencyProperty IsImageDateTimeSupportedProperty =
            DependencyProperty.Register("IsImageDateTimeSupported", typeof(bool), typeof(EditContentPage),
                new FrameworkPropertyMetadata(true));
        public bool IsImageDateTimeSupported
        {
            get { return (bool)GetValue(IsImageDateTimeSupportedProperty); }
            set { SetValue(IsImageDateTimeSupportedProperty, value); }
        }

        /// <summary>
        /// InitializeView sets this to false every time it builds the view.
        /// </summary>
        public static readonly DependencyProperty IsCutoffLineSettingSupportedProperty =
            DependencyProperty.Register("IsCutoffLineSettingSupported", typeof(bool), typeof(EditContentPage),
                new FrameworkPropertyMetadata(false));
        public bool IsCutoffLineSettingSupported
        {
            get { return (bool)GetValue(IsCutoffLineSettingSupportedProperty); }
            set { SetValue(IsCutoffLineSettingSupportedProperty, value); }
        }

        /// <summary>
        /// Creates a new BitmapImage from the pack resource on every read.
        /// </summary>
        public ImageSource PhotoSelectImageSource
        {
            get
            {
                return new BitmapImage(new Uri("pack://application:,,,/Resources/T.png"));
            }
        }

        /// <summary>
        /// Visible only for templates where IsPAFunction is true. If reading the template throws,
        /// for example because no template is loaded yet, the button is collapsed and the binding
        /// keeps working.
        /// </summary>
        public Visibility ManageSendeeButtonVisibility
        {
            get
            {
                try
                {
                    if (ProjectManager.GetInstance().TemplateDataManager.IsPAFunction())
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                catch (Exception)
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Visible only when ProjectManager.HasFlame returns true. An exception collapses the
        /// button, as above.
        /// </summary>
        public Visibility SelectFileButtonVisibility
        {
            get
            {
                try
                {
                    if (ProjectManager.GetInstance().HasFlame())
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                catch (Exception)
                {
                    return Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region SettingsControlEventArgs
        /// <summary>
        /// DisplayedSettingsControl is the only stored state for the panels; all seven visibility
        /// properties are computed from it.
        /// </summary>
        private static readonly PropertyChangedEventArgs DisplayedSettingsControlChangedEventArgs =
                new PropertyChangedEventArgs("DisplayedSettingsControl");
        /// <summary>
        /// A new value clears the background-pattern selection and the stamp list selection. It
        /// then notifies the enum and all seven visibility properties, because any of them may have
        /// flipped. Setting the current value again does nothing.
        /// </summary>
        public SettingsControl DisplayedSettingsControl
        {
            get
            {
                return _displayedSettingsControl;
            }
            set
            {
                if (_displayedSettingsControl != value)
                {
                    _displayedSettingsControl = value;
                    backgroundPatternSettingsControl.UnselectOriginalBackgroundPattern();
                    stampSettingsControl.StampListBox.SelectedIndex = -1;
                    PropertyChanged?.Invoke(this, DisplayedSettingsControlChangedEventArgs);
                    PropertyChanged?.Invoke(this, PrintSettingsVisibilityChangedEventArgs);
                    PropertyChanged?.Invoke(this, ImageSettingsVisibilityChangedEventArgs);
                    PropertyChanged?.Invoke(this, TextSettingsVisibilityChangedEventArgs);
                    PropertyChanged?.Invoke(this, BackgroundSettingsVisibilityChangedEventArgs);
                    PropertyChanged?.Invoke(this, DiscSettingsVisibilityChangedEventArgs);
                    PropertyChanged?.Invoke(this, StampSettingsVisibilityChangedEventArgs);
                    PropertyChanged?.Invoke(this, LayoutSettingsVisibilityChangedEventArgs);
                }
            }
        }
        /// <summary>
        /// Starts at PrintSettings, the first enum member, so the print settings panel is shown
        /// first.
        /// </summary>
        private SettingsControl _displayedSettingsControl;

        private static readonly PropertyChangedEventArgs PrintSettingsVisibilityChangedEventArgs =
            new PropertyChangedEventArgs("PrintSettingsVisibility");
        /// <summary>
        /// Any value that differs from the current one selects PrintSettings, Collapsed included.
        /// Example: while the print panel shows, setting Collapsed leaves PrintSettings selected
        /// and only raises notifications, so the print panel cannot be hidden through this
        /// property.
        /// </summary>
        public Visibility PrintSettingsVisibility
        {
            get
            {
                if (DisplayedSettingsControl == SettingsControl.PrintSettings)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
                if (PrintSettingsVisibility != value)
                {
                    DisplayedSettingsControl = SettingsControl.PrintSettings;
                    PropertyChanged?.Invoke(this, PrintSettingsVisibilityChangedEventArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs TextSettingsVisibilityChangedEventArgs =
            new PropertyChangedEventArgs("TextSettingsVisibility");
        /// <summary>
        /// Visible shows the text panel, and Collapsed falls back to the print panel; the image,
        /// background, disc, stamp and layout setters below work the same way. Example: while the
        /// image panel shows, setting TextSettingsVisibility to Collapsed does nothing, because it
        /// is already Collapsed.
        /// </summary>
        public Visibility TextSettingsVisibility
        {
            get
            {
                if (DisplayedSettingsControl == SettingsControl.TextSettings)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
                if (TextSettingsVisibility != value)
                {
                    DisplayedSettingsControl = value == Visibility.Visible
                        ? SettingsControl.TextSettings : SettingsControl.PrintSettings;
                    PropertyChanged?.Invoke(this, TextSettingsVisibilityChangedEventArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs ImageSettingsVisibilityChangedEventArgs =
            new PropertyChangedEventArgs("ImageSettingsVisibility");
        public Visibility ImageSettingsVisibility
        {
            get
            {
                if (DisplayedSettingsControl == SettingsControl.ImageSettings)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
                if (ImageSettingsVisibility != value)
                {
                    DisplayedSettingsControl = value == Visibility.Visible
                        ? SettingsControl.ImageSettings : SettingsControl.PrintSettings;
                    PropertyChanged?.Invoke(this, ImageSettingsVisibilityChangedEventArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs BackgroundSettingsVisibilityChangedEventArgs =
            new PropertyChangedEventArgs("BackgroundSettingsVisibility");
        public Visibility BackgroundSettingsVisibility
        {
            get
            {
                if (DisplayedSettingsControl == SettingsControl.BackgroundSettings)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
                if (BackgroundSettingsVisibility != value)
                {
                    DisplayedSettingsControl = value == Visibility.Visible
                        ? SettingsControl.BackgroundSettings : SettingsControl.PrintSettings;
                    PropertyChanged?.Invoke(this, BackgroundSettingsVisibilityChangedEventArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs DiscSettingsVisibilityChangedEventArgs =
            new PropertyChangedEventArgs("DiscSettingsVisibility");
        public Visibility DiscSettingsVisibility
        {
            get
            {
                if (DisplayedSettingsControl == SettingsControl.DiscSettings)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
                if (DiscSettingsVisibility != value)
                {
                    DisplayedSettingsControl = value == Visibility.Visible
                        ? SettingsControl.DiscSettings : SettingsControl.PrintSettings;
                    PropertyChanged?.Invoke(this, DiscSettingsVisibilityChangedEventArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs StampSettingsVisibilityChangedEventArgs =
            new PropertyChangedEventArgs("StampSettingsVisibility");
        /// <summary>
        /// EditViewControl_SelectChanged reads this property. While the stamp panel is open,
        /// deselecting an item does not switch back to print settings.
        /// </summary>
        public Visibility StampSettingsVisibility
        {
            get
            {
                if (DisplayedSettingsControl == SettingsControl.StampSettings)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
                if (StampSettingsVisibility != value)
                {
                    DisplayedSettingsControl = value == Visibility.Visible
                        ? SettingsControl.StampSettings : SettingsControl.PrintSettings;
                    PropertyChanged?.Invoke(this, StampSettingsVisibilityChangedEventArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs LayoutSettingsVisibilityChangedEventArgs =
            new PropertyChangedEventArgs("LayoutSettingsVisibility");
        public Visibility LayoutSettingsVisibility
        {
            get
            {
                if (DisplayedSettingsControl == SettingsControl.LayoutSettings)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
                if (LayoutSettingsVisibility != value)
                {
                    DisplayedSettingsControl = value == Visibility.Visible
                        ? SettingsControl.LayoutSettings : SettingsControl.PrintSettings;
                    PropertyChanged?.Invoke(this, LayoutSettingsVisibilityChangedEventArgs);
                }
            }
        }
        #endregion

        #region TextField properties
        /// <summary>
        /// Commits the in-place text box when the overlay is clicked. It always hides the overlay
        /// first. With a text item selected, it either shows the placeholder icons or writes the
        /// typed text into the item, rebuilds the arc or rectangle template message, and binds the
        /// item again.
        /// </summary>
        private void TextFieldCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TextFieldCanvasVisibility = Visibility.Collapsed;
            TextEditView textEditView = EditViewControl.GetSelectedItem() as TextEditView;
            if (textEditView == null)
            {
                return;
            }
            // The placeholder icons are shown only when both the item's text and the box's text
            // are empty. Otherwise the box's text wins even when it is empty, so an emptied box
            // clears text the item already had.
            if (string.IsNullOrEmpty(textEditView?.InnerCustomTextView?.Text) &&
                string.IsNullOrEmpty(textField.Text))
            {
                textEditView.IconDockPanel.Visibility = Visibility.Visible;
            }
            else
            {
                textEditView.InnerCustomTextView.Text = textField.Text;
                textEditView.IconDockPanel.Visibility = Visibility.Hidden;
                if (textEditView.IsArcText)
                {
                    textEditView.UpdateArcTemplateMessage(false);
                }
                else
                {
                    textEditView.UpdateRectangleTemplateMessage();
                }
                BindTextEditView(textEditView);
            }
            // Focus returns to the toolbar button through GetFocus. This step is skipped when no
            // text item was selected, because the method returned early.
            GetFocus();
        }

        private static readonly PropertyChangedEventArgs TextFieldCanvasVisibilityChangedEventArgs =
            new PropertyChangedEventArgs("TextFieldCanvasVisibility");
        /// <summary>
        /// Visibility of the overlay that holds the in-place text box. VisualizeTextField shows it
        /// and TextFieldCanvas_MouseUp hides it.
        /// </summary>
        public Visibility TextFieldCanvasVisibility
        {
            get { return _textFieldCanvasVisibility; }
            set
            {
                if (_textFieldCanvasVisibility != value)
                {
                    _textFieldCanvasVisibility = value;
                    PropertyChanged?.Invoke(this, TextFieldCanvasVisibilityChangedEventArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs TextFieldWidthChangedEventArgs =
            new PropertyChangedEventArgs("TextFieldWidth");
        public double TextFieldWidth
        {
            get { return _textFieldWidth; }
            set
            {
                if (_textFieldWidth != value)
                {
                    _textFieldWidth = value;
                    PropertyChanged?.Invoke(this, TextFieldWidthChangedEventArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs TextFieldFontSizeChangedEventArgs =
            new PropertyChangedEventArgs("TextFieldFontSize");
        public string TextFieldFontSize
        {
            get { return _textFieldFontSize; }
            set
            {
                if (_textFieldFontSize != value)
                {
                    _textFieldFontSize = value;
                    PropertyChanged?.Invoke(this, TextFieldFontSizeChangedEventArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs TextFieldFontFamilyChangedEventArgs =
            new PropertyChangedEventArgs("TextFieldFontFamily");
        public string TextFieldFontFamily
        {
            get { return _textFieldFontFamily; }
            set
            {
                if (_textFieldFontFamily != value)
                {
                    _textFieldFontFamily = value;
                    PropertyChanged?.Invoke(this, TextFieldFontFamilyChangedEventArgs);
                }
            }
        }
        #endregion

        #region EditContentToolBarControl properties
        private static readonly PropertyChangedEventArgs ApfButtonVisibilityChangedEventArgs =
            new PropertyChangedEventArgs("ApfButtonVisibility");
        /// <summary>
        /// Visible whenever the selected item is an ImageEditView. EditViewControl_SelectChanged
        /// raises its change notification, because the value comes from the current selection.
        /// </summary>
        public Visibility ApfButtonVisibility
        {
            get
            {
                ImageEditView target = EditViewControl.GetSelectedItem() as ImageEditView;
                if (!(target is ImageEditView))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        private static readonly PropertyChangedEventArgs TrimmingButtonVisibilityChangedEventArgs =
            new PropertyChangedEventArgs("TrimmingButtonVisibility");
        /// <summary>
        /// Visible only when the selected item is a PhotoEditView. It is notified together with
        /// ApfButtonVisibility.
        /// </summary>
        public Visibility TrimmingButtonVisibility
        {
            get
            {
                var target = EditViewControl.GetSelectedItem();
                if (!(target is PhotoEditView))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        private static readonly PropertyChangedEventArgs IsVerticalChangedEventArgs =
            new PropertyChangedEventArgs("IsVertical");
        /// <summary>
        /// Reads and writes the orientation of the current template. A change reloads the current
        /// page with forceRefresh, so the canvas is rebuilt in the new orientation and the pager
        /// redraws.
        /// </summary>
        public bool IsVertical
        {
            get
            {
                return ProjectManager.GetInstance().TemplateDataManager.IsVertical;
            }
            set
            {
                if (IsVertical != value)
                {
                    ProjectManager.GetInstance().TemplateDataManager.IsVertical = value;
                    MoveContentPage(CurrentPage, true);
                    PropertyChanged?.Invoke(this, IsVerticalChangedEventArgs);
                }
            }
        }

        #region Orientation
        /// <summary>
        /// Visible only when the template reports IsRotatable. An exception collapses it.
        /// </summary>
        public Visibility OrientationVisibility
        {
            get
            {
                try
                {
                    if (ProjectManager.GetInstance().TemplateDataManager.IsRotatable())
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                catch (Exception)
                {
                    return Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region Frame
        private static readonly PropertyChangedEventArgs FrameMarginChangedEventArgs =
            new PropertyChangedEventArgs("FrameMargin");
        public double FrameMargin
        {
            get
            {
                TemplateDataManager templateDataManager = ProjectManager.GetInstance().TemplateDataManager;
                // While frames are enabled, reading the margin clamps the stored value to 1.0–30.0
                // and writes it back to the template, so a read can change the data. Example: a
                // stored 0.5 becomes 1.0 and 42 becomes 30.0. With frames disabled the stored
                // value is returned unchanged.
                if (templateDataManager.Data.IsFrameEnabled)
                {
                    if (templateDataManager.FrameMargin < 1.0)
                    {
                        templateDataManager.FrameMargin = 1.0;
                    }
                    else if (30.0 < templateDataManager.FrameMargin)
                    {
                        templateDataManager.FrameMargin = 30.0;
                    }
                }
                return templateDataManager.FrameMargin;
            }
            set
            {
                // Compares against the clamped getter, so setting a value equal to the clamped
                // margin does nothing.
                if (FrameMargin != value)
                {
                    ProjectManager.GetInstance().TemplateDataManager.FrameMargin = value;
                    // Image views pick up the new margin only when UpdateImageEditView assigns
                    // their frames again.
                    UpdateImageEditView();
                    PropertyChanged?.Invoke(this, FrameMarginChangedEventArgs);
                }
            }
        }
        
        /// <summary>
        /// Applies the current frame data again to every ImageEditView on the output canvas, then
        /// refreshes the date-time views. Called after frame or margin changes, after an item is
        /// removed, and at the end of InitEditViewControl.
        /// </summary>
        public void UpdateImageEditView()
        {
            List<TemplateImageFrame> templateImageFrames
                = ProjectManager.GetInstance().TemplateDataManager.ImageFrames;
            foreach (var child in EditViewControl.OutputCanvas.Children)
            {
                var photoFrameView = child as ImageEditView;
                if (photoFrameView != null)
                {
                    // Finds the frame whose index matches the view's TemplateImage, assigns it
                    // again and recomputes the clip. First throws when no frame matches, so every
                    // image view on the canvas needs a frame with the same index in the template.
                    TemplateImageFrame templateImageFrame = templateImageFrames.First(
                        frame => frame.index == photoFrameView.TemplateImage.index);
                    photoFrameView.TemplateImage = templateImageFrame;
                    photoFrameView.SetClipRect();
                }
            }
            EditViewControl.UpdateShowDateTimeView(true);
        }

        private static readonly PropertyChangedEventArgs IsFrameEnabledEventArgs =
            new PropertyChangedEventArgs("IsFrameEnabled");
        public bool IsFrameEnabled
        {
            get
            {
                return ProjectManager.GetInstance().TemplateDataManager.Data.IsFrameEnabled;
            }
            set
            {
                TemplateDataManager templateDataManager = ProjectManager.GetInstance().TemplateDataManager;
                if (templateDataManager.Data.IsFrameEnabled != value)
                {
                    // Enabling or disabling frames applies the clips again. It also notifies
                    // FrameMargin, because that getter clamps only while frames are enabled, so
                    // its value can change with this flag.
                    templateDataManager.Data.IsFrameEnabled = value;
                    UpdateImageEditView();
                    PropertyChanged?.Invoke(this, IsFrameEnabledEventArgs);
                    PropertyChanged?.Invoke(this, FrameMarginChangedEventArgs);
                }
            }
        }

        public Visibility FrameVisibility
        {
            get
            {
                // Visible when the template has at least one photo frame.
                if (ProjectManager.GetInstance().TemplateDataManager.PhotoFrameNum > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        #endregion

        #region Borderless
        private static readonly PropertyChangedEventArgs IsGoBackEnabledChangedEventArgs =
            new PropertyChangedEventArgs("IsGoBackEnabled");
        public bool IsGoBackEnabled
        {
            get { return _isGoBackEnabled; }
            set
            {
                if (_isGoBackEnabled != value)
                {
                    _isGoBackEnabled = value;
                    PropertyChanged?.Invoke(this, IsGoBackEnabledChangedEventArgs);
                }
            }
        }

        #region Cutoff line
        public Visibility CutoffLineCheckboxVisibility
        {
            get
            {
                // Visible only when PrintManager reports a disc-jacket layout.
                if (PrintManager.IsDiskJacket)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        #endregion
        #endregion
        #endregion

        #region CommandBindings
        private void AppendPageCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Appending needs page support for the template (IsAppendPageSupport) and the pager's
            // IsAppendable. If TemplatePageControl is null, the ?. chain gives false.
            e.CanExecute = IsAppendPageSupport && (TemplatePageControl?.IsAppendable == true);
        }

        private void DeletePageCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Deleting follows the same rule, with the pager's IsDeletable.
            e.CanExecute = IsAppendPageSupport && (TemplatePageControl?.IsDeletable == true);
        }
        #endregion

        #region Page navigation
        private static readonly PropertyChangedEventArgs IsApfButtonEnabledChangedEventArgs =
            new PropertyChangedEventArgs("IsApfButtonEnabled");
        public bool IsApfButtonEnabled
        {
            get
            {
                // Color correction is enabled only when the selected item is an image view with a
                // photo path that ApfManager.IsApfApplicable accepts. No selection, or no photo,
                // gives false.
                var photoPath = (EditViewControl.GetSelectedItem() as ImageEditView)?.TemplatePhoto?.imagepath;
                if (photoPath == null)
                {
                    return false;
                }
                return ApfManager.IsApfApplicable(photoPath);
            }
        }

        private static readonly PropertyChangedEventArgs IsMultiPageSupportedChangedEventArgs =
            new PropertyChangedEventArgs("IsMultiPageSupported");
        public bool IsMultiPageSupported
        {
            get
            {
                ProjectManager projectManager = ProjectManager.GetInstance();
                // Multiple pages are allowed only for templates that are neither disc labels nor
                // disc jackets, and only while archive-disabled mode is off. A null
                // TemplateDataManager makes both comparisons null == false, which is false, so the
                // result is false.
                if (projectManager.TemplateDataManager?.Data.IsDiskLabel == false &&
                    projectManager.TemplateDataManager?.Data.IsDiskJacket == false)
                {
                    return !AppConfig.GetInstance().IsUnableArchiveMode;
                }
                return false;
            }
        }

        private static readonly PropertyChangedEventArgs IsAppendPageSupportChangedEventArgs =
            new PropertyChangedEventArgs("IsAppendPageSupport");
        public bool IsAppendPageSupport
        {
            get
            {
                ProjectManager projectManager = ProjectManager.GetInstance();
                if (IsMultiPageSupported)
                {
                    // Appending also needs a template that is not IsPAFunction and not
                    // photo-details. In the `!x == true` form, a null manager gives null, which is
                    // not true, so the result is false. Example: for an IsPAFunction template,
                    // !true is false and the method returns false.
                    if (!projectManager.TemplateDataManager?.IsPAFunction() == true)
                    {
                        return !projectManager.TemplateDataManager?.Data.IsPhotoDetails == true;
                    }
                }
                return false;
            }
        }
        #endregion

        #region constructors
        public EditContentPage()
        {
            logUtil.I("S");

            // Must run before Initialize, which uses the named XAML elements.
            InitializeComponent();

            // 初期化
            Initialize();

            logUtil.I("E");
        }
        #endregion

        #region private methods
        private void Initialize()
        {
            logUtil.I("S");

            // Assigned before any binding is created, because later bindings and handlers use
            // PrintManager as their source.
            PrintManager = PrintManager.GetInstance();

            // 設定を保持。
            DataContext = this;

            EditViewControlForBind = EditViewControl;

            // ProjectManager
            ProjectManager projectManager = ProjectManager.GetInstance();
            // The value matches the default of 1, so OnCurrentPagePropertyChanged is not raised
            // and no page load starts here.
            CurrentPage = 1;
            PageCount = projectManager.Count;
            MaxPage = projectManager.MaxPage;

            // Uses the default one-way mode, so a borderless change made in PrintManager reaches
            // IsBorderless and through it the canvas.
            BindingOperations.SetBinding(
                this,
                IsBorderlessProperty,
                new Binding { Path = new PropertyPath("IsBorderless"), Source = PrintManager });

            // Two-way, so a page picked in the pager lands in this page's CurrentPage and starts
            // the page switch. The three bindings below link the pager's max page, page count and
            // refresh pulse in the same way.
            TemplatePageControl.SetBinding(PagerControl.CurrentPageProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath(CurrentPageProperty),
                    Mode = BindingMode.TwoWay
                });
            TemplatePageControl.SetBinding(PagerControl.MaxPageProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath(MaxPageProperty),
                    Mode = BindingMode.TwoWay
                });
            TemplatePageControl.SetBinding(PagerControl.PageCountProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath(PageCountProperty),
                    Mode = BindingMode.TwoWay
                });
            TemplatePageControl.SetBinding(PagerControl.RefreshProperty,
                new Binding
                {
                    Source = this,
                    Path = new PropertyPath(RefreshProperty),
                    Mode = BindingMode.TwoWay
                });
            // The buttons run commands whose handlers step CurrentPage at idle priority.
            TemplatePageControl.PreviousButton.Command = PreviousPageCommand;
            TemplatePageControl.NextButton.Command = NextPageCommand;

            // ファイル
            FileSaveToolBarToggleButton.FileSaveSelected += FileMenuCommand_Save;
            FileSaveToolBarToggleButton.FileSaveAsSelected += FileMenuCommand_SaveAs;

            // Data is loaded in Loaded, not in the constructor. Unloaded detaches the PrintManager
            // handlers that are subscribed below.
            Loaded += EditContentPage_Loaded;
            Unloaded += EditContentPage_Unloaded;
            MouseWheel += EditContentPage_MouseWheel;

            EditContentToolBarControl.EditTypeSelected += EditContentToolBarControl_EditTypeSelected;
            EditTypeButtons.EditTypeSelected += EditTypeButtons_EditTypeSelected;
            EditViewControl.SelectChanged += EditViewControl_SelectChanged;
            EditViewControl.AllowedActionChanged += EditViewControl_AllowedActionChanged;
            PrintButton.Click += PrintButton_Click;
            MismatchedPrintSettingsButton.Click += MismatchedPrintSettingsButton_Click;

            PrintManager.SettingListChanged += PrintManager_SettingListChanged;
            PrintManager.SettingValueChanged += PrintManager_SettingValueChanged;
            PrintManager.ShowMismatchedCheckStatus += PrintManager_ShowMismatchedCheckStatus;

            MediaCategoryComboBox.SelectionChanged += MediaCategoryComboBox_SelectionChanged;

            // Clicking a text frame that is already selected opens the in-place text box. If the
            // click ended a drag, or the item is not a text frame, IsDragMoved is reset instead,
            // so the next plain click opens the box.
            EditViewControl.OnEditViewItemClicked += async (editView, wasSelected) =>
            {
                if (editView is TextEditView && wasSelected)
                {
                    TextEditView textEditView = editView as TextEditView;
                    if (textEditView.IsSelected &&
                        !textEditView.IsDragMoved &&
                        textEditView.TemplateMessage.type == TemplateMessage.Type.textframe)
                    {
                        await VisualizeTextField(textEditView);
                    }
                    else
                    {
                        textEditView.IsDragMoved = false;
                    }
                }
            };
            // Both buttons act only on the matching item type; with any other selection the ?.
            // call does nothing.
            imageSettingsControl.apfButton.Click += (sender, e) =>
            {
                (EditViewControl.GetSelectedItem() as ImageEditView)?.EditApf();
            };
            imageSettingsControl.trimmingButton.Click += (sender, e) =>
            {
                (EditViewControl.GetSelectedItem() as PhotoEditView)?.EditPhoto();
            };
            imageSettingsControl.CloseButton.Click += SettingsControlCloseButton_Click;

            textEditSettingsControl.TextTypeCheckBox.Checked += TextTypeCheckBox_Checked;
            textEditSettingsControl.TextTypeCheckBox.Unchecked += TextTypeCheckBox_Unchecked;
            textEditSettingsControl.CloseButton.Click += SettingsControlCloseButton_Click;

            // A background file chosen in the panel is applied to the canvas at once.
            backgroundPatternSettingsControl.SelectedFilePropertyChanged += ((sender, e) =>
            {
                EditViewControl.ChangeBackgroundPattern(backgroundPatternSettingsControl.SelectedFile);
            });
            backgroundPatternSettingsControl.CloseButton.Click += SettingsControlCloseButton_Click;

            // Any property change on the disc panel recalculates the disc diameter.
            discSettingsControl.PropertyChanged += (sender, e) =>
            {
                EditViewControl.CanvasRectInfo.UpdateDiscDiameter();
            };
            discSettingsControl.CloseButton.Click += SettingsControlCloseButton_Click;

            // Choosing a stamp adds it to the canvas at once. With no selected file, a null path
            // is passed.
            stampSettingsControl.OnSelected = () =>
            {
                EditViewControl.AddStamp(stampSettingsControl.SelectedFile?.StampFilePath);
            };
            // The QR text box is cleared after the item is added, so the next QR code starts
            // empty.
            stampSettingsControl.okQrButton.Click += (sender, e) =>
            {
                EditViewControl.AddIllustrationViewForQrCode(GetOwnerWindow(), stampSettingsControl.qrTextBox.Text);
                stampSettingsControl.qrTextBox.Text = string.Empty;
            };
            stampSettingsControl.CloseButton.Click += SettingsControlCloseButton_Click;

            layoutSettingsControl.CloseButton.Click += SettingsControlCloseButton_Click;

            // Fills the print combo boxes from PrintManager's current lists. Loaded runs it again
            // after opening a saved file in edit mode.
            InitPrintSettingsUI();

            logUtil.I("E");
        }

        /// <summary>
        /// Checked means arc text. UpdateArcTemplateMessage gets false when the check came from
        /// binding a newly selected item, and true for a user toggle.
        /// </summary>
        private void TextTypeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            TextEditView textEditView = EditViewControl.GetSelectedItem() as TextEditView;
            if (textEditView != null)
            {
                textEditView.UpdateArcTemplateMessage(!_isTextSelectChanged);
                BindTextEditView(textEditView);
            }
        }

        /// <summary>
        /// Unchecked switches the item back to rectangle text and binds the settings again.
        /// </summary>
        private void TextTypeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            TextEditView textEditView = EditViewControl.GetSelectedItem() as TextEditView;
            if (textEditView != null)
            {
                textEditView.UpdateRectangleTemplateMessage();
                BindTextEditView(textEditView);
            }
        }

        /// <summary>
        /// Opens the in-place editor over a text item. It shows the overlay and the text panel,
        /// places the box, and then sets the font so the on-screen size matches the canvas. Arc
        /// text gets a centered box at half the canvas size, and other text gets the item's own
        /// rectangle.
        /// </summary>
        private async Task VisualizeTextField(TextEditView textEditView)
        {
            TextFieldCanvasVisibility = Visibility.Visible;
            TextSettingsVisibility = Visibility.Visible;
            if (textEditView.IsArcText)
            {
                SetTextFieldCoordinateForArc();
            }
            else
            {
                await SetTextFieldCoordinate(textEditView);
            }
            double scaleX;
            // The horizontal scale is the word-art's ContentScale, or for plain text the DPI scale
            // of the owner window at print DPI.
            if (textEditView.InnerCustomTextView.IsWordart)
            {
                scaleX = textEditView.InnerCustomTextView.ContentScale;
            }
            else
            {
                scaleX = EditViewItemBase.GetDPIScaleX(GetOwnerWindow(), EditViewItemBase.PRINT_DPI);
            }
            // Zoom rate is the viewbox's rendered width divided by its child's natural width,
            // times the canvas Scale. Example: an 800 px viewbox showing a 1600 px child at Scale
            // 1 gives 0.5.
            double zoomRate = EditViewControl.EditViewbox.ActualWidth
                / (EditViewControl.EditViewbox.Child as FrameworkElement).ActualWidth
                * EditViewControl.CanvasRectInfo.Scale;
            // The text view stores FontSize as a string, so it is parsed here. Font size = (size +
            // stroke thickness) × scale × zoom. Example: "12" with stroke 0, scale 1.5 and zoom
            // 0.5 gives 9.
            textField.FontSize = (double.Parse(textEditView.InnerCustomTextView.FontSize) +
                                  textEditView.InnerCustomTextView.StrokeThickness) * scaleX * zoomRate;
            textField.FontFamily = new FontFamily(textEditView.InnerCustomTextView.FontFamily);

            textField.Focus();
        }

        /// <summary>
        /// Arc text is edited in a box half the output canvas's scaled size, centered on it.
        /// Example: a 400×300 canvas at zoom 1 whose origin is at (10, 20) in RootGrid gets a
        /// 200×150 box at (110, 95).
        /// </summary>
        private void SetTextFieldCoordinateForArc()
        {
            double zoomRate = EditViewControl.EditViewbox.ActualWidth
                / (EditViewControl.EditViewbox.Child as FrameworkElement).ActualWidth
                * EditViewControl.CanvasRectInfo.Scale;
            double width = EditViewControl.OutputCanvas.ActualWidth * zoomRate;
            double height = EditViewControl.OutputCanvas.ActualHeight * zoomRate;
            textField.Width = width / 2;
            textField.Height = height / 2;
            // The canvas origin is translated into RootGrid coordinates, because the text box
            // lives in an overlay under RootGrid.
            Point parentPoint = EditViewControl.OutputCanvas.TranslatePoint(default(Point), RootGrid);
            Canvas.SetLeft(textField, parentPoint.X + width / 4);
            Canvas.SetTop(textField, parentPoint.Y + height / 4);
        }

        /// <summary>
        /// Sizes the box to the item's scaled size and centers it on the item's center, translated
        /// into RootGrid coordinates.
        /// </summary>
        private async Task SetTextFieldCoordinate(TextEditView textEditView)
        {
            double zoomRate = EditViewControl.EditViewbox.ActualWidth
                / (EditViewControl.EditViewbox.Child as FrameworkElement).ActualWidth
                * EditViewControl.CanvasRectInfo.Scale;
            textField.Width = textEditView.Width * zoomRate;
            textField.Height = textEditView.Height * zoomRate;
            // A zero or negative size means the item has no size yet, for example right after
            // AddTextView. The method waits 50 ms and calls itself again until both sizes are
            // positive.
            if (textField.Width <= 0 || textField.Height <= 0)
            {
                await TaskUtil.Delay(50);
                await SetTextFieldCoordinate(textEditView);
                return;
            }
            // Translating the item's center rather than its corner lets the box follow wherever
            // the item's center actually appears in RootGrid.
            Point parentPoint = textEditView.TranslatePoint(new Point(textEditView.Width / 2, textEditView.Height / 2), RootGrid);
            Canvas.SetLeft(textField, parentPoint.X - textEditView.Width / 2 * zoomRate);
            Canvas.SetTop(textField, parentPoint.Y - textEditView.Height / 2 * zoomRate);
        }

        /// <summary>
        /// After a resize, the in-place box is placed again over the selected text item. With no
        /// text item selected, nothing moves.
        /// </summary>
        protected override async void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            TextEditView editView = EditViewControl.GetSelectedItem() as TextEditView;
            if (editView != null)
            {
                await SetTextFieldCoordinate(editView);
            }
        }

        #region Events

        /// <summary>
        /// Shows the wait cursor and the loading overlay. In edit mode it opens the saved file
        /// named by EtdxPath, then queues InitializeView on the dispatcher. The overlay and cursor
        /// are cleared only inside that queued action, which runs after this handler returns.
        /// </summary>
        private void EditContentPage_Loaded(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");

            // フォーカスを取得
            GetFocus();

            // マウスカーソルをビジー状態にする。
            Mouse.OverrideCursor = Cursors.Wait;

            // 読み込み中インジケーター表示
            LoadingProgressGrid.Visibility = Visibility.Visible;

            TaskUtil.Delay(100);

            AppConfig appConfig = AppConfig.GetInstance();
            ProjectManager projectManager = ProjectManager.GetInstance();
            if (appConfig.AppLaunchMode == AppConfig.LaunchMode.EditMode)
            {
                projectManager.Initialize(MAX_EDITCONTENTPAGE);
                // If loading fails, an alert is shown and loading goes on with whatever the
                // project now holds.
                if (!projectManager.LoadSavedTemplateData(appConfig.EtdxPath))
                {
                    MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A01);
                    logUtil.I(EPPlus.Properties.Resources.IDS_A01);
                }
                PageCount = projectManager.Count;
                MaxPage = projectManager.MaxPage;

                // 更新チェック用に、各ページの情報を退避。
                projectManager.SaveDataForUpdateCheck();
                // The update-check snapshot has just been taken. The saved file's paper size ID
                // then selects the printer settings.
                PrintManager.InitPrinterSettings(projectManager.TemplateDataManager.Data.PaperSizeID);

                // The print combo boxes are filled again, because the printer settings were just
                // set up again for the loaded paper size.
                InitPrintSettingsUI();

                // 戻るを許可しない
                appConfig.AppLaunchMode = AppConfig.LaunchMode.NormalMode;
                // The launch mode goes back to NormalMode, so the next Loaded takes the plain
                // path, and going back is disabled from now on.
                IsGoBackEnabled = false;
            }

            // Builds the view, then hides the loading overlay and lifts the wait cursor.
            Dispatcher.BeginInvoke(
                    new Action(
                    delegate()
                    {
                        InitializeView();
                        
                        LoadingProgressGrid.Visibility = Visibility.Hidden;

                        // マウスカーソルをビジー状態を解除する。
                        Mouse.OverrideCursor = null;
                    }));

            // Starts a printer-settings check after the view build is queued. The check itself
            // waits 100 ms on the dispatcher.
            PrintManager_CheckPrinterSettingsASync();

            logUtil.I("E");
        }

        /// <summary>
        /// Builds the editing view for the loaded project. It resets the controls, places the pager
        /// and applies the paper size. It then runs automatic photo layout or the addressee dialog
        /// when needed and fills sender info into all pages. Finally it sets per-template flags,
        /// removes flagged photos and shows the current page. With no pages or no template data it
        /// stops after placing the pager.
        /// </summary>
        private void InitializeView()
        {
            logUtil.I("S");

            // Viewを初期化
            EditViewControl.Initialize();
            TemplatePageControl.Initialize();

            // Pagerの位置設定
            AdjustPagerControlPosition();

            // Cleared before the printer settings are set up again for the template's paper size.
            PrintManager.IsMismatchedPrintSettings = false;

            ProjectManager projectManager = ProjectManager.GetInstance();
            if (projectManager.Count <= 0 || projectManager.TemplateDataManager.Data == null)
            {
                logUtil.I("(projectManager.Count <= 0 || projectManager.TemplateDataManager.Data == null  return");
                return;
            }
            PrintManager.InitPrinterSettings(projectManager.TemplateDataManager.Data.PaperSizeID);
            // For IsPAFunction templates, the media type becomes value 340 if the printer lists
            // it, otherwise 1 if listed; otherwise it is left unchanged.
            if (projectManager.TemplateDataManager.IsPAFunction())
            {
                // デフォルトのメディアタイプを設定する(普通紙)
                if (PrintManager.MediaTypes.Any(mediaType => mediaType.Value == 340))
                {
                    PrintManager.MediaTypeValue = 340;
                }
                else if (PrintManager.MediaTypes.Any(mediaType => mediaType.Value == 1))
                {
                    PrintManager.MediaTypeValue = 1;
                }
            }
            // Both computed properties depend on the template just loaded, so bindings are told to
            // read them again.
            PropertyChanged?.Invoke(this, IsMultiPageSupportedChangedEventArgs);
            PropertyChanged?.Invoke(this, IsAppendPageSupportChangedEventArgs);

            TemplateDataManager templateDataManager = projectManager.TemplateDataManager;

            // Automatic photo layout runs when the load mode is OnlyPhoto. It also runs when
            // coming from layout selection with either a photo-details template or the auto-layout
            // setting switched on.
            if (projectManager.LoadMode == ProjectManager.LoadTemplateMode.OnlyPhoto
                || (templateDataManager.Data.IsPhotoDetails
                    && projectManager.LoadMode == ProjectManager.LoadTemplateMode.FromSelectLayoutPage)
                || (AppConfig.GetInstance().IsAutoPhotoLayout
                    && projectManager.LoadMode == ProjectManager.LoadTemplateMode.FromSelectLayoutPage))
            {
                // Without a frame no picker is shown and res stays true, so layout runs with the
                // images already in SelectedImageItems.
                bool? res = true;
                if (projectManager.HasFlame())
                {
                    // The wait cursor is lifted while the modal picker is open and set again
                    // afterwards. The picker takes the owner window's size.
                    Mouse.OverrideCursor = null;
                    var selectionMaximumWindow = GetOwnerWindow();
                    SelectFileWindow selectFileWindow = new SelectFileWindow()
                    {
                        Owner = selectionMaximumWindow,
                        Width = selectionMaximumWindow.Width,
                        Height = selectionMaximumWindow.Height
                    };
                    res = selectFileWindow.ShowDialog();
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                Size outputSize = EditViewControl.GetOutputCanvasSize(projectManager.TemplateDataManager);
                if (res == true)
                {
                    SelectedImageItems selectedImageItems = SelectedImageItems.GetInstance();
                    // The last argument is true here; SelectFileCommand_Executed passes false.
                    projectManager.DoAutoPhotoLayout(outputSize, selectedImageItems,
                        IsMultiPageSupported, true);
                }
            }
            // For IsPAFunction templates reached from layout selection, addresses are laid out
            // right away if the dialog already holds selected ones. Otherwise the dialog is shown,
            // and its selection is laid out only when it returns true.
            if (projectManager.TemplateDataManager.IsPAFunction()
                && projectManager.LoadMode == ProjectManager.LoadTemplateMode.FromSelectLayoutPage)
            {
                var manageSendeeDialog = new ManageSendeeDialog()
                {
                    Owner = GetOwnerWindow()
                };
                Mouse.OverrideCursor = null;
                if (manageSendeeDialog.AddressDatas.Any(data => data.IsSelected))
                {
                    IEnumerable<DatabaseAddress2> selectedDatabaseAddresses
                        = manageSendeeDialog.AddressDatas.Where(data => data.IsSelected)
                                                         .Select(data => data.Address);
                    projectManager.DoSendeeLayout(selectedDatabaseAddresses);
                    projectManager.SetSendeeFontInfo(manageSendeeDialog.FontName, manageSendeeDialog.FontColor);
                }
                else
                {
                    if (manageSendeeDialog.ShowDialog() == true)
                    {
                        // アドレス帳の選択が変わっていたら、貼り込み直し
                        IEnumerable<DatabaseAddress2> selectedDatabaseAddresses
                            = manageSendeeDialog.AddressDatas.Where(data => data.IsSelected)
                                                             .Select(data => data.Address);
                        projectManager.DoSendeeLayout(selectedDatabaseAddresses);
                        projectManager.SetSendeeFontInfo(manageSendeeDialog.FontName, manageSendeeDialog.FontColor);
                    }
                }
                Mouse.OverrideCursor = Cursors.Wait;
            }

            // Fills sender info into every page that has a sender area but no sender info yet.
            LoadAllPageSenderInfo();

            IsCutoffLineSettingSupported = false;

            // Photo-details templates never show date-times. Other templates show them unless they
            // are disc labels.
            if (projectManager.TemplateDataManager.Data.IsPhotoDetails)
            {
                IsImageDateTimeSupported = false;
            }
            else
            {
                IsImageDateTimeSupported = !projectManager.TemplateDataManager.Data.IsDiskLabel;
            }

            //DISC用背景色設定ボタン表示
            if (projectManager.TemplateDataManager.Data.IsDiskLabel)
            {
                EditCanvasControlPanel.IsDiscSettingButtonVisible = true;
            }
            else
            {
                EditCanvasControlPanel.IsDiscSettingButtonVisible = false;
            }

            // A borderType of 0 selects the first list entry, 1 selects the value false and 2
            // selects the value true. Any other value leaves the combo box as it is.
            switch (projectManager.TemplateDataManager.DataRoot.borderType)
            {
                case 0: BorderlessComboBox.SelectedIndex = 0; break;
                case 1: BorderlessComboBox.SelectedValue = false; break;
                case 2: BorderlessComboBox.SelectedValue = true; break;
            }
            //IsTemplateLoadedに値を代入する前にこの位置で写真の削除対象を削除。EditViewN.LoadTemplateDataで削除すると画面が更新されなくなる
            if (projectManager.IsTemplateLoaded && !projectManager.CheckAndRemoveTemplatePhoto())
            {
                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A16);
                logUtil.I(EPPlus.Properties.Resources.IDS_A16);
            }
            // The arc-text checkbox is offered only when the template supports arc text.
            if (projectManager.TemplateDataManager.Data.IsArcTextSupported)
            {
                textEditSettingsControl.TextTypeCheckBox.Visibility = Visibility.Visible;
            }
            else
            {
                textEditSettingsControl.TextTypeCheckBox.Visibility = Visibility.Collapsed;
            }
            // Uses forceRefresh, so the pager redraws even though CurrentPage has not changed.
            MoveContentPage(CurrentPage, true);

            logUtil.I("E");
        }

        private void EditContentPage_Unloaded(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");

            // The cache directory is deleted only when no template is loaded.
            if (!ProjectManager.GetInstance().IsTemplateLoaded)
            {
                ProjectManager.GetInstance().DeleteCacheDir();
            }
            //delegate解除
            MediaCategoryComboBox.SelectionChanged -= MediaCategoryComboBox_SelectionChanged;
            PrintManager.ShowMismatchedCheckStatus -= PrintManager_ShowMismatchedCheckStatus;
            PrintManager.SettingListChanged -= PrintManager_SettingListChanged;
            PrintManager.SettingValueChanged -= PrintManager_SettingValueChanged;

            // Assigning null removes every handler on these two PrintManager members, not only
            // this page's. The mismatch flag is also cleared.
            PrintManager.SettingListChanged = null;
            PrintManager.SettingValueChanged = null;
            PrintManager.IsMismatchedPrintSettings = false;

            logUtil.I("E");
        }

        //媒体大区分の選択が変わった時
        private void MediaCategoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            logUtil.I("S");

            // MediaCategoryValueForBind is the combo box's bound value and MediaCategoryValue is
            // the applied one. When they differ and a template is loaded, the user is asked to
            // confirm. With no template loaded, the difference is left as it is.
            if (PrintManager.MediaCategoryValueForBind != PrintManager.MediaCategoryValue)
            {
                ProjectManager projectManager = ProjectManager.GetInstance();
                //テンプレートロードされていない
                if (projectManager.Count <= 0 || projectManager.TemplateDataManager.Data == null)
                {
                    logUtil.I("(projectManager.Count <= 0 || projectManager.TemplateDataManager.Data == null  return");
                    return;
                }
                if (MessageBoxUtil.ShowConfirmation(
                            EPPlus.Properties.Resources.IDS_LAYOUT_MOVED_MSG,
                            EPPlus.Properties.Resources.IDS_OK,
                            EPPlus.Properties.Resources.IDS_CANCEL) == MessageBoxResult.Yes)
                {
                    // After confirmation, the category is applied and the new paper size ID is
                    // written to the project and to TemplateFileInfo. The current page is then
                    // reloaded under the wait cursor.
                    PrintManager.MediaCategoryValue = PrintManager.MediaCategoryValueForBind;
                    projectManager.UpdateTemplatePaperSizeID(PrintManager.MediaId);
                    TemplateFileInfo.GetInstance().TemplateFile.PaperSizeId = PrintManager.MediaId;

                    Mouse.OverrideCursor = Cursors.Wait;
                    MoveContentPage(CurrentPage, true);
                    Mouse.OverrideCursor = null;
                }
                else
                {
                    // On cancel, the applied value is copied back into the bound value, so the
                    // combo box shows the previous category again.
                    PrintManager.MediaCategoryValueForBind = PrintManager.MediaCategoryValue;
                }
            }

            logUtil.I("E");
        }

        private void EditViewControlParentGrid_SizeChanged(object sender,
            System.Windows.SizeChangedEventArgs e)
        {
            logUtil.I("S");

            // Places the pager again whenever the canvas area changes size.
            AdjustPagerControlPosition();

            logUtil.I("E");
        }


        /// <summary>
        /// Viewにフォーカスをセットする。
        /// </summary>
        internal override void GetFocus()
        {
            logUtil.I("S");

            // After the base behaviour, the focused element recorded in TopBarExpanderButton's
            // focus scope is cleared, and keyboard focus moves to that button.
            base.GetFocus();
            FocusManager.SetFocusedElement(TopBarExpanderButton, null);
            Keyboard.Focus(TopBarExpanderButton);

            logUtil.I("E");
        }

        protected override void Page_Navigating(object sender,
            System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Navigating only writes the entry and exit log lines.
            logUtil.I("S");

            logUtil.I("E");
        }
        internal override bool Closing()
        {
            logUtil.I("S");

            // Returns false when CheckUnsavedData returns false, which lets the caller stop the
            // close; otherwise returns true.
            if (!ProjectManager.GetInstance().CheckUnsavedData())
            {
                logUtil.I("ProjectManager.GetInstance().CheckUnsavedData()_return");
                return false;
            }

            logUtil.I("E");
            return true;
        }

        #region File menu
        private void FileMenuCommand_Save(object sender, ExecutedRoutedEventArgs e)
        {
            logUtil.I("S");

            // Ignored while the save toggle button is disabled.
            if (!FileSaveToolBarToggleButton.IsEnabled)
            {
                logUtil.I("!this.FileSaveToolBarToggleButton.IsEnabled_return");
                return;
            }
            // Passes false here, where SaveAs passes true.
            ProjectManager.GetInstance().SaveTemplateData(false);

            logUtil.I("E");
        }

        private void FileMenuCommand_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Both save commands are enabled only when ProjectManager.CanArchiveFile is true.
            e.CanExecute = ProjectManager.GetInstance().CanArchiveFile;
        }

        private void FileMenuCommand_SaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            logUtil.I("S");

            if (!FileSaveToolBarToggleButton.IsEnabled)
            {
                logUtil.I("!this.FileSaveToolBarToggleButton.IsEnabled_return");
                return;
            }
            ProjectManager.GetInstance().SaveTemplateData(true);

            logUtil.I("E");
        }

        private void FileMenuCommand_SaveAs_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ProjectManager.GetInstance().CanArchiveFile;
        }
        #endregion

        private void EditContentToolBarControl_EditTypeSelected(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");

            // The event's sender is the EditType value itself, not the control, so it is cast
            // directly.
            EditContentToolBarControl.EditType type = (EditContentToolBarControl.EditType)sender;
            switch (type)
            {
                case EditContentToolBarControl.EditType.ScaleUp:
                    EditViewControl.ScaleUpEditViewItem();

                    logUtil.I("EditContentToolBarControl.EditType.ScaleUp");
                    break;
                case EditContentToolBarControl.EditType.ScaleDown:
                    EditViewControl.ScaleDownEditViewItem();

                    logUtil.I("EditContentToolBarControl.EditType.ScaleUp");
                    break;
                case EditContentToolBarControl.EditType.ZIndexUp:
                    EditViewControl.ZIndexUpActiveEditViewItem();

                    logUtil.I("EditContentToolBarControl.EditType.ScaleDown");
                    break;
                case EditContentToolBarControl.EditType.ZIndexDown:
                    EditViewControl.ZIndexDownActiveEditViewItem();

                    logUtil.I("EditContentToolBarControl.EditType.ZIndexDown");
                    break;
                case EditContentToolBarControl.EditType.RotateLeft:
                    EditViewControl.RotateLeftActiveEditViewItem();

                    logUtil.I("EditContentToolBarControl.EditType.RotateLeft");
                    break;
                case EditContentToolBarControl.EditType.RotateRight:
                    EditViewControl.RotateRightActiveEditViewItem();

                    logUtil.I("EditContentToolBarControl.EditType.RotateRight");
                    break;
                case EditContentToolBarControl.EditType.ColorCorrection:
                    var imageView = EditViewControl.GetSelectedItem() as ImageEditView;
                    // Color correction needs an image view that allows it, and cropping needs a
                    // photo view. These early returns skip the closing log line.
                    if (imageView == null || !imageView.CanColorCorrection)
                    {
                        logUtil.I("EditContentToolBarControl.EditType.Crop view == null || !view.CanColorCorrection return");
                        return;
                    }
                    imageView.EditApf();

                    logUtil.I("EditContentToolBarControl.EditType.ColorCorrection");
                    break;

                case EditContentToolBarControl.EditType.Crop:
                    var photoView = EditViewControl.GetSelectedItem() as PhotoEditView;
                    if (photoView == null)
                    {
                        logUtil.I("EditContentToolBarControl.EditType.Crop view==null return");
                        return;
                    }
                    photoView.EditPhoto();

                    logUtil.I("EditContentToolBarControl.EditType.Crop");
                    break;

                case EditContentToolBarControl.EditType.Remove:
                    // ConfirmDeleteItem refuses sender, addressee and date-time items and asks the
                    // user about anything else.
                    if (!ConfirmDeleteItem())
                    {
                        logUtil.I("EditContentToolBarControl.EditType.Remove !this.ConfirmDeleteItem() return");
                        return;
                    }
                    EditViewControl.RemoveActiveEditViewItem();
                    // Frame clips are applied again after a removal, as in EditMenuCommand_Delete.
                    UpdateImageEditView();

                    logUtil.I("EditContentToolBarControl.EditType.Remove");
                    break;

                default:
                    break;
            }

            logUtil.I("E");
        }

        private void ImageSelectView_ImageSelected(object sender,
            ImageSelectView.ImageSelectedEventArgs e)
        {
            logUtil.I("S");

            EditViewControl.SetFrameImage(e.ImagePath);

            logUtil.I("E");
        }

        private void ImageSelectView_ImageAppend(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");

            // The dialog opens in the default photo folder with the photo-frame extension filter,
            // and the chosen file name goes to SetFrameImage.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = EPPlus.Properties.Resources.IDS_IMAGE_SELECTION;
            dlg.Filter = EPPlus.Properties.Resources.IDS_IMAGE_FILE + AppConfig.PhotoFrameFileExtFilter;
            dlg.InitialDirectory = AppConfig.GetDefaultPhotoDialogDir();
            dlg.ShowDialog();

            EditViewControl.SetFrameImage(dlg.FileName);

            logUtil.I("E");
        }

        private void SettingsControlCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing any settings panel clears the canvas selection, and
            // EditViewControl_SelectChanged then picks the panel to show.
            EditViewControl.ClearItemSelection();
        }

        private void EditTypeButtons_EditTypeSelected(object sender, EditTypeButtons.EditTypeButtonsEventArgs e)
        {
            logUtil.I("S");

            // Photo and QR code add items straight away. Text adds an item and opens its editor.
            // Stamp, color, disc and layout only switch the side panel.
            if (e.Type == EditTypeButtons.EditType.Photo)
            {
                EditViewControl.AddPhotoView();
                logUtil.I("e.Type == EditTypeButtons.EditType.Photo");
            }
            else if (e.Type == EditTypeButtons.EditType.Stamp)
            {
                StampSettingsVisibility = Visibility.Visible;
                logUtil.I("e.Type == EditTypeButtons.EditType.Stam");
            }
            else if (e.Type == EditTypeButtons.EditType.Text)
            {
                TextEditView textEditView = EditViewControl.AddTextView();
                if (textEditView != null)
                {
                    // The editor is opened on the dispatcher after 50 ms, once the new item is
                    // selected. SetTextFieldCoordinate still retries if the item has no size yet.
                    Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        await TaskUtil.Delay(50);
                        textEditView.IsSelected = true;
                        await VisualizeTextField(textEditView);
                    }));
                }
                logUtil.I("e.Type == EditTypeButtons.EditType.Text");
            }
            else if (e.Type == EditTypeButtons.EditType.Color)
            {
                BackgroundSettingsVisibility = Visibility.Visible;
                logUtil.I("e.Type == EditTypeButtons.EditType.Color");
            }
            else if (e.Type == EditTypeButtons.EditType.QrCode)
            {
                EditViewControl.AddIllustrationViewForQrCode(GetOwnerWindow(), null);
            }
            else if (e.Type == EditTypeButtons.EditType.Disc)
            {
                DiscSettingsVisibility = Visibility.Visible;
            }
            else if (e.Type == EditTypeButtons.EditType.Layout)
            {
                LayoutSettingsVisibility = Visibility.Visible;
            }
            logUtil.I("E");
        }

        /// <summary>
        /// Keeps the toolbar target, the side panel and the button states in step with the canvas
        /// selection. Selected and deselected items take separate branches, and the
        /// color-correction and trimming notifications are raised at the end.
        /// </summary>
        private void EditViewControl_SelectChanged(
            object sender,
            EditViewControl.SelectChangedEventArgs e)
        {
            logUtil.I("S");

            EditViewItemBase item = e.TargetItem;
            if (item != null && item.IsSelected)
            {
                logUtil.I("item != null && item.IsSelected");
                // The toolbar acts on the selected item.
                EditContentToolBarControl.TargetItem = item;

                if (item is ImageEditView)
                {
                    logUtil.I("item is ImageEditView");
                    // In archive-disabled mode, the image edit buttons stay disabled and no picker
                    // opens.
                    if (!AppConfig.GetInstance().IsUnableArchiveMode)
                    {
                        // アーカイブ不可モードでなければイメージ編集ボタン群を有効
                        IsImageEditItemSelected = true;
                        // An empty frame opens the image file dialog at once, unless the selection
                        // came from something being dragged over it.
                        if (item.IsEmpty &&
                            !item.IsDragOver)
                        {
                            logUtil.I("SelectedImageItems.GetInstance().Count == 0 && item.IsEmpty");
                            // 画像を未選択の許可を無効にしたので、選択ダイアログを表示する。
                            ImageSelectView_ImageAppend(this, new RoutedEventArgs());
                        }
                    }
                    // An empty image shows print settings, and a filled one shows image settings
                    // unless a drag is over it.
                    if (item.IsEmpty)
                    {
                        PrintSettingsVisibility = Visibility.Visible;
                    }
                    else if (!item.IsDragOver)
                    {
                        ImageSettingsVisibility = Visibility.Visible;
                    }
                }
                else if (item is TextEditView)
                {
                    TextEditView editView = item as TextEditView;
                    if (editView.TemplateMessage.type == TemplateMessage.Type.textframe)
                    {
                        TextSettingsVisibility = Visibility.Visible;
                        // Set while binding, so TextTypeCheckBox_Checked, fired by the IsArcText
                        // binding, can tell the check came from the selection.
                        _isTextSelectChanged = true;
                        BindTextEditView(editView);
                        _isTextSelectChanged = false;
                    }
                }
                else if (item is PhotoEditView && !item.IsDragOver)
                {
                    ImageSettingsVisibility = Visibility.Visible;
                }
                else if (!(item is ClipartEditView))
                {
                    // Clipart selection leaves the current panel as it is. Every other type not
                    // handled above shows print settings.
                    PrintSettingsVisibility = Visibility.Visible;
                }

                // Items that can change their movable state are movable only while selected;
                // deselection sets CanMove back to false.
                if (item.CanChangeMovableState)
                {
                    logUtil.I("item.CanChangeMovableState");
                    item.CanMove = true;
                }
            }
            else
            {
                // On deselection the toolbar loses its target, and for an image the image buttons
                // are disabled.
                EditContentToolBarControl.TargetItem = null;

                if (item is ImageEditView)
                {
                    logUtil.I("item.CanChangeMovableState");
                    IsImageEditItemSelected = false;
                }

                // With no item at all, print settings are shown and only the color-correction
                // enabled state is notified before returning.
                if (item == null)
                {
                    logUtil.I("return");
                    PrintSettingsVisibility = Visibility.Visible;
                    PropertyChanged?.Invoke(this, IsApfButtonEnabledChangedEventArgs);
                    return;
                }

                if (item.CanChangeMovableState)
                {
                    logUtil.I("item.CanChangeMovableState");
                    item.CanMove = false;
                }

                // After deselection, print settings come back unless the item was clipart or the
                // stamp panel is open.
                if (!(item is ClipartEditView) &&
                    StampSettingsVisibility != Visibility.Visible)
                {
                    PrintSettingsVisibility = Visibility.Visible;
                }
            }
            PropertyChanged?.Invoke(this, ApfButtonVisibilityChangedEventArgs);
            PropertyChanged?.Invoke(this, TrimmingButtonVisibilityChangedEventArgs);
            PropertyChanged?.Invoke(this, IsApfButtonEnabledChangedEventArgs);

            logUtil.I("E");
        }

        /// <summary>
        /// Binds every text settings control to the inner text view of the given item. SetBinding
        /// replaces any earlier binding on each control. A PropertyChanged handler on the text view
        /// copies each change into the item's TemplateMessage and stores it through UpdateMessage.
        /// </summary>
        private void BindTextEditView(TextEditView textEditView)
        {
            var customTextView = textEditView.InnerCustomTextView;
            textEditSettingsControl.FontFamilyComboBox.SetBinding(FontFamilyComboBox.SelectedFontFamilyNameProperty,
                 new Binding
                 {
                     Source = customTextView,
                     Mode = BindingMode.TwoWay,
                     Path = new PropertyPath("FontFamily")
                 });
            textEditSettingsControl.FontSizeComboBox.SetBinding(ComboBox.TextProperty,
                 new Binding
                 {
                     Source = customTextView,
                     Mode = BindingMode.TwoWay,
                     Path = new PropertyPath("FontSize"),
                 });
            // When the typed size is not a number, the combo box falls back to the text view's
            // current FontSize.
            textEditSettingsControl.FontSizeComboBox.LostFocus += (sender, e) =>
            {
                double d;
                //数値以外が入力されている
                if (!double.TryParse(textEditSettingsControl.FontSizeComboBox.Text, out d))
                {
                    //全空白だと反映されないのでやり方を工夫する
                    textEditSettingsControl.FontSizeComboBox.Text = "";
                    textEditSettingsControl.FontSizeComboBox.Text = customTextView.FontSize;
                }
            };
            // Uses UpdateSourceTrigger.PropertyChanged, so every keystroke in the in-place box
            // updates the item's text.
            textField.SetBinding(TextBox.TextProperty,
                 new Binding
                 {
                     Source = customTextView,
                     Mode = BindingMode.TwoWay,
                     Path = new PropertyPath("Text"),
                     UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                 });
            textEditSettingsControl.ColorPicker.SetBinding(ColorPicker.SelectedColorProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath("SelectedColor")
                });
            // The color combo box's highlighted entry is set directly as well as bound; the edge
            // color picker below does the same.
            textEditSettingsControl.ColorPicker.colorPickerComboBox.SelectColorItem(customTextView.SelectedColor);
            textEditSettingsControl.BoldToggleButton.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath("FontWeight"),
                    Converter = new FontWeightToBooleanConverter()
                });
            // Both layout radio buttons bind to Layout, and the converter parameter decides which
            // value each one stands for. The alignment buttons below use the same pattern with
            // Alignment.
            textEditSettingsControl.AlignHorizontalRadioButton.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath("Layout"),
                    Converter = new TextLayoutToBooleanConverter(),
                    ConverterParameter = TextLayout.Horizontal
                });
            textEditSettingsControl.AlignVerticalRadioButton.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath("Layout"),
                    Converter = new TextLayoutToBooleanConverter(),
                    ConverterParameter = TextLayout.Vertical
                });
            // The three alignment icons follow Layout one way through a rotate transform. Their
            // tooltips below also follow Layout.
            textEditSettingsControl.Align1RadioButtonIconPath.SetBinding(LayoutTransformProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath("Layout"),
                    Converter = new TextLayoutToRotateTransformConverter(),
                });
            textEditSettingsControl.Align2RadioButtonIconPath.SetBinding(LayoutTransformProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath("Layout"),
                    Converter = new TextLayoutToRotateTransformConverter(),
                });
            textEditSettingsControl.Align3RadioButtonIconPath.SetBinding(LayoutTransformProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath("Layout"),
                    Converter = new TextLayoutToRotateTransformConverter(),
                });
            textEditSettingsControl.Align1RadioButton.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath("Alignment"),
                    Converter = new AlignToBooleanConverter(),
                    ConverterParameter = TextViewAlignment.Left
                });
            textEditSettingsControl.Align2RadioButton.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath("Alignment"),
                    Converter = new AlignToBooleanConverter(),
                    ConverterParameter = TextViewAlignment.Center
                });
            textEditSettingsControl.Align3RadioButton.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath("Alignment"),
                    Converter = new AlignToBooleanConverter(),
                    ConverterParameter = TextViewAlignment.Right
                });
            textEditSettingsControl.Align1RadioButton.SetBinding(FrameworkElement.ToolTipProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath("Layout"),
                    Converter = new TextLayoutToAlignToolTipConverter(),
                    ConverterParameter = TextViewAlignment.Left
                });
            textEditSettingsControl.Align2RadioButton.SetBinding(FrameworkElement.ToolTipProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath("Layout"),
                    Converter = new TextLayoutToAlignToolTipConverter(),
                    ConverterParameter = TextViewAlignment.Center
                });
            textEditSettingsControl.Align3RadioButton.SetBinding(FrameworkElement.ToolTipProperty,
                new Binding
                {
                    Source = customTextView,
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath("Layout"),
                    Converter = new TextLayoutToAlignToolTipConverter(),
                    ConverterParameter = TextViewAlignment.Right
                });
            textEditSettingsControl.EdgeToggleButton.SetBinding(ToggleButton.IsCheckedProperty,
                 new Binding
                 {
                     Source = customTextView,
                     Mode = BindingMode.TwoWay,
                     Path = new PropertyPath("IsEdge"),
                 });
            textEditSettingsControl.EdgeColorPicker.SetBinding(ColorPicker.SelectedColorProperty,
                 new Binding
                 {
                     Source = customTextView,
                     Mode = BindingMode.TwoWay,
                     Path = new PropertyPath("Stroke"),
                 });
            textEditSettingsControl.EdgeColorPicker.colorPickerComboBox.SelectColorItem(customTextView.Stroke);
            textEditSettingsControl.TextTypeCheckBox.SetBinding(ToggleButton.IsCheckedProperty,
                 new Binding
                 {
                     Source = customTextView,
                     Mode = BindingMode.TwoWay,
                     Path = new PropertyPath("IsArcText"),
                 });
            ProjectManager projectManager = ProjectManager.GetInstance();
            // For arc text (arcInfo not null), a change to one of the listed style properties
            // rebuilds the arc message and binds again. Other changes, and all rectangle text, are
            // only copied and stored.
            customTextView.PropertyChanged += ((sender, e) =>
            {
                customTextView.TemplateMessage.CopyTo(textEditView.TemplateMessage);
                if (textEditView.TemplateMessage.arcInfo != null)
                {
                    switch (e.PropertyName)
                    {
                        case "FontWeight":
                        case "Alignment":
                        case "Layout":
                        case "FontFamily":
                        case "FontSize":
                        case "SelectedColor":
                        case "StrokeThickness":
                            {
                                textEditView.UpdateArcTemplateMessage(true);
                                BindTextEditView(textEditView);
                                break;
                            }
                        default:
                            break;
                    }
                }
                projectManager.TemplateDataManager.UpdateMessage(textEditView.TemplateMessage);
            });
        }

        /// <summary>
        /// When a selected item's allowed actions change, the toolbar is pointed at it again.
        /// Changes for items that are not selected are ignored.
        /// </summary>
        private void EditViewControl_AllowedActionChanged(
            object sender, EditViewControl.AllowedActionChangedEventArgs e)
        {
            logUtil.I("S");

            EditViewItemBase item = e.TargetItem;
            if (item != null && item.IsSelected)
            {
                logUtil.I("item != null && item.IsSelected");
                EditContentToolBarControl.TargetItem = item;
            }

            logUtil.I("E");
        }

        /// <summary>
        /// Runs on every CurrentPage change. IsTemplateLoaded stays false until the queued idle
        /// work reloads the page under a wait cursor. A second idle item waits one second and then
        /// forces a garbage collection.
        /// </summary>
        public void CurrentPageChanged()
        {
            logUtil.I("S");

            IsTemplateLoaded = false;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Cursor saveCursor = this.Cursor;
                this.Cursor = Cursors.Wait;
                MoveContentPage(CurrentPage);
                this.Cursor = saveCursor;

                IsTemplateLoaded = true;

                logUtil.I("this.MoveContentPage()");
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            Dispatcher.BeginInvoke(new Action(async () =>
            {
                await TaskUtil.Delay(1000);
                System.GC.Collect();

                logUtil.I("GC.Collect();");
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            logUtil.I("E");
        }

        private void PreviousPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            logUtil.I("S");

            IsTemplateLoaded = false;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Steps back only above page 1. The CurrentPage change then queues the reload
                // through CurrentPageChanged.
                if (CurrentPage > 1)
                {
                    CurrentPage--;
                }

                IsTemplateLoaded = true;

                logUtil.I("this.CurrentPage - 1");
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            logUtil.I("E");
        }

        private void NextPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            logUtil.I("S");

            IsTemplateLoaded = false;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Stops at PageCount.
                if (CurrentPage < PageCount)
                {
                    CurrentPage++;
                }

                IsTemplateLoaded = true;

                logUtil.I("this.CurrentPage + 1");
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            logUtil.I("E");
        }

        private void DeletePageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            logUtil.I("S");

            IsTemplateLoaded = false;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                logUtil.I("S");
                // RemovePage returns the new page count.
                if (PageDeleteItem())
                {
                    logUtil.I("PageDeleteItem()");

                    // On the last page, CurrentPage moves to the new count, the new last page, and
                    // the change starts the reload. Otherwise the number stays and MoveContentPage
                    // reloads whatever the project now holds at it. Example: deleting page 5 of 5
                    // moves to 4, and deleting page 2 of 5 stays on 2 of 4.
                    if (CurrentPage == PageCount)
                    {
                        logUtil.I("// 前ページへ移動");

                        // ページを削除する
                        int count = ProjectManager.GetInstance().RemovePage(CurrentPage);
                        PageCount = count;
                        CurrentPage = count;
                    }
                    else
                    {
                        logUtil.I("// 同一ページ");

                        // ページを削除する
                        int currentPage = ProjectManager.GetInstance().RemovePage(CurrentPage);
                        PageCount = currentPage;
                        MoveContentPage(CurrentPage, true);
                    }
                }

                IsTemplateLoaded = true;
                logUtil.I("E");
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            logUtil.I("E");
        }


        // ページ挿入
        private void InsertPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Page insertion only writes log lines.
            logUtil.I("S");

            logUtil.I("E");
        }

        // ページ追加
        private void AppendPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            logUtil.I("S");

            IsTemplateLoaded = false;

            // ページを追加し、ページを移動する
            int count = ProjectManager.GetInstance().AddPage(null);
            PageCount = count;
            CurrentPage = count;

            // 更新チェック用に、各ページの情報を退避
            ProjectManager.GetInstance().SaveDataForUpdateCheck(count);

            IsTemplateLoaded = true;

            logUtil.I("E");
        }

        private void ManageSendeeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            logUtil.I("S");

            ProjectManager projectManager = ProjectManager.GetInstance();
            // IDs selected before the dialog opens, compared with the new selection once it is
            // confirmed.
            IEnumerable<int> previousSelectedAddressIds = projectManager.GetSelectedAddressIds();
            var manageSendeeDialog = new ManageSendeeDialog()
            {
                Owner = GetOwnerWindow()
            };
            bool? result = manageSendeeDialog.ShowDialog();
            if (result == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                IEnumerable<DatabaseAddress2> selectedDatabaseAddresses =
                    manageSendeeDialog.AddressDatas.Where(data => data.IsSelected).Select(data => data.Address);
                var selectedAddressIds = selectedDatabaseAddresses.Select(address => address.DatabaseAddress2Id);
                var mergedSelectedAddressIds = previousSelectedAddressIds.Intersect(selectedAddressIds);
                // Any ID in only one of the two sets means the selection changed. Example: {1,2}
                // against {2,3} leaves {1,3}, so the template is reloaded with unlimited capacity
                // and laid out again; {1,2} against {2,1} leaves nothing, so only the existing
                // layout is updated.
                if (previousSelectedAddressIds.Union(selectedAddressIds).Except(mergedSelectedAddressIds).Any())
                {
                    TemplatePageControl.Initialize();
                    var templateFileInfo = TemplateFileInfo.GetInstance();
                    projectManager.Initialize(int.MaxValue);
                    projectManager.LoadSelectedTemplateData(
                        templateFileInfo.TemplateFile.TemplateFilePath, templateFileInfo.TemplateFile.PaperSizeId);
                    projectManager.SaveDataForUpdateCheck();
                    projectManager.DoSendeeLayout(selectedDatabaseAddresses);
                }
                else
                {
                    projectManager.UpdateSendeeLayout(selectedDatabaseAddresses);
                }
                // The font choice and the sender info are applied in both cases, and the page is
                // reloaded.
                projectManager.SetSendeeFontInfo(manageSendeeDialog.FontName, manageSendeeDialog.FontColor);
                LoadAllPageSenderInfo();
                MoveContentPage(CurrentPage, true);
                Mouse.OverrideCursor = null;
            }

            logUtil.I("E");
        }

        private void SelectFileCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //ownerWindowを明示しないと最大化時、レイアウトの編集が一度失われる
            var ownerWindow = GetOwnerWindow();
            SelectFileWindow selectFileWindow = new SelectFileWindow()
            {
                Owner = ownerWindow,
                Width = ownerWindow.Width,
                Height = ownerWindow.Height
            };
            // Only a result of true re-runs automatic photo layout with the picked images. The
            // editor then moves to the page ProjectManager reports as current and reloads it.
            bool? res = selectFileWindow.ShowDialog();
            if (res == true)
            {
                ProjectManager projectManager = ProjectManager.GetInstance();
                SelectedImageItems selectedImageItems = SelectedImageItems.GetInstance();
                Size outputSize = EditViewControl.GetOutputCanvasSize(projectManager.TemplateDataManager);
                projectManager.DoAutoPhotoLayout(outputSize, selectedImageItems, IsMultiPageSupported, false);
                CurrentPage = projectManager.CurrentPage;
                Mouse.OverrideCursor = Cursors.Wait;
                MoveContentPage(CurrentPage, true);
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// The central page switch. It resets undo, asks ProjectManager to set the page, reloads
        /// that page's data if any pages exist and rebuilds the canvas. It then updates the pager,
        /// notifies the orientation and frame bindings, and returns focus.
        /// </summary>
        private void MoveContentPage(int movePage, bool forceRefresh = false)
        {
            logUtil.I("S");

            // 前のページの情報が残ることの対策
            IsImageEditItemSelected = false;

            ProjectManager projectManager = ProjectManager.GetInstance();
            projectManager.InitUndoManager();

            // SetCurrentPage returns the page actually set. When forced and the page number did
            // not change, Refresh is pulsed so the pager redraws anyway. Example: switching
            // orientation on page 3 gets 3 back and pulses.
            int currentPage = projectManager.SetCurrentPage(movePage);
            PageCount = projectManager.Count;

            // 再描画指示
            if (forceRefresh && CurrentPage == currentPage)
            {
                logUtil.I("forceRefresh && this.CurrentPage == currentPage");
                Refresh = true;
            }

            // 元に戻す
            Refresh = false;

            // Viewを初期化
            EditViewControl.Initialize();

            // ページに該当する情報をロード
            if (PageCount > 0)
            {
                logUtil.I("this.PageCount > 0");
                // Called with an empty path here; Loaded in edit mode passes EtdxPath instead.
                projectManager.LoadSavedTemplateData(string.Empty);
            }

            // PhotoFrameで利用
            InitEditViewControl();

            // ページの切り替えを更新
            TemplatePageControl.UpdateSelectablePages();

            // 編集回転変数変更
            PropertyChanged?.Invoke(this, IsVerticalChangedEventArgs);

            // フレーム有効を変更
            PropertyChanged?.Invoke(this, IsFrameEnabledEventArgs);

            // フレーム余白を変更
            PropertyChanged?.Invoke(this, FrameMarginChangedEventArgs);

            GetFocus();

            logUtil.I("E");
        }

        // Discの設定ダイアログを表示
        private void DiscSettingsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The disc diameter is recalculated only when the dialog returns true.
            DiscSettingsDialog discSettingsDialog = new DiscSettingsDialog(){ Owner = Window.GetWindow(this) };
            discSettingsDialog.ShowDialog();
            if (discSettingsDialog.DialogResult == true)
            {
                EditViewControl.CanvasRectInfo.UpdateDiscDiameter();
            }
        }

        #region Command executions
        private void EditMenuCommand_Copy(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy passes false and Cut passes true to the same CopyEditViewItem method.
            EditViewControl.CopyEditViewItem(false);
        }

        private void EditMenuCommand_Cut(object sender, ExecutedRoutedEventArgs e)
        {
            EditViewControl.CopyEditViewItem(true);
        }

        private void EditMenuCommand_Paste(object sender, ExecutedRoutedEventArgs e)
        {
            EditViewControl.PasteEditViewItem();
        }

        private void EditMenuCommand_Undo(object sender, ExecutedRoutedEventArgs e)
        {
            // Does nothing when EditViewControl.CanUndo is false. Otherwise it clears the
            // selection and undoes through ProjectManager's UndoManager, which MoveContentPage
            // resets on every page switch.
            if (!EditViewControl.CanUndo)
            {
                return;
            }
            EditViewControl.ClearItemSelection();
            ProjectManager.GetInstance().UndoManager.Undo();
        }

        private void EditMenuCommand_Delete(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the same refusals and confirmation as the toolbar Remove, and applies frame
            // clips again afterwards.
            if (!ConfirmDeleteItem())
            {
                return;
            }
            EditViewControl.RemoveActiveEditViewItem();
            UpdateImageEditView();
        }

        #endregion

        #region Events
        public ICommand KeyboardInputCommand
        {
            get
            {
                if (this._keyboardInputCommand == null)
                {
                    // The key names "Up", "Down", "Left" and "Right" nudge the active item; any
                    // other string is ignored.
                    this._keyboardInputCommand = new DelegateCommand<string>(
                        delegate(string key)
                        {
                            if (key.Equals("Up"))
                            {
                                EditViewControl.MoveUpActiveEditViewItem();
                            }
                            else if (key.Equals("Down"))
                            {
                                EditViewControl.MoveDownActiveEditViewItem();
                            }
                            else if (key.Equals("Left"))
                            {
                                EditViewControl.MoveLeftActiveEditViewItem();
                            }
                            else if (key.Equals("Right"))
                            {
                                EditViewControl.MoveRightActiveEditViewItem();
                            }
                        });
                }
                return this._keyboardInputCommand;
            }
        }

        private void EditContentPage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Ctrl with the wheel moves the zoom slider one step. With no modifier the wheel
            // scrolls vertically, and Shift without Ctrl scrolls horizontally. A zero delta, or
            // Alt alone, does nothing.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // CTRL + マウス　ホイール回転
                if (e.Delta > 0)
                {
                    EditCanvasControlPanel.ScaleSlider.Value += 1;
                }
                else if (e.Delta < 0)
                {
                    EditCanvasControlPanel.ScaleSlider.Value -= 1;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.None)
            {
                // マウス　ホイール回転（通常上下スクロール）
                if (e.Delta > 0)
                {
                    EditViewControl.ScrollUp();
                }
                else if (e.Delta < 0)
                {
                    EditViewControl.ScrollDown();
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                // シフト　マウスホイール回転（左右スクロール）
                if (e.Delta > 0)
                {
                    EditViewControl.ScrollLeft();
                }
                else if (e.Delta < 0)
                {
                    EditViewControl.ScrollRight();
                }
            }
            return;
        }

        /// <summary>
        /// After a mouse up on the canvas, a text item selects the text panel, and an image or
        /// photo item selects the image panel. No selection, or another type, leaves the panel as
        /// it is.
        /// </summary>
        private void EditViewControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            EditViewItemBase item = EditViewControl.GetSelectedItem();
            if (item is TextEditView)
            {
                DisplayedSettingsControl = SettingsControl.TextSettings;
                return;
            }
            if (item is ImageEditView)
            {
                DisplayedSettingsControl = SettingsControl.ImageSettings;
                return;
            }
            if (item is PhotoEditView)
            {
                DisplayedSettingsControl = SettingsControl.ImageSettings;
            }
        }
        #endregion

        #region Print settings
        /// <summary>
        /// Each combo box gets its list and SelectedValuePath, and its SelectedValue is then bound
        /// to a PrintManager property. Where SelectedItem is set before the binding, it gives an
        /// initial choice.
        /// </summary>
        private void InitPrintSettingsUI()
        {
            logUtil.I("S");

            // 媒体大分類
            MediaCategoryComboBox.ItemsSource = PrintManager.MediaCategories;
            MediaCategoryComboBox.SelectedValuePath = "Value";
            MediaCategoryComboBox.SetBinding(Selector.SelectedValueProperty,
                new Binding { Path = new PropertyPath("MediaCategoryValueForBind"), Source = PrintManager });

            // 給紙方法
            PaperFeederComboBox.ItemsSource = PrintManager.PaperFeeders;
            PaperFeederComboBox.SelectedValuePath = "Value";
            // If no feeder is marked as default, FirstOrDefault returns null and nothing is
            // selected.
            PaperFeederComboBox.SelectedItem = PrintManager.PaperFeeders.FirstOrDefault(x => x.IsDefault);
            // With at most one feeder, the dropdown is given no height and its arrow is hidden.
            // PrintManager_SettingListChanged restores both when the list grows.
            if (PaperFeederComboBox.Items.Count <= 1)
            {
                PaperFeederComboBox.MaxDropDownHeight = 0;
                PaperFeederComboBox.ArrowVisible = false;
            }
            PaperFeederComboBox.SetBinding(Selector.SelectedValueProperty,
                new Binding { Path = new PropertyPath("PaperFeederValue"), Source = PrintManager });

            // 媒体タイプ
            MediaTypeComboBox.ItemsSource = PrintManager.MediaTypes;
            MediaTypeComboBox.SelectedValuePath = "Value";
            if (PrintManager.MediaTypes.Any())
            {
                // Runs only for a non-empty list. First then needs at least one media type marked
                // IsDefault.
                MediaTypeComboBox.SelectedItem = PrintManager.MediaTypes.First(x => x.IsDefault);
            }
            MediaTypeComboBox.SetBinding(Selector.SelectedValueProperty,
                new Binding { Path = new PropertyPath("MediaTypeValue"), Source = PrintManager });


            // 印刷品質
            PrintQualityComboBox.ItemsSource = PrintManager.PrintQualities;
            PrintQualityComboBox.SelectedValuePath = "Value";
            PrintQualityComboBox.SetBinding(Selector.SelectedValueProperty,
                new Binding { Path = new PropertyPath("PrintQualityValue"), Source = PrintManager });

            // 余白なし印刷
            BorderlessComboBox.ItemsSource = PrintManager.Borderlesses;
            BorderlessComboBox.SelectedValuePath = "Value";
            BorderlessComboBox.SetBinding(Selector.SelectedValueProperty,
                new Binding { Path = new PropertyPath("IsBorderless"), Source = PrintManager });

            // 断ち切り線
            CutoffLineComboBox.ItemsSource = PrintManager.CutoffLines;
            CutoffLineComboBox.SelectedValuePath = "Value";
            CutoffLineComboBox.SetBinding(Selector.SelectedValueProperty,
                new Binding { Path = new PropertyPath("IsCutoffLine"), Source = PrintManager });

            // ページ
            PrintPagesComboBox.ItemsSource = PrintManager.PrintPages;
            PrintPagesComboBox.SelectedValuePath = "Value";
            PrintPagesComboBox.SetBinding(Selector.SelectedValueProperty,
                new Binding { Path = new PropertyPath("PrintPageValue"), Source = PrintManager });

            // The copy count goes back to 1. ExecPrint multiplies it by the printed page count for
            // its reported total.
            PrintManager.Pages = 1;

            logUtil.I("E");
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");

            // Any open stamp dialog is closed before printing starts.
            EditViewControl.CloseStampDialog();

            StartPrintProc();

            logUtil.I("E");
        }

        public void StartDirectPrint()
        {
            logUtil.I("S");

            // Public entry point to the same printing path as the print button.
            StartPrintProc();

            logUtil.I("E");
        }

        private void StartPrintProc()
        {
            logUtil.I("S");

            // Exceptions anywhere in printing or in the address bookkeeping are only logged.
            try
            {
                // プリンタ設定を確認する
                PrintManager_CheckPrinterSettingsASync();

                // 印刷設定前検査
                TemplateDataManager templateDataManager = ProjectManager.GetInstance().TemplateDataManager;

                // Returns quietly when there is no template, the template is not loaded, or
                // PrintManager reports it cannot print.
                if (templateDataManager == null)
                {
                    return;
                }
                if (!templateDataManager.IsLoaded)
                {
                    return;
                }

                if (!PrintManager.IsPrintable)
                {
                    return;
                }

                PrintManager.IsCanceled = false;
                PrintManager.IsCancelable = true;
                // ExecPrint runs inside the progress dialog. The result dialog is shown only when
                // the progress dialog returns true.
                if (new PrintProgressDialog(ExecPrint) { Owner = GetOwnerWindow() }.ShowDialog().Value)
                {
                    new PrintResultDialog { Owner = GetOwnerWindow() }.ShowDialog();
                }
                ProjectManager projectManager = ProjectManager.GetInstance();
                // For IsPAFunction templates, the printed addresses are marked Printed and saved.
                // Unless printing was cancelled, they are also unchecked in the addressee dialog's
                // selection.
                if (projectManager.TemplateDataManager.IsPAFunction())
                {
                    using (AddressContext2 addressContext2 = AddressContext2.Create())
                    {
                        IEnumerable<DatabaseAddress2> printedAddresses
                            = addressContext2.GetAddresses().Where(address => ManageSendeeDialog.StoredSelectedAddressIds.Contains(address.DatabaseAddress2Id));
                        bool isOnlyCurrentPage = PrintManager.PrintPageValue == 1;
                        if (isOnlyCurrentPage)
                        {
                            // Addresses map to pages by position: page N uses the N-th selected
                            // ID. Example: IDs [7, 9, 4] on page 2 give 9.
                            int selectedAddressId = projectManager.GetSelectedAddressIds().ElementAt(CurrentPage - 1);
                            printedAddresses.Where(address => address.DatabaseAddress2Id == selectedAddressId)
                                .FirstOrDefault().PrintLog = PrintLog.Printed;
                        }
                        else
                        {
                            foreach (var address in printedAddresses)
                            {
                                address.PrintLog = PrintLog.Printed;
                            }
                        }
                        addressContext2.UpdateAddresses(printedAddresses);
                        addressContext2.SaveChanges();
                        // 印刷中止でなければ印刷済みの項目はチェックを外す。
                        var manageSendeeDialog = new ManageSendeeDialog()
                        {
                            Owner = GetOwnerWindow()
                        };
                        if (!PrintManager.IsCanceled)
                        {
                            if (isOnlyCurrentPage)
                            {
                                int selectedAddressId = projectManager.GetSelectedAddressIds().ElementAt(CurrentPage - 1);
                                manageSendeeDialog.ClearSelectAddressData(selectedAddressId);
                            }
                            else
                            {
                                IEnumerable<int> selectedAddressIds = projectManager.GetSelectedAddressIds();
                                manageSendeeDialog.ClearSelectAddressDatas(selectedAddressIds);
                            }
                        }
                    }
                    // Both cancel flags are reset after the address bookkeeping.
                    PrintManager.IsCancelable = true;
                    PrintManager.IsCanceled = false;
                }
            }
            catch (Exception ex)
            {
                logUtil.I(ex.ToString());
            }
            logUtil.I("E");
        }

        private void MismatchedPrintSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            logUtil.I("S");

            try
            {
                // プリンタ設定を確認する
                MismatchedPrintSettingsButton.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                // Runs the synchronous check at ApplicationIdle, which is below render priority,
                // so the disabled button and wait cursor are drawn before the check blocks.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    PrintManager.CheckPrinterSettingsSync();
                    Mouse.OverrideCursor = null;
                    MismatchedPrintSettingsButton.IsEnabled = true;
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
            catch (Exception ex)
            {
                logUtil.I(ex.ToString());
            }
            logUtil.I("E");
        }

        /// <summary>
        /// Prepares the job and renders each page in range onto an off-screen canvas, then adds and
        /// prints it. A PrintCanceledException is thrown at several points, so a cancel stops the
        /// job between steps. Each failure type aborts the job and returns false, with its own
        /// alert except for a cancel. On success, usage data is sent on a background task, and its
        /// failures are ignored.
        /// </summary>
        private async Task<bool> ExecPrint()
        {
            logUtil.I("S");

            ProjectManager proj = ProjectManager.GetInstance();
            string targetTemplateId = null;
            bool isOnlyCurrentPage = PrintManager.PrintPageValue == 1;

            try
            {
                PrintManager.PreparePrint();

                await TaskUtil.Delay(500);

                if (PrintManager.IsCanceled)
                {
                    throw new PrintManager.PrintCanceledException();
                }
                // A separate EditViewControl renders the pages, leaving the on-screen editor
                // alone. Only its date-time display flag is copied.
                var evc = new EditViewControl();
                evc.ShowDateTimeView = EditViewControl.ShowDateTimeView;

                // Page indexes are zero-based. Example: printing only page 3 covers index 2 to 2,
                // and printing all of 4 pages covers 0 to 3.
                int pageIndex = isOnlyCurrentPage ? proj.CurrentPage - 1 : 0;
                int lastPageIndex = isOnlyCurrentPage ? pageIndex : proj.PageCount - 1;
                bool isSenderInfoSpecified = false;
                bool isApfApplied = false;

                while (pageIndex <= lastPageIndex)
                {
                    if (PrintManager.IsCanceled)
                    {
                        throw new PrintManager.PrintCanceledException();
                    }
                    var templateDataManager = proj.GetTemplateDataManager(pageIndex);
                    // The template ID and paper size ID of the first printed page name the job in
                    // the usage report.
                    if (targetTemplateId == null)
                    {
                        targetTemplateId = templateDataManager.DataRoot.id + "_"
                            + templateDataManager.CurrentPaperSizeID;
                    }
                    evc.CanvasRectInfo.BaseRect = PrintManager.BaseRect;
                    // Jackets print the full base rectangle, and other templates use ClipRect,
                    // matching what InitEditViewControl sets for the editor.
                    evc.CanvasRectInfo.ClipRect = proj.TemplateDataManager.Data.IsDiskJacket
                        ? PrintManager.BaseRect : PrintManager.ClipRect;

                    Size size = EditViewControl.GetOutputCanvasSize(templateDataManager);
                    evc.CanvasRectInfo.Width = size.Width;
                    evc.CanvasRectInfo.Height = size.Height;
                    var canvas = new Canvas();
                    evc.SetTemplateDataManagerForPrint(templateDataManager);
                    await evc.LoadTemplateDataForPrint(templateDataManager, canvas);
                    // Holds only the result for the page just loaded; FinishPrint receives the
                    // value from the last page.
                    isApfApplied = templateDataManager.ContainsApfAppliedItem();

                    if (PrintManager.IsCanceled)
                    {
                        throw new PrintManager.PrintCanceledException();
                    }

                    // Disc labels are clipped by two concentric circles whose diameters, in
                    // millimetres, are halved to radii and converted to pixels. GeometryGroup's
                    // default EvenOdd fill leaves the ring between the circles.
                    if (templateDataManager.Data.IsDiskLabel) //レーベル面印刷時
                    {
                        Point middleLocation = new Point((double)canvas.Width / 2, (double)canvas.Height / 2);
                        GeometryGroup geometryGroup = new GeometryGroup();
                        EllipseGeometry outsideEllipseGeometry, insideEllipseGeometry;
                        double outsideDelta = ScreenUtil.MM2PX(AppConfig.GetDiscOutsideDiameter() / 2);
                        outsideEllipseGeometry = new EllipseGeometry(middleLocation, outsideDelta, outsideDelta);
                        double insideDelta = ScreenUtil.MM2PX(AppConfig.GetDiscInsideDiameter() / 2);
                        insideEllipseGeometry = new EllipseGeometry(middleLocation, insideDelta, insideDelta);
                        geometryGroup.Children.Add(outsideEllipseGeometry);
                        geometryGroup.Children.Add(insideEllipseGeometry);
                        canvas.Clip = geometryGroup;
                    }
                    else if (templateDataManager.Data.IsDiskJacket) //ジャケット印刷配置
                    {
                        var rectangleGeometry = new RectangleGeometry(new Rect(0, 0, canvas.Width, canvas.Height));
                        canvas.Clip = rectangleGeometry;
                    }

                    Canvas rootCanvas = PrintManager.MakePrintingCanvas(
                        canvas, templateDataManager.Data.IsVerticalLayout);
                    var printingCanvasSize = new Size(rootCanvas.Width, rootCanvas.Height);
                    // The off-screen tree is never added to a window, so it is measured, arranged
                    // and laid out by hand.
                    rootCanvas.Measure(printingCanvasSize);
                    rootCanvas.Arrange(new Rect(printingCanvasSize));
                    rootCanvas.UpdateLayout();

                    // Once any page has sender info, every later page uses the longer wait.
                    if (!isSenderInfoSpecified)
                    {
                        isSenderInfoSpecified = !templateDataManager.IsSenderInfoEmpty;                       
                    }

                    // The loop runs from 0 to waitMSec in steps of 100, bounds included. So 500 ms
                    // gives 6 delays of 100 ms and 1500 gives 16, with a cancel check after each.
                    // The wait comes before adding the page when composite printing is supported,
                    // and after adding it otherwise.
                    if (PrintManager.IsCompositeImagePrintSupported)
                    {
                        int waitMSec = isSenderInfoSpecified ? 1500 : 500;
                        int waitStep = 100;
                        for (int duration = 0; duration <= waitMSec; duration += 100)
                        {
                            await TaskUtil.Delay(waitStep);
                            if (PrintManager.IsCanceled)
                            {
                                throw new PrintManager.PrintCanceledException();
                            }
                        }
                    }

                    PrintManager.AddPrintingPage(rootCanvas);

                    if (PrintManager.GetAddedPrintingPageCount() >= 1)
                    {
                        if (!PrintManager.IsCompositeImagePrintSupported)
                        {
                            int waitStep = 100;
                            int waitMSec = isSenderInfoSpecified ? 1500 : 500;
                            for (int duration = 0; duration <= waitMSec; duration += 100)
                            {
                                await TaskUtil.Delay(waitStep);
                                if (PrintManager.IsCanceled)
                                {
                                    throw new PrintManager.PrintCanceledException();
                                }
                            }
                        }

                        // A cancelled print result ends the job through the same cancel path as
                        // the user's cancel.
                        var printResult = await PrintManager.PerformPrint(isApfApplied);
                        if (printResult.Cancelled)
                        {
                            throw new PrintManager.PrintCanceledException();
                        }
                    }
                    ++pageIndex;
                }
                PrintManager.FinishPrint(isApfApplied);
            }
            catch (PrintManager.PrintCanceledException)
            {
                PrintManager.AbortPrint();
                logUtil.E("PrintManager.PrintCanceledException return");
                return false;
            }
            catch (PrintManager.PreparePrintException)
            {
                PrintManager.AbortPrint();
                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A12);
                logUtil.E(EPPlus.Properties.Resources.IDS_A12 + "return");
                return false;
            }
            catch (EditViewControl.LoadImageException)
            {
                PrintManager.AbortPrint();
                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A14);
                logUtil.E(EPPlus.Properties.Resources.IDS_A14 + "return");
                return false;
            }
            catch (Exception)
            {
                PrintManager.AbortPrint();
                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A09);
                logUtil.E(EPPlus.Properties.Resources.IDS_A09 + "return");
                return false;
            }

            try
            {
                PrintManager pm = PrintManager;
                // Total sheets = printed pages × Pages. Example: all of 3 pages with Pages 2 gives
                // 6.
                int printingNum = (isOnlyCurrentPage ? 1 : proj.PageCount) * pm.Pages;
                await TaskUtil.Run(() =>
                {
                    GoogleAnalyticsManager.GetInstance().Send(
                        targetTemplateId, pm.SelectedPrinterDirverName, printingNum);
                });
            }
            catch { }

            logUtil.I("E");
            return true;
        }

        private void PrintManager_SettingListChanged(
            object sender, PrintManager.ListItemChangedEventArgs e)
        {
            logUtil.I("S");

            // When PrintManager replaces a list, the matching combo box gets the new list and the
            // current value.
            switch (e.Type)
            {
                case PrintManager.ListItemType.PaperFeeder:
                    PaperFeederComboBox.ItemsSource = PrintManager.PaperFeeders;
                    PaperFeederComboBox.SelectedValue = PrintManager.PaperFeederValue;
                    if (PaperFeederComboBox.Items.Count <= 1)
                    {
                        PaperFeederComboBox.MaxDropDownHeight = 0;
                        PaperFeederComboBox.ArrowVisible = false;
                    }
                    else
                    {
                        // With two or more feeders, the dropdown height and arrow are restored.
                        PaperFeederComboBox.MaxDropDownHeight = 360;
                        PaperFeederComboBox.ArrowVisible = true;
                    }
                    break;
                case PrintManager.ListItemType.Borderless:
                    BorderlessComboBox.ItemsSource = PrintManager.Borderlesses;
                    BorderlessComboBox.SelectedValue = PrintManager.IsBorderless;
                    break;
                case PrintManager.ListItemType.MediaCategory:
                    MediaCategoryComboBox.ItemsSource = PrintManager.MediaCategories;
                    MediaCategoryComboBox.SelectedValue = PrintManager.MediaCategoryValue;

                    // 編集領域のキャンバスサイズ設定
                    PrintManager.UpdateCanvasSize();
                    break;
                case PrintManager.ListItemType.MediaType:
                    MediaTypeComboBox.ItemsSource = PrintManager.MediaTypes;
                    MediaTypeComboBox.SelectedValue = PrintManager.MediaTypeValue;
                    break;
                case PrintManager.ListItemType.PrintQuality:
                    PrintQualityComboBox.ItemsSource = PrintManager.PrintQualities;
                    PrintQualityComboBox.SelectedValue = PrintManager.PrintQualityValue;
                    break;
                default:
                    break;
            }

            logUtil.I("E");
        }

        /// <summary>
        /// プリンタ設定が変更された時に呼び出される。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintManager_SettingValueChanged(
            object sender, PrintManager.ListValueChangedEventArgs e)
        {
            logUtil.I("S");

            // A printer-type change only updates the text block and skips the settings check.
            if (e.Type == PrintManager.ListValueType.PrinterType)
            {
                PrinterTypeTextBlock.Text = PrintManager.PrinterTypeValue;
                return;
            }
            //BindingのBindingModeが原因で、合わないプリンタ条件を他のプリンタが選択するとプログラムが落ちる
            switch (e.Type)
            {
                // The value is applied to the combo box later on the dispatcher, not inside the
                // notification. A settings check follows.
                case PrintManager.ListValueType.MediaCategory:
                    Dispatcher.BeginInvoke(
                             new Action(() =>
                             {
                                 MediaCategoryComboBox.SelectedValue = PrintManager.MediaCategoryValue;
                             }));
                    break;
                case PrintManager.ListValueType.Borderless:
                    Dispatcher.BeginInvoke(
                             new Action(() =>
                             {
                                 BorderlessComboBox.SelectedValue = PrintManager.IsBorderless;
                             }));
                    break;
                case PrintManager.ListValueType.PaperFeeder:
                    Dispatcher.BeginInvoke(
                       new Action(() =>
                       {
                           PaperFeederComboBox.SelectedValue = PrintManager.PaperFeederValue;
                       }));
                    break;
                case PrintManager.ListValueType.MediaType:
                    Dispatcher.BeginInvoke(
                       new Action(() =>
                       {
                           MediaTypeComboBox.SelectedValue = PrintManager.MediaTypeValue;
                       }));
                    break;
                case PrintManager.ListValueType.PrintQuality:
                    Dispatcher.BeginInvoke(
                       new Action(() =>
                       {
                           PrintQualityComboBox.SelectedValue = PrintManager.PrintQualityValue;
                       }));
                    break;
                default:
                    break;
            }

            PrintManager_CheckPrinterSettingsASync();

            logUtil.I("E");
        }

        /// <summary>
        /// プリンタ設定と実際の写真告知シールの設定が合っているか確認する。
        /// </summary>
        private void PrintManager_CheckPrinterSettingsASync()
        {
            // Skips when the previous check is still running. Otherwise it waits 100 ms on the
            // dispatcher and then stores the task of PrintManager's asynchronous check.
            if (_mismatchCheckTask != null && !_mismatchCheckTask.IsCompleted)
            {
                logUtil.I("CheckPrinterSettingsASync.already chacking");
                return;
            }
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                await TaskUtil.Delay(100);
                _mismatchCheckTask = null;
                _mismatchCheckTask = PrintManager.CheckPrinterSettingsASync();
            }));
        }

        private void PrintManager_ShowMismatchedCheckStatus(
            object sender, PrintManager.ShowMismatchedCheckStatusEventArgs e)
        {
            PrintManager.PrinterStatusType mismatchedCheckStatus = e.MismatchedCheckStatus;
            // Match shows an information message, and CommunicationError shows an alert. MisMatch
            // shows an alert, with the selected media added after a blank line when that text is
            // not empty. Other statuses are ignored.
            switch (mismatchedCheckStatus)
            {
                case PrintManager.PrinterStatusType.Match:
                    MessageBoxUtil.ShowInfomation(EPPlus.Properties.Resources.IDS_A20);
                    logUtil.I(EPPlus.Properties.Resources.IDS_A20);
                    break;
                case PrintManager.PrinterStatusType.MisMatch:
                    string message = EPPlus.Properties.Resources.IDS_A18 + Environment.NewLine;
                    if (e.SelectedMedias != null
                        && !string.IsNullOrEmpty(e.SelectedMedias))
                    {
                        message += Environment.NewLine;
                        message = message + e.SelectedMedias + Environment.NewLine;
                    }
                    MessageBoxUtil.ShowAlert(message);
                    logUtil.I("message = " + message);
                    break;
                case PrintManager.PrinterStatusType.CommunicationError:
                    MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A23);
                    logUtil.I(EPPlus.Properties.Resources.IDS_A23);
                    break;
                default:
                    break;
            }
        }

        #endregion

        void GoSelectFilePageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // 編集テンプレートからアーカイブモードを解除する
            if (!ProjectManager.GetInstance().CheckUnsavedData())
            {
                return;
            }
            AppConfig.GetInstance().IsUnableArchiveMode = false;
            ProjectManager.GetInstance().Initialize(MAX_EDITCONTENTPAGE);

            MainWindow.NavigationHomeCommand.Execute(null, null);
        }

        void GoSelectLayoutPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // 編集テンプレートからアーカイブモードを解除する
            if (!ProjectManager.GetInstance().CheckUnsavedData())
            {
                return;
            }
            AppConfig.GetInstance().IsUnableArchiveMode = false;
            ProjectManager.GetInstance().Initialize(MAX_EDITCONTENTPAGE);

            MainWindow.NavigationBackCommand.Execute(null, null);
        }

        /// <summary>
        /// Rebuilds the canvas for the current template. It sets the canvas rectangles, builds the
        /// items and then turns the add buttons and page add/delete on or off by template kind.
        /// Checks later in the method override earlier ones, and it finally sets the date-time
        /// display, the print job name and IsTemplateLoaded. With no template data it returns
        /// before changing anything.
        /// </summary>
        private void InitEditViewControl()
        {
            logUtil.I("S");

            // ProjectManager
            ProjectManager projectManager = ProjectManager.GetInstance();
            logUtil.I(" ProjectManager.GetInstance()_OK");

            // TemplateDataManager
            TemplateDataManager templateDataManager = projectManager.TemplateDataManager;
            if (templateDataManager == null || templateDataManager.Data == null)
            {
                logUtil.I("templateDataManager == null || templateDataManager.Data == null return");
                return;
            }
            // 差出人情報を読み込む。
            if (templateDataManager.Data != null &&
                templateDataManager.Data.sender != null &&
                templateDataManager.Data.sender?.size?.Any(value => value > 0) == true)
            {
                logUtil.I("templateDataManager.Data != null && templateDataManager.Data.sender != null return");
                // Sender info is loaded only when some entry of the sender size is positive.
                LoadSenderInfo(templateDataManager);
                logUtil.I("差出人情報の読み込み_OK");
            }

            // Canvasサイズ rectInfoをGetしてそちらに格納。
            if (projectManager.TemplateDataManager.Data.IsDiskJacket)
            {
                // Jackets use BaseRect for both rectangles, while other templates clip to
                // PrintManager.ClipRect.
                EditViewControl.CanvasRectInfo.BaseRect = PrintManager.BaseRect;
                EditViewControl.CanvasRectInfo.ClipRect = PrintManager.BaseRect;
            }
            else
            {
                EditViewControl.CanvasRectInfo.BaseRect = PrintManager.BaseRect;
                EditViewControl.CanvasRectInfo.ClipRect = PrintManager.ClipRect;
            }

            logUtil.I("編集領域のキャンバスサイズ設定_OK");

            // 編集アイテムの構築
            EditViewControl.LoadTemplateData(templateDataManager);

            logUtil.I("編集アイテムの構築_OK");

            // 各ボタン、各パネルの表示
            if (templateDataManager.Data.IsPhotoDetails)
            {
                // Photo-details templates turn off every add button, page add/delete and the
                // layout button.
                EditTypeButtons.CanSetPhoto = false;
                EditTypeButtons.CanSetStamp = false;
                EditTypeButtons.CanSetText = false;
                EditTypeButtons.CanSetBackgroundColor = false;
                TemplatePageControl.IsAppendPageSupport = false;
                TemplatePageControl.IsDeletePageSupport = false;
                EditTypeButtons.CanSetQrCode = false;
                EditTypeButtons.IsLayoutButtonEnabled = false;
            }
            else
            {
                EditTypeButtons.CanSetPhoto = true;
                EditTypeButtons.CanSetStamp = true;
                EditTypeButtons.CanSetText = true;
                EditTypeButtons.CanSetBackgroundColor = templateDataManager.Data.CanSpecifyBackgroundColor;
                TemplatePageControl.IsAppendPageSupport = !projectManager.TemplateDataManager.Data.IsDiskJacket;
                TemplatePageControl.IsDeletePageSupport = !projectManager.TemplateDataManager.Data.IsDiskJacket;
                EditTypeButtons.CanSetQrCode = true;
                // The layout panel is offered when the template is rotatable, has photo frames, or
                // is a disc jacket.
                EditTypeButtons.IsLayoutButtonEnabled
                    = projectManager.TemplateDataManager.IsRotatable()
                    || projectManager.TemplateDataManager.ExistsPhotoFrame()
                    || projectManager.TemplateDataManager.Data.IsDiskJacket; // 印刷位置微調整があるため
            }
            // These checks come after the photo-details branch, so they override it. Disc labels
            // also block page add and delete.
            if (projectManager.TemplateDataManager.IsCHFunction())
            {
                EditTypeButtons.CanSetBackgroundColor = false;
                EditTypeButtons.CanSetPhoto = false;
                EditTypeButtons.CanSetStamp = false;
            }
            if (projectManager.TemplateDataManager.IsPAFunction())
            {
                EditTypeButtons.CanSetBackgroundColor = false;
                TemplatePageControl.IsAppendPageSupport = false;
                TemplatePageControl.IsDeletePageSupport = false;
                IsImageDateTimeSupported = false;
            }
            if (projectManager.TemplateDataManager.Data.IsDiskLabel)
            {
                EditTypeButtons.DiscVisibility = Visibility.Visible;
                TemplatePageControl.IsAppendPageSupport = false;
                TemplatePageControl.IsDeletePageSupport = false;
            }
            else
            {
                EditTypeButtons.DiscVisibility = Visibility.Collapsed;
            }

            // Date-times show only when the app setting is on and the template supports them; the
            // IsPAFunction check above may have just turned that support off.
            EditViewControl.ShowDateTimeView
                = AppConfig.GetInstance().IsShowPhotoFrameDateTime && IsImageDateTimeSupported;

            // 印刷用のジョブ名を設定
            PrintManager.JobName = EPPlus.Properties.Resources.IDS_APP_TITLE
                + " "
                + System.IO.Path.GetFileNameWithoutExtension(projectManager.TemplateFilePath);

            logUtil.I("印刷用ジョブ名の設定_OK");

            IsTemplateLoaded = projectManager.TemplateDataManager.IsLoaded;

            // Frame clips are applied to the newly built image views.
            UpdateImageEditView();

            logUtil.I("テンプレートロード済み_OK");
            logUtil.I("E");
        }

        private bool ConfirmDeleteItem()
        {
            logUtil.I("S");

            // confirm
            EditViewItemBase editViewItem = EditViewControl.GetSelectedItem();
            // Returns false without asking when nothing is selected, or for sender, addressee and
            // date-time items. Otherwise it returns true only when the user presses Delete.
            if (editViewItem == null)
            {
                logUtil.I("editViewItem == null return");
                return false;
            }
            // 差出人は消去してはいけない
            if (editViewItem is SenderEditView)
            {
                logUtil.I("editViewItem is SenderEditView return");
                return false;
            }
            // 宛先は消去してはいけない
            if (editViewItem is SendeeEditView)
            {
                logUtil.I("editViewItem is SendeeEditView return");
                return false;
            }
            // 日時印字は消去してはいけない
            if (editViewItem is DateTimeEditView)
            {
                logUtil.I("editViewItem is DateTimeEditView return");
                return false;
            }
            // 削除してよいか確認。
            if (MessageBoxUtil.ShowConfirmation(EPPlus.Properties.Resources.IDS_C04,
                EPPlus.Properties.Resources.IDS_DELETE, EPPlus.Properties.Resources.IDS_CANCEL) == MessageBoxResult.Yes)
            {
                logUtil.I("res == MessageBoxResult.Yes return");
                return true;
            }

            logUtil.I("E");
            return false;
        }

        private bool PageDeleteItem()
        {
            logUtil.I("S");

            // True only when the user confirms with Delete.
            if (MessageBoxUtil.ShowConfirmation(EPPlus.Properties.Resources.IDS_C05,
                EPPlus.Properties.Resources.IDS_DELETE, EPPlus.Properties.Resources.IDS_CANCEL) == MessageBoxResult.Yes)
            {
                logUtil.I("res == MessageBoxResult.Yes return");
                return true;
            }

            logUtil.I("E");
            return false;
        }

        // 同一アドレスを選択したページでの差出人情報を読み込む
        private void LoadAllPageSenderInfo()
        {
            // For every page with a positive sender size and no sender info, fills the info from
            // saved settings and takes that page's update-check snapshot again.
            ProjectManager projectManager = ProjectManager.GetInstance();

            // 各ページの差出人情報を反映
            for (int i = 0; i < projectManager.PageCount; i++)
            {
                TemplateDataManager templateDataManager = projectManager.GetTemplateDataManager(i);
                if (templateDataManager.Data != null)
                {
                    if (templateDataManager.Data.sender != null &&
                        templateDataManager.Data.sender?.size?.Any(value => value > 0) == true)
                    {
                        if (templateDataManager.Data.sender?.senderInfo == null)
                        {
                            LoadSenderInfo(templateDataManager);
                            templateDataManager.SaveDataForUpdateCheck();
                        }
                    }
                }
            }
        }

        private void LoadSenderInfo(TemplateDataManager templateDataManager)
        {
            logUtil.I("S");
            try
            {
                if (templateDataManager == null)
                {
                    return;
                }
                // Reads the SenderInfo JSON from application settings. Null or empty leaves the
                // template untouched.
                string senderInfoJson = EPPlus.Properties.Settings.Default["SenderInfo"] == null ? null : EPPlus.Properties.Settings.Default.SenderInfo;
                if (!string.IsNullOrEmpty(senderInfoJson))
                {
                    TemplateSenderInfo templateSenderInfo
                        = JsonConvert.DeserializeObject<TemplateSenderInfo>(senderInfoJson);
                    if (templateSenderInfo != null)
                    {
                        // Creates the template's sender info when missing, then copies the saved
                        // values into it. Callers make sure Data.sender is not null. Any
                        // exception, including malformed JSON, is logged and ignored.
                        if (templateDataManager.Data.sender.senderInfo == null)
                        {
                            templateDataManager.Data.sender.senderInfo = new TemplateSenderInfo();
                        }
                        templateSenderInfo.CopyTo(templateDataManager.Data.sender.senderInfo);
                    }
                }
            }
            catch (Exception e)
            {
                logUtil.I(e.ToString());
            }
            logUtil.I("E");
        }

        /// <summary>
        /// ページコントロールの位置を調整する。
        /// </summary>
        private void AdjustPagerControlPosition()
        {
            logUtil.I("S");

            // Only multi-page templates show the pager, so nothing moves otherwise.
            if (!IsMultiPageSupported)
            {
                logUtil.I("!this.IsMultiPageSupported return");
                return;
            }

            // 写真告知シール編集画面左上のパネル幅
            double editContentsPanelWidth = EditViewCanvasParentGrid.ActualWidth;
            // 編集Control
            double editControlWidth = EditTypeButtons.ActualWidth;
            // 画像編集Control
            double imageEditControlWidth = EditCanvasControlPanel.RootStackPanel.ActualWidth;

            // ページコントロールの左にマージンを入れて位置調整。
            double pager_left = editControlWidth + editContentsPanelWidth / 2 - TemplatePageControl.PagerPanelCenterPositionOffset;
            // Left margin = edit buttons' width + half the canvas panel width − the pager's center
            // offset, but never less than the image control panel's width. Example: 60 + 800 / 2 −
            // 100 = 360, which becomes 400 when that panel is 400 wide.
            TemplatePageControl.Margin = new Thickness(Math.Max(pager_left, imageEditControlWidth), 0, 0, 0);

            logUtil.I("E");
        }

        #endregion
        #endregion

        #region for stampDialogClosing

        private void TopToolBarButton_Unloaded(object sender, RoutedEventArgs e)
        {
            // The stamp dialog is closed when the top toolbar button unloads.
            EditViewControl.CloseStampDialog();
        }
        #endregion
    }
}
