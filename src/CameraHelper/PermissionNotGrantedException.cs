/*
 * Fails the photo task when a needed permission is refused.
 */
using System;

namespace TalvoLin.Droid.CameraHelper
{
	public class PermissionNotGrantedException : Exception
	{
		public PermissionNotGrantedException()
		{ }
	}
}
