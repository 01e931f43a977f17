/*
 * Wraps one page of an ImageDatabase for WPF binding by keeping only the page's Id and looking up
 * its current index on every read, so the picture, thumbnail and size always come from the
 * database, and a page no longer in it gives null pictures and Size.Empty. The list flags
 * (visible, selected, enabled, combine rotation and selection) live only in the item, and each
 * setter raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScanManager
{
    /// <summary>
    /// One scanned page of an image database, as the main window lists it and the crop and
    /// combine windows edit it. The page is found by its id, so its Index follows the database
    /// when pages are removed; its rotation is the database's rotation property.
    /// </summary>
    public class ScannedImageItem : IImageDbItem
    {
        private readonly ImageDatabase database;
        private bool isVisible = true;
        private bool isSelected;
        private bool isEnable = true;
        private Rotation stitchRotationAngle;
        private bool isStitchSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public ScannedImageItem(ImageDatabase database, int index)
        {
            this.database = database;
            // The index is used only here and for Name; later reads go through Id.
            Id = database.images[index].Id;
            // Name is the 1-based position when the item is made (index 0 gives "1") and is not
            // recomputed when pages are removed.
            Name = (index + 1).ToString();
            // The command ignores its parameter, can always run and flips IsVisible.
            IsVisibleCommand = new DelegateCommand(parameter => SetVisible(!IsVisible), () => true);
        }

        public Guid Id { get; }

        public string Name { get; set; }

        /// <summary>
        /// A negative result means the page has left the database; the picture properties check for
        /// it.
        /// </summary>
        public int Index => database.FindIndex(Id);

        public ImageSource ThumbnailImage => Index < 0 ? null : database.GetCachedThumbnail(Index)?.Bitmap;

        public ImageSource Image => Index < 0 ? null : database.GetImage(Index)?.Bitmap;

        public Size Size
        {
            get
            {
                if (Index < 0)
                {
                    return Size.Empty;
                }
                var size = database.GetImageSize(Index);
                return new Size(size.Width, size.Height);
            }
        }

        public Rect ParentRect { get; set; }

        public bool IsVisible => isVisible;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; FireChange(nameof(IsSelected)); }
        }

        public bool IsEnable
        {
            get { return isEnable; }
            set { isEnable = value; FireChange(nameof(IsEnable)); }
        }

        public ICommand IsVisibleCommand { get; set; }

        public Rotation RotationAngle
        {
            // A page without a stored rotation reads as Rotate0.
            get { return (Rotation)(database.GetImageProperty(Index, ImageDatabase.KEY_ROTATION_ANGLE) ?? Rotation.Rotate0); }
            set
            {
                // Kept in the database, so the rotation survives when the item is made again for
                // the same page.
                database.SetImageProperty(Index, ImageDatabase.KEY_ROTATION_ANGLE, value);
                FireChange(nameof(RotationAngle));
            }
        }

        public Rotation StitchRotationAngle
        {
            // Unlike RotationAngle, this angle lives only in the item.
            get { return stitchRotationAngle; }
            set { stitchRotationAngle = value; FireChange(nameof(StitchRotationAngle)); }
        }

        public bool IsStitchSelected
        {
            get { return isStitchSelected; }
            set { isStitchSelected = value; FireChange(nameof(IsStitchSelected)); }
        }

        public void FireChange(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>The page's picture changed (after an edit).</summary>
        public void InvalidateImage()
        {
            // All three are computed from the database, so bindings must read them again after a
            // crop or combine.
            FireChange(nameof(Image));
            FireChange(nameof(ThumbnailImage));
            FireChange(nameof(Size));
        }

        public void SetVisible(bool value)
        {
            // Raises the change even when the value is the same.
            isVisible = value;
            FireChange(nameof(IsVisible));
        }
    }
}
