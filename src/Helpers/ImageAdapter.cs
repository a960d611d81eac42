/*
 * Pages through job assets in a ViewPager. Each page is an ImageView that is added at once and
 * filled later, once a background download of the asset's EndPoint URL has been resized. The view
 * itself serves as the page key, which IsViewFromObject and DestroyItem rely on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using TalvoLin.Context;

namespace TalvoLin.Droid.Helpers
{
    public class ImageAdapter : PagerAdapter
    {
        private Android.Content.Context context;


        List<Asset> items;

        public ImageAdapter(Android.Content.Context context, List<Asset> imageItems)
        {
            this.context = context;
            this.items = imageItems;
        }


        public override int Count
        {
            get { return items.Count; }
        }


               
        public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
        {
            // InstantiateItem returns the ImageView itself as the page object, so a reference
            // comparison identifies the page.
            return view == (ImageView)objectValue;
        }
        public override Java.Lang.Object InstantiateItem(View container, int position)
        {
            var item = items[position];
            ImageView imageView = new ImageView(context);
            imageView.SetScaleType(ImageView.ScaleType.CenterInside);
            imageView.SetAdjustViewBounds(true);
           
            // Downloads on a pool thread, as Android allows no network on the main thread, and
            // rescales to fit 800x600; the page shows the picture once it arrives.
            Task.Run(() =>
            {
                var bitmap = ImageHelper.GetImageBitmapFromUrl(item.EndPoint, 800, 600, 80);
                // Post runs SetImageBitmap on the UI thread, since views may only be touched
                // there; a null bitmap leaves the page blank.
                imageView.Post(() => imageView.SetImageBitmap(bitmap));
            });

            ((ViewPager)container).AddView(imageView, 0);
            return imageView;
        }

        /// <summary>
        /// Removes the same ImageView that InstantiateItem added once the pager discards that page.
        /// </summary>
        public override void DestroyItem(View container, int position, Java.Lang.Object objectValue)
        {
            ((ViewPager)container).RemoveView((ImageView)objectValue);
        }
    }
}
