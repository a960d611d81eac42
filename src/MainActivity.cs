/*
 * Main screen for a signed-in user. It fills the navigation drawer header from locally stored user
 * data, shows any pending jobs passed in as a JSON extra, and routes the button and drawer
 * actions. Starting a new job and signing out both leave this screen by finishing it, while sync
 * hands the upload to the system JobScheduler when local database entries exist. A nested
 * broadcast receiver reacts to sync results by showing the received text and opening another
 * activity. Xamarin.Essentials is initialised in OnCreate and gets permission results through the
 * override at the end.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using TalvoLin.Droid.Activities;
using TalvoLin.Droid.Helpers;
using TalvoLin.Context;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Xamarin.Essentials;

namespace TalvoLin.Droid
{
    [Activity(Label = "", Theme = "@style/AppTheme.NoActionBar", MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, NavigationView.IOnNavigationItemSelectedListener
    {
        /// <summary>
        /// Raw JSON from the "job" intent extra, kept after OnCreate so the activity still holds
        /// what it was started with.
        /// </summary>
        string jobObjectJson;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials needs this call before its APIs are used, and the permission
            // forwarding in OnRequestPermissionsResult completes the pairing.
            Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            FloatingActionButton fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
            fab.Click += FabOnClick;
            DrawerLayout drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            ActionBarDrawerToggle toggle = new ActionBarDrawerToggle(this, drawer, toolbar, Resource.String.navigation_drawer_open, Resource.String.navigation_drawer_close);
            drawer.AddDrawerListener(toggle);
            // Syncs the toolbar's drawer icon with the drawer's current open or closed state after
            // the listener is attached.
            toggle.SyncState();
            NavigationView navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            View headerNavView = navigationView.GetHeaderView(0);
            UserDataResponse userData = LocalData.GetUserData();
            TextView _txtNavEmail = headerNavView.FindViewById<TextView>(Resource.Id.txtNavEmail);
            _txtNavEmail.Text = userData.UserEmail;
            TextView _txtNavUsername = headerNavView.FindViewById<TextView>(Resource.Id.txtNavUsername);
            _txtNavUsername.Text = userData.Username;
            navigationView.SetNavigationItemSelectedListener(this);


            TextView _txtListJobsTitle = FindViewById<TextView>(Resource.Id.txtListJobsTitle);
            TextView _txtNoJob = FindViewById<TextView>(Resource.Id.txtNoJob);
            ListView lstPendingJobs = FindViewById<ListView>(Resource.Id.lstPendingJobs);
            // The list title starts hidden and is shown only when at least one job is deserialized
            // below.
            _txtListJobsTitle.Visibility = ViewStates.Gone;


            // A missing extra becomes an empty string, so it takes the same no-job path as an
            // empty value.
            jobObjectJson = Intent.GetStringExtra("job") ?? "";

            if (!string.IsNullOrEmpty(jobObjectJson))
            {
                List<Job> jobArray = JsonConvert.DeserializeObject<List<Job>>(jobObjectJson);
                // The JSON text "null" gives a null list and "[]" gives an empty one, and both
                // show the no-job message. A one-element array such as [{...}] fills the list
                // through PendingJobsAdapter.
                if (jobArray != null && jobArray.Count() > 0)
                {
                    _txtNoJob.Visibility = ViewStates.Gone;
                    lstPendingJobs.Visibility = ViewStates.Visible;
                    _txtListJobsTitle.Visibility = ViewStates.Visible;
                    PendingJobsAdapter listAdapter = new PendingJobsAdapter(this, jobArray);
                    lstPendingJobs.Adapter = listAdapter;
                }
                else
                {
                    _txtNoJob.Visibility = ViewStates.Visible;
                    lstPendingJobs.Visibility = ViewStates.Gone;
                    _txtListJobsTitle.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                _txtNoJob.Visibility = ViewStates.Visible;
                lstPendingJobs.Visibility = ViewStates.Gone;
                _txtListJobsTitle.Visibility = ViewStates.Gone;
            }


        }

        public override void OnBackPressed()
        {
            DrawerLayout drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            if (drawer.IsDrawerOpen(GravityCompat.Start))
            {
                drawer.CloseDrawer(GravityCompat.Start);
            }
        }

        private void FabOnClick(object sender, EventArgs eventArgs)
        {
            StartJob();
        }

        public bool OnNavigationItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            if (id == Resource.Id.nav_newJob)
            {
                StartJob();
            }
            else if (id == Resource.Id.nav_about)
            {
                // This item signs the user out. It clears the stored user data and token, opens
                // the login screen and finishes this activity so Back cannot return to it.
                LocalData.AddData("UserData", null);
                LocalData.AddData("token", null);
                StartActivity(typeof(LoginActivity));
                Finish();
            }
            else if (id == Resource.Id.nav_sync)
            {
                var _dbService = new DatabaseService();
                List<DatabaseService.EntryTable> records = _dbService.GetEntries();
                // Sync runs only when the local database holds at least one entry, and otherwise
                // the user is told there is nothing to sync.
                if (records.Count > 0)
                {
                    JobScheduler jobScheduler = (JobScheduler)GetSystemService(JobSchedulerService);
                    // Any pending job of this app counts, so a second sync request while one is
                    // queued only shows the in-progress message.
                    int jobCount = jobScheduler.AllPendingJobs.Count;
                    if (jobCount == 0)
                    {
                        // The job uses the fixed id 1 and the Scheduler service type, and it may
                        // run on any network type.
                        var builder = JobSchedulerHelpers.CreateJobBuilderUsingJobId<Scheduler>(this, 1);
                        builder.SetRequiredNetworkType(NetworkType.Any);
                        JobInfo jobInfo = builder.Build();
                        jobScheduler.Schedule(jobInfo);

                        Toast.MakeText(this, "Sync started", ToastLength.Short).Show();
                    }
                    else
                    {
                        Toast.MakeText(this, "Sync in progress...", ToastLength.Short).Show();
                    }
                }
                else
                {
                    Toast.MakeText(this, "Nothing to sync", ToastLength.Short).Show();
                }
            }


            // Every selected item ends by closing the drawer. Returning true marks the item as
            // handled, so the navigation view shows it as selected.
            DrawerLayout drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            drawer.CloseDrawer(GravityCompat.Start);

            return true;
        }



        [BroadcastReceiver]
        public class MyBroadcastReceiver : BroadcastReceiver
        {
            public const string ACTION_UPDATE_GUI = "com.talvolin.sys.BroadcastAction";

            /// <summary>
            /// Shows the "data" extra of the incoming broadcast as a long toast, then opens
            /// SyncedActivity from the receiver's context.
            /// </summary>
            public override void OnReceive(Android.Content.Context context, Intent intent)
            {
                string data = intent.GetStringExtra("data");
                Toast.MakeText(context, data, ToastLength.Long).Show();
                // The synced entries are cleared and the job list is read again with the uploads.
                context.StartActivity(typeof(SyncedActivity));
            }
        }

        /// <summary>
        /// Shows a modal alert titled "Sync completed" with the given text, and its single OK
        /// button dismisses it.
        /// </summary>
        public void ShowMessage(string msg)
        {
            var alertDialog = new Android.App.AlertDialog.Builder(this);

            var alert = alertDialog.Create();
            alert.SetTitle("Sync completed");
            alert.SetMessage(msg);
            alert.SetButton("OK", (c, ev) =>
            {
                alert.Dismiss();
            });
            alert.Show();
        }

        private void StartJob()
        {
            UserDataResponse userData = LocalData.GetUserData();
            List<Customer> customers = userData.Customers;

            // A new job needs at least one customer in the stored user data. With a null or empty
            // list, the user sees a toast and stays on this screen.
            if (customers == null || customers.Count() == 0)
            {
                Toast.MakeText(this, "Customers are not setup", ToastLength.Long).Show();
                return;
            }

            StartActivity(typeof(StartNewJobActivity));
            // Finishing removes this screen from the back stack once the new job screen opens.
            Finish();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials gets the permission results first so its pending permission
            // requests can complete, then the base activity handles them as usual.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
