using cytaRia;
using evveTix.CharacterAnimation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace ActorSetupWizard
{
    public sealed class TimelineClipControl : UserControl, System.Windows.Markup.IComponentConnector
    {
        public static readonly DependencyProperty FillBrushProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(TimelineClipControl), new PropertyMetadata(Brushes.Silver));
        private Point dragStartPoint;

        private bool withinDragThreshold;

        private TimeSpan dragStartTime;

        private bool isMoving;

        private TimeSpan originalDuration;

        private bool isResizingBegin;

        private bool contentLoaded;

        public TimelineClipControl()
        {
            InitializeComponent();
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                Width = Double.NaN;
                Height = Double.NaN;
            }
        }
        public System.Windows.Media.Brush Fill
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(FillBrushProperty);
            }
            set
            {
                SetValue(FillBrushProperty, value);
            }
        }

        private TimelineClip Clip()
        {
            return DataContext as TimelineClip;
        }

        private TimeSpan TicksPerPixel()
        {
            return new TimeSpan((long)Math.Round(Clip().Duration.Ticks / ActualWidth));
        }

        private TimeSpan GetDraggedTime(MouseEventArgs a)
        {
            var point = GetMousePosition(a);
            double num = point.X - dragStartPoint.X;
            if (InputModifiers.IsFineAdjustActive())
            {
                num *= 0.1;
            }
            return dragStartTime + new TimeSpan((long)Math.Round(TicksPerPixel().Ticks * num));
        }

        private Point GetMousePosition(MouseEventArgs a)
        {
            return a.GetPosition(Window.GetWindow(this));
        }

        private void BeginDrag(MouseEventArgs a)
        {
            dragStartPoint = GetMousePosition(a);
            withinDragThreshold = true;
            Clip().StartEditing();
        }

        private bool ShouldSnap(MouseEventArgs a)
        {
            var point = GetMousePosition(a);
            double num = Math.Abs(point.X - dragStartPoint.X);
            withinDragThreshold = withinDragThreshold && num <= SystemParameters.MinimumHorizontalDragDistance;
            return !InputModifiers.IsFineAdjustActive() && !withinDragThreshold;
        }

        private void OnBodyMouseDown(object a, MouseButtonEventArgs c)
        {
            if (c.ClickCount <= 1 && ((FrameworkElement)a).CaptureMouse())
            {
                dragStartTime = Clip().EndTime;
                originalDuration = Clip().Duration;
                isMoving = true;
                BeginDrag(c);
                c.Handled = true;
            }
        }

        private void OnBodyMouseUp(object a, MouseButtonEventArgs c)
        {
            if (this.isMoving)
            {
                ((FrameworkElement)a).ReleaseMouseCapture();
                c.Handled = true;
            }
        }

        private void OnBodyLostCapture(object a, MouseEventArgs c)
        {
            if (isMoving)
            {
                isMoving = false;
                Clip().FinishEditing();
            }
        }

        private void OnBeginEdgeMouseDown(object a, MouseButtonEventArgs c)
        {
            if (c.ClickCount <= 1 && ((FrameworkElement)a).CaptureMouse())
            {
                dragStartTime = Clip().BeginTime;
                isResizingBegin = true;
                BeginDrag(c);
                c.Handled = true;
            }
        }

        private void OnBeginEdgeLostCapture(object a, MouseEventArgs c)
        {
            if (isResizingBegin)
            {
                isResizingBegin = false;
                Clip().FinishEditing();
                ToolTip = null;
            }
        }

        private void OnBeginEdgeMouseMove(object a, MouseEventArgs c)
        {
            if (isResizingBegin)
            {
                var timeSpan = GetDraggedTime(c);
                if (ShouldSnap(c))
                {
                    timeSpan = Clip().OnSnap(true, timeSpan);
                }
                ClipDragService.SetBeginTime(Clip(), timeSpan);
                c.Handled = true;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            var resourceLocator = new System.Uri("/ixmeDex;component/idle/3_idle_offline_filmering_mode.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((System.Windows.Controls.Grid)target).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnBodyMouseDown);
                    ((System.Windows.Controls.Grid)target).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(OnBodyMouseUp);
                    ((System.Windows.Controls.Grid)target).MouseMove += (object e, System.Windows.Input.MouseEventArgs h) =>
                    {
                        if (isMoving)
                        {
                            var newEndTime = GetDraggedTime(h);
                            if (ShouldSnap(h))
                            {
                                newEndTime = Clip().OnSnap(false, newEndTime);
                            }
                            ClipDragService.MoveClip(Clip(), newEndTime, originalDuration);
                            h.Handled = true;
                        }
                    };
                    ((System.Windows.Controls.Grid)target).LostMouseCapture += new System.Windows.Input.MouseEventHandler(OnBodyLostCapture);
                    return;
                case 2:
                    ((System.Windows.Controls.Border)target).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnBeginEdgeMouseDown);
                    ((System.Windows.Controls.Border)target).MouseLeftButtonUp += (object n, System.Windows.Input.MouseButtonEventArgs o) =>
                    {
                        if (isResizingBegin)
                        {
                            ((System.Windows.FrameworkElement)n).ReleaseMouseCapture();
                            o.Handled = true;
                        }
                    };
                    ((System.Windows.Controls.Border)target).MouseMove += new System.Windows.Input.MouseEventHandler(OnBeginEdgeMouseMove);
                    ((System.Windows.Controls.Border)target).LostMouseCapture += new System.Windows.Input.MouseEventHandler(OnBeginEdgeLostCapture);
                    return;
                default:
                    this.contentLoaded = true;
                    return;
            }
        }
    }
}
