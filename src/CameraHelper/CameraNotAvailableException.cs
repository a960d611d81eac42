/*
 * Thrown by GetPhoto when the device reports no usable camera.
 */
using System;

namespace TalvoLin.Droid.CameraHelper
{
	public class CameraNotAvailableException : Exception
	{
		public CameraNotAvailableException()
		{ }
	}
}
