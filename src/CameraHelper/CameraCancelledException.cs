/*
 * Fails the photo task when the camera screen returns no Ok result.
 */
using System;

namespace TalvoLin.Droid.CameraHelper
{
	public class CameraCancelledException : Exception
	{
		public CameraCancelledException() { }
	}
}
