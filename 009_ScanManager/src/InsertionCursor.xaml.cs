/*
 * Builds a marker bar docked to one edge of its container. For Horizontal orientation Rect1 fills
 * the height, and the control sits at the right edge when bShowRightorBottom is true or at the
 * left edge otherwise. For any other orientation Rect1 fills the width, and the control sits at
 * the bottom or top edge.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScanManager
{
	public partial class InsertionCursor : UserControl
	{
        public InsertionCursor(System.Windows.Controls.Orientation orientation, bool bShowRightorBottom)
		{
			this.InitializeComponent();
            if(orientation == System.Windows.Controls.Orientation.Horizontal) {
                Rect1.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                if (bShowRightorBottom)
                {
                    this.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                }
                else {
                    this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                }
            }
            else
            {
                Rect1.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                if (bShowRightorBottom)
                {
                    this.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                }
                else
                {
                    this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                }
            }
		}

    }

    
}
