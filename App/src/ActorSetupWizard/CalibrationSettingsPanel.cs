/*
 * A user control that hosts a scene viewport and wires its buttons, menu items and routed commands
 * to the ActorModel found in its DataContext. Content and the model are passed straight through to
 * viewportHost. The export handlers run only when a model is present, idle and has a video open.
 * The debug and camera handlers change model settings, and the camera and debug-file handlers then
 * invalidate the scene's render list so it redraws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using evveTix.ModelData;
using System.Management;
using System.Linq.Expressions;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;

namespace ActorSetupWizard
{
	/// <summary>
	/// Interaction logic for SolverWidget.xaml
	/// </summary>
	public sealed partial class CalibrationSettingsPanel : UserControl
	{
		public CalibrationSettingsPanel()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Static routed commands, so XAML bindings in any instance can refer to the same command
		/// object.
		/// </summary>
		public static readonly RoutedCommand ResetCameraCommand = new RoutedCommand();
		public static readonly RoutedCommand SetCalibrationScriptCommand = new RoutedCommand();

		/// <summary>
		/// Null while no DataContext is set; a DataContext of any type other than ActorModel makes
		/// the cast throw.
		/// </summary>
		private ActorModel MVM
		{
			get
			{
				return (ActorModel)this.DataContext;
			}
		}

		public FrameworkElement GetContentElement()
		{
			return viewportHost.GetViewportElement();
		}

		public void AttachContent(FrameworkElement value)
		{
			viewportHost.SetViewportElement(value);
		}

		/// <summary>
		/// Keeps the hosted viewport bound to the current model every time the DataContext is
		/// replaced.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			viewportHost.SetViewportContext(MVM);
		}

		private void btSaveBVH_Click(object sender, RoutedEventArgs e)
		{
			// The guard skips the export silently when there is no model, work is still running,
			// or no video is open.
			if (MVM != null && !MVM.IsProcessing && MVM.IsVideoOpen)
			{
				try
				{
					MVM.ExportBvh(true);
				}
				catch (ApplicationException error)
				{
					Window parent = Window.GetWindow(this);
					Dialogs.Show(parent, ErrorMessages.OperationFailed(), error.Message);
					return;
				}
			}
		}

		private void btSaveC3D_Click(object sender, RoutedEventArgs e)
		{
			if (MVM != null && !MVM.IsProcessing && MVM.IsVideoOpen)
			{
				try
				{
					MVM.ExportC3d(true);
				}
				catch (ApplicationException error)
				{
					Window parent = Window.GetWindow(this);
					Dialogs.Show(parent, ErrorMessages.OperationFailed(), error.Message);
					return;
				}
			}
		}

		/// <summary>
		/// The command parameter must be a string or null, since the cast throws on any other type.
		/// </summary>
		private void DebugCalibrationScript_MenuItemExecute(object sender, ExecutedRoutedEventArgs e)
		{
			int calibrationScriptIndex = 0;
			// An unparsable or null parameter falls back to script 0, so "2" selects script 2 and
			// "abc" selects script 0.
			if (!int.TryParse((string)e.Parameter, out calibrationScriptIndex))
			{
				calibrationScriptIndex = 0;
			}
			MVM.CalibrationSettings.DebugCalibrationSolverCalibrationScriptKinect = evveTix.MotionCapture.CalibrationSettings.DebugGetCalibrationSolverCalibrationScriptKinect(calibrationScriptIndex);
			// Together these flags force the chosen debug script, enable the fine stage and turn
			// off the old Kinect algorithm.
			MVM.CalibrationSettings.DebugCalibrationSolverOverrideCalibrationScript = true;
			MVM.CalibrationSettings.DebugCalibrationStageFine = true;
			MVM.CalibrationSettings.UseOldCalibrationAlgorithmKinect = false;
		}

		private void ResetCameraPositions(object sender, ExecutedRoutedEventArgs e)
		{
			// The parameter is unboxed directly, so it must be a boxed ResetCameraPositionsMode.
			evveTix.SceneGraph.ResetCameraPositionsMode mode = (evveTix.SceneGraph.ResetCameraPositionsMode)e.Parameter;
			MVM.ResetCameraPositions(mode);
			// Randomization is forced on only for Random mode and explicitly cleared for every
			// other mode.
			MVM.ForceCameraPositionRandomization(mode == evveTix.SceneGraph.ResetCameraPositionsMode.Random);
			MVM.Scene.NotifyRenderListInvalidated();
		}

		private void miPrepareDebugFiles_Click(object sender, RoutedEventArgs e)
		{
			MVM.PrepareDebugFiles(true);
			MVM.Scene.NotifyRenderListInvalidated();
		} 

		private void miDisablePrepareDebugFiles_Click(object sender, RoutedEventArgs e)
		{
			MVM.PrepareDebugFiles(false);
			MVM.Scene.NotifyRenderListInvalidated();
		} 
	}
}
