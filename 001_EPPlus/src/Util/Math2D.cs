using System;
using System.Windows;

namespace EPPlus.Util
{
    /// <summary>
    /// Plane geometry for the editor's moving and rotating. Angles in degrees grow clockwise on
    /// screen, because the y axis points down.
    /// </summary>
    public static class Math2D
    {
        public static double D2R(double degree)
        {
            return degree * Math.PI / 180.0;
        }

        public static double R2D(double radian)
        {
            return radian * 180.0 / Math.PI;
        }

        public static double GetDistance(Point p1, Point p2)
        {
            return (p2 - p1).Length;
        }

        /// <summary>The direction from p1 towards p2, in radians.</summary>
        public static double GetRadian(Point p1, Point p2)
        {
            return Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
        }

        /// <summary>The vector (x, y) turned by radian around the origin.</summary>
        public static Vector RotateVector2d(double x, double y, double radian)
        {
            double cos = Math.Cos(radian);
            double sin = Math.Sin(radian);
            return new Vector(x * cos - y * sin, x * sin + y * cos);
        }
    }
}
