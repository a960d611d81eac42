using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalvoLin.Tests
{
    /// <summary>Starts the app on a fresh device in the Android stand-in host and plays the user's commands.</summary>
    public static class Device
    {
        public static string Start()
        {
            var data = Path.Combine(Path.GetTempPath(), "talvolin-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ANDROID_DATA", data);
            Android.Host.Launch(typeof(TalvoLin.Droid.MainActivity).Assembly);
            return Android.Host.Screen();
        }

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
