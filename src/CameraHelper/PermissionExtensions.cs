/*
 * Finds the permission's position in permissions and reads grantResults at that position. A
 * missing permission or empty results give false.
 */
using System.Linq;

using Android.Content.PM;

namespace TalvoLin.Droid.CameraHelper
{
	public static class PermissionExtensions
	{
		public static bool IsPermissionGranted(this Permission[] grantResults, string[] permissions, string permission)
		{
			var index = permissions.ToList().IndexOf(permission);
			return index > -1 && grantResults.Length > 0 && grantResults[index] == Permission.Granted;
		}
	} 
}
