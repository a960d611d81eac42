/*
 * After a job, the Continue button shows a spinner that cannot be cancelled, asks the server
 * whether the stored user has a pending job, and dismisses the spinner. It then opens
 * MainActivity, passing the returned content as the "job" extra when it is not empty. With no
 * content, or when the request fails, it opens MainActivity with the clear-top and new-task flags
 * and no job. The back button does nothing.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Widget;
using System;
using Android.Content;
using Android.Content.PM;
using TalvoLin.Droid.Helpers;

namespace TalvoLin.Droid.Activities
{
    [Activity(Label = "JobCompleteActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class JobCompleteActivity : Activity
    {
        /// <summary>
        /// Set by ShowProgress and dismissed after the server call returns, so ShowProgress must
        /// run first.
        /// </summary>
        ProgressDialog progress;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.job_complete);

            var btnContinue = FindViewById<Button>(Resource.Id.btnContinue);

            btnContinue.Click += async delegate
            {
                RunOnUiThread(() =>
                {
                    //Show progress bar
                    ShowProgress(this, "Checking for jobs...");
                });

                Api api = new Api();
                
                // The user id comes from local storage, and the call is awaited so the UI stays
                // responsive while the spinner shows.
                Api.HttpClientResponse result = await api.Post($"api/job/checkPending?userId={LocalData.GetUserData().UserId}", null, Api.HttpMethod.Get);

                RunOnUiThread(() =>
                {
                    progress.Dismiss();
                });

                if (result.isOK)
                {
                    // An empty body means no pending job, so the user returns to the main screen
                    // with the stack cleared.
                    if (string.IsNullOrEmpty(result.Content))
                    {
                        var intent = new Intent(this, typeof(MainActivity));
                        intent.AddFlags(ActivityFlags.ClearTop|ActivityFlags.NewTask);
                        StartActivityForResult(intent, 0);
                        Finish();
                    }
                    else
                    {
                        // The raw response content is handed to MainActivity unchanged under the
                        // "job" key.
                        var intent = new Intent(this, typeof(MainActivity));
                        intent.PutExtra("job", result.Content);
                        StartActivity(intent);
                        Finish();
                    }
                }
                else
                {
                    //Error ocurred, take user to main manu without job.
                    // A failed request leads to the same result as having no job.
                    var intent = new Intent(this, typeof(MainActivity));
                    intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                    StartActivityForResult(intent, 0);
                    Finish();
                }
            };
        }

        private void ShowProgress(Activity context, string message)
        {
            // Not cancellable, so the user cannot dismiss it while the request runs.
            progress = new ProgressDialog(context);
            progress.Indeterminate = true;
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage(message);
            progress.SetCancelable(false);
            progress.Show();
        }

        /// <summary>
        /// Not calling the base method keeps the back button from leaving this screen.
        /// </summary>
        public override void OnBackPressed()
        {
        }
    }
}
