namespace App.Views
{
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    
    
    internal sealed class BusyIndicator : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        private readonly System.Windows.Threading.DispatcherTimer rotationTimer;
        
        private System.EventHandler rotated;
        
        internal System.Windows.Controls.Canvas SpinnerCanvas;
        
        internal System.Windows.Media.RotateTransform SpinTransform;
        
        private bool contentLoaded;
        
        public BusyIndicator() {
            this.InitializeComponent();
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal, this.Dispatcher);
            timer.Interval = System.TimeSpan.FromSeconds(0.1);
            rotationTimer = timer;
            this.rotationTimer.Tick += new System.EventHandler(this.OnTimerTick);
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            int i = 0;
            while ((i < 18)) {
                System.Windows.Shapes.Rectangle bar = new System.Windows.Shapes.Rectangle();
                bar.Width = 4d;
                bar.Height = 20d;
                System.Windows.Controls.Canvas.SetLeft(bar, 48d);
                System.Windows.Controls.Canvas.SetTop(bar, 70d);
                System.Windows.Media.Color color = System.Windows.Media.Colors.SteelBlue;
                color.A = ((byte)((i * 10)));
                bar.Fill = new System.Windows.Media.SolidColorBrush(color);
                System.Windows.Media.RotateTransform rotation = new System.Windows.Media.RotateTransform((i * 20));
                rotation.CenterX = 2d;
                rotation.CenterY = -20d;
                rotation.Freeze();
                bar.RenderTransform = rotation;
                this.SpinnerCanvas.Children.Add(bar);
                i = (i + 1);
            }
        }
        
        private void OnTimerTick(object sender, System.EventArgs e) {
            this.SpinTransform.Angle += 20d;
            if ((this.rotated != null)) {
                this.rotated(this, System.EventArgs.Empty);
            }
        }
        
        public void StopSpinning() {
            this.rotationTimer.Stop();
            this.rotationTimer.IsEnabled = false;
        }
        
        public void StartSpinning() {
            this.rotationTimer.IsEnabled = true;
            this.rotationTimer.Start();
        }
        
        public void AddRotatedHandler(System.EventHandler handler) {
            System.EventHandler current = this.rotated;
            System.EventHandler previous;
            do {
                previous = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(previous, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref this.rotated, combined, previous);
            }
            while ((current != previous));
        }
        
        public void RemoveRotatedHandler(System.EventHandler handler) {
            System.EventHandler current = this.rotated;
            System.EventHandler previous;
            do {
                previous = current;
                System.EventHandler remaining = ((System.EventHandler)(System.Delegate.Remove(previous, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref this.rotated, remaining, previous);
            }
            while ((current != previous));
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceStrings4.GetString(1111068861), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    ((BusyIndicator)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
                    return;
                case 2:
                    this.SpinnerCanvas = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 3:
                    this.SpinTransform = ((System.Windows.Media.RotateTransform)(target));
                    return;
            }
            this.contentLoaded = true;
        }
    }
}
