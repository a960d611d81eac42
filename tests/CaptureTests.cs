using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SkiaSharp;
using TalvoLin.Context;
using TalvoLin.Droid.Helpers;
using Xunit;

namespace TalvoLin.Tests
{
    public class CaptureTests
    {
        /// <summary>Writes a picture of a number plate for the camera device to hand back.</summary>
        public static string Picture(string text)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using var bitmap = new SKBitmap(1600, 900);
            using (var canvas = new SKCanvas(bitmap))
            using (var font = new SKFont(SKTypeface.FromFamilyName("DejaVu Sans", SKFontStyle.Bold), 220))
            using (var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true })
            {
                canvas.Clear(SKColors.White);
                canvas.DrawText(text, 120, 540, font, paint);
            }
            using (var stream = File.Create(file)) bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
            Environment.SetEnvironmentVariable("CAMERA_IMAGE", file);
            return file;
        }

        static int OpenedJobId()
        {
            Device.Start();
            Device.SignIn();
            Device.NewJob();
            Device.Do(Device.LastJobRow());
            return (int)Device.Jobs().Last()["Id"];
        }

        [Fact]
        public void PlateIsReadFromAPhoto()
        {
            Device.Start();
            Device.SignIn();
            Picture("KX19 PLT");
            Device.Do("menu nav_newJob", "tap btnReadPlate");
            // The plate reader keeps only letters and digits and upper-cases them, so "KX19 PLT"
            // becomes "KX19PLT".
            Assert.Contains("txtVehicleReg \"KX19PLT\"", Device.Do("tap shootButton"));
        }

        [Fact]
        public void BeforeImagesAreSavedAtTheRequestedSizeAndQueued()
        {
            var id = OpenedJobId();
            Picture("AB12 CDE");
            Device.Do("tap btnAdditional", "item longListView 1");
            // Pressing continue before any shot must be refused with this toast. The test then
            // takes two shots in a row.
            Assert.Contains("toast: Please take at least one picture", Device.Do("tap btnContinue"));
            Device.Do("tap btnTakePhoto");
            Assert.Contains("image 320x180", Device.Do("tap shootButton", "tap btnTakePhoto", "tap shootButton"));
            Assert.Contains("activity: JobCompleteActivity", Device.Do("tap btnContinue"));
            // Entries are matched to server jobs through SyncedId.
            var entry = new DatabaseService().GetEntries().Single(e => e.SyncedId == id);
            var images = JsonConvert.DeserializeObject<List<Asset>>(entry.Images);
            Assert.Equal(2, images.Count);
            Assert.True(entry.Additional);
            using var saved = SKBitmap.Decode(images[0].EndPoint);
            // The source picture is 1600x900, so the stored file must have been rescaled.
            Assert.Equal((1280, 720), (saved.Width, saved.Height));
        }

        [Fact]
        public void SignatureIsSavedAsAPictureAndQueued()
        {
            var id = OpenedJobId();
            Device.Do("tap btnAdditional", "item longListView 0");
            // A drawn signature with no name is refused just as an empty pad would be.
            Assert.Contains("toast: Signature and name are required", Device.Do("draw signaturePad 10 10 300 200", "tap btnSave"));
            Assert.Contains("activity: JobCompleteActivity", Device.Do("type txtName Ann Lee", "tap btnSave"));
            var signature = JsonConvert.DeserializeObject<List<Signature>>(new DatabaseService().GetEntries().Single(e => e.SyncedId == id).Signatures).Single();
            Assert.Equal("Ann Lee", signature.Name);
            using var saved = SKBitmap.Decode(signature.Endpoint);
            // Point (155, 105) is the midpoint of the stroke from (10, 10) to (300, 200), so it
            // must hold ink rather than background.
            Assert.Equal(SKColors.Black.Red, saved.GetPixel(155, 105).Red);
        }
    }
}
