/*
 * Swaps an Image's Source to match the state of the nearest ancestor ButtonBase, using one base
 * image path from which four sibling file names are derived. Setting ImagesBasePath, or the Loaded
 * event, finds the button, loads the five bitmaps and subscribes to its enabled, mouse-over and
 * pressed changes, plus checked changes for toggle buttons. Unloaded, or clearing the path,
 * unsubscribes and drops the bitmaps. A single isEventAttached flag stops subscriptions being
 * added twice when both the property change and Loaded reach Attach.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScanManager
{
    /// <summary> ボタンの状態(無効、通常、Hover押下)によって画像を切り替える </summary>
    public sealed class ButtonsStateTransitionImage : Image
    {
        /// <summary>
        /// Suffixes inserted between the base file name and its extension to name the state images;
        /// for example scan.png yields scan_dis.png, scan_hov.png, scan_psh.png and scan_hov2.png.
        /// </summary>
        private const string disable_additional_path = "_dis";
        private const string hover_additional_path = "_hov";
        private const string pushed_additional_path = "_psh";
        private const string pushed_hover_additional_path = "_hov2";

        /// <summary>
        /// The default is empty, which means no images are loaded; the change callback forwards to
        /// OnImagesBasePathChanged on the owning instance.
        /// </summary>
        public static readonly DependencyProperty ImagesBasePathProperty =
                DependencyProperty.Register(
                    "ImagesBasePath",
                    typeof(string),
                    typeof(ButtonsStateTransitionImage),
                    new UIPropertyMetadata("", (d, e) => (d as ButtonsStateTransitionImage).OnImagesBasePathChanged(e)));

        public string ImagesBasePath
        {
            get => (string)this.GetValue(ImagesBasePathProperty);
            set => this.SetValue(ImagesBasePathProperty, value);
        }

        /// <summary>
        /// True while the handlers below are subscribed to a button; Attach and Detach check it so
        /// subscriptions are neither doubled nor removed twice.
        /// </summary>
        private bool isEventAttached;
        /// <summary>
        /// Images for each state, loaded by Attach and set to null by ReleaseImages; the event
        /// handlers assign Source from these.
        /// </summary>
        private BitmapImage EnableImage { get; set; }
        private BitmapImage DisableImage { get; set; }
        private BitmapImage HoverImage { get; set; }
        private BitmapImage PressedImage { get; set; }
        private BitmapImage PressedHoverImage { get; set; }

        /// <summary>
        /// Walks upward one level at a time, using the visual parent and falling back to the
        /// logical Parent when the visual parent is null. It returns the first ancestor of type T,
        /// or null once neither tree has a parent.
        /// </summary>
        public T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
            {
                if (child is FrameworkElement fe)
                    parent = fe.Parent;

                if (parent == null)
                    return null;
            }

            if (parent is T)
                return (parent as T);

            return FindParent<T>(parent);
        }

        /// <summary>
        /// If the image is not yet inside a button, no button is found and nothing happens here;
        /// the Loaded handler attaches later instead. A non-empty old path means handlers may be
        /// attached, so they are detached first. An empty or null new path releases the images.
        /// </summary>
        private void OnImagesBasePathChanged(DependencyPropertyChangedEventArgs e)
        {
            var parentButton = FindParent<ButtonBase>(this);
            if (parentButton == null)
                return;

            if (e.OldValue is string oldPath && !string.IsNullOrEmpty(oldPath))
                Detach(parentButton);

            if (e.NewValue is string newPath && !string.IsNullOrEmpty(newPath))
                Attach(parentButton, newPath);
            else ReleaseImages();
        }

        public ButtonsStateTransitionImage()
        {
            Loaded += ButtonsStateTransitionImage_Loaded;
            Unloaded += ButtonsStateTransitionImage_Unloaded;
        }

        /// <summary>
        /// Covers the case where ImagesBasePath was set before the element had a parent button;
        /// Attach is guarded, so running it again after a property change does not double the
        /// subscriptions.
        /// </summary>
        private void ButtonsStateTransitionImage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.ImagesBasePath))
            {
                var parentButton = FindParent<ButtonBase>(this);
                if (parentButton != null)
                {
                    this.Attach(parentButton, this.ImagesBasePath);
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the button and drops the bitmaps when the image leaves the tree; a
        /// later Loaded reattaches using the still-set ImagesBasePath.
        /// </summary>
        private void ButtonsStateTransitionImage_Unloaded(object sender, RoutedEventArgs e)
        {
            var parentButton = FindParent<ButtonBase>(this);
            if (parentButton == null)
                return;

            Detach(parentButton);
            ReleaseImages();
        }

        /// <summary>
        /// Holds the exact delegate registered for IsPressed changes, because RemoveValueChanged
        /// needs the same instance to unregister it.
        /// </summary>
        private EventHandler IsPressedChangedEventHandler { get; set; }

        private void Attach(ButtonBase parentButton, string newPath)
        {
            EnableImage = new BitmapImage(new Uri(newPath, UriKind.Relative));

            // With no directory part, GetDirectoryName returns an empty string and Path.Combine
            // leaves just the file name, so scan.png gives scan_dis.png and so on.
            var baseDir = Path.GetDirectoryName(newPath);
            var baseFile = Path.GetFileNameWithoutExtension(newPath);
            var ext = Path.GetExtension(newPath);

            DisableImage = new BitmapImage(new Uri(Path.Combine(baseDir, baseFile + disable_additional_path + ext), UriKind.Relative));
            HoverImage = new BitmapImage(new Uri(Path.Combine(baseDir, baseFile + hover_additional_path + ext), UriKind.Relative));
            PressedImage = new BitmapImage(new Uri(Path.Combine(baseDir, baseFile + pushed_additional_path + ext), UriKind.Relative));
            PressedHoverImage = new BitmapImage(new Uri(Path.Combine(baseDir, baseFile + pushed_hover_additional_path + ext), UriKind.Relative));

            // A toggle that is already checked starts with the pressed image, so the shown state
            // matches IsChecked.
            if (parentButton is ToggleButton toggleButton && toggleButton.IsChecked == true)
                this.Source = PressedImage;
            else this.Source = EnableImage;

            if (!isEventAttached)
            {
                isEventAttached = true;

                parentButton.IsEnabledChanged += ParentButton_IsEnabledChanged;
                parentButton.MouseEnter += ParentButton_MouseEnter;
                parentButton.MouseLeave += ParentButton_MouseLeave;
                if (parentButton is ToggleButton parentToggleButton)
                {
                    parentToggleButton.Checked += ParentToggleButton_Checked;
                    parentToggleButton.Unchecked += ParentToggleButton_Checked;
                }

                // IsPressed exposes no CLR change event, so its change is observed through the
                // property descriptor; the registration is tied to this button and is removed in
                // Detach.
                var handler = new EventHandler(IsPressedChanged);
                var dpd = DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
                dpd.AddValueChanged(parentButton, handler);
                IsPressedChangedEventHandler = handler;
            }
        }

        /// <summary>
        /// Mirrors Attach, including the toggle-only Checked and Unchecked handlers, so each
        /// subscription is removed from the same button.
        /// </summary>
        private void Detach(ButtonBase parentButton)
        {
            if (isEventAttached)
            {
                isEventAttached = false;

                parentButton.IsEnabledChanged -= ParentButton_IsEnabledChanged;
                parentButton.MouseEnter -= ParentButton_MouseEnter;
                parentButton.MouseLeave -= ParentButton_MouseLeave;
                if (parentButton is ToggleButton parentToggleButton)
                {
                    parentToggleButton.Checked -= ParentToggleButton_Checked;
                    parentToggleButton.Unchecked -= ParentToggleButton_Checked;
                }

                if (IsPressedChangedEventHandler != null)
                {
                    var handler = IsPressedChangedEventHandler;
                    var dpd = DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
                    dpd.RemoveValueChanged(parentButton, handler);
                    IsPressedChangedEventHandler = null;
                }
            }
        }

        /// <summary>
        /// Freezes each bitmap before dropping the reference and clears Source so no stale image
        /// stays on screen; fields that are already null are skipped, so calling this twice is
        /// harmless.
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

            this.Source = null;
        }

        /// <summary>
        /// Runs on the descriptor-based IsPressed change; while the button is held down the pressed
        /// image is shown.
        /// </summary>
        private void IsPressedChanged(object sender, EventArgs e)
        {
            var myButton = sender as ButtonBase;
            if (myButton == null)
                return;

            if (myButton.IsPressed)
            {
                this.Source = PressedImage;
            }
            else
            {
                if (!(sender is ToggleButton toggleButton) || toggleButton.IsChecked != true)
                    this.Source = PressedImage;
                else this.Source = EnableImage;
            }
        }

        /// <summary>
        /// A checked toggle keeps its pressed look whatever its enabled state; other buttons switch
        /// between the enabled and disabled images.
        /// </summary>
        private void ParentButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ButtonBase myButton))
                return;

            if (!(sender is ToggleButton toggleButton) || toggleButton.IsChecked != true)
            {
                if (myButton.IsEnabled)
                    this.Source = EnableImage;
                else this.Source = DisableImage;
            }
        }

        /// <summary>
        /// A checked toggle returns to the pressed image. Otherwise the normal image is restored
        /// only if the button is enabled and not held down, so a disabled or still-pressed button
        /// keeps its current image.
        /// </summary>
        private void ParentButton_MouseLeave(object sender, MouseEventArgs e)
        {
            var myButton = sender as ButtonBase;
            if (myButton == null)
                return;

            if (sender is ToggleButton toggleButton && toggleButton.IsChecked == true)
                this.Source = PressedImage;
            else if (myButton.IsEnabled && !myButton.IsPressed)
                this.Source = EnableImage;
        }

        /// <summary>
        /// Hover images apply only to an enabled button that is not being held. A checked toggle
        /// uses the pressed-hover image when it is loaded; otherwise the plain hover image is
        /// shown.
        /// </summary>
        private void ParentButton_MouseEnter(object sender, MouseEventArgs e)
        {
            var myButton = sender as ButtonBase;
            if (myButton == null)
                return;

            if (myButton.IsEnabled && !myButton.IsPressed)
            {
                if (PressedHoverImage != null &&
                    (sender is ToggleButton toggleButton && toggleButton.IsChecked == true))
                    this.Source = PressedHoverImage;
                else this.Source = HoverImage;
            }
        }

        /// <summary>
        /// Shared by Checked and Unchecked, so it reads IsChecked to decide: checked shows the
        /// pressed image, and unchecked shows the normal or disabled image depending on IsEnabled.
        /// </summary>
        private void ParentToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            var myToggleButton = sender as ToggleButton;
            if (myToggleButton == null)
                return;

            if (myToggleButton.IsChecked == true)
                this.Source = PressedImage;
            else if (myToggleButton.IsEnabled)
                this.Source = EnableImage;
            else this.Source = DisableImage;
        }
    }
}
