/*
 * Shows the new-project wizard as a modal dialog owned by the main window and turns its choices
 * into ProjectSettings. Returns null when the dialog result is false or null.
 */
using App.Views;
using evveTix.MotionCapture;
using evveTix.Video;
using ixmeDex.NewProjectWizard;
using System.Windows;

internal sealed class ProjectWizardLauncher : IActorFactory
{
	private MainWindow2 mainWindow;

	public ProjectWizardLauncher(MainWindow2 mainWindow)
	{
		this.mainWindow = mainWindow;
	}

	public ProjectSettings CreateActor(string projectName, VideoLayout videoLayout, SemanticVersion version, int cameraCount, evveTix.CharacterAnimation.ActorAppearance appearance, ActorHeightSelector heightSelector, bool autoAdjustFov)
	{
		var newProjectWindow = new CustomFovWizard(projectName, videoLayout, version, cameraCount, appearance, heightSelector, this.mainWindow.GetRecentFiles())
		{
			Owner = this.mainWindow
		};
		bool value;
		double? num;
		bool? dialogResult = newProjectWindow.ShowDialog();
	    if (!dialogResult.GetValueOrDefault()) return null;
	    num = null;
	    // The field-of-view mode decides the value stored as FrameRate: the manual angle from the
	    // dialog, a fixed 56 or 75 for the narrow and wide PsEye presets, or null for any other
	    // mode.
	    switch (newProjectWindow.CalibrationData.FovMode)
	    {
	        case FovMode.Manual:
	            num = newProjectWindow.CalibrationData.CameraFov;
	            break;
	        case FovMode.PsEyeNarrow:
	            num = 56.0;
	            break;
	        case FovMode.PsEyeWide:
	            num = 75.0;
	            break;
	    }
	    value = false;
		// IsLooping is computed only for calibration projects without depth. PsEye layouts need a
		// PsEye preset mode, layouts with both Kinect2 HD and Kinect2 depth flags always qualify,
		// and any other layout takes the dialog's AutoAdjustFov.
		if (newProjectWindow.CalibrationData.ProjectSubKind == ProjectSubKind.Calibration && !newProjectWindow.CalibrationData.videoLayout.HasDepth)
	    {
	        CameraModelFlags cameraModels = newProjectWindow.CalibrationData.videoLayout.CameraModelsCombination;
	        if ((cameraModels & CameraModelFlags.PsEye) == CameraModelFlags.PsEye)
	        {
	            value = (newProjectWindow.CalibrationData.FovMode == FovMode.PsEyeWide || newProjectWindow.CalibrationData.FovMode == FovMode.PsEyeNarrow);
	        }
	        else if ((cameraModels & CameraModelFlags.Kinect2HD) == CameraModelFlags.Kinect2HD && (cameraModels & CameraModelFlags.Kinect2Depth) == CameraModelFlags.Kinect2Depth)
	        {
	            value = true;
	        }
	        else
	        {
	            value = newProjectWindow.CalibrationData.AutoAdjustFov;
	        }
	    }
	    else
	    {
	        // Outside that case the caller's autoAdjustFov is cleared, so IsImported is false.
	        // Inside it, the argument passes through unchanged.
	        autoAdjustFov = false;
	    }
		return new ProjectSettings
		{
			FrameRate = num,
			IsLooping = value,
			IsImported = autoAdjustFov,
			FilePath = newProjectWindow.CalibrationData.ScenePath,
			Appearances = newProjectWindow.CalibrationData.GetActiveActors(),
			SubKind = newProjectWindow.CalibrationData.ProjectSubKind,
			IsCompressed = newProjectWindow.CalibrationData.GetIsCompressed()
		};
	}
}
