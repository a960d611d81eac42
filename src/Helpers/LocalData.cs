/*
 * Reads and writes the app's private "Variables" shared preferences: plain strings by key, the
 * "token" entry, and the user profile stored as JSON under "UserData". It also exposes the
 * installed version name and the current London time.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using TalvoLin.Context;
using Newtonsoft.Json;

namespace TalvoLin.Droid.Helpers
{
    public class LocalData
    {
        /// <summary>
        /// Read once, when the type is first used, from the package manager.
        /// </summary>
        public static string APP_VERSION = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName.ToString();



        public static Boolean AddData(string name, string value)
        {
            ISharedPreferences pref = Application.Context.GetSharedPreferences("Variables", FileCreationMode.Private);
            Android.Content.ISharedPreferencesEditor editor = pref.Edit();
            editor.PutString(name, value);
            // Commit writes synchronously; the method returns true whatever Commit reports.
            editor.Commit();
            return true;
        }

        public static string GetData(string name)
        {
            ISharedPreferences pref = Application.Context.GetSharedPreferences("Variables", FileCreationMode.Private);
            // Returns null when the key has never been stored.
            string data = pref.GetString(name, null);
            return data;
        }

        public static string GetToken()
        {
            ISharedPreferences pref = Application.Context.GetSharedPreferences("Variables", FileCreationMode.Private);
            string data = pref.GetString("token", null);
            return data;
        }

        public static UserDataResponse GetUserData()
        {
            ISharedPreferences pref = Application.Context.GetSharedPreferences("Variables", FileCreationMode.Private);
            var data = pref.GetString("UserData", null);
            // A missing or empty value yields null instead of a deserialization attempt.
            if (!string.IsNullOrEmpty(data))
            {
                return JsonConvert.DeserializeObject<UserDataResponse>(data);
            }
            return null;
        }

        public static DateTime GetGMTDateTime()
        {
            // London time equals UTC in winter and is one hour ahead during British summer time;
            // the call throws if the device lacks this zone id.
            TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            DateTime startTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tzi);

            return startTime;
        }
    }
}
