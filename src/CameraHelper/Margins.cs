/*
 * Holds per-side margins for the camera overlay; the camera activity converts each value from dp
 * to pixels before applying it.
 */
namespace TalvoLin.Droid.CameraHelper
{
    public class Margins
    {
        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public Margins(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Applies one value to all four sides.
        /// </summary>
        public Margins(int margin)
        {
            Left = margin;
            Top = margin;
            Right = margin;
            Bottom = margin;
        }
    }
}
