/*
 * Exercises the sync menu, which uploads queued images and signatures, sends them to the fleet API
 * and clears the local entries. QueueImageAndSignature builds the shared state: an empty queue,
 * one new job, a captured picture queued as an after image, and a signature. Tests then sync and
 * compare the stored job with the DatabaseService entries. They also move files away to make
 * uploads fail and select the sync item twice.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TalvoLin.Context;
using TalvoLin.Droid.Helpers;
using Xunit;

namespace TalvoLin.Tests
{
    public class SyncTests
    {
        static int QueueImageAndSignature()
        {
            Device.Start();
            Device.SignIn();
            // Syncing before anything is queued shows the queue starts empty.
            Assert.Contains("toast: Nothing to sync", Device.Do("menu nav_sync"));
            Device.NewJob();
            var id = (int)Device.Jobs().Last()["Id"];
            CaptureTests.Picture("AB12 CDE");
            Device.QueueAfterImage(Device.LastJobRow());
            Device.QueueSignature(Device.LastJobRow());
            return id;
        }

        [Fact]
        public void SyncUploadsToBlobStorageAndTheFleetApi()
        {
            var id = QueueImageAndSignature();
            var screen = Device.Do("menu nav_sync");
            // The count of 2 covers the one after image plus the one signature queued for this
            // job.
            Assert.Contains("toast: Uploaded images: 2", screen);
            Assert.Contains("toast: Removed", screen);
            Assert.Contains("activity: MainActivity", screen);
            Assert.Empty(new DatabaseService().GetEntries());
            var job = Device.Jobs().Single(j => (int)j["Id"] == id);
            // The asset endpoint must now sit under the /data/ path of the STORAGE_BLOB_URL value,
            // not the local file path.
            Assert.StartsWith(System.Environment.GetEnvironmentVariable("STORAGE_BLOB_URL") + "/data/", (string)job["Assets"][0]["EndPoint"]);
            Assert.Equal(2, (int)job["Assets"][0]["ImgState"]);
            Assert.Equal("Ann & Lee", (string)job["Signatures"][0]["Name"]);
            Device.QueueAfterImage(Device.LastJobRow());
            // Splitting the screen text by line makes Assert.Single check that the new one-image
            // toast appears exactly once.
            Assert.Single(Device.Do("menu nav_sync").Split('\n'), l => l.Contains("toast: Uploaded images: 1"));
        }

        [Fact]
        public void FilesThatFailToUploadStayQueuedForALaterSync()
        {
            var id = QueueImageAndSignature();
            Device.QueueAfterImage(Device.LastJobRow());
            // The second after image gives the entry two images. The second image and the
            // signature file are then moved away so their uploads fail.
            var entry = new DatabaseService().GetEntries().Single(e => e.SyncedId == id);
            var image = JsonConvert.DeserializeObject<List<Asset>>(entry.Images)[1].EndPoint;
            var signature = JsonConvert.DeserializeObject<List<Signature>>(entry.Signatures)[0].Endpoint;
            File.Move(image, image + ".away");
            File.Move(signature, signature + ".away");
            Assert.Contains("toast: Uploaded images: 1", Device.Do("menu nav_sync"));
            File.Move(image + ".away", image);
            // With only the image back, this sync uploads it alone while the signature is still
            // missing.
            Assert.Contains("toast: Uploaded images: 1", Device.Do("menu nav_sync"));
            File.Move(signature + ".away", signature);
            Assert.Contains("toast: Uploaded images: 1", Device.Do("menu nav_sync"));
            // After the third sync uploads the signature, the job holds both assets and one
            // signature, and the local queue is empty.
            var job = Device.Jobs().Single(j => (int)j["Id"] == id);
            Assert.Equal(2, job["Assets"].Count());
            Assert.Single(job["Signatures"]);
            Assert.Empty(new DatabaseService().GetEntries());
        }

        [Fact]
        public void SecondSyncWhileOneIsPendingIsRefused()
        {
            QueueImageAndSignature();
            // Both selections run in one Host.Run block, so the second arrives while the first
            // sync is still pending.
            Android.Host.Run(() =>
            {
                var drawer = (Android.Support.Design.Widget.NavigationView)Android.Host.Find("nav_view");
                drawer.Select(Android.Host.IdOf("id/nav_sync"));
                drawer.Select(Android.Host.IdOf("id/nav_sync"));
            });
            Android.Host.Wait();
            Assert.Contains("toast: Sync in progress...", Android.Host.Screen());
        }

        [Fact]
        public void SyncedPicturesAreViewedFromTheirUrls()
        {
            var id = QueueImageAndSignature();
            Device.Do("menu nav_sync");
            // The list holds only jobs with Status below 2, so the job's position among those is
            // its row index.
            var index = Device.Jobs().Where(j => (int)j["Status"] < 2).Select(j => (int)j["Id"]).ToList().IndexOf(id);
            Device.Do("item lstPendingJobs " + index);
            // The pictures are now loaded from their uploaded URLs. The image dialog is closed
            // before the signature is opened.
            Assert.Contains("ImageView  image 800x450", Device.Do("tap btnImages"));
            Assert.Contains("ImageView  image 800x400", Device.Do("dialog Close", "tap btnSignature"));
        }
    }
}
