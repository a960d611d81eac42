/*
 * Layout choices for the camera helper: fit to parent, or no blank space.
 */
namespace TalvoLin.Droid.CameraHelper {
    public enum LayoutMode {
        FitToParent,
        NoBlank
    }
}
