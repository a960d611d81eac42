using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using TalvoLin.Context;

namespace TalvoLin.Droid.Helpers
{
    public class ImageHelper
    {
        /// <summary>
        /// Decodes a subsampled bitmap, then rotates it by the EXIF orientation: none for "1", 180
        /// degrees for "3", 270 for "8" and 90 for any other value or a missing tag.
        /// </summary>
        public static async System.Threading.Tasks.Task<Android.Graphics.Bitmap> DecodeSmallFile(string filename, int width, int height)
        {
            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };

            BitmapFactory.DecodeFile(filename, options);
            options.InSampleSize = CalculateInSampleSize(options, width, height);
            options.InJustDecodeBounds = false;

            Bitmap bitmap = await BitmapFactory.DecodeFileAsync(filename, options);
          
            // this code checks the orientation of the image
            //if the orientation is incorrect, the image is rotated when it is loaded.
            Matrix matrix = new Matrix();
            // Orientation is read from the file again after decoding, because the decoded bitmap
            // has no EXIF data.
            ExifInterface origPhoto = new ExifInterface(filename);
            var orientation = origPhoto.GetAttribute(ExifInterface.TagOrientation);
            if (orientation != null)
            {
                // "3" turns 180 and "8" 270 degrees; every other value other than "1", and a
                // missing tag, gets a 90-degree rotation.
                switch (orientation)
                {
                    case "1": // Rotated Properly Already so do nothing.
                        break;
                    case "6": // Rotated Incorrectly (Yet Saves as Landscape)
                        matrix.PreRotate(90);
                        bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                        matrix.Dispose();
                        matrix = null;
                        break;
                    default:    //rotate by default
                        matrix.PreRotate(orientation == "3" ? 180 : orientation == "8" ? 270 : 90);
                        bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                        matrix.Dispose();
                        matrix = null;
                        break;
                }
            }
            else
            {
                //rotate by default
                matrix.PreRotate(90);
                bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                matrix.Dispose();
                matrix = null;
            }
            return bitmap;
        }


        /// <summary>
        /// Same power-of-two search as the grid adapter but with strict &gt;. Example: 4000x3000
        /// with 800x600 gives halves 2000x1500; 2 gives 1000&gt;800 and 750&gt;600, 4 gives 500
        /// which fails, so it returns 4.
        /// </summary>
        public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image 
            float height = options.OutHeight;
            float width = options.OutWidth;
            double inSampleSize = 1D;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = (int)(height / 2);
                int halfWidth = (int)(width / 2);

                // Calculate a inSampleSize that is a power of 2 - the decoder will use a value that is a power of two anyway.
                while ((halfHeight / inSampleSize) > reqHeight
                        && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return (int)inSampleSize;
        }

        public static Bitmap GetImageBitmapFromUrl(string url, float width, float height, int compression)
        {
            Bitmap imageBitmap = null;

            using (var webClient = new System.Net.WebClient())
            {
                var imageBytes = webClient.DownloadData(url);

                imageBytes = ImageHelper.ResizeImage(imageBytes, width, height, compression);

                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }

        /// <summary>
        /// Scales the longer side to width or height and keeps the aspect ratio. Example: 3000x4000
        /// with 800x600 gives height 600, ratio 6.67 and width 450.
        /// </summary>
        public static byte[] ResizeImage(byte[] imageData, float width, float height, int compression)
        {
            // Load the bitmap             
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InPurgeable = true; // Tell to gc that whether it needs free memory, the Bitmap can be cleared  
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

            float newHeight = 0;
            float newWidth = 0;
            int originalHeight = originalImage.Height;
            int originalWidth = originalImage.Width;

            if (originalHeight > originalWidth)
            {
                newHeight = height;
                float ratio = originalHeight / height;
                newWidth = originalWidth / ratio;
            }
            else
            {
                newWidth = width;
                float ratio = originalWidth / width;
                newHeight = originalHeight / ratio;
            }
          
            Bitmap resizedBitmap = Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int)newHeight, true);
            originalImage.Recycle();
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // PNG is lossless, so Android ignores the compression quality for it.
                resizedBitmap.Compress(Bitmap.CompressFormat.Png, compression, ms);

                // Recycled only after Compress has written the bytes to the stream.
                resizedBitmap.Recycle();

                return ms.ToArray();
            }
        }


    }
}
