/*
 * Provides a combo box of fixed color swatches. Each table color becomes a ColorSample, laid out
 * in a WrapPanel drop-down, and the selected swatch supplies both the brush and the color.
 * SelectColorItem maps a color back to its index in the same table, so the table order is also the
 * item order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Resources;

namespace EPPlus.UI
{
    /// <summary>
    /// A 16×16 black-bordered swatch that keeps its color for reading back.
    /// </summary>
    internal class ColorSample : Border
    {
        public Color color;

        public ColorSample(Color col)
		{
			color = col;
            Width = 16;
            Height = 16;
            BorderThickness = new Thickness(1);
            BorderBrush = new SolidColorBrush(Colors.Black);
            // Each swatch owns its brush, and SelectedBrush returns this instance.
            Background = new SolidColorBrush(col);
        }
    }

    internal class ColorPickerComboBox : ComboBox
    {
        /// <summary>
        /// Table order is item order: index i here is item i in the drop-down.
        /// </summary>
        Color[] colors = new Color[] {
             Color.FromRgb(0   , 0,   0),
            Color.FromRgb(051,  051,   051),
            Color.FromRgb(102,  102 ,  102),
            Color.FromRgb(153 ,  153 ,  153),
            Color.FromRgb(204 ,  204  , 204),
            Color.FromRgb(229,  229 ,  229),
            Color.FromRgb(255 ,  255 ,  255),
            Color.FromRgb(0 ,  051  , 000),
            Color.FromRgb( 000,  071, 000),
            Color.FromRgb( 000,102  , 000),
            Color.FromRgb(000 ,  127 ,  000),
            Color.FromRgb(051 ,  153  , 051),
            Color.FromRgb( 102,  178 , 102),
            Color.FromRgb( 153,  204 , 153),
            Color.FromRgb( 000,  077  , 000),
            Color.FromRgb( 000,  115 , 000),
            Color.FromRgb( 000,  154 ,  000),
            Color.FromRgb( 000,  192  , 000),
            Color.FromRgb( 051,  205 , 051),
            Color.FromRgb( 102 ,  217 , 102),
            Color.FromRgb( 153,  230 , 153),
            Color.FromRgb( 000 ,  068  ,  062),
            Color.FromRgb( 000,  102  , 092),
            Color.FromRgb( 000 ,  136  , 123),
            Color.FromRgb( 000 ,  170  , 154),
            Color.FromRgb( 051 ,  187  , 174),
            Color.FromRgb( 102 ,  204  , 194),
            Color.FromRgb( 153 ,  221  , 215),
            Color.FromRgb(000,  051  , 102),
            Color.FromRgb(000 ,  077 , 153),
            Color.FromRgb( 000,  102 , 204),
            Color.FromRgb( 000,  128 , 255),
            Color.FromRgb( 051,  153  , 255),
            Color.FromRgb( 102,  179 , 255),
            Color.FromRgb( 153,  204  , 255),
            Color.FromRgb( 000,  032  , 083),
            Color.FromRgb( 000,  048  , 125),
            Color.FromRgb( 000,  064  , 166),
            Color.FromRgb( 000,  080  , 208),
            Color.FromRgb( 051,  115  , 217),
            Color.FromRgb( 102,  150  , 227),
            Color.FromRgb( 153,  185  , 236),
            Color.FromRgb( 000,  000  , 102),
            Color.FromRgb(000,  000  , 153),
            Color.FromRgb(000,  000  , 204),
            Color.FromRgb( 000,  000  , 255),
            Color.FromRgb( 051,  051  , 255),
            Color.FromRgb( 102,  102 , 255),
            Color.FromRgb(153,  153 , 255),
            Color.FromRgb(092,  000  , 032),
            Color.FromRgb( 138,  000  , 047),
            Color.FromRgb( 184,  000,  063),
            Color.FromRgb( 230,  000  , 079),
            Color.FromRgb( 238,  051 , 114),
            Color.FromRgb( 240,  102  , 149),
            Color.FromRgb( 245,  153  , 185),
            Color.FromRgb( 066,  000,  000),
            Color.FromRgb( 098,  000, 000),
            Color.FromRgb( 131,  000,  000),
            Color.FromRgb( 164,  000,  000),
            Color.FromRgb( 182,  051,  051),
            Color.FromRgb( 200,  102,  102),
            Color.FromRgb( 219,  153,  153),
            Color. FromRgb( 102,  000,  000),
            Color.FromRgb( 153,  000,  000),
            Color.FromRgb( 204,  000, 000),
            Color.FromRgb( 255,  000,  000),
            Color.FromRgb(255, 051, 051),
            Color.FromRgb(255,  102,  102),
            Color.FromRgb( 255 , 153,  153),
            Color.FromRgb( 102,  051,  000),
            Color.FromRgb( 153,  077,  000),
            Color.FromRgb( 204,  102,  000),
            Color.FromRgb( 255 , 128, 000),
            Color.FromRgb( 255 , 153 , 051),
            Color.FromRgb( 255,  179 , 102),
            Color.FromRgb( 255,  204,  153),
            Color.FromRgb( 102,  095,  000),
            Color.FromRgb( 153 , 143,  000),
            Color.FromRgb(204 , 190,  000),
            Color.FromRgb( 255,  238,  000),
            Color.FromRgb( 255 , 241,  051),
            Color.FromRgb( 255 , 245  , 102),
            Color.FromRgb( 255 , 248  , 153)
        };

        public Brush SelectedBrush
        {
            // Both getters cast SelectedItem to a swatch and read the entry currently selected.
            get { return ((ColorSample)SelectedItem).Background; }
        }

        public Color SelectedColor
        {
            get { return ((ColorSample)SelectedItem).color; }
        }


        public ColorPickerComboBox()
        {
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

            FrameworkElementFactory panelFactory = new FrameworkElementFactory(typeof(WrapPanel));
            panelFactory.SetValue(WrapPanel.MarginProperty, new Thickness(4));
            Size itemSize = new Size(26d, 22d);
            // The panel is seven cells wide: 26 × 7 = 182, so each row holds seven swatches and
            // the 84 colors fill twelve rows.
            panelFactory.SetValue(WidthProperty, itemSize.Width * 7);
            panelFactory.SetValue(WrapPanel.ItemWidthProperty, itemSize.Width);
            panelFactory.SetValue(WrapPanel.ItemHeightProperty, itemSize.Height);
            ItemsPanelTemplate itemsPanelTemplate = new ItemsPanelTemplate(panelFactory);
            ItemsPanel = itemsPanelTemplate;

            for (int i = 0; i < colors.Length; i++)
            {
                // AddChild appends to Items in table order, keeping item indexes equal to table
                // indexes.
                AddChild(new ColorSample(colors[i]));
            }

            // Starts on the first entry; ColorPicker moves it to its own color on load.
            SelectedIndex = 0;
        }

        /// <summary>
        /// A linear scan over the table: a color that is not in it leaves the selection unchanged,
        /// and if a color appeared twice the later index would win.
        /// </summary>
        public void SelectColorItem(Color color)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                // FromRgb entries are fully opaque, so a color with the same RGB but a lower alpha
                // does not match.
                if (color == colors[i])
                    SelectedIndex = i;
            }
        }

    }
}
