/*
 * Animated busy indicator: on load it draws a ring of 18 bars of rising opacity, and while running
 * a DispatcherTimer turns the Rotation transform. Registered tick handlers are notified after each
 * step. Start and Stop switch the timer, and handlers are added and removed under a lock.
 */
namespace App.Ui {
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;


    internal sealed partial class SpinnerControl : UserControl, IComponentConnector {
        readonly DispatcherTimer timer;
        EventHandler tick;

        public SpinnerControl() {
            this.InitializeComponent();
            // Ticks of 0.1 s at 20 degrees each give one full turn every 18 ticks, or 1.8 s.
            this.timer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher) { Interval = TimeSpan.FromSeconds(0.1) };
            this.timer.Tick += new EventHandler(OnTimerTick);
        }

        void OnTimerTick(object sender, EventArgs e) {
            this.Rotation.Angle += 20;

            // Runs on the dispatcher thread after the angle has changed.
            if (this.tick != null)
                this.tick(this, EventArgs.Empty);
        }

        public void Stop() {
            this.timer.Stop();
            this.timer.IsEnabled = false;
        }

        public void Start() {
            this.timer.IsEnabled = true;
            this.timer.Start();
        }

        /// <summary>
        /// Synchronized locks on this instance, so adding and removing handlers do not race with
        /// each other.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddTickHandler(EventHandler eventHandler) {
            this.tick += eventHandler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveTickHandler(EventHandler eventHandler) {
            this.tick -= eventHandler;
        }

        void OnLoaded(object sender, RoutedEventArgs e) {
            // 18 bars 20 degrees apart cover 360 degrees; alpha i*10 runs from 0 to 170, giving a
            // fading tail.
            for (int i = 0; i < 18; i++) {
                Rectangle rectangle = new Rectangle { Width = 4, Height = 20 };
                Canvas.SetLeft(rectangle, 48);
                Canvas.SetTop(rectangle, 70);

                Color color = Colors.SteelBlue;
                color.A = (byte)(i * 10);
                rectangle.Fill = new SolidColorBrush(color);

                // The pivot (2,-20) lies at the bar's horizontal centre, 20 units above its top;
                // with the bar at (48,70), every bar turns around canvas point (50,50).
                RotateTransform transform = new RotateTransform(i * 20) { CenterX = 2, CenterY = -20 };
                transform.Freeze();
                rectangle.RenderTransform = transform;
                this.SpinnerCanvas.Children.Add(rectangle);
            }
        }
    }
}
