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

namespace Editor.Shortcuts
{
    public sealed class CaptureControl : UserControl, IComponentConnector, IStyleConnector
    {
        private readonly RoutedCommand _alignCameraCommand;
        private readonly RoutedCommand _validateFrameCommand;
        private readonly RoutedCommand _detachSensorCommand;
        private bool _contentLoaded;

        public CaptureControl()
        {
            InitializeComponent();
            AddCommand(out _alignCameraCommand, AlignToCamera);
            AddCommand(out _validateFrameCommand, (sender, e) =>
            {
                if (Pose3D.IsSamePoseExcludingTranslation(GetSession().CurrentMocapFrame.Pose3D, GetSession().Character3D.TPose))
                {
                    MessageDialogs.Show(Window.GetWindow(this), ResourceStrings4.GetString(1082809389), ResourceStrings4.GetString(1082807209));
                    return;
                }
                GyroSensor gyroSensor = (GyroSensor)e.Parameter;
                var camera = GetSession().Scene.Cameras[GetSession().Scene.CurrentCameraIndex];
                var result = gyroSensor.AlignToPosition(camera.Position);
                if (result) GetSession().Scene.Invalidate();
                else MessageDialogs.Show(Window.GetWindow(this), ResourceStrings4.GetString(1082809389), ResourceStrings4.GetString(1082807126));
            });
            AddCommand(out _detachSensorCommand, (sender, e) =>
            {
                GyroSensor gyroSensor = (GyroSensor)e.Parameter;
                if (gyroSensor.IsMatchedToWorld && gyroSensor.IsAttached)
                {
                    gyroSensor.Detach();
                    GetSession().SetSensorAttached(gyroSensor, false);
                    return;
                }
                Console.Beep();
            });
        }

        private void AddCommand(out RoutedCommand command, ExecutedRoutedEventHandler handler)
        {
            command = new RoutedCommand();
            CommandBindings.Add(new CommandBinding(command, handler));
        }

        private EditorSession GetSession() { return (EditorSession)DataContext; }

        public ICommand AlignCameraCommand
        {
            get { return _alignCameraCommand; }
        }

        public ICommand ValidateFrameCommand
        {
            get { return _validateFrameCommand; }
        }

        public ICommand DetachSensorCommand
        {
            get { return _detachSensorCommand; }
        }

        private void AlignToCamera(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            GyroSensor gyroSensor = (GyroSensor)e.Parameter;
            var camera = this.GetSession().Scene.Cameras[this.GetSession().Scene.CurrentCameraIndex];
            var result = gyroSensor.AlignToDirection(camera.Direction);
            if (result == true) this.GetSession().Scene.Invalidate();
            else MessageDialogs.Show(Window.GetWindow(this), ResourceStrings4.GetString(1082809389), ResourceStrings4.GetString(1082809349));
        }
        
        private void OnCheckBoxClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.GetSession().Scene.Invalidate();
        }

        private void OnPrimarySelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.GetSession().Scene.Invalidate();
        }

        private void OnSecondarySelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.GetSession().Scene.Invalidate();
        }

        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCodeAttribute]
        public void InitializeComponent() 
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings4.GetString(1082807004), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        [DebuggerNonUserCodeAttribute()]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }
        
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        [DebuggerNonUserCodeAttribute]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 1:
            ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnPrimarySelectionChanged);
            break;

            case 2:
            ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnSecondarySelectionChanged);
            break;

            case 3:
            ((Point3DControl)(target)).AddValueChangedHandler(new System.EventHandler((sender, e) =>
            {
                this.GetSession().Scene.Invalidate();
            }));
            break;

            case 4:
            ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCheckBoxClick);
            break;

            case 5:
            ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler((sender, e) =>
            {
                this.GetSession().Scene.Invalidate();
            });
            break;

            }
        }
    }
}
