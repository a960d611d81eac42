/*
 * Feeds a grid of locally saved images. Each cell shows a thumbnail scaled to about 100x100 and
 * the item's note text. A delete button asks for confirmation, then deletes the file from disk and
 * removes the item from the list. The list is the caller's own instance, so deletions change it
 * too, and the grid is refreshed on the UI thread afterwards. Static helpers do the two-pass
 * subsampled decode used for the thumbnails.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Java.Lang;
using Android.Media;
using Android.Graphics;
using Android.Content.PM;
using Newtonsoft.Json;

namespace TalvoLin.Droid.Helpers
{
    public class GridViewAdapter : BaseAdapter<ImageItem>
    {

        // Declare Variable                         

        Activity context;

        /// <summary>
        /// Same list object the caller passed in; RemoveAt below mutates it.
        /// </summary>
        List<ImageItem> items;

        public GridViewAdapter(Activity context, List<ImageItem> gridViewItems) : base()
        {           
            this.context = context;
            this.items = gridViewItems;
        }


        public override int Count
        {
            get { return items.Count; }
        }


        public override ImageItem this[int position]
        {
            get { return items[position]; }
        }


        public override long GetItemId(int position)
        {
            // The id is the position, so every item after a deleted one gets a new id.
            return position;
        }


        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available

            ImageItem item = items[position];

            if (view == null) // otherwise create a new one
                view = context.LayoutInflater.Inflate(Resource.Layout.galleryItemView, null);


            var imageViewItem = view.FindViewById<ImageView>(Resource.Id.imageViewItem);
            var textView = view.FindViewById<TextView>(Resource.Id.imageState);
            var imageViewActionbtn = view.FindViewById<ImageButton>(Resource.Id.imageActionBtn);

            textView.Text = item.ImgState;

            imageViewItem.SetImageBitmap(decodeSampledBitmapFromResource(item.ImageOriginal, 100, 100)); //scale it down so we need less memory to display it

            // A recycled view already has a handler, so one is attached only once per view; the
            // button's tag holds the position the view shows now, which the handler reads.
            imageViewActionbtn.Tag = position;
            if (!imageViewActionbtn.HasOnClickListeners)
            {
                imageViewActionbtn.Click += delegate {
                    // The position is read from the tag at click time, not captured when the
                    // handler was attached, so a recycled view deletes the item it currently
                    // shows.
                    var tapped = (int)imageViewActionbtn.Tag;

                    AlertDialog.Builder alert = new AlertDialog.Builder(context);
                    alert.SetTitle("Are you sure ?");
                    if (!string.IsNullOrEmpty(items[tapped].ImgState))
                    {
                        alert.SetMessage("Note: " + items[tapped].ImgState);
                    } else
                    {
                        alert.SetMessage("");
                    }

                    alert.SetPositiveButton("Yes", (senderAlert, args) =>
                    {
                        context.RunOnUiThread(() =>
                        {
                            alert.Create().Hide();

                        });
                        // The item is looked up before RemoveAt, because after removal that index
                        // holds the next item.
                        var itemToDelete = items[tapped];

                        //delete file
                        System.IO.File.Delete(itemToDelete.ImageOriginal);
                        //remove item from list
                        items.RemoveAt(tapped);


                        // Refreshing makes every visible cell rebind, which resets the button tags
                        // to the shifted positions.
                        context.RunOnUiThread(() => NotifyDataSetChanged());

                    });
                    alert.SetNeutralButton("Cancel", (senderAlert, args) =>
                    {
                        Toast.MakeText(context, "Cancelled!", ToastLength.Short).Show();
                    });

                    alert.Create().Show();

                };
            }

           

            return view;
        }

        /// <summary>
        /// The first decode only reads the image size into options; the second decodes pixels at
        /// the chosen sample size, so the full-size image is never loaded.
        /// </summary>
        public static Bitmap decodeSampledBitmapFromResource(string filePath, int reqWidth, int reqHeight)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(filePath, options);

            options.InSampleSize = calculateInSampleSize(options, reqWidth, reqHeight);

            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeFile(filePath, options);
        }

        public static int calculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Doubles the factor while half the image, divided by it, still meets both bounds.
                // Example: 4000x3000 with 100x100 gives halves 2000x1500; the factor goes 1, 2, 4,
                // 8, 16, and 1500/16 = 93 < 100 stops it, so 16 is returned and the decode is
                // about 250x187.
                while ((halfHeight / inSampleSize) >= reqHeight && (halfWidth / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        /// <summary>
        /// Downloads synchronously, so it must not run on Android's main thread, which forbids
        /// network access. It returns null when the response is empty.
        /// </summary>
        public Bitmap GetImageBitmapFromUrl(string url)
        {
            Bitmap imageBitmap = null;

            using (var webClient = new System.Net.WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }

            return imageBitmap;
        }
    }
}
