/*
 * Carries the options that CustomCameraActivity reads from CustomCameraManager.CurrentRequest when
 * it is created. They cover camera choice, forced orientation, overlay, button image, color
 * effects, preview and picture sizing, and JPEG quality.
 */
using Android.Views;

namespace TalvoLin.Droid.CameraHelper
{
    /// <summary>
    /// Several settings act only when set. InitialMessage shows as a toast only when it is
    /// non-empty. ShootButtonResource and Overlay.Resource apply only above zero. ReqWidth and
    /// ReqHeight apply only when both are non-zero. MaxWidthOrHeight applies only above zero. From
    /// ColorEffects, only the first value the camera supports is applied. For LayoutMode, FitToParent
    /// scales the surface by the smaller of the width and height ratios and any other mode by the
    /// larger.
    /// </summary>
    public class CameraRequest
    {
        /// <summary>
        /// Backing field for CompressionQuality, starting at the top of its range.
        /// </summary>
        private int _compressionQuality = 100;

        /// <summary>
        /// Specify it you would like to use front or back camera. False - back camera, true - front camera.
        /// Default is false.
        /// </summary>
        public bool UseFrontCamera { get; set; }

        /// <summary>
        /// Specify forced orientation in which you would like to take a picture.
        /// If specified, UI is changed to desired orientation and forced to be in that orientation.
        /// Incorrectly set Orientation can cause preview stop. Force orientation only if necessary.
        /// </summary>
        public SurfaceOrientation Orientation { get; set; }

        /// <summary>
        /// Specified folder where your pictures will be taken.
        /// Default is CameraPics.
        /// </summary>
        public string PicturesDirectory { get; set; } = "CameraPics";

        /// <summary>
        /// Specify initial message shown when camera view loads.
        /// Leave it blank if you want to remove message.
        /// Default is null.
        /// </summary>
        public string InitialMessage { get; set; }

        /// <summary>
        /// Specify to change camera layout.
        /// Default is FitToParent mode.
        /// </summary>
        public LayoutMode LayoutMode { get; set; }

        /// <summary>
        /// Specify to change compression quality which is applied when file is saved.
        /// Valid values are from 1 to 100.
        /// Default is 100.
        /// </summary>
        public int CompressionQuality
        {
            get { return _compressionQuality; }
            // Values outside 1 to 100 are clamped, so 0 becomes 1 and 150 becomes 100.
            set { _compressionQuality = System.Math.Min(100, System.Math.Max(value, 1)); }
        }

        /// <summary>
        /// Specify to resize picture surface width and height in order to save memory.
        /// Original picture will be resized keeping it's ratio.
        /// Default is 0. 
        /// </summary>
        public int MaxWidthOrHeight { get; set; }

        /// <summary>
        /// Specify to resize picture surface width to save memory.
        /// Default is 0. 
        /// </summary>
        public int ReqWidth { get; set; }

        /// <summary>
        /// Specify to resize picture surface height to save memory.
        /// Default is 0. 
        /// </summary>
        public int ReqHeight { get; set; }

        /// <summary>
        /// Specify picture surface overlay.
        /// Default is null. 
        /// </summary>
        public Overlay Overlay { get; set; }

        /// <summary>
        /// Specify shoot button custom resource.
        /// Default is 0.
        /// </summary>
        public int ShootButtonResource { get; set; }

        /// <summary>
        /// Specify color effects that will be applied to picture.
        /// Leave it blank to use original color effect.
        /// Example child: Android.Hardware.Camera.Parameters.EffectMono.
        /// Default is null.
        /// </summary>
        public string[] ColorEffects { get; set; }
    }
}
