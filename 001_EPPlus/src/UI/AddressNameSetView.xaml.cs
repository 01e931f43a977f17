using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    public partial class AddressNameSetView : System.Windows.Controls.UserControl
    {
        public AddressNameSetView()
        {
            InitializeComponent();

            // Loadedイベントの不具合を回避するための処理
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                // Waits in 10 ms steps only while Width and Height are both exactly 0. An unset
                // size is NaN, which ends the wait at once.
                while (Width == 0 && Height == 0)
                {
                    await TaskUtil.Delay(10);
                }
                NameSetRootCanvas.Width = this.Width;
                NameSetRootCanvas.Height = this.Height;
            }));
        }
    }

    /// <summary>
    /// IMultiValueConverter for the names of a name box to (name, rect) pairs: the values come in
    /// pairs, a name and its Rect or a list of names and the list of their Rects. A pair the view
    /// info does not have (or a list it leaves null) gives nothing.
    /// </summary>
    class NameRectPairsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var pairs = new List<Tuple<string, Rect>>();
            for (int i = 0; i + 1 < values.Length; i += 2)
            {
                if (values[i] is string && values[i + 1] is Rect)
                {
                    pairs.Add(Tuple.Create((string)values[i], (Rect)values[i + 1]));
                }
                else if (values[i] is IEnumerable<string> && values[i + 1] is IEnumerable<Rect>)
                {
                    pairs.AddRange(((IEnumerable<string>)values[i]).Zip((IEnumerable<Rect>)values[i + 1], Tuple.Create));
                }
            }
            return pairs;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only used in one-way bindings.
            throw new NotSupportedException();
        }
    }
}
