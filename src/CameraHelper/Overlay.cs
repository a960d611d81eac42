/*
 * Describes an image resource drawn over the camera preview, with optional margins around it.
 */
namespace TalvoLin.Droid.CameraHelper
{
    public class Overlay
    {
        public int Resource { get; set; }

        public Margins Margins { get; set; }

        public Overlay(int resource, int marginLeft, int marginTop, int marginRight, int marginBottom)
        {
            Resource = resource;
            Margins = new Margins(marginLeft, marginTop, marginRight, marginBottom);
        }

        /// <summary>
        /// Leaves Margins null, so the activity keeps the overlay view's own layout placement.
        /// </summary>
        public Overlay(int resource)
        {
            Resource = resource;
        }

        public Overlay(int resource, int margin)
        {
            Resource = resource;
            Margins = new Margins(margin);
        }
    }
}
