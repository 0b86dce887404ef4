/*
 * Decorator that reveals its child by animating its own Height (Up, Down) or Width (Left, Right)
 * from 0 to the child's desired size. It starts Collapsed, and the first measure while Visible
 * starts the slide. Later Visibility changes start or stop it, and measures check for a changed
 * child size while a clock runs. Arrange pins the child to one edge so the growing box uncovers it
 * from that side. On completion the clock is removed, so Height or Width return to their
 * unanimated value.
 */
namespace zensaNix.Animations
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public class SlideInAnimation : Decorator
    {
        private bool wasMeasured;
        private Size desiredChildSize;

        public ExpandDirection Direction { get; set; }

        private readonly DoubleAnimation animation;
        /// <summary>
        /// Replaced on each run; the constructor's clock only keeps this non-null for
        /// MeasureOverride and StopSlideInAnimation.
        /// </summary>
        private AnimationClock clock;

        static SlideInAnimation()
        {
            // Defaulting to Collapsed keeps the decorator empty until it is shown, and the
            // callback reacts to every later Visibility change.
            VisibilityProperty.OverrideMetadata(typeof(SlideInAnimation), new PropertyMetadata
            {
                DefaultValue = Visibility.Collapsed,
                PropertyChangedCallback = OnVisibilityPropertyChanged
            });
        }

        public SlideInAnimation()
        {
            animation = new DoubleAnimation
            {
                From = 0.0,
                Duration = TimeSpan.FromSeconds(1)
            };

            clock = animation.CreateClock();
        }

        public TimeSpan Duration
        {
            get { return animation.Duration.TimeSpan; }
            set { animation.Duration = value; }
        }

        public IEasingFunction EasingFunction
        {
            get { return animation.EasingFunction; }
            set { animation.EasingFunction = value; }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (Child != null)
            {
                switch (Direction)
                {
                    case ExpandDirection.Down:
                    case ExpandDirection.Up:
                        // Only the sliding axis is left unconstrained, so the child reports its
                        // full natural length there, which becomes the animation target.
                        Child.Measure(new Size(constraint.Width, double.PositiveInfinity));
                        break;
                    case ExpandDirection.Right:
                    case ExpandDirection.Left:
                        Child.Measure(new Size(double.PositiveInfinity, constraint.Height));
                        break;
                }

                bool infoChanged = (Child.DesiredSize != desiredChildSize);

                desiredChildSize = Child.DesiredSize;

                // wasMeasured is set once and never cleared, so this branch fires only on the
                // first measure; later reveals come through the Visibility callback.
                if (!wasMeasured && Visibility == Visibility.Visible)
                {
                    wasMeasured = true;
                    RunSlideInAnimation();
                }
                else if (clock.CurrentState != ClockState.Stopped && infoChanged == true)
                {
                    UpdateSlideInAnimation();
                }
            }
            else
            {
                desiredChildSize = Size.Empty;
            }


            // Along the sliding axis the result follows the animated Height or Width when set,
            // else the child's size; e.g. Down with Height animating at 40 and a 200x100 child
            // measures as 200x40.
            if (Visibility != Visibility.Collapsed)
                switch (Direction)
                {
                    case ExpandDirection.Down:
                    case ExpandDirection.Up:
                        return new Size(desiredChildSize.Width, double.IsNaN(Height) ? desiredChildSize.Height : Height);
                    case ExpandDirection.Right:
                    case ExpandDirection.Left:
                        return new Size(double.IsNaN(Width) ? desiredChildSize.Width : Width, desiredChildSize.Height);
                    default:
                        return new Size(desiredChildSize.Width, double.IsNaN(Height) ? desiredChildSize.Height : Height);

                }
            return Size.Empty;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (Child != null)
            {
                Rect rect;

                switch (Direction)
                {
                    case ExpandDirection.Down:
                        // Down keeps the child's bottom edge on the decorator's bottom: with
                        // arrange height 40 and a child 100 tall, y is -60, so the child's lower
                        // 40 units lie inside the box.
                        rect = new Rect(0, arrangeSize.Height - Child.DesiredSize.Height, arrangeSize.Width,
                                        Child.DesiredSize.Height);
                        break;
                    case ExpandDirection.Up:
                        rect = new Rect(0, 0, arrangeSize.Width, Child.DesiredSize.Height);
                        break;
                    case ExpandDirection.Right:
                        // Right mirrors Down horizontally by pinning the child's right edge, while
                        // Up and Left pin the top and left edges at 0.
                        rect = new Rect(arrangeSize.Width - Child.DesiredSize.Width, 0, Child.DesiredSize.Width,
                                        arrangeSize.Height);
                        break;
                    case ExpandDirection.Left:
                        rect = new Rect(0, 0, Child.DesiredSize.Width, arrangeSize.Height);
                        break;
                    default:
                        rect = new Rect(0, arrangeSize.Height - Child.DesiredSize.Height, arrangeSize.Width,
                                        Child.DesiredSize.Height);
                        break;
                }

                Child.Arrange(rect);
            }

            return arrangeSize;
        }

        void RunSlideInAnimation()
        {
            // Before the first measure the child's size is unknown, so a Visibility change that
            // early is ignored and MeasureOverride starts the slide instead.
            if (Child == null || wasMeasured == false)
                return;

            if (Direction == ExpandDirection.Down || Direction == ExpandDirection.Up)
            {
                animation.To = desiredChildSize.Height;
                clock = animation.CreateClock();
                clock.Completed += clock_Completed;
                this.ApplyAnimationClock(HeightProperty, clock);
            }
            else if (Direction == ExpandDirection.Left || Direction == ExpandDirection.Right)
            {
                animation.To = desiredChildSize.Width;
                clock = animation.CreateClock();
                clock.Completed += clock_Completed;
                this.ApplyAnimationClock(WidthProperty, clock);
            }
        }

        /// <summary>
        /// Removing the clock drops the animated value, so Height or Width fall back to their local
        /// value, NaN if never set, and MeasureOverride again sizes to the child.
        /// </summary>
        void clock_Completed(object sender, EventArgs e)
        {
            clock.Controller.Remove();
        }

        void UpdateSlideInAnimation()
        {
            clock.Controller.Pause();
            animation.To = Direction == ExpandDirection.Down || Direction == ExpandDirection.Up ? desiredChildSize.Height : desiredChildSize.Width;
            clock.Controller.Resume();
        }

        void StopSlideInAnimation()
        {
            if (clock != null)
                clock.Controller.Stop();
        }

        private static void OnVisibilityPropertyChanged(object sender,
                    DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (SlideInAnimation)sender;
            var visibility = (Visibility)e.NewValue;

            // Hidden also starts the slide even though nothing is drawn; only Collapsed stops it.
            switch (visibility)
            {
                case Visibility.Visible:
                case Visibility.Hidden:
                    ctrl.RunSlideInAnimation();
                    break;

                case Visibility.Collapsed:
                    ctrl.StopSlideInAnimation();
                    break;
            }
        }
    }
}
