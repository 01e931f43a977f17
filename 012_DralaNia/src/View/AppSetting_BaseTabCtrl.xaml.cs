/*
 * Base user control for settings tabs that exposes a bindable string Title dependency property,
 * which defaults to an empty string and can be set in XAML or through binding.
 */
using System.Windows;
using System.Windows.Controls;

namespace DralaNia.View
{
    public class AppSetting_BaseTabCtrl : UserControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                "Title", typeof(string), typeof(AppSetting_BaseTabCtrl), new FrameworkPropertyMetadata("", null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
