/*
 * Camera model choices, with values fixed explicitly at 0 and 9.
 */
namespace evveTix.MotionCapture.NewProjectWizard {
    public enum CameraModel {
        PsEyeWide = 0,
        Other = 9
    }
}
