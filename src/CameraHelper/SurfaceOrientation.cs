/*
 * Orientation setting for the camera surface: automatic, portrait or landscape.
 */
namespace TalvoLin.Droid.CameraHelper {
    public enum SurfaceOrientation {
        Auto,
        Portrait,
        Landscape
    }
}
