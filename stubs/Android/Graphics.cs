// Stand-in for Mono.Android's Android.Graphics, Android.Media and Android.Hardware.Camera. Bitmaps,
// matrices and canvases do the real image work through SkiaSharp. The camera is a device: it hands
// back the JPEG bytes of the image file named by the setting CAMERA_IMAGE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    public enum Format { Unknown = 0 }
    public enum PixelFormatType { Unknown = 0 }
    public enum ImageFormatType { Jpeg = 256 }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix M = SKMatrix.Identity;
        public void PreRotate(float degrees) => M = M.PreConcat(SKMatrix.CreateRotationDegrees(degrees));
        public void PostRotate(float degrees) => M = M.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
        public void PostScale(float sx, float sy) => M = M.PostConcat(SKMatrix.CreateScale(sx, sy));
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Jpeg, Png }
        internal SKBitmap B;
        internal Bitmap(SKBitmap b) { B = b; }
        public int Width => B.Width;
        public int Height => B.Height;
        /// <summary>
        /// Recycle does nothing in this stub, so the pixels stay usable afterwards; on Android it
        /// frees them, and the bitmap may no longer be drawn.
        /// </summary>
        public void Recycle() { }

        /// <summary>
        /// The filter flag is ignored here and scaling is always linear; on Android, false gives
        /// unfiltered, nearest-pixel scaling.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int w, int h, bool filter) =>
            new Bitmap(src.B.Resize(new SKImageInfo(w, h), new SKSamplingOptions(SKFilterMode.Linear)));

        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int w, int h, Matrix m, bool filter)
        {
            var bounds = m.M.MapRect(new SKRect(0, 0, w, h));
            var dst = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using var canvas = new SKCanvas(dst);
            canvas.Translate(-bounds.Left, -bounds.Top);
            canvas.Concat(m.M);
            canvas.DrawBitmap(src.B, new SKRect(x, y, x + w, y + h), new SKRect(0, 0, w, h));
            return new Bitmap(dst);
        }

        /// <summary>
        /// The config is ignored and the new bitmap is filled with white here; Android starts it
        /// fully transparent.
        /// </summary>
        public static Bitmap CreateBitmap(int w, int h, Config config)
        {
            var b = new SKBitmap(w, h);
            b.Erase(SKColors.White);
            return new Bitmap(b);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var data = B.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);
            data.SaveTo(stream);
            return true;
        }

        public class Config { public static readonly Config Argb8888 = new Config(); }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; } = 1;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public bool InPurgeable { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options options = null)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            using var codec = SKCodec.Create(new MemoryStream(bytes));
            if (codec == null) return null;
            if (options != null) { options.OutWidth = codec.Info.Width; options.OutHeight = codec.Info.Height; }
            if (options?.InJustDecodeBounds == true) return null;
            var b = SKBitmap.Decode(bytes);
            // Any sample size above 1 divides both sides exactly here, so 3 turns 1920x1080 into
            // 640x360. Android rounds the size down to a power of two. Android also reports the
            // scaled size in OutWidth and OutHeight when it decodes pixels, while this stub keeps
            // the original size there.
            var s = Math.Max(1, options?.InSampleSize ?? 1);
            if (s > 1) b = b.Resize(new SKImageInfo(Math.Max(1, b.Width / s), Math.Max(1, b.Height / s)), new SKSamplingOptions(SKFilterMode.Linear));
            return new Bitmap(b);
        }

        public static Bitmap DecodeFile(string path, Options options = null)
        {
            if (!File.Exists(path)) return null;
            var bytes = File.ReadAllBytes(path);
            return DecodeByteArray(bytes, 0, bytes.Length, options);
        }

        public static Task<Bitmap> DecodeFileAsync(string path, Options options) => Task.Run(() => DecodeFile(path, options));
    }

    public class Paint : Java.Lang.Object
    {
        /// <summary>
        /// Android's default Paint is a black, non-antialiased fill with a hairline stroke width of
        /// 0. This stub starts from an antialiased stroke 4 pixels wide.
        /// </summary>
        internal SKPaint P = new SKPaint { Color = SKColors.Black, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 4 };
        public float StrokeWidth { get => P.StrokeWidth; set => P.StrokeWidth = value; }
    }

    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas c;
        public Canvas(Bitmap b) { c = new SKCanvas(b.B); }
        public void DrawLine(float x1, float y1, float x2, float y2, Paint p) { c.DrawLine(x1, y1, x2, y2, p.P); c.Flush(); }
    }
}
namespace Android.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public ExifInterface(string path) { }
        /// <summary>
        /// The file is never read here, so every tag gives "1" (normal orientation); Android reads
        /// the attribute from the image.
        /// </summary>
        public string GetAttribute(string tag) => "1";
    }
}
namespace Android.Hardware
{
    public enum CameraFacing { Back, Front }

    public class Camera : Java.Lang.Object
    {
        public interface IPictureCallback { void OnPictureTaken(byte[] data, Camera camera); }
        public interface IShutterCallback { void OnShutter(); }
        public class CameraInfo : Java.Lang.Object { public CameraFacing Facing; public int Orientation; }
        public class Size : Java.Lang.Object { public int Width; public int Height; public Size(int w, int h) { Width = w; Height = h; } }
        public class Parameters : Java.Lang.Object
        {
            public const string FocusModeContinuousPicture = "continuous-picture";
            public const string EffectMono = "mono";
            public IList<Size> SupportedPreviewSizes { get; } = new List<Size> { new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };
            public IList<Size> SupportedPictureSizes { get; } = new List<Size> { new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };
            public IList<string> SupportedFocusModes { get; } = new List<string> { FocusModeContinuousPicture };
            public IList<string> SupportedColorEffects { get; } = new List<string> { "none" };
            public string FocusMode { get; set; }
            public string ColorEffect { get; set; }
            public Android.Graphics.ImageFormatType PictureFormat { get; set; }
            internal Size Picture = new Size(1920, 1080);
            public void SetPreviewSize(int w, int h) { }
            public void SetPictureSize(int w, int h) => Picture = new Size(w, h);
        }

        Parameters parameters = new Parameters();
        public static int NumberOfCameras => 1;
        /// <summary>
        /// Every id reports a back camera with orientation 0 here; on Android these come from the
        /// device.
        /// </summary>
        public static void GetCameraInfo(int id, CameraInfo info) { info.Facing = CameraFacing.Back; info.Orientation = 0; }
        public static Camera Open(int id) => new Camera();
        /// <summary>
        /// This hands back the camera's own Parameters object, so edits take effect before
        /// SetParameters is called. Android returns a fresh copy on each call.
        /// </summary>
        public Parameters GetParameters() => parameters;
        public void SetParameters(Parameters p) => parameters = p;
        public void SetPreviewDisplay(Android.Views.ISurfaceHolder h) { }
        public void SetDisplayOrientation(int degrees) { }
        public void StartPreview() { }
        public void StopPreview() { }
        public void Release() { }

        /// <summary>Takes the picture: the image file of the setting CAMERA_IMAGE, at the chosen picture size, as JPEG.</summary>
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
        {
            var file = System.Environment.GetEnvironmentVariable("CAMERA_IMAGE");
            byte[] bytes;
            using (var src = SKBitmap.Decode(file))
            using (var shot = src.Resize(new SKImageInfo(parameters.Picture.Width, parameters.Picture.Height), new SKSamplingOptions(SKFilterMode.Linear)))
            using (var data = shot.Encode(SKEncodedImageFormat.Jpeg, 95))
                bytes = data.ToArray();
            Android.Host.Post(() =>
            {
                shutter?.OnShutter();
                raw?.OnPictureTaken(null, this);
                jpeg?.OnPictureTaken(bytes, this);
            });
        }
    }
}
