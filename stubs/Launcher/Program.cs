// Stand-in for Android's launcher and the user's finger: starts the app's MainLauncher activity in
// the Android stand-in host, reads one command a line from standard input and prints the screen
// after each. Commands: type ID TEXT, tap ID, item ID N, check ID, seek ID N, menu ID,
// dialog BUTTON-TEXT, draw ID X1 Y1 X2 Y2, back, wait, quit.
using System;

// The outside servers' stand-ins run on loopback unless the settings point elsewhere.
if (Environment.GetEnvironmentVariable("FLEET_API_URL") == null) TalvoLin.Stubs.Services.Start();
Console.WriteLine($"fleet API: {Environment.GetEnvironmentVariable("FLEET_API_URL")}, blob storage: {Environment.GetEnvironmentVariable("STORAGE_BLOB_URL")}");
Android.Host.Launch(typeof(TalvoLin.Droid.MainActivity).Assembly);
Console.Write(Android.Host.Screen());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length == 0) continue;
    Console.WriteLine("> " + line.Trim());
    Console.Write(Android.Host.Execute(line));
}
