/*
 * One grid entry: ImageOriginal is the local file path that is decoded and deleted, and ImgState
 * is the note shown.
 */
namespace TalvoLin.Droid.Helpers
{
    public class ImageItem
    {
        public string ImageResourceId { get; set; }

        public string ImageOriginal { get; set; }

        public string ImgState { get; set; }
    }
}
