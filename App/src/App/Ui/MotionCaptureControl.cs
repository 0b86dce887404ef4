/*
 * A WPF user control for setting up motion-capture sensors. It exposes three routed commands whose
 * parameter is a GyroSensor, and each command acts on the AnimationDocument held in DataContext.
 * The two align commands check the sensor against the current scene camera's direction or
 * position. On success they call the scene's gjx; on failure they show a dialog. The attach
 * command needs the sensor to be both matched to the world and attached, and it beeps otherwise.
 * Templated controls are wired through IStyleConnector, so their clicks and selection changes also
 * call gjx.
 */
namespace App.Ui
{
	public sealed class MotionCaptureControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		private readonly System.Windows.Input.RoutedCommand alignDirectionCommand;

		private readonly System.Windows.Input.RoutedCommand alignPositionCommand;

		private readonly System.Windows.Input.RoutedCommand attachSensorCommand;

		private bool contentLoaded;

		/// <summary>
		/// Creates a new command and adds a CommandBinding to this control, so the handler runs
		/// when the command is raised inside this control's element tree.
		/// </summary>
		private void BindCommand(out System.Windows.Input.RoutedCommand command, System.Windows.Input.ExecutedRoutedEventHandler handler)
		{
			command = new System.Windows.Input.RoutedCommand();
			this.CommandBindings.Add(new System.Windows.Input.CommandBinding(command, handler));
		}

		/// <summary>
		/// A direct cast: a DataContext of another type throws InvalidCastException, and a null
		/// DataContext yields null, which fails at the caller's first member access.
		/// </summary>
		private AnimationDocument GetDocument()
		{
			return (AnimationDocument)base.DataContext;
		}

		/// <summary>
		/// Returns Collapsed every time, whatever the state.
		/// </summary>
		public System.Windows.Visibility OptionalPanelVisibility
		{
			get
			{
				return System.Windows.Visibility.Collapsed;
			}
		}

		public System.Windows.Input.ICommand AlignDirectionCommand
		{
			get
			{
				return this.alignDirectionCommand;
			}
		}

		public System.Windows.Input.ICommand AlignPositionCommand
		{
			get
			{
				return this.alignPositionCommand;
			}
		}

		public System.Windows.Input.ICommand AttachSensorCommand
		{
			get
			{
				return this.attachSensorCommand;
			}
		}

		private void OnAlignDirectionExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// The command parameter must be a GyroSensor or this cast throws.
			evveTix.MotionCapture.GyroSensor gyroSensor = (evveTix.MotionCapture.GyroSensor)e.Parameter;
			evveTix.Optics.Camera camera = this.GetDocument().Scene.Cameras[this.GetDocument().Scene.CurrentCameraIndex];
			// Whether peo succeeds against the selected camera's direction decides between
			// refreshing the scene through gjx and showing the error dialog.
			bool flag = gyroSensor.peo(camera.Direction);
			if (flag)
			{
				this.GetDocument().Scene.gjx();
			}
			else
			{
				Dialogs.dnc(System.Windows.Window.GetWindow(this), LookupStrings.fys(-1053680964), LookupStrings.fys(-1053680988));
			}
		}

		private void OnAlignPositionExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			// If the current mocap frame matches the T-pose (translation ignored), a message is
			// shown and the sensor is left untouched.
			if (evveTix.CharacterAnimation.Pose3D.IsSamePoseExcludingTranslation(this.GetDocument().CurrentMocapFrame.ely, this.GetDocument().Character3D.TPose))
			{
				Dialogs.dnc(System.Windows.Window.GetWindow(this), LookupStrings.fys(-1053680964), LookupStrings.fys(-1053680832));
			}
			else
			{
				evveTix.MotionCapture.GyroSensor gyroSensor = (evveTix.MotionCapture.GyroSensor)e.Parameter;
				evveTix.Optics.Camera camera = this.GetDocument().Scene.Cameras[this.GetDocument().Scene.CurrentCameraIndex];
				bool flag = gyroSensor.pep(camera.Position);
				if (flag)
				{
					this.GetDocument().Scene.gjx();
				}
				else
				{
					Dialogs.dnc(System.Windows.Window.GetWindow(this), LookupStrings.fys(-1053680964), LookupStrings.fys(-1053680645));
				}
			}
		}

		private void OnAttachSensorExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			evveTix.MotionCapture.GyroSensor gyroSensor = (evveTix.MotionCapture.GyroSensor)e.Parameter;
			// Both flags are required; with short-circuiting, IsAttached is not read when
			// IsMatchedToWorld is false.
			bool flag = gyroSensor.IsMatchedToWorld && gyroSensor.IsAttached;
			if (flag)
			{
				// peu runs on the sensor before the sensor is handed to the document's cyr.
				gyroSensor.peu();
				this.GetDocument().cyr(gyroSensor);
			}
			else
			{
				System.Console.Beep();
			}
		}

		/// <summary>
		/// This handler and the two click handlers below do the same single thing: call the scene's
		/// gjx.
		/// </summary>
		private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			this.GetDocument().Scene.gjx();
		}

		private void OnDisplayOptionClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.GetDocument().Scene.gjx();
		}

		private void OnOptionClick(object sender, System.Windows.RoutedEventArgs e)
		{
			this.GetDocument().Scene.gjx();
		}

		/// <summary>
		/// The contentLoaded guard makes repeated calls no-ops, so the XAML is loaded at most once
		/// per instance.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			bool flag = this.contentLoaded;
			if (!flag)
			{
				this.contentLoaded = true;
				System.Uri resourceLocator = new System.Uri(LookupStrings.fys(-1053681555), System.UriKind.Relative);
				System.Windows.Application.LoadComponent(this, resourceLocator);
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		internal System.Delegate CreateHandler(System.Type delegateType, string handler)
		{
			// Binds the handler by method name on this instance; an unknown name makes
			// CreateDelegate throw.
			return System.Delegate.CreateDelegate(delegateType, this, handler);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			// Only marks content as loaded; no named elements are wired here.
			this.contentLoaded = true;
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
		{
			// Each connection id maps one control created from a style or template to its handler.
			int num = connectionId;
			switch (num)
			{
			case 1:
				((System.Windows.Controls.CheckBox)target).Click += this.OnOptionClick;
				break;
			case 2:
				((System.Windows.Controls.ComboBox)target).SelectionChanged += this.OnSelectionChanged;
				break;
			case 3:
				((System.Windows.Controls.ComboBox)target).SelectionChanged += delegate(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
				{
					this.GetDocument().Scene.gjx();
				};
				break;
			case 4:
				((dje_q89QPF3CMS47CBJBBN2ATA9Q5NLP8Y2TBCLEN4AJHTF8A8B35FVSPVZ4SVDDVT3LKDJ9SLTHVKL8L3_ejd)target).nlb(delegate(object sender, System.EventArgs e)
				{
					this.GetDocument().Scene.gjx();
				});
				break;
			case 5:
				((System.Windows.Controls.CheckBox)target).Click += this.OnDisplayOptionClick;
				break;
			}
		}
	}
}
