/*
 * A WPF dialog that lets the user pick a crop area, rotation and aspect ratio for one image item,
 * then reports the result to its caller. The constructor builds the aspect menu from the image
 * size. Window_Loaded wraps the image in a CropImage for the bound view and hooks the item's
 * change event. The menu command, rotate and reset handlers drive the cropper control and the
 * shared IsLandscape and rotation state. OK asks for confirmation, reads the cropper's parameters
 * into the public result properties and closes with DialogResult true.
 */
using imgcrop;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management.Instrumentation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using static ScanManager.CropView;

namespace ScanManager
{
    public partial class CropView : Window, INotifyPropertyChanged
    {

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// GWL_STYLE is the Win32 index of the window style word, and WS_MINIMIZEBOX is the style
        /// bit that Window_Loaded clears so the dialog has no minimize button.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_MINIMIZEBOX = 0x00020000;

        /// <summary>
        /// Set only when the user confirms OK and the cropper returns parameters. Otherwise it
        /// keeps its default value even though DialogResult is still set to true.
        /// </summary>
        public Rect CroppedAreaRect { get; internal set; }

        public int ActualCroppedImageWidth { get; internal set; }
        public int ActualCroppedImageHeight { get; internal set; }
        public double CropAngle { get; internal set; }
        public Rotation CropOrientation { get; set; }


        public IImageDbItem Image { get; }

        private CropImage _cropImage;
        /// <summary>
        /// The setter raises PropertyChanged, so the bound view refreshes when the whole CropImage
        /// is replaced. It is always rebuilt, never mutated in place.
        /// </summary>
        public CropImage CropImage {
            get => _cropImage;
            internal set {
                _cropImage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CropImage)));
            }
        }

        /// <summary>
        /// The working rotation, starting from the item's RotationAngle. It is kept in step with
        /// cropper.Rotation and read by UpdateAspectChangeTitle.
        /// </summary>
        private Rotation rotation ;
        /// <summary>
        /// IsLandscape is the current orientation flag, flipped by the toggle entry.
        /// IsLandscapeImage keeps the value from construction so that reset can restore it.
        /// </summary>
        private bool IsLandscape;
        private bool IsLandscapeImage;

        /// <summary>
        /// Its parameter is the AspectInfo of the clicked menu entry. CanExecute is unconditionally
        /// true.
        /// </summary>
        public static RoutedCommand AspectCommand = new RoutedCommand();
        private ObservableCollection<AspectInfo> aspects = new ObservableCollection<AspectInfo>();
        public ObservableCollection<AspectInfo> Aspects {
            get {
                return aspects;
            }
        }
        /// <summary>
        /// An entry of the aspect menu. Title, IsSelected and IsEnabled change while the menu
        /// exists, so they tell its items.
        /// </summary>
        public class AspectInfo : INotifyPropertyChanged {
            private string title;
            private bool isSelected;
            private bool isEnabled;
            public event PropertyChangedEventHandler PropertyChanged;

            public string Title { get { return title; } set { title = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title))); } }
            /// <summary>
            /// An Aspect of 0 means no fixed ratio. The value 99 marks the orientation toggle
            /// entry, which the handlers compare against.
            /// </summary>
            public double Aspect { get; set; }
            public bool KeepAspect { get; set; }
            public bool IsCheckable { get; set; }
            public bool IsSeparator { get; set; }
            public bool IsSelected { get { return isSelected; } set { isSelected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected))); } }

            public bool IsEnabled{ get { return isEnabled; } set { isEnabled = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled))); } }
            public AspectInfo(string title, double aspect, bool Keep, bool ischeckable, bool isSeparator, bool isselected, bool isenabled) {
                Title = title;
                Aspect = aspect;
                KeepAspect = Keep;
                IsCheckable = ischeckable;
                IsSeparator = isSeparator;
                IsSelected = isselected;
                IsEnabled = isenabled;
            }
        }
        
        /// <summary>
        /// The menu order matters: entry 0 is what reset selects, and the last entry must be the
        /// toggle, because UpdateAspectChangeTitle writes to Aspects.Last().
        /// </summary>
        public CropView(IImageDbItem image)
        {
            this.InitializeComponent();

            ApplicationUtility.SetLayout(this);
   
            Image = image;

            rotation = image.RotationAngle;

            double aspect = 0;
            // The source aspect is always long side over short side, so it is at least 1. For a
            // 4000x3000 image this gives IsLandscape true and aspect 1.333. A square image takes
            // the else branch, giving aspect 1 and leaving both flags false.
            if (Image.Size.Width > Image.Size.Height)
            {
                IsLandscape = IsLandscapeImage = true;
                aspect = (double)Image.Size.Width / Image.Size.Height;
            }
            else
            {
                IsLandscape = false;
                aspect = (double)Image.Size.Height / Image.Size.Width;
            }

            // The custom entry (ratio 0, not keeping aspect) starts selected.
            aspects.Add(new AspectInfo(ScanManager.Properties.Resources.CROP_ASPECT_CUSTOM, 0, false, true, false, true, true));

            aspects.Add(new AspectInfo(ScanManager.Properties.Resources.CROP_ASPECT_SOURCEIMAGE, aspect, true, true, false, false, true));
            aspects.Add(new AspectInfo(ScanManager.Properties.Resources.CROP_ASPECT_SQUARE, 1, true, true, false, false, true));
            aspects.Add(new AspectInfo(ScanManager.Properties.Resources.CROP_ASPECT_WIDESCREEN, 16.0 / 9.0, true, true, false, false, true));
            aspects.Add(new AspectInfo("3:2", 3.0 / 2.0, true, true, false, false, true));
            aspects.Add(new AspectInfo("4:3", 4.0 / 3.0, true, true, false, false, true));
            aspects.Add(new AspectInfo("7:5", 7.0 / 5.0, true, true, false, false, true));
            aspects.Add(new AspectInfo("10:8", 10.0 / 8.0, true, true, false, false, true));
            aspects.Add(new AspectInfo("", 0, true, true, true, false, true));
            // Starts disabled because the initially selected custom entry has Aspect 0.
            aspects.Add(new AspectInfo(ScanManager.Properties.Resources.CROP_ASPECT_PORTRAIT, 99, false, false, false, false, false));

            UpdateAspectChangeTitle();
        }

        private void ToolBar_Loaded( object sender, RoutedEventArgs e ) {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // The window handle exists by the Loaded event, so the style bit can be cleared here
            // rather than in the constructor.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_MINIMIZEBOX);

            cropper.Rotation = rotation;

            // Layout has run by the Loaded event, so ThumbnailArea's actual size is valid for the
            // item's ParentRect.
            var rect = new Rect(0, 0, ThumbnailArea.ActualWidth, ThumbnailArea.ActualHeight);
            if (Image != null)
            {
                Image.ParentRect = rect;

                //load image content
                CropImage = new CropImage
                {
                    Source = Image.Image,
                    PixelWidth = Image.Size.Width,
                    PixelHeight = Image.Size.Height
                };

                Image.PropertyChanged += Image_PropertyChanged;
            }

            // Assigned after CropImage is built, so the first binding pass already sees the image.
            DataContext = this;
        }

        private void Image_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a replaced bitmap triggers a rebuild. The current Size is copied along with it.
            if(e.PropertyName == nameof(Image.Image) )
            {
                CropImage = new CropImage
                {
                    Source = Image.Image,
                    PixelWidth = Image.Size.Width,
                    PixelHeight = Image.Size.Height
                };
            }
            
        }
        private void OKbutton_Click(object sender, RoutedEventArgs e)
        {
            // Answering No leaves the dialog open with no result recorded.
            if( MessageBoxResult.Yes == System.Windows.MessageBox.Show(ScanManager.Properties.Resources.MESSAGE_CROP_CONFIRM, ScanManager.Properties.Resources.String_AppName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, ProjectUtility.GetMessageBoxOptions() ) ) {
                var cropperValue = this.cropper;
                if (cropperValue != null)
                {
                    var outputRect = Rect.Empty;
                    var angle = 0.0;
                    var rotation = Rotation.Rotate0;

                    // The cropper fills the rectangle, quarter-turn rotation and free angle by
                    // reference. Results are recorded only when it returns true.
                    if (cropperValue.GetCroppedParameter(ref outputRect, ref rotation, ref angle))
                    {
                        // 切り抜かれた位置を元に戻して、左上原点の座標系に合わせる
                        var resultRect = ImageCropper.RectRotationBoundsRect(outputRect, angle, new Point(outputRect.Left + outputRect.Width / 2, outputRect.Top + outputRect.Height / 2));

                        // Banker's rounding sends exact halves to the even neighbour, so 12.5
                        // becomes 12 and 13.5 becomes 14.
                        CroppedAreaRect = new Rect(
                            Math.Round(resultRect.Left, 0, MidpointRounding.ToEven),
                            Math.Round(resultRect.Top, 0, MidpointRounding.ToEven),
                            Math.Round(resultRect.Width, 0, MidpointRounding.ToEven),
                            Math.Round(resultRect.Height, 0, MidpointRounding.ToEven)
                        );
                        // These sizes come from the unrotated crop rectangle. CroppedAreaRect
                        // instead comes from the rectangle rotated about its centre, so the two
                        // can differ when the angle is non-zero.
                        ActualCroppedImageHeight = (int)Math.Round(outputRect.Height, 0, MidpointRounding.ToEven); ;
                        ActualCroppedImageWidth = (int)Math.Round(outputRect.Width, 0, MidpointRounding.ToEven);
                        CropAngle = angle;
                        CropOrientation = rotation;
                    }
                }
                this.DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Rotate90Click(object sender, RoutedEventArgs e)
        {
            // The new rotation goes both to the field and to the cropper. The toggle title is then
            // refreshed because it depends on the rotation.
            rotation = ImagesRepresentation.GetClockwiseAngle(rotation);
            cropper.Rotation = rotation;
            UpdateAspectChangeTitle();
        }

        private void ResetClicked(object sender, RoutedEventArgs e)
        {
            if (this.cropper != null)
            {
                cropper.Reset();
                // The rotation and orientation flag return to the values taken from the item at
                // construction.
                cropper.Rotation = Image.RotationAngle;

                rotation = Image.RotationAngle;
                IsLandscape = IsLandscapeImage;

                // Entry 0, the custom ratio, becomes the selection again. Because its Aspect is 0,
                // the toggle entry is disabled in the loop below.
                AspectInfo selectedItem = aspects[0];
                foreach (AspectInfo item in aspects)
                {
                    if (item == selectedItem)
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        // The toggle entry is skipped before IsSelected is cleared, but it is
                        // never left selected. The command handler clears IsSelected on every
                        // entry, including the toggle.
                        if (item.Aspect == 99)
                        {
                            if ((selectedItem.Aspect == 0) || (selectedItem.Aspect == 1))
                            {
                                item.IsEnabled = false;
                                continue;
                            }
                        }

                        item.IsEnabled = true;
                        item.IsSelected = false;
                    }
                }
                // A ratio of 0 is written while keep-aspect is on, then keep-aspect is turned off,
                // matching the custom entry that is now selected.
                cropper.KeepAspect = true;
                cropper.AspectRatio = 0;
                cropper.KeepAspect = false;
                UpdateAspectChangeTitle();
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var info = e.Parameter as AspectInfo;
            if (info != null)
            {
                // Any entry other than the toggle becomes the single selection. The toggle is
                // enabled only when the chosen ratio is neither 0 nor 1, because flipping a square
                // or free ratio changes nothing. A source-image entry of a square image also has
                // Aspect 1.
                if (info.Aspect != 99)
                {
                    UpdateAspect(info);
                    foreach (AspectInfo item in aspects)
                    {
                        if (item != info)
                        {
                            item.IsSelected = false;
                        }
                        else
                        {
                            item.IsSelected = true;
                        }
                        if (item.Aspect == 99)
                        {
                            if ((info.Aspect == 0) || (info.Aspect == 1))
                            {
                                item.IsEnabled = false;
                                continue;
                            }
                        }
                        item.IsEnabled = true;
                    }
                }
                else
                {
                    
                    // The orientation flips and the selected entry is re-applied, so its ratio is
                    // inverted. For example, 4:3 gives 1.333 and then 0.75 after the flip.
                    IsLandscape = !IsLandscape;
                    UpdateAspectChangeTitle();
                    foreach (var item in aspects)
                    {
                        if (item.IsSelected)
                        {
                            UpdateAspect(item);
                            break;
                        }

                    }
                    
                }
            }
        }

        void UpdateAspect(AspectInfo info)
        {
            // An entry with Aspect 0 leaves the cropper's current ratio as it is and only turns
            // keep-aspect off.
            if( info.Aspect != 0  )
            {
                if( ! IsLandscape )
                {
                    cropper.AspectRatio = info.Aspect;
                }
                else
                {
                    // In landscape the stored ratio is inverted. For example, 16:9 in landscape
                    // gives 9/16 = 0.5625.
                    cropper.AspectRatio = 1/ info.Aspect;
                }
            }
            cropper.KeepAspect = info.KeepAspect;
        }

        void UpdateAspectChangeTitle()
        {
            // The title depends on both the flag and the rotation: a 90 or 270 degree rotation
            // swaps which word appears. With IsLandscape true and no rotation, the entry reads
            // portrait.
            if(IsLandscape)
            { 
                if (rotation == Rotation.Rotate0 || rotation == Rotation.Rotate180)
                {
                    Aspects.Last().Title = ScanManager.Properties.Resources.CROP_ASPECT_PORTRAIT;
                    return;
                }
                else
                {
                    Aspects.Last().Title = ScanManager.Properties.Resources.CROP_ASPECT_LANDSCAPE;
                    return;
                }
            }
            else
            {
                if (rotation == Rotation.Rotate0 || rotation == Rotation.Rotate180)
                {
                    Aspects.Last().Title = ScanManager.Properties.Resources.CROP_ASPECT_LANDSCAPE;
                    return;
                }
                else
                {
                    Aspects.Last().Title = ScanManager.Properties.Resources.CROP_ASPECT_PORTRAIT;
                    return;
                }
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if(Image != null)
            {
                // Detaching here means the image item's event no longer holds a reference to the
                // closed window.
                Image.PropertyChanged -= Image_PropertyChanged;
            }
            
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
