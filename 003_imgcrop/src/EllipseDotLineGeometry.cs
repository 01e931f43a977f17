/*
 * Draws a vertical column of 29 small dots down the horizontal center of the shape, sized from its
 * current layout, with radii swelling toward the middle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace imgcrop
{
    public class EllipseDotLineGeometry : System.Windows.Shapes.Shape
    {
        protected override System.Windows.Media.Geometry DefiningGeometry
        {
            get
            {
                var geometry = new PathGeometry();

                double centerx = ActualWidth / 2;
                // Dot i sits at (i+1)/30 of the height, so on a 300-high shape the dots run from
                // y=10 to y=290.
                double centery = ActualHeight/30;

                double radius = 1;


                for (int i = 0; i < 15; i++)
                {
                    var ellipse = new EllipseGeometry(new Point(centerx, centery+centery*i), radius, radius);

                    geometry.AddGeometry(ellipse);
                    radius+= 0.02;

                }
                // Starts at radius 1.30, left by the first loop, and shrinks to 1.04 at the last
                // dot.
                for (int i = 15; i < 29; i++)
                {
                    var ellipse = new EllipseGeometry(new Point(centerx, centery + centery * i), radius, radius);

                    geometry.AddGeometry(ellipse);
                    radius-= 0.02;
                }
                return geometry;


            }
        }

        static EllipseDotLineGeometry()
        {
        }
        public EllipseDotLineGeometry()
        {
            SnapsToDevicePixels = true;
        }
    }
}
