using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;
using evveTix.MotionCapture;
using zalleLixMath;

namespace Modes
{
    public sealed class MotionCapturePanel : UserControl, IComponentConnector, IStyleConnector
    {
        readonly RoutedCommand setDirectionCommand;
        readonly RoutedCommand setPositionCommand;
        readonly RoutedCommand detachCommand;

        private void CreateCommand(out RoutedCommand command, ExecutedRoutedEventHandler handler)
        {
            command = new RoutedCommand();
            this.CommandBindings.Add(new CommandBinding(command, handler));
        }

        public MotionCapturePanel()
        {
            this.InitializeComponent();
            CreateCommand(out setDirectionCommand, this.OnSetDirection);
            CreateCommand(out setPositionCommand, this.OnSetPosition);
            CreateCommand(out detachCommand, this.OnDetach);
        }

        private MocapViewModel GetViewModel()
        {
            return (MocapViewModel)this.DataContext;
        }

        public ICommand SetDirectionCommand
        {
            get
            {
                return this.setDirectionCommand;
            }
        }

        public ICommand SetPositionCommand
        {
            get
            {
                return this.setPositionCommand;
            }
        }

        public ICommand DetachCommand
        {
            get
            {
                return this.detachCommand;
            }
        }

        private void OnSetDirection(
            object sender,
            ExecutedRoutedEventArgs e)
        {
            var sensor = (GyroSensor)e.Parameter;
            if (sensor.aftl(GetViewModel().Scene.Cameras[this.GetViewModel().Scene.CurrentCameraIndex].Direction))

                this.GetViewModel().Scene.jsl();

            else
                MessageDialog.xsb(
                    Window.GetWindow(this),
                    ResourceText.dle(-1785730147),
                    ResourceText.dle(-1785730187));
        }

        private void OnSetPosition(
            object sender,
            ExecutedRoutedEventArgs e)
        {
            if (evveTix.CharacterAnimation.Pose3D.IsSamePoseExcludingTranslation(
                    this.GetViewModel().CurrentMocapFrame.hwy,
                    this.GetViewModel().Character3D.TPose))
            {
                MessageDialog.xsb(
                    Window.GetWindow(this),
                    ResourceText.dle(-1785730147),
                    ResourceText.dle(-1785730287));
            }
            else
            {
                var sensor = (GyroSensor)e.Parameter;
                if (sensor.aftm(GetViewModel().Scene.Cameras[this.GetViewModel().Scene.CurrentCameraIndex].Position))

                    this.GetViewModel().Scene.jsl();

                else
                    MessageDialog.xsb(
                        Window.GetWindow(this),
                        ResourceText.dle(-1785730147),
                        ResourceText.dle(-1785735996));
            }
        }


        private void OnDetach(
            object sender,
            ExecutedRoutedEventArgs e)
        {
            var sensor = (GyroSensor)e.Parameter;
            if (sensor.IsMatchedToWorld)
                if (sensor.IsAttached)
                {
                    sensor.aftr();
                    this.GetViewModel().tkv(sensor, false);
                    return;
                }

            System.Console.Beep();
        }

        private void OnFirstSelectionChanged(
            object sender, 
            SelectionChangedEventArgs e)
        {
            this.GetViewModel().Scene.jsl();
        }



        private void OnValueChanged(
            object sender,
            EventArgs e)
        {
            this.GetViewModel().Scene.jsl();
        }

        private void OnFirstCheckBoxClick(
            object sender, 
            RoutedEventArgs e)
        {
            this.GetViewModel().Scene.jsl();
        }
        
        private void OnSecondSelectionChanged(
            object sender, 
            SelectionChangedEventArgs e)
        {
            this.GetViewModel().Scene.jsl();
        }

        private void OnSecondCheckBoxClick(
            object sender,
            RoutedEventArgs e)
        {
            this.GetViewModel().Scene.jsl();
        }


        bool contentLoaded;

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
                return;
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceText.dle(-1785736118), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this.contentLoaded = true;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnFirstSelectionChanged);
                    return;
                case 2:
                    ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnSecondSelectionChanged);
                    return;
                case 3:
                    ((dje_zFYD5Y4ERWRXX97DYES5AV25KKC2Q_ejd)(target)).aecx(new System.EventHandler(this.OnValueChanged));
                    return;
                case 4:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.OnFirstCheckBoxClick);
                    return;
                case 5:
                    ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.OnSecondCheckBoxClick);
                    return;
            }
        }
    }
    public sealed class BoolToIntConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return (bool)value == true ? 1 : 0;
        }
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return (int)value != 0;
        }
    }
}
