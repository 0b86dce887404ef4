/*
 * Code-behind for a WPF user control that turns three routed commands and several style-level
 * control events into calls on the MotionViewModel held in DataContext. Each command handler gets
 * a GyroSensor as its command parameter and works against the camera at the scene's
 * CurrentCameraIndex. A successful sensor call, and every event wired in the style connector, ends
 * in Scene.iqx. A failed sensor call shows a message through DialogService.gmw instead.
 */
#pragma warning disable

using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Optics;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MotionCapture.Ui
{
	public sealed class MotionCaptureView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		private readonly System.Windows.Input.RoutedCommand calibrateDirectionCommand;
		/// <summary>
		/// Binds the new command to handler on this control, so it runs when the command targets
		/// this control or an element inside it.
		/// </summary>
		private void CreateCommand(out System.Windows.Input.RoutedCommand command, System.Windows.Input.ExecutedRoutedEventHandler handler)
		{
			command = new RoutedCommand();
			this.CommandBindings.Add(new CommandBinding(command, handler));
		}
		/// <summary>
		/// This is a direct cast, so a DataContext of another type throws InvalidCastException, and
		/// a null DataContext makes every caller fail on member access.
		/// </summary>
		private MotionViewModel GetViewModel()
		{
			return (MotionViewModel)this.DataContext;
		}
		/// <summary>
		/// Returns Collapsed whatever the view model state is.
		/// </summary>
		public System.Windows.Visibility PanelVisibility
		{
			get
			{
				return System.Windows.Visibility.Collapsed;
			}
		}
		public System.Windows.Input.ICommand CalibrateDirectionCommand
		{
			get
			{
				return this.calibrateDirectionCommand;
			}
		}
		private readonly System.Windows.Input.RoutedCommand alignPositionCommand;
		public System.Windows.Input.ICommand AlignPositionCommand
		{
			get
			{
				return this.alignPositionCommand;
			}
		}
		private readonly System.Windows.Input.RoutedCommand updateSensorCommand;
		public System.Windows.Input.ICommand UpdateSensorCommand
		{
			get
			{
				return this.updateSensorCommand;
			}
		}
		private bool contentLoaded;
		private void OnCalibrateDirection(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			GyroSensor gyroSensor = (GyroSensor)e.Parameter;
			Camera currentCamera = this.GetViewModel().Scene.Cameras[this.GetViewModel().Scene.CurrentCameraIndex];
			// The camera's Direction goes to the sensor, and its boolean result chooses between
			// updating the scene and showing the failure message.
			bool calibrated = gyroSensor.nsy(currentCamera.Direction);
			if (calibrated)
			{
				this.GetViewModel().Scene.iqx();
			}
			else
			{
				DialogService.gmw(Window.GetWindow(this), ResourceStrings4.GetString(-2063302244), ResourceStrings4.GetString(-2063302172));
			}
		}
		private void OnAlignPosition(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// If the current mocap frame matches the character's T-pose in everything except
			// translation, only a message is shown and the sensor is left untouched.
			if (Pose3D.IsSamePoseExcludingTranslation(this.GetViewModel().CurrentMocapFrame.ekt, this.GetViewModel().Character3D.TPose))
			{
				DialogService.gmw(Window.GetWindow(this), ResourceStrings4.GetString(-2063302244), ResourceStrings4.GetString(-2063302376));
			}
			else
			{
				GyroSensor gyroSensor = (GyroSensor)e.Parameter;
				Camera currentCamera = this.GetViewModel().Scene.Cameras[this.GetViewModel().Scene.CurrentCameraIndex];
				bool aligned = gyroSensor.nsz(currentCamera.Position);
				if (aligned)
				{
					this.GetViewModel().Scene.iqx();
				}
				else
				{
					DialogService.gmw(Window.GetWindow(this), ResourceStrings4.GetString(-2063302244), ResourceStrings4.GetString(-2063302317));
				}
			}
		}
		private void OnUpdateSensor(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			GyroSensor gyroSensor = (GyroSensor)e.Parameter;
			// Both flags must be true, or the only feedback is a system beep with no dialog.
			if (gyroSensor.IsMatchedToWorld && gyroSensor.IsAttached)
			{
				gyroSensor.nte();
				this.GetViewModel().jzv(gyroSensor);
			}
			else
			{
				Console.Beep();
			}
		}
		private void OnRedrawClick(object sender, RoutedEventArgs e)
		{
			this.GetViewModel().Scene.iqx();
		}
		/// <summary>
		/// contentLoaded turns repeat calls into no-ops, so the XAML resource loads at most once
		/// per instance.
		/// </summary>
		[DebuggerNonUserCode()]
		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings4.GetString(-2063299027), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}
		/// <summary>
		/// Binds the method named handler on this instance, and CreateDelegate throws if no such
		/// method fits delegateType.
		/// </summary>
		[DebuggerNonUserCode()]
		internal Delegate CreateHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode()]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			this.contentLoaded = true;
		}

		[DebuggerNonUserCode()]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
		{
			// Each connection id from the XAML styles or templates casts target to a fixed control
			// type, so a mismatched element throws, and ids outside 1 to 5 are ignored.
			switch (connectionId)
			{
			case 1:
				((CheckBox)target).Click += new RoutedEventHandler(this.OnRedrawClick);
				return;
			case 2:
				((ComboBox)target).SelectionChanged += delegate(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
				{
					this.GetViewModel().Scene.iqx();
				};
				return;
			case 3:
				((ComboBox)target).SelectionChanged += delegate(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
				{
					this.GetViewModel().Scene.iqx();
				};
				return;
			case 4:
				((dje_q25XHPYNP75AW3LU9SH3DEKS3X8PPZCFRZQY6W3JDK2C7DLUAB46FSBLS2MDFCBCRGZB9PYYS9RSRR_ejd)target).lud(delegate(object sender, EventArgs e)
				{
					this.GetViewModel().Scene.iqx();
				});
				return;
			case 5:
				((CheckBox)target).Click += delegate(object sender, RoutedEventArgs e)
				{
					this.GetViewModel().Scene.iqx();
				};
				return;
			default:
				return;
			}
		}
	}
}
