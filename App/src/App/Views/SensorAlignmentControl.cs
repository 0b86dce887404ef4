using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Optics;

namespace App.Views
{
	public sealed class SensorAlignmentControl : UserControl, IComponentConnector, IStyleConnector
	{
		private readonly RoutedCommand matchToCameraCommand;

		private readonly RoutedCommand alignToTPoseCommand;

		private readonly RoutedCommand attachSensorCommand;

		private bool contentLoaded;

		public ICommand MatchToCameraCommand
		{
			get
			{
				return this.matchToCameraCommand;
			}
		}

		public ICommand AlignToTPoseCommand
		{
			get
			{
				return this.alignToTPoseCommand;
			}
		}

		public ICommand AttachSensorCommand
		{
			get
			{
				return this.attachSensorCommand;
			}
		}

		public SensorAlignmentControl()
		{
			this.InitializeComponent();
			this.CreateCommand(out this.matchToCameraCommand, delegate(object sender, ExecutedRoutedEventArgs e)
			{
				GyroSensor gyroSensor = (GyroSensor)e.Parameter;
				Camera camera = this.GetSession().Scene.Cameras[this.GetSession().Scene.CurrentCameraIndex];
				bool flag = gyroSensor.abvh(camera.Direction);
				if (flag)
				{
					this.GetSession().Scene.str();
				}
				else
				{
					DialogService.xxk(Window.GetWindow(this), StringTable.pxg(1110997899), StringTable.pxg(1110997859));
				}
			});
			this.CreateCommand(out this.alignToTPoseCommand, new ExecutedRoutedEventHandler(this.OnAlignToTPose));
			this.CreateCommand(out this.attachSensorCommand, delegate(object sender, ExecutedRoutedEventArgs e)
			{
				GyroSensor gyroSensor = (GyroSensor)e.Parameter;
				bool flag = gyroSensor.IsMatchedToWorld && gyroSensor.IsAttached;
				if (flag)
				{
					gyroSensor.abvn();
					this.GetSession().lpr(gyroSensor, false);
				}
				else
				{
					Console.Beep();
				}
			});
		}

		private void CreateCommand(out RoutedCommand command, ExecutedRoutedEventHandler handler)
		{
			command = new RoutedCommand();
			this.CommandBindings.Add(new CommandBinding(command, handler));
		}

		private EditorSession GetSession()
		{
			return (EditorSession)base.DataContext;
		}

		private void OnAlignToTPose(object sender, ExecutedRoutedEventArgs e)
		{
			bool flag = Pose3D.IsSamePoseExcludingTranslation(this.GetSession().CurrentMocapFrame.Pose3D, this.GetSession().Character3D.TPose);
			if (flag)
			{
				DialogService.xxk(Window.GetWindow(this), StringTable.pxg(1110997899), StringTable.pxg(1110997767));
			}
			else
			{
				GyroSensor gyroSensor = (GyroSensor)e.Parameter;
				Camera camera = this.GetSession().Scene.Cameras[this.GetSession().Scene.CurrentCameraIndex];
				bool flag2 = gyroSensor.abvi(camera.Position);
				if (flag2)
				{
					this.GetSession().Scene.str();
				}
				else
				{
					DialogService.xxk(Window.GetWindow(this), StringTable.pxg(1110997899), StringTable.pxg(1110997714));
				}
			}
		}

		private void OnFirstOptionClick(object sender, RoutedEventArgs e)
		{
			this.GetSession().Scene.str();
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.GetSession().Scene.str();
		}

		private void OnSecondOptionClick(object sender, RoutedEventArgs e)
		{
			this.GetSession().Scene.str();
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(StringTable.pxg(1110997596), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			this.contentLoaded = true;
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IStyleConnector.Connect(int connectionId, object target)
		{
			int num = connectionId;
			if (num == 1)
			{
				((ComboBox)target).SelectionChanged += delegate(object sender, SelectionChangedEventArgs e)
				{
					this.GetSession().Scene.str();
				};
				return;
			}
			if (num == 2)
			{
				((ComboBox)target).SelectionChanged += new SelectionChangedEventHandler(this.OnSelectionChanged);
				return;
			}
			if (num == 3)
			{
				((ChangeNotifyingControl)target).abcb(delegate(object sender, EventArgs e)
				{
					this.GetSession().Scene.str();
				});
				return;
			}
			if (num == 4)
			{
				((CheckBox)target).Click += new RoutedEventHandler(this.OnFirstOptionClick);
				return;
			}
			if (num != 5)
			{
				return;
			}
			((CheckBox)target).Click += new RoutedEventHandler(this.OnSecondOptionClick);
		}
	}
}
