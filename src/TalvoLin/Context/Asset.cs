using TalvoLin.Droid.Helpers;

namespace TalvoLin.Context
{
    /// <summary>
    /// One job image; EndPoint is the local file until it is synced, then its blob URL.
    /// </summary>
    public class Asset
    {
        public int Id { get; set; }

        public string EndPoint { get; set; }

        public string Comments { get; set; }

        public ImgState ImgState { get; set; }

        public bool Synced { get; set; }
    }
}
