using evveTix.MotionCapture;
using evveTix.SceneGraph;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace App.Views
{
	public sealed partial class SceneCalibrationPanel : UserControl
	{
		public static readonly RoutedCommand ResetCameraPositionsCommand = new RoutedCommand();

		public static readonly RoutedCommand CalibrationCommand = new RoutedCommand();

		public SceneCalibrationPanel()
		{
			InitializeComponent();
		}

		private MotionCaptureSession GetSession()
		{
			return (MotionCaptureSession)base.DataContext;
		}

		public FrameworkElement GetSceneElement()
		{
			return sceneHost.GetContentElement();
		}

		public void SetSceneElement(FrameworkElement element)
		{
			sceneHost.SetContentElement(element);
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			sceneHost.SetSceneState(GetSession());
		}

		private void OnResetCameraPositionsExecuted(object target, ExecutedRoutedEventArgs e)
		{
			ResetCameraPositionsMode resetCameraPositionsMode = (ResetCameraPositionsMode)e.Parameter;
			GetSession().ResetCameraPositions(resetCameraPositionsMode);
			GetSession().QueueBoxTracking(resetCameraPositionsMode == ResetCameraPositionsMode.Random);
			GetSession().Scene.DrawAndPresent();
		}

		private void OnCalibrationCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			int debugId = default(int);
			if (!int.TryParse((string)e.Parameter, out debugId))
			{
				debugId = 0;
			}
			GetSession().CalibrationSettings.DebugCalibrationSolverCalibrationScriptKinect = CalibrationSettings.DebugGetCalibrationSolverCalibrationScriptKinect(debugId);
			GetSession().CalibrationSettings.DebugCalibrationSolverOverrideCalibrationScript = true;
			GetSession().CalibrationSettings.DebugCalibrationStageFine = true;
			GetSession().CalibrationSettings.UseOldCalibrationAlgorithmKinect = false;
		}

		private void OnStartCalibrationClick(object target, RoutedEventArgs e)
		{
			if (GetSession() != null && !GetSession().IsProcessing && GetSession().IsVideoOpen)
			{
				try
				{
					GetSession().TryStartCalibration(true);
				}
				catch (ApplicationException ex)
				{
					global::MessageDialog.ShowError(Window.GetWindow(this), LocalizedStrings2.LocalizedText1(), ex.Message);
				}
			}
		}

		private void OnStartJointCalibrationClick(object target, RoutedEventArgs e)
		{
			if (!GetSession().IsProcessing)
			{
				try
				{
					GetSession().TryStartJointCalibration(true);
				}
				catch (ApplicationException ex)
				{
					global::MessageDialog.ShowError(Window.GetWindow(this), LocalizedStrings2.LocalizedText1(), ex.Message);
				}
			}
		}

		private void OnStartCalibration2Click(object source, RoutedEventArgs e)
		{
			if (GetSession() != null && !GetSession().IsProcessing && GetSession().IsVideoOpen)
			{
				try
				{
					GetSession().TryStartCalibration2(true);
				}
				catch (ApplicationException ex)
				{
					global::MessageDialog.ShowError(Window.GetWindow(this), LocalizedStrings2.LocalizedText1(), ex.Message);
				}
			}
		}

		private void OnClearMarkersAndZoomOutClick(object sender, RoutedEventArgs e)
		{
			GetSession().ClearCameraMarkers(true);
			GetSession().Scene.DrawAndPresent();
		}

		private void OnClearMarkersClick(object sender, RoutedEventArgs e)
		{
			GetSession().ClearCameraMarkers(false);
			GetSession().Scene.DrawAndPresent();
		}
	}
}
