/*
 * Pushes each stored job's photos and signatures to the server as an Android scheduled job.
 * OnStartJob hands the work to a thread-pool task and returns at once, so the task has to call
 * JobFinished on each way out. A first pass takes entries with a positive SyncedId, uploads each
 * unsynced file, posts the returned URL to the job API and saves progress after each item. A
 * second pass reads the database again. For lists that are fully reported, it deletes the local
 * files and blanks the lists, marks the entries with no list left pending synced, then clears them
 * and broadcasts an upload count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Widget;
using TalvoLin.Context;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System.IO;

namespace TalvoLin.Droid.Helpers
{
    /// <summary>
    /// Android starts JobScheduler services only when they require BIND_JOB_SERVICE; Name fixes the
    /// Java class name the service is registered under.
    /// </summary>
    [Service(Name = "com.talvolin.sys.SyncService", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class Scheduler : JobService
    {
        public override bool OnStartJob(JobParameters jobParams)
        {
            // A new receiver is registered on every job start; it is the target of the summary
            // broadcast sent at the end of the second pass.
            this.RegisterReceiver(new MainActivity.MyBroadcastReceiver(), new IntentFilter(MainActivity.MyBroadcastReceiver.ACTION_UPDATE_GUI));

            Intent broadcastIntent = new Intent();
            broadcastIntent.SetAction(MainActivity.MyBroadcastReceiver.ACTION_UPDATE_GUI);

            // The 60 000 ms limit is checked only as the task starts, through Task.Run and the
            // first line of the task; it does not stop uploads already under way.
            CancellationTokenSource cts = new CancellationTokenSource(60000);

            var db = new DatabaseService();
            Task.Run(async () =>
            {
                cts.Token.ThrowIfCancellationRequested();

                // Without a connection the job ends at once; the false argument to JobFinished
                // asks the system not to reschedule it. The toast is shown from the main looper.
                if (!NetworkCheck.isConnected())
                {
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => Toast.MakeText(this, "Check your internet connection and start again.", ToastLength.Long).Show());

                    JobFinished(jobParams, false);

                    return;
                }

                var api = new Api();
                var entries = db.GetEntries();

                var totalImageCount = 0;

                if (entries.Count > 0)
                {
                    // Only entries with a positive SyncedId are handled, since that value is sent
                    // as the server jobId; the others wait for a later run.
                    foreach (var entry in entries.Where(x => x.SyncedId > 0))
                    {

                        if (!string.IsNullOrEmpty(entry.Images))
                        {

                            var images = JsonConvert.DeserializeObject<List<Asset>>(entry.Images);

                            if (images.Count > 0)
                            {
                                // Connectivity is checked again before each file, so a dropped
                                // connection ends the job between uploads; items already saved as
                                // synced are skipped on the next run.
                                foreach (var image in images.Where(x => !x.Synced))
                                {
                                    if (!NetworkCheck.isConnected())
                                    {
                                        JobFinished(jobParams, false);

                                        return;
                                    }

                                    // A null or empty URL skips the image without an error report,
                                    // leaving it unsynced.
                                    var blobUrl = await FileUploadHelper.UploadToBlob(image.EndPoint);

                                    if (!string.IsNullOrEmpty(blobUrl))
                                    {
                                        // The server state is 2 for an image whose ImgState is
                                        // Finish and 0 for every other state.
                                        var imgState = 0;
                                        if (image.ImgState == ImgState.Finish)
                                            imgState = 2;

                                        var response =
                                            await
                                                api.Post(
                                                    $"api/job/images?jobId={entry.SyncedId}&url={Uri.EscapeDataString(blobUrl)}&comment={Uri.EscapeDataString(image.Comments ?? string.Empty)}&state={imgState}",
                                                    null,
                                                    Api.HttpMethod.Post);
                                        // The flag is set on the in-memory list and the whole list
                                        // is written back right away, so the progress is kept if a
                                        // later upload in the same entry fails or the job stops.
                                        if (response.isOK)
                                        {
                                            image.Synced = true;
                                            totalImageCount++;
                                            entry.Images = JsonConvert.SerializeObject(images);

                                            db.UpdateEntry(entry.Id, images, null);
                                        }
                                        else
                                        {
                                            // A rejected post is sent to App Center as an empty
                                            // exception carrying the request path; the item stays
                                            // unsynced and is tried again on a later run.
                                            Exception e = new Exception();
                                            var properties = new Dictionary<string, string>
                                                                 {
                                                                     {
                                                                         "Error",
                                                                         $"api/job/images?jobId={entry.SyncedId}&url={blobUrl}&comment={image.Comments}&state={imgState}"
                                                                     }
                                                                 };
                                            Crashes.TrackError(e, properties);
                                        }
                                    }
                                }

                                // ImagesSynced is set only when no image is left unsynced,
                                // including images whose upload returned an empty URL.
                                if (images.Where(x => !x.Synced).Count() == 0)
                                {
                                    entry.ImagesSynced = true;

                                    db.UpdateEntryByModel(entry);
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(entry.Signatures))
                        {
                            var signatures = JsonConvert.DeserializeObject<List<Signature>>(entry.Signatures);

                            if (signatures.Count > 0)
                            {
                                foreach (var signature in signatures.Where(x => !x.Synced))
                                {
                                    if (!NetworkCheck.isConnected())
                                    {
                                        JobFinished(jobParams, false);

                                        return;
                                    }

                                    var blobUrl = await FileUploadHelper.UploadToBlob(signature.Endpoint);

                                    if (!string.IsNullOrEmpty(blobUrl))
                                    {
                                        var response =
                                            await
                                                api.Post(
                                                    $"api/job/addsignature?jobId={entry.SyncedId}&url={Uri.EscapeDataString(blobUrl)}&name={Uri.EscapeDataString(signature.Name ?? string.Empty)}",
                                                    null,
                                                    Api.HttpMethod.Post);
                                        if (response.isOK)
                                        {
                                            signature.Synced = true;
                                            // Signatures add to the same totalImageCount, so the
                                            // broadcast count covers both kinds of file.
                                            totalImageCount++;
                                            entry.Signatures = JsonConvert.SerializeObject(signatures);

                                            db.UpdateEntry(entry.Id, null, signatures);
                                        }
                                        else
                                        {
                                            Exception e = new Exception();
                                            var properties = new Dictionary<string, string>
                                                                 {
                                                                     {
                                                                         "Error",
                                                                         $"api/job/addsignature?jobId={entry.SyncedId}&url={blobUrl}&name={signature.Name}"
                                                                     }
                                                                 };
                                            Crashes.TrackError(e, properties);
                                        }
                                    }
                                }

                                if (signatures.Where(x => !x.Synced).Count() == 0)
                                {
                                    entry.SignaturesSynced = true;

                                    db.UpdateEntryByModel(entry);
                                }
                            }
                        }
                    }
                }

                // The entries are read again so the ImagesSynced and SignaturesSynced flags saved
                // in the first pass are seen here.
                var updatedEntries = db.GetEntries();

                if (updatedEntries.Count > 0)
                {
                    foreach (var entry in updatedEntries.Where(x => x.SyncedId > 0))
                    {

                        // Local photo files are deleted only once every photo in the entry has
                        // been reported; the list is then blanked and its flag cleared for later
                        // photos. The entry is marked Synced only when no signature is left; the
                        // block below blanks the signatures once they are all reported.
                        if (entry.ImagesSynced)
                        {
                            var images = JsonConvert.DeserializeObject<List<Asset>>(entry.Images);

                            foreach (var image in images)
                            {
                                File.Delete(image.EndPoint);
                            }

                            entry.Images = "";
                            entry.ImagesSynced = false;
                            entry.Synced = string.IsNullOrEmpty(entry.Signatures);
                        }

                        if (entry.SignaturesSynced)
                        {
                            var signatures = JsonConvert.DeserializeObject<List<Signature>>(entry.Signatures);

                            foreach (var signature in signatures)
                            {
                                File.Delete(signature.Endpoint);
                            }

                            entry.Signatures = "";
                            entry.SignaturesSynced = false;
                            entry.Synced = string.IsNullOrEmpty(entry.Images);
                        }
                        // Each entry with a positive SyncedId is saved again, whether or not
                        // either flag changed.
                        db.UpdateEntryByModel(entry);


                    }
                    // The clear runs after all entries are saved, and the broadcast follows it;
                    // both are skipped when the database returns no entries.
                    db.ClearSyncedEntries();
                    broadcastIntent.PutExtra("data", $"Uploaded images: {totalImageCount}");
                    SendBroadcast(broadcastIntent);

                }


                JobFinished(jobParams, false);
            }, cts.Token).ContinueWith(
                task =>
                {
                    // A faulted task still ends the job here; a cancelled task does not pass this
                    // check.
                    if (!task.IsCanceled && task.IsFaulted)
                    {
                        JobFinished(jobParams, false);
                    }
                });

            // True tells the system the work goes on in the background task, which closes the job
            // through JobFinished.
            return true;
        }

        public override bool OnStopJob(JobParameters jobParams)
        {
            // False asks the system not to reschedule the job when it stops it early; the running
            // task is not cancelled here.
            return false;
        }
    }
}
