/*
 * Clears finished local entries, then asks the server for pending jobs and sends the user on.
 * OnCreate deletes entries with neither images nor signatures, then every entry the service
 * reports as synced, shows a toast, and calls GetProgressTasks. Because GetProgressTasks is async
 * void, OnCreate returns before the request completes. A successful response opens MainActivity,
 * adding the job list as JSON in the "job" extra when the content deserializes to a list. A failed
 * response clears the stored user data and token and opens LoginActivity. Each path finishes this
 * activity.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static TalvoLin.Droid.Helpers.DatabaseService;

namespace TalvoLin.Droid.Activities
{
    [Activity(Label = "SyncedActivity")]
    public class SyncedActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var db = new Helpers.DatabaseService();

            // A pending entry is removed only when it holds no file left to upload.
            foreach (var item in db.GetEntries().Where(x => string.IsNullOrEmpty(x.Images) && string.IsNullOrEmpty(x.Signatures)))
            {
                db.RemoveSyncedEntries(item.Id);
            }

            // Second pass removes whatever the service reports as already synced.
            foreach (var item in db.GetSyncedEntries())
            {
                db.RemoveSyncedEntries(item.Id);
            }
            Toast.MakeText(this, "Removed", ToastLength.Short).Show();

            GetProgressTasks();
        }

        private async void GetProgressTasks()
        {
            var api = new Helpers.Api();

            // The user id is read from locally stored user data; the request carries no body.
            var result = await api.Post($"api/job/checkPending?userId={Helpers.LocalData.GetUserData().UserId}", null, Helpers.Api.HttpMethod.Get);

            if (result.isOK)
            {
                if (!String.IsNullOrEmpty(result.Content))
                {
                    var jobs = JsonConvert.DeserializeObject<List<TalvoLin.Context.Job>>(result.Content);
                    // Content of "[]" still yields an empty, non-null list, so it is forwarded;
                    // only content such as "null" reaches the else branch.
                    if (jobs != null)
                    {
                        var intent = new Android.Content.Intent(this, typeof(MainActivity));
                        intent.PutExtra("job", JsonConvert.SerializeObject(jobs));
                        this.StartActivity(intent);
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
                // A failed check clears the stored session before returning to login.
                Helpers.LocalData.AddData("UserData", null);
                Helpers.LocalData.AddData("token", null);
                StartActivity(typeof(LoginActivity));
                Finish();
            }
        }
    }
}
