using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalvoLin.Tests
{
    /// <summary>Starts the app on a fresh device in the Android stand-in host and plays the user's commands.</summary>
    public static class Device
    {
        static readonly Lazy<object> services = new Lazy<object>(() => TalvoLin.Stubs.Services.Start());
        static readonly HttpClient http = new HttpClient();

        /// <summary>A fresh device with the app started, or the same device started again.</summary>
        public static string Start(bool fresh = true)
        {
            _ = services.Value;
            if (fresh)
                Environment.SetEnvironmentVariable("ANDROID_DATA", Path.Combine(Path.GetTempPath(), "talvolin-" + Guid.NewGuid().ToString("N")));
            Android.Host.Launch(typeof(TalvoLin.Droid.MainActivity).Assembly);
            return Android.Host.Screen();
        }

        /// <summary>Signs in as the driver of users.json and returns the job list screen.</summary>
        public static string SignIn(string user = "driver") =>
            Do("tap button1", "type editText2 " + user, "type editText1 secret", "tap button1");

        /// <summary>Creates a job through the new-job screen and returns to the job list.</summary>
        public static string NewJob()
        {
            Do("menu nav_newJob", "tap btnCustomer", "item longListView 1", "type txtVehicleReg ab12 cde",
               "type txtStartPostcode LS1 4AP", "tap btnStartAddress", "item longListView 2",
               "type txtFinishPostcode m1 5an", "tap btnFinishAddress", "item longListView 0", "type txtMileage 12000");
            Assert.Contains("activity: StartJobImagesActivity", Do("tap btnStart"));
            return Start(false);
        }

        /// <summary>The row of the newest pending job in the job list, or of the one that many before it.</summary>
        public static string LastJobRow(int before = 0) => "item lstPendingJobs " + (Jobs().Count(j => (int)j["Status"] < 2) - 1 - before);

        /// <summary>Opens the job in the row, queues a signature for it and returns to the job list.</summary>
        public static string QueueSignature(string row) =>
            Do(row, "tap btnAdditional", "item longListView 0", "draw signaturePad 10 10 300 200",
               "type txtName Ann & Lee", "tap btnSave", "tap btnContinue");

        /// <summary>Opens the job in the row, queues one after-picture for it and returns to the job list.</summary>
        public static string QueueAfterImage(string row) =>
            Do(row, "tap btnAdditional", "item longListView 2", "tap btnTakePhoto", "tap shootButton", "tap btnContinue", "tap btnContinue");

        /// <summary>The jobs the fleet API stand-in holds.</summary>
        public static JArray Jobs() => JArray.Parse(http.GetStringAsync(Environment.GetEnvironmentVariable("FLEET_API_URL") + "jobs").Result);

        /// <summary>Runs the commands and returns the last screen; an error of the app fails the test.</summary>
        public static string Do(params string[] commands)
        {
            var screen = "";
            foreach (var c in commands)
            {
                screen = Android.Host.Execute(c);
                Assert.DoesNotContain("! ", screen.Split('\n').Select(l => l.Length > 2 ? l.Substring(0, 2) : l));
            }
            return screen;
        }
    }
}
