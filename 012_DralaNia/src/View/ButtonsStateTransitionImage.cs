/*
 * Swaps the Source of an Image inside a button among up to five bitmaps, chosen by the button's
 * enabled, hover, pressed and checked state. Setting ImagesBasePath, or the Loaded event when a
 * path is already set, finds the nearest ButtonBase ancestor, loads the base image and its
 * suffixed variants, and subscribes to the button's state events. Unloaded, or a change away from
 * a non-empty path, unsubscribes again. The isEventAttached flag and the stored IsPressed handler
 * are the shared state that keeps subscribing and unsubscribing paired. The state handlers only
 * assign Source from bitmaps that Attach has already loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;

namespace DralaNia.View
{
    /// <summary>
    /// ボタンがある時, 無い時で利用する画像 Control
    /// </summary>
    public sealed class ButtonsStateTransitionImage : System.Windows.Controls.Image
    {

        /// <summary>
        /// Defaults to an empty string; the change callback casts the sender back to this control
        /// so that an instance method can react to each new path.
        /// </summary>
        public static readonly DependencyProperty ImagesBasePathProperty
            = DependencyProperty.Register(
            "ImagesBasePath",
            typeof(string),
            typeof(ButtonsStateTransitionImage),
            new UIPropertyMetadata(
                "",
                new PropertyChangedCallback(
                    (d, e) => (d as ButtonsStateTransitionImage).OnImagesBasePathChanged(e)
                )
             )
        );

        public string ImagesBasePath
        {
            get
            {
                return (string)GetValue(ImagesBasePathProperty);
            }
            set
            {
                SetValue(ImagesBasePathProperty, value);
            }
        }

        /// <summary>
        /// Suffixes inserted before the extension of ImagesBasePath to name the disabled, hover,
        /// pressed and pressed-hover variants.
        /// </summary>
        private const string disable_additional_path = "_dis";
        private const string hover_additional_path = "_hov";
        private const string pushed_additional_path = "_psh";
        private const string pushed_hover_additional_path = "_hov2";

        /// <summary>
        /// True while handlers are registered on the parent button; Attach can run both from Loaded
        /// and from a path change, and this flag keeps the handlers from being added twice.
        /// </summary>
        private bool isEventAttached;

        /// Path: ***/aaa.png の時, enableImage は右記を表す.
        private BitmapImage EnableImage { get; set; }

        // Path: ***/aaa_dis.png
        private BitmapImage DisableImage { get; set; }

        // Path: ***/aaa_hov.png
        private BitmapImage HoverImage { get; set; }

        // Path: ***/aaa_psh.png
        private BitmapImage PressedImage { get; set; }

        // Path: ***/aaa_hov2.png
        private BitmapImage PressedHoverImage { get; set; }

        /// <summary>
        /// 指定した child DependencyObject の T レベル上の親を返します
        /// </summary>
        /// <typeparam name="T">親 DependencyObject</typeparam>
        /// <param name="child">子 DependencyObject</param>
        /// <returns>親 DependencyObject</returns>
        public T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // The search starts at the parent, so child itself is never returned even when it is a
            // T. The visual parent is tried first; when it is null, the logical Parent of a
            // FrameworkElement is used, and null is returned once neither exists.
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
            {
                FrameworkElement parentFrameworkElement;
                if ((parentFrameworkElement = child as FrameworkElement) != null)
                {
                    parentObject = parentFrameworkElement.Parent;
                }
                if (parentObject == null)
                {
                    return null;
                }
            }
            if (parentObject is T)
            {
                return parentObject as T;
            }

            return FindParent<T>(parentObject);
        }

        private void OnImagesBasePathChanged(DependencyPropertyChangedEventArgs e)
        {
            // When no button ancestor is found yet, nothing happens here, and the Loaded handler
            // attaches once the control is in the tree.
            var button = FindParent<ButtonBase>(this);
            if (button == null)
            {
                return;
            }

            // Handlers are dropped only when the previous path was non-empty. A new non-empty path
            // reloads every image, while an empty or null path frees the images instead.
            var oldString = e.OldValue as string;
            if (oldString != null && !String.IsNullOrEmpty(oldString))
            {
                Detach(button);
            }

            var newString = e.NewValue as string;
            if (newString != null && !String.IsNullOrEmpty(newString))
            {
                Attach(button, newString);
            }
            else
            {
                ReleaseImages();
            }
        }

        public ButtonsStateTransitionImage()
        {
            Loaded += ButtonsStateTransitionImage_Loaded;
            Unloaded += ButtonsStateTransitionImage_Unloaded;
        }

        private void ButtonsStateTransitionImage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(ImagesBasePath))
            {
                var button = FindParent<ButtonBase>(this);
                if (button != null)
                {
                    Attach(button, ImagesBasePath);
                }
            }
        }

        private void ButtonsStateTransitionImage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Undoes Attach: handlers are removed from the button first, then the bitmaps are
            // released and Source is cleared.
            var button = FindParent<ButtonBase>(this);
            if (button == null)
            {
                return;
            }
            Detach(button);
            ReleaseImages();
        }

        /// <summary>
        /// Holds the exact delegate passed to AddValueChanged, because RemoveValueChanged needs
        /// that same instance to unregister.
        /// </summary>
        private EventHandler IsPressedChangedEventHandler { get; set; }

        private void Attach(ButtonBase parentButton, string newPath)
        {
            // Path: ***/aaa.png
            EnableImage = new BitmapImage(new Uri(newPath, UriKind.Relative));
            // For newPath "Images/aaa.png", the directory "Images" and the name "aaa" combine into
            // "Images\aaa", and the extension is ".png", which gives variants such as
            // "Images\aaa_dis.png".
            string newPathWithoutExt = Path.Combine(Path.GetDirectoryName(newPath), Path.GetFileNameWithoutExtension(newPath));
            string pathExt = Path.GetExtension(newPath);
            // Path: ***/aaa_dis.png
            DisableImage = new BitmapImage(new Uri(newPathWithoutExt + disable_additional_path + pathExt, UriKind.Relative));
            // Path: ***/aaa_hov.png
            HoverImage = new BitmapImage(new Uri(newPathWithoutExt + hover_additional_path + pathExt, UriKind.Relative));
            // Path: ***/aaa_psh.png
            PressedImage = new BitmapImage(new Uri(newPathWithoutExt + pushed_additional_path + pathExt, UriKind.Relative));
            // Path: ***/aaa_hov2.png
            
            try
            {
                // 存在を確認
                var checkingPressedHoverImage = new Uri(newPathWithoutExt + pushed_hover_additional_path + pathExt, UriKind.Relative);
                // The returned stream is not used; the call serves only as an existence test. It
                // throws when the resource is absent, and the catch then leaves PressedHoverImage
                // null. The other four variants are created without such a check.
                System.Windows.Application.GetResourceStream(checkingPressedHoverImage);
                PressedHoverImage = new BitmapImage(checkingPressedHoverImage);
            }
            catch
            {
                PressedHoverImage = null;
            }

            // A toggle button that is already checked starts on the pressed image.
            var parentToggleButton = parentButton as ToggleButton;
            if (parentToggleButton != null && parentToggleButton.IsChecked == true)
            {
                Source = PressedImage;
            }
            else
            {
                Source = EnableImage;
            }

            if (!isEventAttached)
            {
                isEventAttached = true;
                parentButton.IsEnabledChanged += ParentButton_IsEnabledChanged;
                parentButton.MouseEnter += ParentButton_MouseEnter;
                parentButton.MouseLeave += ParentButton_MouseLeave;
                if (parentToggleButton != null)
                {
                    parentToggleButton.Checked += ParentToggleButton_Checked;
                    // Checked and Unchecked share one handler, which reads IsChecked to pick the
                    // image.
                    parentToggleButton.Unchecked += ParentToggleButton_Checked;
                }

                // IsPressed is watched through a DependencyPropertyDescriptor value-changed
                // callback registered for ButtonBase, so it covers any derived button.
                var d = DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
                EventHandler handler = new EventHandler(IsPressedChanged);
                d.AddValueChanged(parentButton, handler);
                IsPressedChangedEventHandler = handler;
            }
        }

        private void Detach(ButtonBase parentButton)
        {
            // When the flag is false, removal is skipped, so calling Detach twice, or before
            // Attach, does nothing.
            if (isEventAttached)
            {
                isEventAttached = false;
                parentButton.IsEnabledChanged -= ParentButton_IsEnabledChanged;
                parentButton.MouseEnter -= ParentButton_MouseEnter;
                parentButton.MouseLeave -= ParentButton_MouseLeave;
                var parentToggleButton = parentButton as ToggleButton;
                if (parentToggleButton != null)
                {
                    parentToggleButton.Checked -= ParentToggleButton_Checked;
                    parentToggleButton.Unchecked -= ParentToggleButton_Checked;
                }

                if (IsPressedChangedEventHandler != null)
                {
                    var d = DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
                    var handler = IsPressedChangedEventHandler;
                    d.RemoveValueChanged(parentButton, handler);
                    IsPressedChangedEventHandler = null;
                }
            }
        }

        /// <summary>
        /// Each loaded bitmap is frozen and its reference dropped, then Source is cleared.
        /// </summary>
        private void ReleaseImages()
        {
            if (EnableImage != null)
            {
                EnableImage.Freeze();
                EnableImage = null;
            }
            if (DisableImage != null)
            {
                DisableImage.Freeze();
                DisableImage = null;
            }
            if (HoverImage != null)
            {
                HoverImage.Freeze();
                HoverImage = null;
            }
            if (PressedImage != null)
            {
                PressedImage.Freeze();
                PressedImage = null;
            }
            if (PressedHoverImage != null)
            {
                PressedHoverImage.Freeze();
                PressedHoverImage = null;
            }
            Source = null;
        }

        private void IsPressedChanged(object sender, EventArgs e)
        {
            var parentButton = sender as ButtonBase;
            if (parentButton == null)
            {
                return;
            }

            // While the button is held, the pressed image shows. On release, a checked toggle
            // shows HoverImage, or PressedImage when HoverImage is null; any other button returns
            // to EnableImage.
            if (parentButton.IsPressed)
            {
                Source = PressedImage;
            }
            else
            {
                var toggleButton = sender as ToggleButton;
                if (toggleButton != null && toggleButton.IsChecked == true)
                {
                    if (HoverImage != null)
                    {
                        Source = HoverImage;
                    }
                    else
                    {
                        Source = PressedImage;
                    }
                }
                else
                {
                    Source = EnableImage;
                }
            }

        }

        private void ParentButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var parentButton = sender as ButtonBase;
            if (parentButton == null)
            {
                return;
            }

            var toggleButton = sender as ToggleButton;
            // A checked toggle keeps its current image when the enabled state flips. Any other
            // button shows EnableImage when enabled and DisableImage when disabled.
            if (toggleButton != null && toggleButton.IsChecked == true)
            {
                // Nothing is done.
            }
            else if (parentButton.IsEnabled)
            {
                Source = EnableImage;
            }
            else
            {
                Source = DisableImage;
            }
        }

        private void ParentButton_MouseLeave(object sender, MouseEventArgs e)
        {
            var parentButton = sender as ButtonBase;
            if (parentButton == null)
            {
                return;
            }

            var toggleButton = sender as ToggleButton;
            // Leaving a checked toggle restores the pressed image. Any other button returns to
            // EnableImage only when it is enabled and not held; a disabled or still-pressed button
            // keeps its current Source.
            if (toggleButton != null && toggleButton.IsChecked == true)
            {
                Source = PressedImage;
            }
            else if (parentButton.IsEnabled && !parentButton.IsPressed)
            {
                Source = EnableImage;
            }
        }

        private void ParentButton_MouseEnter(object sender, MouseEventArgs e)
        {
            var parentButton = sender as ButtonBase;
            if (parentButton == null)
            {
                return;
            }

            // Hovering changes nothing while the button is disabled or held. A checked toggle uses
            // PressedHoverImage only when that optional file was found; otherwise, including for a
            // checked toggle without it, HoverImage is shown.
            if (parentButton.IsEnabled && !parentButton.IsPressed)
            {
                if (PressedHoverImage != null && sender is ToggleButton && ((ToggleButton)sender).IsChecked == true)
                {
                    Source = PressedHoverImage;
                }
                else
                {
                    Source = HoverImage;
                }
            }
        }

        private void ParentToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            var parentButton = sender as ToggleButton;
            if (parentButton == null)
            {
                return;
            }

            // IsChecked is a nullable bool, so only an explicit true selects the pressed image;
            // false and the indeterminate null fall through to the enabled or disabled choice.
            if (parentButton.IsChecked == true)
            {
                Source = PressedImage;
            }
            else if (parentButton.IsEnabled)
            {
                Source = EnableImage;
            }
            else
            {
                Source = DisableImage;
            }
        }
    }
}
