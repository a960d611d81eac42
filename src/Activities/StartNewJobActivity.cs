/*
 * Builds and starts a new job on the server. The user picks a customer from the stored user data,
 * types or photographs the registration (read through Api.ReadPlate), and picks start and finish
 * addresses from lists found by postcode. Start posts a JobHelper to api/job/start, and the
 * returned job's id is passed to StartJobImagesActivity for the before-pictures. Picked values
 * live in fields until Start reads them. Dialogs are shown through ShowList and ShowProgress,
 * which keep the latest dialog in a field for the handler that dismisses it.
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
using TalvoLin.Droid.Retrofit.Models;
using Newtonsoft.Json;

namespace TalvoLin.Droid.Activities
{
    /// <summary>
    /// Creates a job for one of the user's customers: vehicle registration typed or read from a photo,
    /// start and finish addresses looked up by postcode, start mileage. Then the before-images follow.
    /// </summary>
    [Activity(Label = "StartNewJobActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class StartNewJobActivity : Activity
    {
        private CustomCameraManager cameraManager;
        /// <summary>
        /// Replaced on every ShowProgress, so each Dismiss closes the most recent progress dialog.
        /// </summary>
        private ProgressDialog progress;
        /// <summary>
        /// The list dialog shown last; ShowList's item click dismisses it before handing back the
        /// position.
        /// </summary>
        private AlertDialog _dialog;
        /// <summary>
        /// Null until a customer is picked; Start refuses to continue while it is null.
        /// </summary>
        private Customer customer;
        /// <summary>
        /// Set only by picking from an address list, so they keep the old address if the postcode
        /// text is later changed without a new lookup.
        /// </summary>
        private string startAddress, finishAddress;
        private Api api = new Api();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.StartNewJob);
            cameraManager = new CustomCameraManager(this);
            var userData = LocalData.GetUserData();
            var txtCustomer = FindViewById<TextView>(Resource.Id.txtCustomer);
            var txtVehicleReg = FindViewById<EditText>(Resource.Id.txtVehicleReg);
            var txtStartPostcode = FindViewById<EditText>(Resource.Id.txtStartPostcode);
            var txtFinishPostcode = FindViewById<EditText>(Resource.Id.txtFinishPostcode);
            var txtStart = FindViewById<TextView>(Resource.Id.txtStart);
            var txtFinish = FindViewById<TextView>(Resource.Id.txtFinish);
            var txtMileage = FindViewById<EditText>(Resource.Id.txtMileage);

            // The names keep the order of Customers, so the picked position indexes straight back
            // into it: the third name picks Customers[2].
            FindViewById<Button>(Resource.Id.btnCustomer).Click += (s, e) =>
                ShowList(userData.Customers.Select(x => x.Name).ToList(), i =>
                {
                    customer = userData.Customers[i];
                    txtCustomer.Text = customer.Name;
                });

            FindViewById<Button>(Resource.Id.btnReadPlate).Click += async (s, e) =>
            {
                try
                {
                    var photo = await cameraManager.GetPhoto(new CameraRequest { ReqWidth = userData.CameraWidth, ReqHeight = userData.CameraHeight, CompressionQuality = userData.CameraQuality }, null);
                    ShowProgress("Reading plate...");
                    // Reads the plate from the saved photo file with the "gb" region.
                    var plate = await api.ReadPlate(photo.FilePath, "gb");
                    progress.Dismiss();
                    // A null answer or an empty result list leaves the registration field as it
                    // was; otherwise the first result wins.
                    if (plate?.results == null || plate.results.Count == 0)
                    {
                        Toast.MakeText(this, "No plate found. Please type it", ToastLength.Long).Show();
                        return;
                    }
                    txtVehicleReg.Text = plate.results[0].plate;
                }
                catch (Exception ex)
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Long).Show();
                }
            };

            // The postcode is read when the button is clicked, not when the screen opens.
            FindViewById<Button>(Resource.Id.btnStartAddress).Click += (s, e) =>
                FindAddress(txtStartPostcode.Text, a => { startAddress = a; txtStart.Text = a; });
            FindViewById<Button>(Resource.Id.btnFinishAddress).Click += (s, e) =>
                FindAddress(txtFinishPostcode.Text, a => { finishAddress = a; txtFinish.Text = a; });

            FindViewById<Button>(Resource.Id.btnStart).Click += async (s, e) =>
            {
                // Postcodes are not checked here; the addresses can only be set through
                // FindAddress, which needs a postcode.
                if (customer == null || string.IsNullOrEmpty(txtVehicleReg.Text) || string.IsNullOrEmpty(startAddress)
                    || string.IsNullOrEmpty(finishAddress) || string.IsNullOrEmpty(txtMileage.Text))
                {
                    Toast.MakeText(this, "All fields are required", ToastLength.Long).Show();
                    return;
                }

                ShowProgress("Starting job...");
                // The registration and postcodes are trimmed and uppercased, " ab12 cde " becoming
                // "AB12 CDE"; mileage goes as typed.
                var jobHelper = new JobHelper
                {
                    Job = new Job { StartMileage = txtMileage.Text, Vehicle = new Vehicle { CarReg = txtVehicleReg.Text.Trim().ToUpper() } },
                    CustomerId = customer.Id,
                    CustomerEmail = customer.Email,
                    UserId = userData.UserId,
                    StartPostcode = txtStartPostcode.Text.Trim().ToUpper(),
                    FinishPostcode = txtFinishPostcode.Text.Trim().ToUpper(),
                    StartFullAddress = startAddress,
                    FinishFullAddress = finishAddress
                };
                // Position is optional: when GpsHelper returns null, Latitude and Longitude keep
                // their defaults and the job still starts.
                var position = await GpsHelper.GetCurrentPosition();
                if (position != null)
                {
                    jobHelper.Latitude = position.Latitude;
                    jobHelper.Longitude = position.Longitude;
                }

                var response = await api.Post("api/job/start", jobHelper);
                progress.Dismiss();
                // On failure the screen stays open with all fields filled, so Start can be pressed
                // again.
                if (!response.isOK)
                {
                    Toast.MakeText(this, "Something went wrong. Please try again", ToastLength.Long).Show();
                    return;
                }

                var job = JsonConvert.DeserializeObject<Job>(response.Content);
                var intent = new Intent(this, typeof(StartJobImagesActivity));
                // Sent as a string because StartJobImagesActivity reads it with int.Parse.
                intent.PutExtra("jobId", job.Id.ToString());
                // "1" selects the before-pictures state in StartJobImagesActivity.
                intent.PutExtra("imageState", "1");
                StartActivity(intent);
                // Finished so that leaving the images screen does not come back to this form.
                Finish();
            };
        }

        /// <summary>
        /// Looks up the postcode's addresses and lets the user pick one; picked receives the chosen
        /// address string.
        /// </summary>
        private async void FindAddress(string postcode, Action<string> picked)
        {
            if (string.IsNullOrEmpty(postcode))
            {
                Toast.MakeText(this, "Postcode is required", ToastLength.Long).Show();
                return;
            }

            ShowProgress("Finding addresses...");
            var data = await api.GetAddresses(postcode);
            progress.Dismiss();
            // A null answer or no addresses ends with a toast and no list, leaving earlier picks
            // unchanged.
            if (data?.addresses == null || data.addresses.Count == 0)
            {
                Toast.MakeText(this, "Postcode not found", ToastLength.Long).Show();
                return;
            }

            // The position from ShowList indexes back into the same list: picking the first row
            // passes data.addresses[0].
            ShowList(data.addresses, i => picked(data.addresses[i]));
        }

        /// <summary>
        /// Shows content as a tappable list in a dialog and calls picked with the tapped row's
        /// position. The dialog is kept in _dialog so the click handler can close it first.
        /// </summary>
        private void ShowList(List<string> content, Action<int> picked)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            var view = LayoutInflater.Inflate(Resource.Layout.PopupCodeList, null);
            ListView lvOptions = view.FindViewById<ListView>(Resource.Id.longListView);
            lvOptions.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, content);
            lvOptions.ItemClick += (sender, i) =>
            {
                _dialog.Dismiss();
                picked(i.Position);
            };
            alert.SetView(view);
            alert.SetCancelable(true);
            _dialog = alert.Show();
        }

        private void ShowProgress(string message)
        {
            // A new dialog each call; it cannot be cancelled, so every caller must Dismiss it once
            // its await ends.
            progress = new ProgressDialog(this);
            progress.Indeterminate = true;
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage(message);
            progress.SetCancelable(false);
            progress.Show();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            cameraManager.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            cameraManager.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Back returns to the job list through the same check as the other screens.
        /// </summary>
        public override void OnBackPressed()
        {
            // Back opens JobCompleteActivity instead of returning to the previous screen.
            StartActivity(typeof(JobCompleteActivity));
            Finish();
        }
    }
}
