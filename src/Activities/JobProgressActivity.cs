/*
 * Shows a job that is in progress and lets the driver add a note, abort or complete it, or capture
 * more signatures and images. The job arrives as JSON in the "job" intent extra. Each server
 * action follows the same path: show the shared spinner, read the GPS position (using 0,0 when
 * there is none), post a JobHelper that carries the job id plus that action's fields, then dismiss
 * the spinner and either show a toast or move to another screen based on isOK. All handlers share
 * the progress and _dialog fields, so each Dismiss acts on whichever spinner or popup was shown
 * last. Pressing back asks the server for pending jobs and goes to the main screen, or to login if
 * the request fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using TalvoLin.Droid.Helpers;
using TalvoLin.Context;
using TalvoLin.Droid.Retrofit.Models;
using Newtonsoft.Json;
using File = Java.IO.File;

namespace TalvoLin.Droid.Activities
{
  [Activity(Label = "JobProgressActivity",ScreenOrientation = ScreenOrientation.Portrait)]
  public class JobProgressActivity : Activity
  {
    /// <summary>
    /// Filled from the intent JSON; outgoing requests send only its Id, inside a fresh Job.
    /// </summary>
    private Job job;
    /// <summary>
    /// Replaced by every ShowProgress call, so a later progress.Dismiss() closes only the most
    /// recent spinner.
    /// </summary>
    private ProgressDialog progress;
    /// <summary>
    /// The last popup shown; Save, Submit, Cancel and Close handlers inside popups dismiss through
    /// this field rather than their own builder.
    /// </summary>
    private AlertDialog _dialog;
    /// <summary>
    /// Fraction of a full tank in quarter steps (0, 0.25, 0.5, 0.75, 1.0), set by the seek bar and
    /// read when completion is submitted.
    /// </summary>
    private decimal FuelLevel;
    /// <summary>
    /// Local store whose entries for this job are removed after a successful abort.
    /// </summary>
    private DatabaseService db = new DatabaseService();

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      SetContentView(Resource.Layout.JobProgress);

      // The code below reads Signatures, Assets and Customer without null checks, so the launching
      // screen must include them in the JSON.
      var stringContent = Intent.GetStringExtra("job") ?? "na";
      job = JsonConvert.DeserializeObject<Job>(stringContent);

      var txtGUID = FindViewById<TextView>(Resource.Id.txtGUID);
      var txtCustomer = FindViewById<TextView>(Resource.Id.txtCustomer);
      var txtStart = FindViewById<TextView>(Resource.Id.txtStart);
      var txtFinish = FindViewById<TextView>(Resource.Id.txtFinish);
      var txtMileage = FindViewById<TextView>(Resource.Id.txtMileage);
      Button btnComplete = FindViewById<Button>(Resource.Id.btnComplete);
      Button btnNote = FindViewById<Button>(Resource.Id.btnNote);
      Button btnAbort = FindViewById<Button>(Resource.Id.btnAbort);
      Button btnAdditional = FindViewById<Button>(Resource.Id.btnAdditional);
      ImageButton ibImages = FindViewById<ImageButton>(Resource.Id.btnImages);
      ImageButton ibSignature = FindViewById<ImageButton>(Resource.Id.btnSignature);


      // Hiding the viewer buttons when a list is empty means LoadSignature and LoadImages only run
      // when there is at least one item to show.
      if (job.Signatures.Count == 0)
      {
        ibSignature.Visibility = ViewStates.Gone;
      }

      if (job.Assets.Count == 0)
      {
        ibImages.Visibility = ViewStates.Gone;
      }

      // Each option opens a capture screen with the job id as a string and "additional" set to
      // "1", then finishes this activity.
      btnAdditional.Click += (s, e) =>
      {
        List<string> listContent = new List<string>();
        listContent.Add("Signature");
        listContent.Add("Before Images");
        listContent.Add("After Images");

        AlertDialog.Builder alert = new AlertDialog.Builder(this);
        var view = LayoutInflater.Inflate(Resource.Layout.PopupCodeList, null);
        ListView lvOptions = view.FindViewById<ListView>(Resource.Id.longListView);

        ArrayAdapter<string> adapter =
          new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, listContent);
        lvOptions.Adapter = adapter;
        lvOptions.ItemClick += (sender, i) =>
        {
          // Options are matched by their display text, so renaming an entry in listContent needs
          // the same change in these comparisons.
          if (lvOptions.GetItemAtPosition(i.Position).ToString() == "Signature")
          {
            var imageIntentSig = new Intent(this, typeof(SignatureActivity));
            imageIntentSig.PutExtra("jobId", job.Id.ToString());
            imageIntentSig.PutExtra("additional", "1");
            StartActivity(imageIntentSig);
            Finish();
          }

          if (lvOptions.GetItemAtPosition(i.Position).ToString() == "Before Images")
          {
            var imageIntent = new Intent(this, typeof(StartJobImagesActivity));
            imageIntent.PutExtra("jobId", job.Id.ToString());
            // imageState "1" means before images and "2" means after images; the completion flow
            // also uses "2".
            imageIntent.PutExtra("imageState", "1");
            imageIntent.PutExtra("additional", "1");
            StartActivity(imageIntent);
            Finish();
          }

          if (lvOptions.GetItemAtPosition(i.Position).ToString() == "After Images")
          {
            var imageIntent = new Intent(this, typeof(StartJobImagesActivity));
            imageIntent.PutExtra("jobId", job.Id.ToString());
            imageIntent.PutExtra("imageState", "2");
            imageIntent.PutExtra("additional", "1");
            StartActivity(imageIntent);
            Finish();
          }
        };

        alert.SetView(view);

        alert.SetCancelable(true);
        _dialog = alert.Show();
      };

      // Task.Run moves the viewer setup off the click handler, and LoadImages posts its dialog
      // work back with RunOnUiThread.
      ibImages.Click += async (s, e) =>
      {
        ShowProgress(this, "Loading...");
        await Task.Run(LoadImages);
      };

      ibSignature.Click += async (s, e) =>
      {
        ShowProgress(this, "Loading...");
        await Task.Run(LoadSignature);
      };

      txtGUID.Text = job.Identyfier;
      txtCustomer.Text = job.Customer.Name;
      txtStart.Text = job.StartFullAddress;
      txtFinish.Text = job.FinishFullAddress;
      txtMileage.Text = job.StartMileage;

      btnNote.Click += async (s, e) =>
      {
        AlertDialog.Builder alert = new AlertDialog.Builder(this);
        var view = LayoutInflater.Inflate(Resource.Layout.JobAddNote, null);
        EditText txtNote = view.FindViewById<EditText>(Resource.Id.txtNote);
        Button btnSave = view.FindViewById<Button>(Resource.Id.btnSave);
        
        btnSave.Click += async (sender, ex) =>
        {
          // At this point _dialog is the note popup shown below, so it closes before the request
          // starts.
          _dialog.Dismiss();
          
          RunOnUiThread(() => { ShowProgress(this, "Updating..."); });
            var jobHelper = new JobHelper();
            jobHelper.Job = new Job();
            jobHelper.Job.Id = job.Id;

            // An empty note becomes "n/a", so a note update always carries text; unlike abort, a
            // note is optional here.
            if (string.IsNullOrEmpty(txtNote.Text))
            {
              txtNote.Text = "n/a";
            }

            jobHelper.Notes = txtNote.Text;
            var api = new Api();


            // A missing position is sent as 0.0,0.0 rather than left out; the note update fills
            // the Start coordinates.
            var position = await GpsHelper.GetCurrentPosition();
            if (position == null)
            {
              jobHelper.Job.StartLatitude = 0.0;
              jobHelper.Job.StartLongitude = 0.0;
            }
            else
            {
              jobHelper.Job.StartLatitude = position.Latitude;
              jobHelper.Job.StartLongitude = position.Longitude;
            }

            // Only the id, the notes and the start coordinates are filled, so api/job receives a
            // partial job.
            var result = await api.Post("api/job", jobHelper);
            RunOnUiThread(() => { progress.Dismiss(); });

            if (result.isOK)
            {
              RunOnUiThread(() =>
              {
                Toast.MakeText(this, "Job Updated", ToastLength.Long).Show();
              });
            }
            else
            {
              RunOnUiThread(() =>
              {
                Toast.MakeText(this, "Something went wrong. Please try again", ToastLength.Long).Show();
              });
            }
          
        };
        alert.SetView(view);

        alert.SetCancelable(false);
        _dialog = alert.Show();
      };

      btnAbort.Click += async (s, e) =>
      {
        AlertDialog.Builder alert = new AlertDialog.Builder(this);
        var view = LayoutInflater.Inflate(Resource.Layout.JobAddNote, null);
        EditText txtNote = view.FindViewById<EditText>(Resource.Id.txtNote);
        Button btnSave = view.FindViewById<Button>(Resource.Id.btnSave);
        btnSave.Click += async (sender, ex) =>
        {
          // Abort requires notes: the popup stays open and the text box gets focus, so the user
          // can type and press Save again.
          if (string.IsNullOrEmpty(txtNote.Text))
          {
            RunOnUiThread(() => { Toast.MakeText(this, "Notes are required.", ToastLength.Long).Show(); });
            txtNote.RequestFocus();
            return;
          }

          _dialog.Dismiss();
          RunOnUiThread(() => { ShowProgress(this, "Aborting..."); });
            var jobHelper = new JobHelper();
            jobHelper.Job = new Job();
            jobHelper.Job.Id = job.Id;
            jobHelper.Notes = txtNote.Text;
            var api = new Api();

            var position = await GpsHelper.GetCurrentPosition();
            if (position == null)
            {
              jobHelper.Job.StartLatitude = 0.0;
              jobHelper.Job.StartLongitude = 0.0;
            }
            else
            {
              jobHelper.Job.StartLatitude = position.Latitude;
              jobHelper.Job.StartLongitude = position.Longitude;
            }

            // Abort sends the same fields as a note update, but to a different endpoint.
            var result = await api.Post("api/job/abort", jobHelper);
            RunOnUiThread(() => { progress.Dismiss(); });

            if (result.isOK)
            {
              RunOnUiThread(() => { Toast.MakeText(this, "Job Aborted", ToastLength.Long).Show(); });
              // Local entries whose SyncedId matches this job are removed one at a time by their
              // own Id, and only when the abort succeeded.
              foreach (var entry in db.GetEntries().Where(x => x.SyncedId == job.Id))
                db.RemoveSyncedEntries(entry.Id);
              var intent = new Intent(this, typeof(JobCompleteActivity));
              // NewTask together with ClearTask clears the existing task, so back from
              // JobCompleteActivity cannot return to this aborted job.
              intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
              StartActivityForResult(intent, 0);
              Finish();
            }
            else
            {
              RunOnUiThread(() =>
              {
                Toast.MakeText(this, "Something went wrong. Please try again", ToastLength.Long).Show();
              });
            }
        };

        alert.SetView(view);

        alert.SetCancelable(true);
        _dialog = alert.Show();
      };

      btnComplete.Click += async (s, e) =>
      {
        AlertDialog.Builder alert = new AlertDialog.Builder(this);
        // Completion takes two steps: this yes/cancel confirmation, then a details popup for fuel,
        // notes and submit.
        alert.SetMessage("Complete job ?");
        alert.SetPositiveButton("Yes", (senderAlert, argss) =>
        {
          RunOnUiThread(() =>
          {
            alert.Create().Hide();
          });
          AlertDialog.Builder completeAlert = new AlertDialog.Builder(this);
          var view = LayoutInflater.Inflate(Resource.Layout.JobCompleteAdd, null);
          TextView txtJobId = view.FindViewById<TextView>(Resource.Id.txtGUID);
          TextView txtFuelText = view.FindViewById<TextView>(Resource.Id.txtFuelLevel);
          SeekBar sbFuel = view.FindViewById<SeekBar>(Resource.Id.sbFuel); 
          EditText txtNotes = view.FindViewById<EditText>(Resource.Id.txtNotes);
          Button btnSubmit = view.FindViewById<Button>(Resource.Id.btnNote);
          Button btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);

          CheckBox fuelAdded = view.FindViewById<CheckBox>(Resource.Id.cbFuelAdded);

          txtJobId.Text = job.Identyfier;
          // Reset every time the details popup opens, so a fuel level from an earlier, cancelled
          // attempt is not reused.
          FuelLevel = 0.0M;
          txtFuelText.Text = string.Format("Fuel level is {0}%",0);
          // The 0–100 seek value is rounded up to a quarter: 0 gives 0, 1–25 gives 0.25, 26–50
          // gives 0.5, 51–75 gives 0.75 and 76–100 gives 1.0. For example, 40 shows "Fuel level is
          // 50%" and sets FuelLevel to 0.5.
          sbFuel.ProgressChanged += (sender, args) =>
          {
            var progress = args.Progress;
            if (progress == 0)
            {
              txtFuelText.Text = string.Format("Fuel level is {0}%",0);
              FuelLevel = 0.0M;
            }

            if (progress <= 25 && progress > 0)
            {
              txtFuelText.Text = string.Format("Fuel level is {0}%",25);
              FuelLevel = 0.25M;
            }

            if (progress >= 26 && progress <= 50)
            {
              txtFuelText.Text = string.Format("Fuel level is {0}%",50);
              FuelLevel = 0.5M;
            }

            if (progress >= 51 && progress <= 75)
            {
              txtFuelText.Text = string.Format("Fuel level is {0}%",75);
              FuelLevel = 0.75M;
            }

            if (progress >= 76 && progress <= 100)
            {
              txtFuelText.Text = string.Format("Fuel level is {0}%",100);
              FuelLevel = 1.0M;
            }
          };
          txtNotes.Text = "";

          btnSubmit.Click += async (sender, ex) =>
          {
            // The required-field check reads txtMileage from the main layout, not a popup field,
            // and that same text is sent as FinishMileage.
            if (string.IsNullOrEmpty(txtMileage.Text))
            {
                RunOnUiThread(() => { Toast.MakeText(this, "All fields are required", ToastLength.Long).Show(); });
              return;
            }

            _dialog.Dismiss();
            RunOnUiThread(() => { ShowProgress(this, "Updating..."); });
            Api api = new Api();

            
              var jobHelper = new JobHelper();

              jobHelper.Job = new Job();
              jobHelper.Job.Id = job.Id;

              jobHelper.Notes = txtNotes.Text; 

              // Unlike note and abort, completion fills the Finish coordinates, again using 0.0
              // when there is no position.
              var position = await GpsHelper.GetCurrentPosition();
              if (position == null)
              {
                jobHelper.Job.FinishLatitude = 0.0;
                jobHelper.Job.FinishLongitude = 0.0;
              }
              else
              {
                jobHelper.Job.FinishLatitude = position.Latitude;
                jobHelper.Job.FinishLongitude = position.Longitude;
              }
              
              // The finish mileage is the text shown in txtMileage, which OnCreate set from
              // job.StartMileage.
              jobHelper.Job.FinishMileage = txtMileage.Text;
              jobHelper.Job.FinishFuelLevel = FuelLevel;
              jobHelper.Job.WasFuelAdded = fuelAdded.Checked;
              var response = await api.Post("api/job/complete", jobHelper);
              RunOnUiThread(() => { progress.Dismiss(); });
              Console.WriteLine(response.Content);
            
            if (response.isOK)
            {
              var intent = new Intent(this, typeof(StartJobImagesActivity));
              // On success the response body is passed as the jobId for the after-images screen,
              // so the endpoint has to return the job id as its content.
              intent.PutExtra("jobId", response.Content);
              intent.PutExtra("imageState", "2");
              StartActivity(intent);
              Finish();
            }
            else
            {
              RunOnUiThread(() =>
              {
                // On failure the raw response content is shown to the user as the error message.
                Toast.MakeText(this, response.Content, ToastLength.Long).Show();
              });
            }
          };

          // Cancel only closes the details popup; FuelLevel and the server state are left as they
          // are.
          btnCancel.Click += (sender, ex) => { _dialog.Dismiss(); };



          completeAlert.SetView(view);
          completeAlert.SetCancelable(false);
          _dialog = completeAlert.Show();
        });
        alert.SetNeutralButton("Cancel",
          delegate { Toast.MakeText(this, "Cancelled!", ToastLength.Short).Show(); });
        alert.SetTitle("Confirm");
        alert.Create().Show();
      };

    }

    /// <summary>
    /// Runs on a worker thread via Task.Run. It builds a pager over job.Assets, then queues the
    /// dialog show and the spinner dismiss on the UI thread in that order, so the spinner closes
    /// after the viewer appears.
    /// </summary>
    private void LoadImages()
    {
      AlertDialog.Builder alert = new AlertDialog.Builder(this);
      var items = job.Assets;
      ViewPager viewPager = new ViewPager(this);
      ImageAdapter adapter = new ImageAdapter(this, items);
      viewPager.Adapter = adapter;

      alert.SetPositiveButton("Close", (senderAlert, argss) =>
      {
        _dialog.Dismiss();
      });
      alert.SetView(viewPager);
      alert.SetCancelable(false);

      RunOnUiThread(() =>
      {
        _dialog = alert.Show();
      });
      RunOnUiThread(() => { progress.Dismiss(); });
    }

    /// <summary>
    /// Shows only the first signature. Its Endpoint is wrapped in an Asset so the same ImageAdapter
    /// used for job images can display it; the adapter is attached on the UI thread before the
    /// dialog is queued.
    /// </summary>
    private void LoadSignature()
    {
      List<Asset> items = new List<Asset>();
      items.Add(new Asset(){EndPoint = job.Signatures.FirstOrDefault().Endpoint});

      AlertDialog.Builder alert = new AlertDialog.Builder(this);
      ViewPager viewPager = new ViewPager(this);
      ImageAdapter adapter = new ImageAdapter(this, items);

      RunOnUiThread(() =>
      {
        viewPager.Adapter = adapter;
      });
      alert.SetPositiveButton("Close", (senderAlert, argss) =>
      {
        _dialog.Dismiss();
      });
      alert.SetView(viewPager);
      alert.SetCancelable(false);

      RunOnUiThread(() =>
      {
        _dialog = alert.Show();
      });
      RunOnUiThread(() => { progress.Dismiss(); });
    }

    /// <summary>
    /// Creates a new non-cancelable spinner and stores it in the shared field. It has to run on the
    /// UI thread, so background callers wrap it in RunOnUiThread.
    /// </summary>
    private void ShowProgress(Activity context, string message)
    {
      progress = new ProgressDialog(context);
      progress.Indeterminate = true;
      progress.SetProgressStyle(ProgressDialogStyle.Spinner);
      progress.SetMessage(message);
      progress.SetCancelable(false);
      progress.Show();
    }

    /// <summary>
    /// The base method is not called, so back only leaves this screen through the Finish calls in
    /// the branches below, after the pending-jobs request finishes.
    /// </summary>
    public override async void OnBackPressed()
    {
      RunOnUiThread(() =>
      {
        ShowProgress(this, "Please wait...");
      });

      var api = new Api();
      // A GET with no body; the user id comes from locally stored user data and goes into the
      // query string.
      var response =
        await api.Post($"api/job/checkPending?userId={LocalData.GetUserData().UserId}", null, Api.HttpMethod.Get);
      
      
      RunOnUiThread(() =>
      {
        progress.Dismiss();
      });
      
      if (response.isOK)
      {
        // A non-null list of pending jobs is serialized again and passed as the "job" extra. Empty
        // content or a null result opens the main screen without extras.
        if (!string.IsNullOrEmpty(response.Content))
        {
          var jobs = JsonConvert.DeserializeObject<List<Job>>(response.Content);
          if (jobs != null)
          {
            var intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("job", JsonConvert.SerializeObject(jobs));
            StartActivity(intent);
            Finish();
          }
          else
          {
            StartActivity(typeof(MainActivity));
            Finish();
          }
        }
        else
        {
          StartActivity(typeof(MainActivity));
          Finish();
        }
      }
      else
      {
        // Any non-OK response clears the stored user data and token before opening the login
        // screen.
        LocalData.AddData("UserData", null);
        LocalData.AddData("token", null);
        StartActivity(typeof(LoginActivity));
        Finish();
      }
    }
  }
}
