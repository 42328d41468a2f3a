/*
 * Value type naming one pixel by x, y and element index within a graphic, with value equality and
 * an Invalid sentinel whose element is -1.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TachyonLink
{
    public struct GraphicPixel
    {
        public int x;
        public int y;
        public int element;
        public GraphicPixel(int x, int y, int element = 0)
        {
            this.x = x;
            this.y = y;
            this.element = element;
        }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            // Two pixels are equal only when all three fields match.
            return x == ((GraphicPixel)obj).x && y == ((GraphicPixel)obj).y && element == ((GraphicPixel)obj).element;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the fields with multiplier 397; unchecked lets the product wrap instead
                // of throwing on overflow.
                return (x * 397 ^ y) * 397 ^ element;
            }
        }

        public static bool operator ==(GraphicPixel a, GraphicPixel b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(GraphicPixel a, GraphicPixel b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Only element is checked, so any pixel with element -1 counts as invalid whatever its x
        /// and y.
        /// </summary>
        public bool IsValidPixel => element != -1;

        public static readonly GraphicPixel Invalid = new GraphicPixel(-1, -1, -1);
    }

}
