/*
 * Takes one or more photos for a job and queues them as images of a single state. Each tap awaits
 * a picture from CustomCameraManager at the user's stored size and quality, appends it to the list
 * the grid shows and refreshes the grid. Continue turns the pictures into unsynced Assets, hands
 * them to DatabaseService.AddToJobEntry and opens JobCompleteActivity. Activity and permission
 * results go to the camera manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using TalvoLin.Context;
using TalvoLin.Droid.CameraHelper;
using TalvoLin.Droid.Helpers;

namespace TalvoLin.Droid.Activities
{
    /// <summary>
    /// Takes the before (imageState "1") or after (imageState "2") pictures of a job with the app's
    /// camera and queues them in DatabaseService for the sync.
    /// </summary>
    [Activity(Label = "StartJobImagesActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class StartJobImagesActivity : Activity
    {
        private CustomCameraManager cameraManager;
        /// <summary>
        /// Read by the grid adapter and by the continue handler; the grid shows additions after
        /// NotifyDataSetChanged.
        /// </summary>
        private readonly List<ImageItem> items = new List<ImageItem>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.StartJobImages);

            var jobId = int.Parse(Intent.GetStringExtra("jobId"));
            // Only "2" means after-pictures; a missing or any other value gives ImgState.Start.
            var imageState = Intent.GetStringExtra("imageState") == "2" ? ImgState.Finish : ImgState.Start;
            var additional = Intent.GetStringExtra("additional") == "1";
            var gridView = FindViewById<GridView>(Resource.Id.gridView);
            var adapter = new GridViewAdapter(this, items);
            gridView.Adapter = adapter;
            cameraManager = new CustomCameraManager(this);

            FindViewById<Button>(Resource.Id.btnTakePhoto).Click += async (s, e) =>
            {
                // Camera settings are read again on each tap.
                var user = LocalData.GetUserData();
                try
                {
                    var photo = await cameraManager.GetPhoto(new CameraRequest { ReqWidth = user.CameraWidth, ReqHeight = user.CameraHeight, CompressionQuality = user.CameraQuality }, null);
                    // When GetPhoto throws, control goes to the catch and nothing is added, so the
                    // list only grows with photos that came back.
                    items.Add(new ImageItem { ImageOriginal = photo.FilePath, ImgState = imageState.ToString() });
                    adapter.NotifyDataSetChanged();
                }
                catch (Exception ex)
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                }
            };

            FindViewById<Button>(Resource.Id.btnContinue).Click += (s, e) =>
            {
                // With no pictures nothing is queued and the screen stays open.
                if (items.Count == 0)
                {
                    Toast.MakeText(this, "Please take at least one picture", ToastLength.Long).Show();
                    return;
                }

                // Every picture from this screen gets the same state and is queued unsynced with
                // its local path.
                var images = items.Select(x => new Asset { EndPoint = x.ImageOriginal, ImgState = imageState, Synced = false }).ToList();
                new DatabaseService().AddToJobEntry(jobId, images, null, additional);

                StartActivity(typeof(JobCompleteActivity));
                Finish();
            };
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Results go to the camera manager as well as the base class, so the requests it
            // starts from this screen are answered here.
            cameraManager.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            cameraManager.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
