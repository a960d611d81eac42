/*
 * Carries the saved picture path and the front-camera flag, which the camera activity copies into
 * its result intent.
 */
namespace TalvoLin.Droid.CameraHelper
{
    public class CameraResult
    {
        /// <summary>
        /// File location in filesystem.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Flag which indicates if front camera was used.
        /// </summary>
        public bool FrontCameraUsed { get; set; }
    }
}
