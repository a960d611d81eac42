/*
 * Kinds of failure the camera helper can report, from opening the camera through preview, storage
 * and capture.
 */
namespace TalvoLin.Droid.CameraHelper {
    public enum CameraErrorType {
        Undefined,
        CameraOpenError,
        PreviewIoError,
        PreviewSizeError,
        StorageError,
        CaptureError,
        Wtf,
        CameraActivityError
    }
}
