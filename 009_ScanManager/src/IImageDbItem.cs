/*
 * Describes an image entry that raises property change notifications and exposes its identity,
 * thumbnail and full image, layout rectangle, selection and visibility flags, and separate
 * rotation and selection state for stitching.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace ScanManager
{
    public interface IImageDbItem : INotifyPropertyChanged
    {
        Guid Id { get; }
        string Name { get; set; }
        ImageSource ThumbnailImage { get; }
        System.Windows.Rect ParentRect { get; set; }
        ImageSource Image { get; }
        System.Windows.Size Size { get; }
        int Index { get; }
        void FireChange(string propName);
        /// <summary>
        /// IsVisible has no setter, so visibility changes go through SetVisible.
        /// </summary>
        bool IsVisible { get; }
        bool IsSelected { get; set; }
        bool IsEnable { get; set; }
        void InvalidateImage();
        void SetVisible(bool value);

        ICommand IsVisibleCommand { get; set; }
        Rotation RotationAngle { get; set; }

        Rotation StitchRotationAngle { get; set; }
        bool IsStitchSelected { get; set; }
    }


}
