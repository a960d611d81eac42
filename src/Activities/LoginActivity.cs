/*
 * Shows a login form and, at start-up, reuses a stored session whose token expiry date is still
 * after today's GMT date by asking the server for pending jobs before opening MainActivity. The
 * button handler checks permissions, connectivity and non-empty fields, shows a spinner, then runs
 * Login on a background task; a successful token request hands off to GetProgressTasks. The shared
 * progress field holds the dialog that GetProgressTasks and Login dismiss, so ShowProgress must
 * run before either of them finishes. A failed job check clears the stored user data and token and
 * restarts this activity.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Content;
using TalvoLin.Droid.Helpers;
using TalvoLin.Context;
using Android;
using Android.Content.PM;
using System.Threading.Tasks;
using System.Net;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using Microsoft.AppCenter;

namespace TalvoLin.Droid.Activities
{
    [Activity(Label = "TalvoLin", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : Activity
    {
        Button btnLogin;
        EditText txtUsername;
        EditText txtPassword;
        /// <summary>
        /// Holds only the most recent dialog from ShowProgress; each call replaces it, and every
        /// Dismiss acts on whichever dialog it holds at that moment.
        /// </summary>
        ProgressDialog progress;
        Api api = new Api();
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var userData = LocalData.GetUserData();

            // Set our view from the "mainlogin" layout resource
            SetContentView(Resource.Layout.mainlogin);

            AppCenter.Start("APP_CENTER_SECRET_PLACEHOLDER",
                   typeof(Analytics), typeof(Crashes));
            btnLogin = FindViewById<Button>(Resource.Id.button1);
            txtUsername = FindViewById<EditText>(Resource.Id.editText2);
            txtPassword = FindViewById<EditText>(Resource.Id.editText1);
            btnLogin.Enabled = false;

            if (userData != null)
            {
                // Compares calendar dates only, so a token expiring later today counts as expired:
                // expiry on the 10th with today the 10th is not greater, and the plain form is
                // shown.
                if (userData.TokenExpire.Date > DateTimeExtension.GetGmtDateTime().Date)
                {
                    RunOnUiThread(() =>
                    {
                        ShowProgress(this, "Checking for jobs...");
                    });

                    // GetProgressTasks returns at its first await, so the button below is enabled
                    // again before the job check completes.
                    GetProgressTasks();
                }
            }

            btnLogin.Enabled = true;
            btnLogin.Click += delegate
            {
                // CheckPermissions returns false whenever it has to prompt, so the user must press
                // the button again after granting.
                if (!CheckPermissions())
                {
                    Toast.MakeText(this, "All permissions are required to continue.", ToastLength.Long).Show();
                    return;
                }

                if (!NetworkCheck.isConnected())
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Please check your internet connection", ToastLength.Long).Show();

                    });
                    return;
                }

                if (string.IsNullOrEmpty(txtUsername.Text) || string.IsNullOrEmpty(txtPassword.Text))
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Username or password is empty", ToastLength.Long).Show();
                    });
                    return;
                }

                RunOnUiThread(() =>
                {
                    ShowProgress(this, "Logging in...");
                });

                // Login runs off the UI thread, which is why its toasts and dismissals are posted
                // back through RunOnUiThread.
                Task t = new Task(() =>
                {
                    Login();
                });
                t.Start();
            };
        }

        private bool CheckPermissions()
        {
            bool granted = false;
            string[] permission = new string[] { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation, Manifest.Permission.Camera, Manifest.Permission.WriteExternalStorage };

            // If any one of these three is not granted, all four permissions are requested with
            // request code 0 and false is returned at once; the prompt's outcome is not awaited
            // here.
            if (CheckSelfPermission(Manifest.Permission.AccessFineLocation) != Permission.Granted || CheckSelfPermission(Manifest.Permission.Camera) != Permission.Granted
            || CheckSelfPermission(Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                RequestPermissions(permission, 0);
                return granted;
            }

            if (CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted && CheckSelfPermission(Manifest.Permission.Camera) == Permission.Granted
            && CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted)
            {
                granted = true;
            }

            return granted;
        }

        private void ShowProgress(Activity context, string message)
        {
            progress = new ProgressDialog(context);
            progress.Indeterminate = true;
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage(message);
            progress.SetCancelable(false);
            progress.Show();
        }

        private async void GetProgressTasks()
        {
            var userData = LocalData.GetUserData();
            // Reads Username and UserId from the stored user, so LocalData must already hold a
            // user when this is called.
            AppCenter.SetUserId($"User: {userData.Username}, Id: {userData.UserId}, App version: {LocalData.APP_VERSION}");

            // A GET with a null body sent through api.Post; the spinner is dismissed once any
            // response arrives, success or not.
            var response = await api.Post($"api/job/checkPending?userId={LocalData.GetUserData().UserId}", null, Api.HttpMethod.Get);
            RunOnUiThread(() =>
            {
                progress.Dismiss();
            });

            // Non-empty content that deserializes to a list is passed to MainActivity as JSON in
            // the "job" extra; a null list or empty content opens MainActivity without it. Every
            // branch calls Finish so this screen leaves the back stack.
            if (response.isOK)
            {
                if (!string.IsNullOrEmpty(response.Content))
                {
                    var jobs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Job>>(response.Content);
                    if (jobs != null)
                    {
                        var intent = new Intent(this, typeof(MainActivity));
                        intent.PutExtra("job", Newtonsoft.Json.JsonConvert.SerializeObject(jobs));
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
                // Clearing both keys means the restarted LoginActivity finds no user data in
                // OnCreate and shows the plain form.
                LocalData.AddData("UserData", null);
                LocalData.AddData("token", null);
                StartActivity(typeof(LoginActivity));
                Finish();
            }
        }

        async void Login()
        {
            // Both fields are trimmed, so surrounding spaces typed by the user are not sent.
            var response = await api.GetToken(txtUsername.Text.Trim(), txtPassword.Text.Trim());
            if (response.isOK)
            {
                GetProgressTasks();
                return;
            }
            else if (response.StatusCode == HttpStatusCode.RequestTimeout.ToString())
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Request timeout. Check your internet connection", ToastLength.Long).Show();
                });
                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                });

                return;
            }

            // Any other failure is reported as wrong credentials.
            RunOnUiThread(() =>
            {
                progress.Dismiss();
            });
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, "Incorrect login details. Please try again", ToastLength.Long).Show();
            });
        }

        /// <summary>
        /// Leaving the override empty makes the back button do nothing on this screen.
        /// </summary>
        public override void OnBackPressed()
        {
            // do nothing. disable back button
        }
    }
}
