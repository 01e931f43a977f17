/*
 * Provides an attached property that hides a ToolBar's overflow grip, plus a converter that binds
 * an enum to the checked state of a RadioButton or ToggleButton. Setting HideToolBarOverflowGrip
 * to true subscribes to the toolbar's Loaded event, and on load two named template parts are
 * collapsed or reset.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Data;

namespace DralaNia.View
{
    class ToolBarBehavior
    {
        public static readonly DependencyProperty HideToolBarOverflowGripProperty
            = DependencyProperty.RegisterAttached("HideToolBarOverflowGrip", typeof(Boolean), typeof(ToolBarBehavior),
            new UIPropertyMetadata(false, OnHideToolBarOverflowGripChanged));

        [AttachedPropertyBrowsableForType(typeof(ToolBar))]
        public static Boolean GetHideToolBarOverflowGrip(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(HideToolBarOverflowGripProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(ToolBar))]
        public static void SetHideToolBarOverflowGrip(DependencyObject obj, Boolean value)
        {
            obj.SetValue(HideToolBarOverflowGripProperty, value);
        }

        private static void OnHideToolBarOverflowGripChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;
            var newValue = (Boolean)e.NewValue;
            // The work waits for Loaded because template parts are found by name in the applied
            // template; setting the property back to false subscribes nothing.
            if (newValue == true)
            {
                toolBar.Loaded += new RoutedEventHandler(
                    (object s, RoutedEventArgs ev) =>
                        HideToolBarOverflowGrip(s)
                    );
            }
        }

        public static void HideToolBarOverflowGrip(object sender)
        {
            ToolBar toolBar = sender as ToolBar;

            // "OverflowGrid" and "MainPanelBorder" are looked up in the toolbar's current
            // template, and any part missing from that template is skipped.
            FrameworkElement overflowGrid =  toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }


            FrameworkElement mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                // A default Thickness sets the border's margin to zero on every side.
                mainPanelBorder.Margin = new Thickness();
            }
        }
    }

    /// <summary>
    /// RadioButtonの値および、コマンドの付加パラメータとして、Modeクラスを渡して、
    /// RadioButtonの選択肢として使用するためのコンバータ
    /// </summary>
    public class BooleanToEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String parameterString = parameter as String;
            if (parameterString == null)
            {
                return DependencyProperty.UnsetValue;
            }

            if (!Enum.IsDefined(value.GetType(), value))
            {
                return DependencyProperty.UnsetValue;
            }
            // Compares integer values: the parameter, for example "B", is parsed to its member and
            // cast to int, then compared with the bound value unboxed to int, so both casts need
            // an enum whose underlying type is int.
            int parameterInt = (int)Enum.Parse(value.GetType(), parameterString);
            return (parameterInt == (int)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //RadioButtonモードでは決してBinding元の値には変換されたものが渡されない。Checkedのときのパラメータが必ず返ってくる。
            //ToggleButtonモードではIsCheckedはTwoWayBindingなので必要。
            String parameterString = parameter as String;
            // The incoming bool is not examined: any non-null parameter is parsed into targetType
            // and returned.
            if (parameterString != null)
            {
                //有効な値に変換
                return Enum.Parse(targetType, parameterString);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
