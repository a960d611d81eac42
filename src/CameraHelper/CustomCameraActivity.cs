/*
 * A full-screen camera screen that shows a live preview, takes one JPEG picture and returns the
 * saved file path to the caller. OnCreate reads the shared request, sets up the views and opens a
 * camera. The surface callbacks then attach the preview, and SurfaceChanged picks the preview and
 * picture sizes and starts the preview. The shoot button calls TakePicture and OnPictureTaken
 * hands the bytes to RotateResizeSave. FinishWithResult releases the camera and returns the path,
 * plus any error, as result extras. Caught failures are recorded as a CameraException and end
 * through FinishWithResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using AppCompatActivity = Android.Support.V7.App.AppCompatActivity;
using Camera = Android.Hardware.Camera;
using Display = Android.Views.Display;
using View = Android.Views.View;

namespace TalvoLin.Droid.CameraHelper
{
    [Activity(Label = "")]
    public class CustomCameraActivity : AppCompatActivity, Camera.IPictureCallback, Camera.IShutterCallback, ISurfaceHolderCallback
    {
        private Camera _camera;
        /// <summary>
        /// Index of the opened camera; it is read again for sensor orientation when previewing and
        /// when saving.
        /// </summary>
        private int _cameraId;
        private Button _shootButton;
        private SurfaceView _surface;
        /// <summary>
        /// Raised on entry to SurfaceChanged and lowered on exit, so it counts calls in progress,
        /// including the retries SurfaceChanged makes to itself.
        /// </summary>
        private int _surfaceChangedCount;
        private bool _surfaceConfiguring;
        private CameraRequest _request;
        private CameraResult _result;
        /// <summary>
        /// Chosen sizes are kept between SurfaceChanged calls, so a preview size from an earlier
        /// call is reused.
        /// </summary>
        private Camera.Size _previewSize;
        private Camera.Size _pictureSize;
        private ProgressBar _shootProgress;
        /// <summary>
        /// Supported size lists, cached once the camera opens in OnCreate; a preview size that
        /// fails to start is removed from _previewSizes.
        /// </summary>
        private IList<Camera.Size> _previewSizes;
        private IList<Camera.Size> _pictureSizes;

        private const int CenterX = -1;
        private const int CenterY = 0;

        /// <summary>
        /// Set by each caught failure; when it is non-null, FinishWithResult adds its message, type
        /// and stack trace to the result.
        /// </summary>
        private CameraException _cameraException;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // A window feature has to be requested before any content view is set.
            RequestWindowFeature(WindowFeatures.NoTitle);

            base.OnCreate(savedInstanceState);

            try
            {
                // The request comes from a static holder, so it must be set before this activity
                // starts; a null request fails on the next property access and ends with
                // CameraActivityError.
                _request = CustomCameraManager.CurrentRequest;
                _result = new CameraResult();

                Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                Window.AddFlags(WindowManagerFlags.Fullscreen);

                // Auto leaves the orientation to the device; Portrait locks portrait and any other
                // value locks landscape.
                if (_request.Orientation != SurfaceOrientation.Auto)
                {
                    RequestedOrientation = _request.Orientation == SurfaceOrientation.Portrait
                        ? ScreenOrientation.Portrait
                        : ScreenOrientation.Landscape;
                }

                SetContentView(Resource.Layout.CustomCameraLayout);

                _shootButton = FindViewById<Button>(Resource.Id.shootButton);
                _surface = FindViewById<SurfaceView>(Resource.Id.surface);
                _surface.Holder.SetType(SurfaceType.PushBuffers);

                _shootProgress = FindViewById<ProgressBar>(Resource.Id.shoot_progress);
                _shootProgress.Indeterminate = true;
                _shootProgress.Visibility = ViewStates.Gone;

                if (_request.Overlay?.Resource > 0)
                {
                    var pictureOverlay = FindViewById<ImageView>(Resource.Id.pictureOverlay);
                    pictureOverlay.SetScaleType(ImageView.ScaleType.FitXy);
                    pictureOverlay.SetImageResource(_request.Overlay.Resource);
                    pictureOverlay.Visibility = ViewStates.Visible;

                    var margins = _request.Overlay.Margins;

                    // Without margins the overlay keeps its layout placement; otherwise each side
                    // is converted from dp to pixels with DpToPixels.
                    if (margins != null)
                    {
                        var lp = new FrameLayout.LayoutParams(pictureOverlay.LayoutParameters);
                        lp.SetMargins(margins.Left.DpToPixels(this), margins.Top.DpToPixels(this), margins.Right.DpToPixels(this), margins.Bottom.DpToPixels(this));
                        pictureOverlay.LayoutParameters = lp;
                    }
                }

                if (_request.ShootButtonResource > 0)
                {
                    _shootButton.SetBackgroundResource(_request.ShootButtonResource);
                }

                if (!string.IsNullOrEmpty(_request.InitialMessage))
                {
                    Toast.MakeText(this, _request.InitialMessage, ToastLength.Long).Show();
                }

                // Supported sizes are cached only when the camera opened; on failure OpenCamera
                // has already finished the activity.
                if (OpenCamera())
                {
                    var parameters = _camera.GetParameters();
                    _previewSizes = parameters.SupportedPreviewSizes;
                    _pictureSizes = parameters.SupportedPictureSizes;
                }
            }
            catch (Exception exception)
            {
                ApplyExceptionToResult(exception, CameraErrorType.CameraActivityError);
                FinishWithResult();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Handlers are added here and removed in OnPause, so each is attached once per resume
            // and a paused screen takes no pictures. OnPause also releases the camera, since the
            // surface's destroy callback no longer reaches this screen; SurfaceCreated reopens it.
            _surface.Holder.AddCallback(this);
            _shootButton.Click += ShootButtonOnClick;

        }

        protected override void OnPause()
        {
            base.OnPause();

            _surface.Holder.RemoveCallback(this);
            _shootButton.Click -= ShootButtonOnClick;
            ReleaseCamera();
        }

        /// <summary>
        /// The camera is released first, and the result code is Result.Ok even on failure; callers
        /// tell errors apart by the Message and ErrorType extras, which are added only when an
        /// exception was recorded.
        /// </summary>
        private void FinishWithResult()
        {
            ReleaseCamera();

            var intent = new Intent();
            intent.PutExtra("FrontCameraUsed", _result.FrontCameraUsed);
            intent.PutExtra("FilePath", _result.FilePath);

            if (_cameraException != null)
            {
                intent.PutExtra("Message", _cameraException.Message);
                intent.PutExtra("ErrorType", (int)_cameraException.ErrorType);
                intent.PutExtra("StackTrace", _cameraException.StackTrace);
            }

            SetResult(Result.Ok, intent);

            Finish();
        }

        private void ApplyExceptionToResult(Exception exception, CameraErrorType errorType)
        {
            _cameraException = new CameraException(errorType, exception.Message, exception.StackTrace);
        }

        /// <summary>
        /// Reopens the camera if it was released; when that fails, OpenCamera has already ended the
        /// activity. An IO failure while attaching the preview ends it with PreviewIoError.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            //Initialize camera when surface is loaded and ready to draw
            if (_camera == null && !OpenCamera())
                return;

            try
            {
                _camera.SetPreviewDisplay(holder);
            }
            catch (Java.IO.IOException exception)
            {
                ApplyExceptionToResult(exception, CameraErrorType.PreviewIoError);
                FinishWithResult();
            }
        }

        public void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height)
        {
            // No camera is held when reopening it failed; the activity is already ending.
            if (_camera == null)
                return;

            _surfaceChangedCount++;
            // Android needs the preview stopped before its size is changed, so the preview is
            // stopped before any parameter work.
            _camera.StopPreview();

            var isPortrait = IsPortrait;

            //If required height and width are specified, use them
            if (_request.ReqWidth != 0 && _request.ReqHeight != 0)
            {
                width = _request.ReqWidth;
                height = _request.ReqHeight;
            }

            var parameters = _camera.GetParameters();
            var photoSizeList = parameters.SupportedPictureSizes;
            Camera.Size tempSize = null;
            
            // Unless the surface size matches a supported picture size exactly, the widest picture
            // size with a width from 1024 to 1920 replaces it. For example, from 640x480,
            // 1280x720, 1920x1080 and 4000x3000 it picks 1920x1080. With no size in that range,
            // the surface size is kept.
            if (photoSizeList.Where(x => x.Width == width && x.Height == height).FirstOrDefault() is null)
            {
                foreach (var photoSize in photoSizeList)
                {
                    if (photoSize.Width >= 1024 && photoSize.Width <= 1920)
                    {
                        if (tempSize is null)
                        {
                            tempSize = photoSize;
                        }
                        else
                        {
                            if (tempSize.Width < photoSize.Width)
                                tempSize = photoSize;
                        }
                    }
                }
            }

            if (tempSize != null)
            {
                width = tempSize.Width;
                height = tempSize.Height;
            }

            if (!_surfaceConfiguring)
            {
                // An exact preview match is looked up, but when none matches, a _previewSize left
                // from an earlier call stays set.
                foreach (var p in _previewSizes)
                {
                    if (p.Width == width && p.Height == height)
                    {
                        _previewSize = p;
                    }
                }

                // With no preview size yet, both sizes are chosen by aspect ratio; otherwise the
                // picture is taken at the preview size. Sides already landscape, as a picture
                // size's are, are not swapped again for portrait.
                if (_previewSize == null)
                {
                    _previewSize = GetBestPreviewSize(isPortrait && width < height, width, height);
                    _pictureSize = GetBestPictureSize(_previewSize);
                }
                else
                {
                    _pictureSize = _previewSize;
                    _surfaceConfiguring = false;
                }

                if (_surfaceConfiguring && _surfaceChangedCount <= 1)
                {
                    return;
                }
            }

            //set properties
            _camera.SetDisplayOrientation(GetCompensatedDisplayOrientation());
            // Continuous-picture focus is set only when the camera lists it.
            var supportedFocusModes = parameters.SupportedFocusModes.ToList();
            if (supportedFocusModes.Contains(Camera.Parameters.FocusModeContinuousPicture))
            {
                parameters.FocusMode = Camera.Parameters.FocusModeContinuousPicture;
            }

            if (_request.ColorEffects != null)
            {
                var supportedEffects = parameters.SupportedColorEffects.ToList();
                // The first requested effect the camera supports wins; when none is supported, the
                // effect is left unchanged.
                var colorEffect = _request.ColorEffects.FirstOrDefault(x => supportedEffects.Contains(x));

                if (colorEffect != null)
                {
                    parameters.ColorEffect = colorEffect;
                }
            }

            parameters.PictureFormat = ImageFormatType.Jpeg;
            parameters.SetPreviewSize(_previewSize.Width, _previewSize.Height);
            parameters.SetPictureSize(_pictureSize.Width, _pictureSize.Height);

            _camera.SetParameters(parameters);
            _surfaceConfiguring = false;

            try
            {
                _camera.StartPreview();
            }
            catch (Java.Lang.Exception)
            {
                // The failing size is removed and the method calls itself with the same width and
                // height to try the next best size. Once the list is empty it gives up with
                // PreviewSizeError.
                _previewSizes.Remove(_previewSize);
                _previewSize = null;

                if (_previewSizes.Count > 0)
                {
                    SurfaceChanged(null, (Format)PixelFormatType.Unknown, width, height);
                }
                else
                {
                    _cameraException = new CameraException(CameraErrorType.PreviewSizeError, "Gave up starting preview", null);
                    FinishWithResult();
                }
            }

            // Balances the increment at entry, including once for each nested retry as it returns.
            _surfaceChangedCount--;
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            ReleaseCamera();
        }

        /// <summary>
        /// Combines the sensor mounting angle and the screen rotation into the preview rotation. A
        /// back camera uses (sensor - display + 360) % 360, so sensor 90 at display 0 gives 90. A
        /// front camera's view is mirrored, so the sum is reversed: sensor 270 at display 90 gives
        /// (270+90)%360 = 0, then (360-0)%360 = 0.
        /// </summary>
        private int GetCompensatedDisplayOrientation()
        {
            var info = new Camera.CameraInfo();
            Camera.GetCameraInfo(_cameraId, info);

            var displayRotation = GetDisplayRotation();
            int result;

            if (info.Facing == CameraFacing.Front)
            {
                result = (info.Orientation + displayRotation) % 360;
                result = (360 - result) % 360;
            }
            else
            {
                result = (info.Orientation - displayRotation + 360) % 360;
            }

            return result;
        }

        /// <summary>
        /// Converts the rotation enum to degrees; any unknown value counts as 0.
        /// </summary>
        private int GetDisplayRotation()
        {
            switch (WindowManager.DefaultDisplay.Rotation)
            {
                case Android.Views.SurfaceOrientation.Rotation0:
                    return 0;
                case Android.Views.SurfaceOrientation.Rotation90:
                    return 90;
                case Android.Views.SurfaceOrientation.Rotation180:
                    return 180;
                case Android.Views.SurfaceOrientation.Rotation270:
                    return 270;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// In portrait the requested sides are swapped so the ratio is compared width over height,
        /// as the camera reports its sizes. Starting the difference at 127 lets the first size win;
        /// a later size replaces it only with a strictly smaller difference, and an empty list
        /// gives null. For example, a 1080x1920 portrait request becomes 1920/1080 ≈ 1.78, so
        /// 1280x720 (1.78) beats 640x480 (1.33).
        /// </summary>
        private Camera.Size GetBestPreviewSize(bool portrait, int reqWidth, int reqHeight)
        {
            int width;
            int height;

            if (portrait)
            {
                width = reqHeight;
                height = reqWidth;
            }
            else
            {
                width = reqWidth;
                height = reqHeight;
            }

            var ratio = (float)width / height;
            var ratioDif = 127f;

            Camera.Size bestSize = null;

            foreach (var s in _previewSizes)
            {
                var sRatio = (float)s.Width / s.Height;
                var sRatioDif = Math.Abs(ratio - sRatio);

                if (sRatioDif < ratioDif)
                {
                    ratioDif = sRatioDif;
                    bestSize = s;
                }
            }

            return bestSize;
        }

        /// <summary>
        /// Returns the picture size equal to the preview size when the camera offers one; otherwise
        /// it returns the closest aspect ratio, and the first size wins ties.
        /// </summary>
        private Camera.Size GetBestPictureSize(Camera.Size previewSize)
        {
            var bestSize = _pictureSizes.FirstOrDefault(x => x.Width == previewSize.Width && x.Height == previewSize.Height);
            if (bestSize != null)
            {
                return bestSize;
            }

            Camera.Size sizeToUse = null;

            var ratio = (float)previewSize.Width / previewSize.Height;
            var ratioDif = 127f;

            foreach (var s in _pictureSizes)
            {
                var sRatio = (float)s.Width / s.Height;
                var sRatioDif = Math.Abs(ratio - sRatio);

                if (sRatioDif < ratioDif)
                {
                    ratioDif = sRatioDif;
                    sizeToUse = s;
                }
            }

            return sizeToUse;
        }

        /// <summary>
        /// Adjusts surface layout size to match preview's aspect ratio
        /// </summary>
        /// <param name="previewSize"></param>
        /// <param name="portrait"></param>
        /// <param name="availableWidth"></param>
        /// <param name="availableHeight"></param>
        /// <returns>true if layout must be adjusted</returns>
        private bool AdjustSurfaceLayoutSize(Camera.Size previewSize, bool portrait, int availableWidth, int availableHeight)
        {
            float tempLayoutWidth;
            float tempLayoutHeight;

            if (portrait)
            {
                tempLayoutWidth = previewSize.Height;
                tempLayoutHeight = previewSize.Width;
            }
            else
            {
                tempLayoutHeight = previewSize.Height;
                tempLayoutWidth = previewSize.Width;
            }

            var heightRatio = availableHeight / tempLayoutHeight;
            var widthRatio = availableWidth / tempLayoutWidth;
            // FitToParent takes the smaller ratio so the whole preview fits the space; other modes take
            // the larger, so the surface fills the space and overflows on one side. For example, a
            // 1280x720 preview in portrait is 720x1280; in 1080x1800 the ratios are 1.40625 and
            // 1.5, so FitToParent gives 1012x1800.
            var scale = _request.LayoutMode == LayoutMode.FitToParent
                ? (heightRatio < widthRatio ? heightRatio : widthRatio)
                : (heightRatio < widthRatio ? widthRatio : heightRatio);

            var layoutParams = (FrameLayout.LayoutParams)_surface.LayoutParameters;

            var rHeight = (int)(tempLayoutHeight * scale);
            var rWidth = (int)(tempLayoutWidth * scale);

            // Layout params are replaced only when the new size differs from the surface's current
            // size, and the true result reports that.
            if (rWidth != _surface.Width || rHeight != _surface.Height)
            {
                layoutParams.Height = rHeight;
                layoutParams.Width = rWidth;
                _surface.LayoutParameters = layoutParams;
                return true;
            }

            return false;
        }

        private bool IsPortrait => Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait;

        private void ReleaseCamera()
        {
            // Returns at once when no camera is held, so SurfaceDestroyed and FinishWithResult can
            // both call it.
            if (_camera == null)
            {
                return;
            }

            _camera.StopPreview();
            _camera.Release();

            _camera = null;
        }

        private Camera.CameraInfo GetCameraInfo()
        {
            var info = new Camera.CameraInfo();
            Camera.GetCameraInfo(_cameraId, info);
            return info;
        }

        //Open camera and store information about it
        private bool OpenCamera()
        {
            var cameraInfo = new Camera.CameraInfo();
            var frontCamera = -1;
            var backCamera = -1;

            // Scans every camera; when there are several of one facing, the highest index of each
            // kind is kept.
            for (var camIndex = 0; camIndex < Camera.NumberOfCameras; camIndex++)
            {
                Camera.GetCameraInfo(camIndex, cameraInfo);

                if (cameraInfo.Facing == CameraFacing.Front)
                {
                    frontCamera = camIndex;
                }
                else
                {
                    backCamera = camIndex;
                }
            }

            // The front camera is used only when it is requested and present; otherwise the back
            // camera index is used.
            _cameraId = _request.UseFrontCamera && frontCamera > -1 ? frontCamera : backCamera;

            try
            {
                _camera = Camera.Open(_cameraId);
                // The front-camera flag drives mirroring in RotateResizeSave and is returned to
                // the caller.
                _result.FrontCameraUsed = _cameraId == frontCamera;

                return true;
            }
            catch (Java.Lang.Exception exception)
            {
                ApplyExceptionToResult(exception, CameraErrorType.CameraOpenError);
                FinishWithResult();
                return false;
            }
            catch (Exception exception)
            {
                ApplyExceptionToResult(exception, CameraErrorType.Wtf);
                FinishWithResult();
                return false;
            }
        }

        //called after picture is taken
        public void OnShutter()
        {
        }

        public void OnPictureTaken(byte[] data, Camera camera)
        {
            // The activity is given as both the raw and the JPEG callback, so this can run more
            // than once. A call with null data, as when no raw image is available, is ignored. A
            // call with bytes saves them and then finishes the activity, reporting storage
            // failures as StorageError and others as Wtf.
            if (data == null)
            {
                return;
            }

            try
            {
                RotateResizeSave(data);
            }
            catch (Java.Lang.Exception exception) when (exception is Java.IO.FileNotFoundException || exception is Java.IO.IOException)
            {
                ApplyExceptionToResult(exception, CameraErrorType.StorageError);
            }
            catch(Exception exception)
            {
                ApplyExceptionToResult(exception, CameraErrorType.Wtf);
            }
            finally
            {
                FinishWithResult();
            }
        }

        private void RotateResizeSave(byte[] data)
        {
            // The second value is the front-camera flag, which here means the image must also be
            // mirrored.
            var (displayOrientationFix, shouldMirror) = GetDisplayRotationFix();

            var options = new BitmapFactory.Options();
            _result.FilePath = GetFilePath();

            // With no rotation, no mirroring and no size limit, the bytes are decoded and saved as
            // they are.
            if (displayOrientationFix == 0 && !shouldMirror && _request.MaxWidthOrHeight < 1)
            {
                options.InJustDecodeBounds = false;
                var preRotatedResizedImage = BitmapFactory.DecodeByteArray(data, 0, data.Length, options);

                SaveBitmap(preRotatedResizedImage, _result.FilePath, _request.CompressionQuality);
                return;
            }

            //determine scale
            options.InJustDecodeBounds = true;
            // A bounds-only decode fills OutWidth and OutHeight without allocating pixels.
            BitmapFactory.DecodeByteArray(data, 0, data.Length, options);

            var scale = 1f;
            var originalMaxSize = Math.Max(options.OutWidth, options.OutHeight);

            // The longer side is scaled down to MaxWidthOrHeight: 4000x3000 with a limit of 1600
            // gives scale 0.4 and a 1600x1200 target. Smaller images keep scale 1.
            if (_request.MaxWidthOrHeight > 0 && originalMaxSize > _request.MaxWidthOrHeight)
            {
                scale = _request.MaxWidthOrHeight / (float)originalMaxSize;
            }

            var outWidth = (int)(options.OutWidth * scale);
            var outHeight = (int)(options.OutHeight * scale);
            // The sample size decodes at a power-of-two reduction that stays at least the target
            // size, for example 2 gives 2000x1500 for a 1600x1200 target; CreateScaledBitmap below
            // trims the rest.
            options.InSampleSize = CalculateInSampleSize(options, outWidth, outHeight);
            options.InJustDecodeBounds = false;

            //decode with inSampleSize
            var resizedBitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length, options);

            if (resizedBitmap == null)
            {
                // This is reported by OnPictureTaken as Wtf.
                throw new Exception("Original image was not saved");
            }

            //resize it to achieve desired scale
            if (outWidth != resizedBitmap.Width || outHeight != resizedBitmap.Height)
            {
                resizedBitmap = Bitmap.CreateScaledBitmap(resizedBitmap, outWidth, outHeight, true);
            }

            // The target sides are swapped when the rotation is 90 or 270 degrees.
            if (displayOrientationFix % 180 == 90)
            {
                var t = outWidth;
                outWidth = outHeight;
                outHeight = t;
            }

            //if rotation is needed, create new bitmap which will actually be rotated
            if (displayOrientationFix != 0 || shouldMirror)
            {

                // The matrix rotates by the fix and then, for the front camera, flips
                // horizontally.
                var matrix = new Matrix();

                matrix.PostRotate(displayOrientationFix);

                if (shouldMirror)
                {
                    matrix.PostScale(-1, 1);
                }

                var rotatedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height,matrix, true);

                SaveBitmap(rotatedBitmap, _result.FilePath, _request.CompressionQuality);

                // The unrotated bitmap is freed after the rotated copy is saved; SaveBitmap frees
                // the rotated copy itself.
                resizedBitmap.Recycle();
                resizedBitmap.Dispose();

                GC.Collect();

                return;
            }

            SaveBitmap(resizedBitmap, _result.FilePath, _request.CompressionQuality);
        }

        /// <summary>
        /// Writes a JPEG at the given quality, replacing any existing file, then recycles and
        /// disposes the bitmap, so the caller must not use it afterwards.
        /// </summary>
        private static void SaveBitmap(Bitmap bitmap, string filePath, int quality)
        {
            using (var stream = System.IO.File.Open(filePath, FileMode.Create, FileAccess.ReadWrite))
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
                stream.Close();
            }

            bitmap.Recycle();
            bitmap.Dispose();

            GC.Collect();
        }

        /// <summary>
        /// Doubles the sample size while both halved sides, divided by it, stay at or above the
        /// request, so the decoded image is not smaller than requested. For 4000x3000 to 1600x1200,
        /// the halves 2000x1500 pass at 1 and fail at 2 (750 &lt; 1200), giving 2. Returns 1 when
        /// the image already fits.
        /// </summary>
        private static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            var height = options.OutHeight;
            var width = options.OutWidth;

            var inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                var halfHeight = height / 2;
                var halfWidth = width / 2;

                while (halfHeight / inSampleSize >= reqHeight && halfWidth / inSampleSize >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        /// <summary>
        /// Pictures go into PicturesDirectory under external storage, which is created if it is
        /// missing, with a new GUID name so each capture gets its own file.
        /// </summary>
        private string GetFilePath()
        {
            var directory = Android.OS.Environment.ExternalStorageDirectory;
            var directoryPath = System.IO.Path.Combine(directory.AbsolutePath, _request.PicturesDirectory);

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            var fileName = $"{Guid.NewGuid()}.jpg";
            return System.IO.Path.Combine(directoryPath, fileName);
        }

        /// <summary>
        /// For the front camera in portrait, the fix is the absolute difference of display rotation
        /// and sensor angle, so 0 and 270 give 270. Otherwise it is the angle used for the preview.
        /// </summary>
        private (int displayOrientationFix, bool frontCameraUsed) GetDisplayRotationFix()
        {
            var cameraInfo = GetCameraInfo();
            var orientation = GetDisplayRotation();
            var cameraOrientation = cameraInfo.Orientation;
            var frontCameraUsed = _result.FrontCameraUsed;
            var compensatedOrientation = GetCompensatedDisplayOrientation();
            var isPortrait = IsPortrait;

            var displayOrientationFix = frontCameraUsed && isPortrait ? Math.Abs(orientation - cameraOrientation) : compensatedOrientation;

            return (displayOrientationFix, frontCameraUsed);
        }

        //Take picture
        private void ShootButtonOnClick(object sender, EventArgs eventArgs)
        {
            try
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Processing image...", ToastLength.Short).Show();
                });

                // The button is hidden and a spinner shown while the picture is processed, so it
                // cannot be tapped again. The activity serves as shutter, raw and JPEG callback,
                // and Java errors from TakePicture end with CaptureError.
                _shootButton.Visibility = ViewStates.Gone;
                RunOnUiThread(() => {
                    _shootProgress.Visibility = ViewStates.Visible;
                });

                _camera.TakePicture(this, this, this);
            }
            catch (Java.Lang.Exception exception)
            {
                ApplyExceptionToResult(exception, CameraErrorType.CaptureError);
                FinishWithResult();
            }
        }
    }
}
