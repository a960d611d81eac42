/*
 * Carries an error type, a message and a stack trace text passed in from outside. StackTrace
 * returns that text, or null when none was given.
 */
using System;

namespace TalvoLin.Droid.CameraHelper
{
	public class CameraException : Exception
	{
		public CameraException(CameraErrorType errorType, string message, string stackTrace = null) : base(message)
		{
			ErrorType = errorType;
			_customStackTrace = stackTrace;
		}

		public CameraErrorType ErrorType { get; }
		readonly string _customStackTrace;

		public override string StackTrace
		{
			get { return _customStackTrace; }
		}
	} 
}
