/*
 * Extension that briefly shifts an element along one axis and back. Shake picks the translate axis
 * and offset from the direction and builds a two-keyframe animation. It drives that animation
 * through a clock on a fresh TranslateTransform. When the clock completes, OnAnimationCompleted
 * detaches it and resets the element's transform.
 */
namespace zensaNix.Animations
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public static class RenderTransformAnimations
    {
        public static void Shake(this FrameworkElement target,
                                      ExpandDirection direction,
                                      TimeSpan duration,
                                      double amount)
        {
            double toOffset;
            DependencyProperty translateProperty;

            switch (direction)
            {
                case ExpandDirection.Left:
                    translateProperty = TranslateTransform.XProperty;
                    // amount is a fraction of the rendered size: with amount 0.1 and ActualWidth
                    // 200, Left gives an offset of -20.
                    toOffset = -amount * target.ActualWidth;
                    break;

                case ExpandDirection.Right:
                    translateProperty = TranslateTransform.XProperty;
                    toOffset = amount * target.ActualWidth;
                    break;

                case ExpandDirection.Up:
                    translateProperty = TranslateTransform.YProperty;
                    toOffset = -amount * target.ActualHeight;
                    break;

                case ExpandDirection.Down:
                    translateProperty = TranslateTransform.YProperty;
                    toOffset = amount * target.ActualHeight;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("direction");
            }

            // Without explicit key times the two frames split the duration evenly, first out to
            // the offset and then back to 0; AccelerationRatio 0.5 makes the first half speed up.
            var shakeAnimation = new DoubleAnimationUsingKeyFrames
            {
                Duration = duration,
                AccelerationRatio = 0.5,
                KeyFrames =
                {
                    new LinearDoubleKeyFrame(toOffset),
                    new LinearDoubleKeyFrame(0.0)
                }
            };
            shakeAnimation.Freeze();

            AnimationClock clock = shakeAnimation.CreateClock();

            clock.Completed += (sender, _) => OnAnimationCompleted((AnimationClock)sender,target);

            var translateTransform = new TranslateTransform();
            // Replaces whatever RenderTransform the element had, and the completion handler later
            // sets Identity rather than the earlier transform.
            target.RenderTransform = translateTransform;

            translateTransform.ApplyAnimationClock(translateProperty, clock);
        }

        private static void OnAnimationCompleted(AnimationClock clock, FrameworkElement target)
        {
            clock.Controller.Remove();
            target.RenderTransform = Transform.Identity;
        }
    }
}
