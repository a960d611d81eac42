/*
 * Collects a drawn signature and a typed name for a job, then records them. The pad is a 600 by
 * 300 bitmap drawn on from the image view's touch events. Saving needs a name and at least one
 * stroke; it writes the bitmap as a PNG, queues it through DatabaseService.AddToJobEntry with the
 * job id and additional flag from the intent, and opens JobCompleteActivity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using TalvoLin.Context;
using TalvoLin.Droid.Helpers;

namespace TalvoLin.Droid.Activities
{
    /// <summary>
    /// The signer draws on the pad and gives a name; the signature is saved as a PNG file and queued
    /// in DatabaseService for the job, for the sync to upload.
    /// </summary>
    [Activity(Label = "SignatureActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SignatureActivity : Activity
    {
        /// <summary>
        /// The canvas in OnCreate draws into this bitmap and the save handler compresses it, so the
        /// PNG holds the strokes drawn.
        /// </summary>
        private Bitmap pad;
        /// <summary>
        /// Set at the first Move event and never cleared; the save check reads it as "signed".
        /// </summary>
        private bool signed;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Signature);

            var jobId = int.Parse(Intent.GetStringExtra("jobId"));
            var additional = Intent.GetStringExtra("additional") == "1";
            var ivPad = FindViewById<ImageView>(Resource.Id.signaturePad);
            var txtName = FindViewById<EditText>(Resource.Id.txtName);
            var btnSave = FindViewById<Button>(Resource.Id.btnSave);

            pad = Bitmap.CreateBitmap(600, 300, Bitmap.Config.Argb8888);
            var canvas = new Canvas(pad);
            var paint = new Paint { StrokeWidth = 4 };
            ivPad.SetImageBitmap(pad);
            float lastX = 0, lastY = 0;
            // Every event updates lastX/lastY but only Move draws, so Down just sets the start
            // point: down at (10,20), move to (15,22) draws one segment between them.
            ivPad.Touch += (s, e) =>
            {
                if (e.Event.Action == MotionEventActions.Move)
                {
                    canvas.DrawLine(lastX, lastY, e.Event.GetX(), e.Event.GetY(), paint);
                    signed = true;
                }
                lastX = e.Event.GetX();
                lastY = e.Event.GetY();
            };

            btnSave.Click += (s, e) =>
            {
                if (string.IsNullOrEmpty(txtName.Text) || !signed)
                {
                    Toast.MakeText(this, "Signature and name are required", ToastLength.Long).Show();
                    return;
                }

                var folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Signatures");
                Directory.CreateDirectory(folder);
                // A new GUID per save, so no earlier signature file is overwritten.
                var file = System.IO.Path.Combine(folder, $"{Guid.NewGuid()}.png");
                using (var stream = System.IO.File.Create(file))
                {
                    pad.Compress(Bitmap.CompressFormat.Png, 100, stream);
                }

                // Queued unsynced as the customer's signature at its local path; images are null
                // because this screen adds only a signature.
                var signatures = new List<Signature> { new Signature { Endpoint = file, Name = txtName.Text, Type = SignatureType.Customer, Synced = false } };
                new DatabaseService().AddToJobEntry(jobId, null, signatures, additional);

                StartActivity(typeof(JobCompleteActivity));
                Finish();
            };
        }
    }
}
