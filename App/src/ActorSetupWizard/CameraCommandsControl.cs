/*
 * Hosts three routed commands that act on a GyroSensor passed as the command parameter and on the
 * scene of the ActorModel held in DataContext. Each command is bound through this control's own
 * CommandBindings, so it resolves here when invoked from within this control's element tree. The
 * two matching handlers check a condition. If the check fails they show a warning and stop; if it
 * passes they ask the scene to redraw. The selection, color and option handlers only trigger that
 * redraw.
 */
namespace ActorSetupWizard;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Optics;
using zensaNix;

public sealed partial class CameraCommandsControl : UserControl
	{

		/// <summary>
		/// Exposed through AlignCameraCommand. Its handler is the inline delegate in the
		/// constructor.
		/// </summary>
		private readonly RoutedCommand _alignCameraCommand;

		private readonly RoutedCommand _applyPoseCommand;

		private readonly RoutedCommand _detachSensorCommand;

		public CameraCommandsControl()
		{
			InitializeComponent();
			// The parameter must be a GyroSensor, or the cast throws. The sensor is matched
			// against the direction of the scene's current camera, and a failed match shows a
			// warning and leaves the scene without a redraw.
			CreateCommand(out _alignCameraCommand, delegate (object sender, ExecutedRoutedEventArgs e)
			{
				var sensor = (GyroSensor)e.Parameter;
				var camera = GetModel().Scene.Cameras[GetModel().Scene.CurrentCameraIndex];

				if (!sensor.MatchDirection(camera.Direction))
				{
					Dialogs.ShowWarning(Window.GetWindow(this), ResourceStrings4.GetString(-1721326823), ResourceStrings4.GetString(-1721326799));

					return;
				}

				GetModel().Scene.Invalidate();
			});
			CreateCommand(out _applyPoseCommand, OnApplyPose);
			CreateCommand(out _detachSensorCommand, OnDetachSensor);
		}

		/// <summary>
		/// Out parameters let the constructor assign the readonly command fields while each command
		/// gets its binding on this control.
		/// </summary>
		private void CreateCommand(out RoutedCommand command, ExecutedRoutedEventHandler handler)
		{
			command = new RoutedCommand();

			var commandBindings = CommandBindings;
			commandBindings.Add(new CommandBinding(command, handler));
		}

		/// <summary>
		/// DataContext is cast without a check, so every handler assumes an ActorModel is set.
		/// Another type throws InvalidCastException, and null fails on the first member access.
		/// </summary>
		private ActorModel GetModel()
		{
			return (ActorModel)DataContext;
		}

		public ICommand AlignCameraCommand
		{
			get
			{
				return _alignCameraCommand;
			}
		}

		public ICommand ApplyPoseCommand
		{
			get
			{
				return _applyPoseCommand;
			}
		}

		public ICommand DetachSensorCommand
		{
			get
			{
				return _detachSensorCommand;
			}
		}

		private void OnApplyPose(object sender, ExecutedRoutedEventArgs e)
		{
			// A mocap frame whose pose equals the character's T-pose, ignoring translation, is
			// rejected before the sensor is even read.
			if (Pose3D.IsSamePoseExcludingTranslation(GetModel().CurrentMocapFrame.Pose, GetModel().Character3D.TPose))
			{
				Dialogs.ShowWarning(Window.GetWindow(this), ResourceStrings4.GetString(-1721326823), ResourceStrings4.GetString(-1721324387));

				return;
			}
			var sensor = (GyroSensor)e.Parameter;
			var camera = GetModel().Scene.Cameras[GetModel().Scene.CurrentCameraIndex];

			// Unlike alignment, this match uses the camera's position rather than its direction.
			if (!sensor.MatchPosition(camera.Position))
			{
				Dialogs.ShowWarning(Window.GetWindow(this), ResourceStrings4.GetString(-1721326823), ResourceStrings4.GetString(-1721324448));

				return;
			}

			GetModel().Scene.Invalidate();
		}

		private void OnDetachSensor(object sender, ExecutedRoutedEventArgs e)
		{
			var sensor = (GyroSensor)e.Parameter;
			// The sensor is detached only when it is both matched to the world and attached. In
			// every other case the beep is the only feedback and the model is not updated.
			if (sensor.IsMatchedToWorld && sensor.IsAttached)
			{
				sensor.Detach();
				GetModel().UpdateSensor(sensor, false);

				return;
			}
			Console.Beep();
		}

		/// <summary>
		/// This handler and the ones below react to UI changes by redrawing the scene and nothing
		/// else.
		/// </summary>
		private void OnCameraSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			GetModel().Scene.Invalidate();
		}

		private void OnColorChanged(object sender, EventArgs e)
		{
			GetModel().Scene.Invalidate();
		}

		private void OnFirstOptionClick(object sender, RoutedEventArgs e)
		{
			GetModel().Scene.Invalidate();
		}

		private void OnSensorSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			GetModel().Scene.Invalidate();
		}

		private void OnSecondOptionClick(object sender, RoutedEventArgs e)
		{
			GetModel().Scene.Invalidate();
		}
	}
