/*
 * Shows two scanned images side by side or stacked so the user can pick their order, rotation and
 * direction before joining them. The constructor needs a collection with at least two items,
 * because indexes 0 and 1 are read and written directly throughout. Rotation, orientation and
 * window size changes all call UpdateZoomRatio, which fits the combined extent of both images into
 * ThumbnailArea. Drag-and-drop within the list goes through mouse-down, mouse-move, the drop
 * handlers and then cleanup, sharing the drag fields between these handlers. OK and Cancel set
 * DialogResult, which ends the dialog.
 */
using Mivolix.Action;
using ScanManager;
using ScanManager.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using static ScanManager.ExtentionMethods;

namespace ScanManager
{
    /// <summary>
    /// Interaction logic for StitchView.xaml
    /// </summary>
    public partial class StitchView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Used with SetWindowLong in Window_Loaded to read the current style bits before one bit
        /// is cleared.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_MINIMIZEBOX = 0x00020000; // Winuser.h内で定義されている値

        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<IImageDbItem> Images { get; private set; }

        /// <summary>
        /// The image at index 0 is marked as the stitch selection. Both images start with their
        /// stitch rotation copied from their own RotationAngle, so any earlier rotation is kept.
        /// </summary>
        public StitchView(ObservableCollection<IImageDbItem>images, bool isPhotomode)
        {
            InitializeComponent();

            ApplicationUtility.SetLayout(this);

            Images = images;

            // Display name and value pairs for the orientation choices offered to bindings.
            Orientations = new List<orientationInfo>()
            {
                new orientationInfo(){ name="左右",value=Orientation.Horizontal},
                new orientationInfo(){ name="上下",value=Orientation.Vertical},
            };

            //index = 0 を常に左とみなす（表示位置は変更される）
            Images[0].IsStitchSelected = true;
            Images[0].StitchRotationAngle = Images[0].RotationAngle;
            Images[1].StitchRotationAngle = Images[1].RotationAngle;

            IsPhotoMode = isPhotomode;
        }


        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        public class orientationInfo
        {
            public string name { get; set; }
            public Orientation value { get; set; }
        }

        public IReadOnlyCollection<orientationInfo> Orientations { get; }


        /// <summary>
        /// Starts at the enum default, which is Orientation.Horizontal.
        /// </summary>
        private Orientation _stichOrientation;
        public Orientation StitchOrientation
        {
            get
            {
                return _stichOrientation;
            }

            // IsHorizontal is derived from this value, so its change is raised too. The zoom is
            // then recomputed because the combined extent changes between adding widths and adding
            // heights.
            set
            {
                _stichOrientation = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StitchOrientation)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsHorizontal)));

                UpdateZoomRatio();
            }
        }
        public bool IsHorizontal
        {
            get
            {
                return StitchOrientation == Orientation.Horizontal;
            }
        }

        /// <summary>
        /// At 90 or 270 degrees the on-screen width is the stored height. For example, a 1000x800
        /// image at Rotate90 gives 800.
        /// </summary>
        private double GetImageWidth(IImageDbItem image)
        {

            if (image.StitchRotationAngle == Rotation.Rotate0 || image.StitchRotationAngle == Rotation.Rotate180)
            {
                return image.Size.Width;
            }
            else
            {
                return image.Size.Height;
            }
        }

        /// <summary>
        /// Mirror of GetImageWidth: at 90 or 270 degrees the stored width becomes the displayed
        /// height.
        /// </summary>
        private double GetImageHeight(IImageDbItem image)
        {
            if (image.StitchRotationAngle == Rotation.Rotate0 || image.StitchRotationAngle == Rotation.Rotate180)
            {
                return image.Size.Height;
            }
            else
            {
                return image.Size.Width;
            }
        }

        /// <summary>
        /// Side by side, the widths add and the taller image sets the height. Stacked, the heights
        /// add and the wider image sets the width. The smaller of the two fit ratios is kept, so
        /// both dimensions fit. Example: images of 1000x800 and 600x900 at Rotate0, horizontal,
        /// give a width of 1600 and a height of 900. With an area of 1030x480, the ratios are
        /// (480-30)/900 = 0.5 and (1030-30)/1600 = 0.625, so ZoomRatio becomes 0.5.
        /// </summary>
        private void UpdateZoomRatio()
        {
            double width = 0;
            double height = 0;

            if (StitchOrientation == Orientation.Vertical)
            {
                height = GetImageHeight(Images[0]) + GetImageHeight(Images[1]);
                width = Math.Max(GetImageWidth(Images[0]), GetImageWidth(Images[1]));
            }
            else
            {
                height = Math.Max(GetImageHeight(Images[0]), GetImageHeight(Images[1]));
                width = GetImageWidth(Images[0]) + GetImageWidth(Images[1]);
            }

            // 30 units are taken off each side of the available area before the ratio is computed.
            var ratio1 = (ThumbnailArea.ActualHeight - 30) / height;
            var ratio2 = (ThumbnailArea.ActualWidth - 30) / width;

            ZoomRatio = Math.Min(ratio1, ratio2);
        }

        private double ratio;

        public double ZoomRatio
        {
            get { return ratio; }
            set
            {
                ratio = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ZoomRatio)));
            }
        }

        private bool isphotomode;

        /// <summary>
        /// Only stored and announced here. It is set once from the constructor argument.
        /// </summary>
        public bool IsPhotoMode
        {
            get { return isphotomode; }
            set { 
                isphotomode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPhotoMode)));
            }
        }

        /// <summary>
        /// Maps any element inside an item to that item's data object through its container's
        /// DataContext. It returns null when the element is not inside an item container.
        /// </summary>
        private static object GetItemData(ItemsControl itemsControl, DependencyObject item)
        {
            FrameworkElement container = itemsControl.GetItemContainer(item);
            if (container != null)
                return container.DataContext;
            else
                return null;
        }
        /// <summary>
        /// IList.IndexOf returns -1 when the data is absent, and this becomes null so callers can
        /// compare nullable indexes.
        /// </summary>
        private static int? GetItemIndex(ItemsControl itemsControl, object data)
        {
            IList listItems = itemsControl.ItemsSource as IList;
            int? index = listItems.IndexOf(data);
            return index == -1 ? null : index;
        }
        private static object GetItemsControlItem(ItemsControl itemsControl, object data)
        {
            return itemsControl.ItemContainerGenerator.ContainerFromItem(data);
        }

        /// <summary>
        /// Custom data format name. The drop handlers accept only data carrying this format, so
        /// outside drags are shown as not allowed.
        /// </summary>
        private const string DRAG_DATA_FORMAT = "ScannedStitchPageDragAndDropData";

        #region Drag

        /// <summary>
        /// Set on mouse-down and cleared by CleanUpDragAndDropData. A non-null value means a press
        /// on an item is pending and a drag may start.
        /// </summary>
        private Point? dragStartPosition = null;
        private int? dragItemIndex = null;
        private DataObject dragData = null;

        private Point? initialPosition = null;

        /// <summary>
        /// A drag starts only once the pointer has moved farther than the system minimum drag
        /// distance on either axis, so plain clicks do not start one.
        /// </summary>
        private bool IsDragStartable(Vector delta)
        {
            return
                SystemParameters.MinimumHorizontalDragDistance < Math.Abs(delta.X) ||
                SystemParameters.MinimumVerticalDragDistance < Math.Abs(delta.Y);
        }

        private ListBoxItem dragGhostItem = null;
        private DragAdorner dragGhost = null;

        /// <summary>
        /// Records the pressed item's data, its index, the screen start point, its ListBoxItem
        /// container and the press point relative to the item. Nothing is recorded when the press
        /// is not over an item, which leaves dragStartPosition null so mouse-move does nothing.
        /// </summary>
        private void multiPageImageList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            if (itemsControl != null)
            {
                var directlyOverItem = e.OriginalSource as FrameworkElement;
                if (directlyOverItem != null)
                {
                    var data = GetItemData(itemsControl, directlyOverItem);
                    if (data != null)
                    {
                        this.dragData = new DataObject(DRAG_DATA_FORMAT, data);
                        this.dragItemIndex = GetItemIndex(itemsControl, data);

                        Point itemPosition = e.GetPosition(itemsControl);
                        this.dragStartPosition = itemsControl.PointToScreen(itemPosition);
                        this.dragGhostItem = GetItemsControlItem(itemsControl, data) as ListBoxItem;
                        this.initialPosition = itemsControl.PointToItem(directlyOverItem, dragStartPosition.Value);
                    }
                }
            }
        }
        private void multiPageImageList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            if (itemsControl != null)
            {
                if (this.dragStartPosition != null)
                {
                    // Both points are in screen coordinates, so the delta stays valid even if the
                    // list moves.
                    Vector delta = itemsControl.PointToScreen(e.GetPosition(itemsControl)) - this.dragStartPosition.Value;
                    if (IsDragStartable(delta))
                    {
                        var adornerLayer = AdornerLayer.GetAdornerLayer(itemsControl);
                        this.dragGhostItem.IsSelected = true;

                        // With several items selected, the ghost is an icon labelled with the
                        // selection count. Otherwise it is a picture of the dragged item.
                        if(multiPageImageList.SelectedItems.Count > 1)
                        {
                            var count = multiPageImageList.SelectedItems.Count;
                            BitmapImage image = new BitmapImage(new Uri("pack://application:,,,/Resources/icn_edit_dragimage.png"));
                            var msg = count.ToString();
                            dragGhost = new DragAdorner(itemsControl, image, msg, 0.75, this.initialPosition.Value);
                            adornerLayer.Add(dragGhost);
                            DragDrop.DoDragDrop(itemsControl, this.dragData, DragDropEffects.Move);
                        }
                        else
                        {
                            dragGhost = new DragAdorner(itemsControl, this.dragGhostItem, 0.75, this.initialPosition.Value);
                            adornerLayer.Add(dragGhost);

                            // The item is unselected only while DoDragDrop runs. That call blocks
                            // until the drop or cancel ends, and the item is then selected again.
                            this.dragGhostItem.IsSelected = false;
                            DragDrop.DoDragDrop(itemsControl, this.dragData, DragDropEffects.Move);
                            this.dragGhostItem.IsSelected = true;
                        }
                       
                        // Runs after DoDragDrop returns, so the ghost, the insertion marker and
                        // all recorded drag state are removed whether the drop succeeded or not.
                        if (dragGhost != null)
                        {
                            adornerLayer.Remove(dragGhost);
                            this.dragGhost = null;
                            this.dragGhostItem = null;
                        }
                        CreanUpInsertionAdorner();
                        CleanUpDragAndDropData();
                    }
                }
            }
        }
        /// <summary>
        /// Clears the pending press when the button is released without the pointer passing the
        /// drag threshold.
        /// </summary>
        private void multiPageImageList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CreanUpInsertionAdorner();
            CleanUpDragAndDropData();
        }

        #endregion

        #region Drop

        private void multiPageImageList_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // A move is allowed only for this window's format and only when the event source is
            // this same list, so drags between controls are refused.
            if (e.Data.GetDataPresent(DRAG_DATA_FORMAT) && sender == e.Source) 
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;

            var itemsControl = sender as ItemsControl;
            CreateInsertionAdorner(e.OriginalSource as DependencyObject, itemsControl);
        }

        private InsertionAdorner insertionAdorner = null;

        /// <summary>
        /// The marker goes after the hovered item when the dragged item comes earlier in the list.
        /// When no item container is under the pointer, it goes after the last container. A null
        /// index on either side makes the lifted comparison false, so the marker goes before.
        /// </summary>
        private void CreateInsertionAdorner(DependencyObject draggedItem, ItemsControl itemsControl)
        {
            FrameworkElement container = itemsControl.GetItemContainer(draggedItem);
            bool insertAfter = false;
            if (container != null)
            {
                var data = GetItemData(itemsControl, draggedItem);
                if (data != null)
                {
                    int? index = GetItemIndex(itemsControl, data);
                    if (dragItemIndex < index)
                    {
                        insertAfter = true;
                    }
                }
            }
            else
            {
                container = itemsControl.GetLastContainer();
                insertAfter = true;
            }
            this.insertionAdorner = new InsertionAdorner(container, insertAfter, StitchOrientation);
        }
        private void multiPageImageList_PreviewDragLeave(object sender, DragEventArgs e)
        {
            CreanUpInsertionAdorner();
        }
        private void multiPageImageList_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DRAG_DATA_FORMAT) && sender == e.Source)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;

            // Moves the ghost to follow the cursor, converting its screen position into the list's
            // coordinates.
            if (this.dragGhost != null)
            {
                Point popupPosition = (sender as ItemsControl).PointFromScreen(CursorInfo.GetScreenPosition(this));
                this.dragGhost.LeftOffset = popupPosition.X;
                this.dragGhost.TopOffset = popupPosition.Y;
            }
        }

        private void CreanUpInsertionAdorner()
        {
            if (this.insertionAdorner != null)
            {
                this.insertionAdorner.Detach();
                this.insertionAdorner = null;
            }
        }
        /// <summary>
        /// The list holds exactly two images, so a drop anywhere other than the dragged item's own
        /// index swaps them. Inserting Images[1] at 0 shifts the old first item to index 2, and
        /// RemoveAt(2) drops that duplicate, leaving the order reversed.
        /// </summary>
        private void multiPageImageList_PreviewDrop(object sender, DragEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            if (itemsControl != null)
            {
                IEnumerable<object> items = itemsControl.ItemsSource as IEnumerable<object>;

                object data = this.dragData.GetData(DRAG_DATA_FORMAT);

                DependencyObject droppedOn = e.OriginalSource as DependencyObject;

                var droppedItem = GetItemData(itemsControl, droppedOn);
                int? insertAtIndex = GetItemIndex(itemsControl, droppedItem);

                dragGhostItem.IsSelected = true;
                if (dragItemIndex != insertAtIndex)
                {
                    Images.Insert(0, Images[1]);
                    Images.RemoveAt(2);
                }
                CreanUpInsertionAdorner();
                CleanUpDragAndDropData();
            }
        }

        #endregion


        private void CleanUpDragAndDropData()
        {
            this.dragStartPosition = null;
            this.dragItemIndex = null;
            this.dragData = null;
        }

        /// <summary>
        /// Turns only the selected image one step counter-clockwise. The zoom is refit because a
        /// quarter turn swaps that image's width and height.
        /// </summary>
        private void Rotate270_Click(object sender, RoutedEventArgs e)
        {
            var index = multiPageImageList.SelectedIndex;

            Images[index].StitchRotationAngle = ScanManager.ImagesRepresentation.GetCounterClockwiseAngle(Images[index].StitchRotationAngle);
            Images[OthersideIndex(index)].StitchRotationAngle = Images[OthersideIndex(index)].StitchRotationAngle;

            UpdateZoomRatio();
        }

        /// <summary>
        /// Returns 0 for 1 and 1 for any other index, giving the partner of a two-image pair.
        /// </summary>
        private int OthersideIndex(int index)
        {
            if (index == 1) return 0;
            return 1;
        }

        private void Rotate90Click(object sender, RoutedEventArgs e)
        {
            var index = multiPageImageList.SelectedIndex;
            Images[index].StitchRotationAngle = ScanManager.ImagesRepresentation.GetClockwiseAngle(Images[index].StitchRotationAngle);
            Images[OthersideIndex(index)].StitchRotationAngle = Images[OthersideIndex(index)].StitchRotationAngle;
            UpdateZoomRatio();
        }

        /// <summary>
        /// Clears the minimize box from the native window style. The window handle used for this
        /// exists once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hWnd = new WindowInteropHelper(this).Handle;

            var wndStyle = GetWindowLong(hWnd, GWL_STYLE);
            SetWindowLong(hWnd, GWL_STYLE, wndStyle & ~WS_MINIMIZEBOX); // ウィンドウスタイルから最小化ボックスを削除

            // Each image gets a view rectangle half the area's width and its full height.
            var viewRect = new Rect(0, 0, ThumbnailArea.ActualWidth / 2, ThumbnailArea.ActualHeight);

            foreach (var image in Images)
            {
                image.ParentRect = viewRect;
            }

            // DataContext is set only after the parent rectangles are assigned. UpdateZoomRatio
            // runs here because ThumbnailArea has real sizes only after layout.
            this.DataContext = this;

            UpdateZoomRatio();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateZoomRatio();
        }

        /// <summary>
        /// Copies the list's selection to the items' IsSelected flags and clears the other image's
        /// flag. SelectedIndex is -1 when nothing is selected, and then the flags are left
        /// unchanged.
        /// </summary>
        private void MultiPageImageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = multiPageImageList.SelectedIndex;
            if (index != -1)
            {
                Images[index].IsSelected = true;
                Images[OthersideIndex(index)].IsSelected = false;
            }
        }

        private void HorizontalClicked(object sender, RoutedEventArgs e)
        {
            StitchOrientation = Orientation.Horizontal;
        }

        private void VerticalClicked(object sender, RoutedEventArgs e)
        {
            StitchOrientation = Orientation.Vertical;
        }

        /// <summary>
        /// Restores each image's own rotation and puts the lower Index first, using the same
        /// insert-and-remove swap as the drop handler. Horizontal orientation is also restored.
        /// </summary>
        private void ResetClicked(object sender, RoutedEventArgs e)
        {
            Images[0].StitchRotationAngle = Images[0].RotationAngle;
            Images[1].StitchRotationAngle = Images[1].RotationAngle;

            if (Images[0].Index > Images[1].Index)
            {
                Images.Insert(0, Images[1]);
                Images.RemoveAt(2);
            }

            StitchOrientation = Orientation.Horizontal;
        }

        /// <summary>
        /// Yes/No confirmation whose default button is No. Only Yes sets DialogResult to true,
        /// which closes the dialog.
        /// </summary>
        private void OKbutton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBoxResult.Yes == System.Windows.MessageBox.Show(ScanManager.Properties.Resources.MESSAGE_STITCH_CONFIRM, ScanManager.Properties.Resources.String_AppName,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, ProjectUtility.GetMessageBoxOptions()))
            {
                DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
