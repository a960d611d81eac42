/*
 * Converts a dp count to pixels by screen density, truncating any fraction; for example, 3 dp at
 * density 1.5 gives 4.
 */
using Android.Content;
using Android.Util;

namespace TalvoLin.Droid.CameraHelper
{
	public static class DisplayExtensions
	{
		public static int DpToPixels(this int dp, Android.Content.Context context)
		{
			var metrics = context.Resources.DisplayMetrics;
			return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, metrics);
		}
	}

}
