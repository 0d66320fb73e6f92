/*
 * Holds the four margins of a PDF layout node. Constructors take all four sides, a horizontal and
 * vertical pair, one value for every side, or nothing for all zero.
 */
namespace MisaNor.Core.Models.PdfTree
{
    public class PdfMargin
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public PdfMargin(double left, double top, double right, double bottom)
        {
            Bottom = bottom;
            Left = left;
            Right = right;
            Top = top;
        }

        /// <summary>
        /// The left value is used for both horizontal sides and the top value for both vertical
        /// sides, so (5, 10) gives left and right 5, top and bottom 10.
        /// </summary>
        public PdfMargin(double left, double top)
        {
            Bottom = top;
            Left = left;
            Right = left;
            Top = top;
        }

        public PdfMargin(double margin)
        {
            Bottom = margin;
            Left = margin;
            Right = margin;
            Top = margin;
        }

        public PdfMargin()
        {
            Bottom = 0;
            Left = 0;
            Right = 0;
            Top = 0;
        }
    }
}
