// Stand-in for the MahApps.Metro toggle switch (outside library, not served by a registry).
// Only the members EPPlus calls: Header, IsChecked and IsCheckedChanged. It draws as a check box
// whose label is the header.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "mah")]

namespace MahApps.Metro.Controls
{
    public class ToggleSwitch : CheckBox
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ToggleSwitch),
                new PropertyMetadata(null, (d, e) => ((ToggleSwitch)d).Content = e.NewValue));

        /// <summary>Raised whenever IsChecked changes, whether by a click or by code.</summary>
        public event EventHandler IsCheckedChanged;

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            IsCheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            IsCheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
