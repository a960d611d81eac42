/*
 * Takes a photo through CustomCameraActivity and hands the outcome back as a task. GetPhoto checks
 * for camera hardware and asks for any missing camera and storage permissions. It then either
 * launches the camera at once or waits for the permission answer. The host activity must forward
 * its OnRequestPermissionsResult and OnActivityResult calls here, and they complete the pending
 * task with a CameraResult or an exception. The static CurrentRequest holds the request while the
 * camera screen is open and is cleared when its result arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.InputMethodServices;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace TalvoLin.Droid.CameraHelper
{
	public class CustomCameraManager
	{
		/// <summary>
		/// Android passes each code back with its matching callback, and each handler ignores the
		/// other code, so the host can forward every callback here.
		/// </summary>
		public const int CameraPermissionRequestCode = 110;
		public const int CameraResultRequestCode = 112;


		private readonly Activity _activity;
		/// <summary>
		/// Replaced on each GetPhoto call, so a callback completes only the latest request's task.
		/// </summary>
		private TaskCompletionSource<CameraResult> _tcs;

		private CameraRequest _request;


        internal static CameraRequest CurrentRequest { get; set; }

        /// <summary>
        ///     Constructor for the camera manager
        /// </summary>
        /// <param name="activity">Activity of where the CameraManager will be executed from</param>
        public CustomCameraManager(Activity activity)
        {
            _activity = activity;
            _tcs = new TaskCompletionSource<CameraResult>();
        }


        /// <summary>
        ///     Get's a photo from the device back or front camera
        /// </summary>
        /// <param name="request">Request to complete</param>
        /// <param name="frag">optional param to start the activity for result from a Fragment instead of an Activity</param>
        /// <exception cref="CameraNotAvailableException">
        ///     If no backward compatible camera is available or
        ///     if the device manufacturer has not allowed front camera support
        /// </exception>
        public Task<CameraResult> GetPhoto(CameraRequest request, Android.App.Fragment frag)
        {
            if (!IsCameraAvailable)
                throw new CameraNotAvailableException();

            _tcs = new TaskCompletionSource<CameraResult>();
            _request = request;

            // When permissions are missing, the camera starts later from
            // OnRequestPermissionsResult, and it is launched from the activity rather than from
            // frag.
            if (!RequestingPermissions())
                StartCamera(frag);

            return _tcs.Task;
        }

        /// <summary>
        ///     Helper method that starts the camera, saves the current request
        ///     and deals with the Activity or Fragment results
        /// </summary>
        private void StartCamera(Android.App.Fragment fromFragment)
        {
            // Kept in a static property so it outlives this call while the camera screen runs;
            // OnActivityResult clears it.
            CurrentRequest = _request;
            var intent = new Intent(_activity, typeof(CustomCameraActivity));
            if (fromFragment != null)
                fromFragment.StartActivityForResult(intent, CameraResultRequestCode);
            else
                _activity.StartActivityForResult(intent, CameraResultRequestCode);
        }

        /// <summary>
        ///     Helper method that deals with the permissions required for accessing
        ///     the camera, saving, etc
        /// </summary>
        /// <returns>Flag is permissions are being asked</returns>
        private bool RequestingPermissions()
        {
            var permissionsRequired = GetPermissionsNeeded();

            // One system dialog lists every missing permission; for example, if only storage is
            // missing, two permissions are requested.
            if (permissionsRequired.Any())
            {
                ActivityCompat.RequestPermissions(_activity, permissionsRequired.ToArray(), CameraPermissionRequestCode);
                return true;
            }

            return false;
        }

        private IEnumerable<string> GetPermissionsNeeded()
        {
			var types = new[]{
					Android.Manifest.Permission.Camera,
					Android.Manifest.Permission.WriteExternalStorage,
					Android.Manifest.Permission.ReadExternalStorage
				};

			// Evaluated lazily, so each enumeration re-reads the grant state, which
			// OnRequestPermissionsResult relies on after the dialog closes.
			foreach (var permission in types)
			{
				if (!IsPermissionGranted(permission))
					yield return permission;
			}
		}

		private static bool IsCameraAvailable
		{
			get
			{
				var context = Application.Context;
				var available = context.PackageManager.HasSystemFeature(PackageManager.FeatureCamera);

				// True if a back camera exists or, from Gingerbread on, a front camera exists, so
				// a device with only a front camera passes.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.Gingerbread)
					available |= context.PackageManager.HasSystemFeature(PackageManager.FeatureCameraFront);

				return available;
			}
		}

		/// <summary>
		///     OnRequestPermissionResult .
		/// </summary>
		/// <exception cref="PermissionNotGrantedException">If permissions needed are not accepted </exception>
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			if (requestCode != CameraPermissionRequestCode) return;

			// Only permissions still missing after the dialog are looked up in grantResults; one
			// refused permission fails the task.
			if (GetPermissionsNeeded().Any(x => !grantResults.IsPermissionGranted(permissions, x)))
			{
				_tcs.TrySetException(new PermissionNotGrantedException());
				return;
			}

			StartCamera(null);
		}


		/// <summary>
		///     OnActivityResult
		/// </summary>
		/// <exception cref="CameraCancelledException">User cancelled the camera</exception>
		public void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode != CameraResultRequestCode)
				return;

			// Cleared before any outcome is set, so cancel, error and success all end the request.
			CurrentRequest = null;

			if (!resultCode.Equals(Result.Ok))
			{
				// TrySet methods return false instead of throwing if the task is already
				// completed.
				_tcs.TrySetException(new CameraCancelledException());
				return;
			}

			// GetInt gives 0 when the extra is absent, so only a positive ErrorType marks failure;
			// for example, ErrorType 2 becomes a CameraException with that enum value, the message
			// and the camera's stack trace.
			if (data.Extras.GetInt("ErrorType") > 0)
			{
				var errorType = (CameraErrorType) data.Extras.GetInt("ErrorType");
				var message = data.Extras.GetString("Message");
				var trace = data.Extras.GetString("StackTrace");
				_tcs.TrySetException(new CameraException(errorType, message, trace));
				return;
			}
			_tcs.TrySetResult(new CameraResult{
					FrontCameraUsed = data.Extras.GetBoolean("FrontCameraUsed"),
					FilePath = data.Extras.GetString("FilePath")
				});
		}

		private bool IsPermissionGranted(string permission)
		{
			return ContextCompat.CheckSelfPermission(_activity, permission) == Permission.Granted;
		}
	}
}
