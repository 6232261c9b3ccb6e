/*
 * Slides a Grid on a Canvas to a new spot whenever a Point is stored in the attached
 * AnimateRequested property. The change callback first writes the target into Canvas.Left and
 * Canvas.Top as base values. It then starts one DoubleAnimation on each of them. The duration
 * grows with the distance from the previously stored Point, and the first Point ever stored gets a
 * fixed one-second slide.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Draberia.Behaviors
{
    public class AnimateBehavior
    {
        /// <summary>
        /// Milliseconds added to every distance-based duration, so even a tiny move lasts at least
        /// half a second.
        /// </summary>
        private static double _minimumAnimationTime = 500.0;
        /// <summary>
        /// Divisor in GetDuration: a move of this many units adds 1000 ms on top of the minimum.
        /// </summary>
        private static double _maxDistance = 425.25;

        public static object GetAnimateRequested(DependencyObject obj)
        {
            return obj.GetValue(AnimateRequestedProperty);
        }

        public static void SetAnimateRequested(DependencyObject obj, object value)
        {
            obj.SetValue(AnimateRequestedProperty, value);
        }

        // This attached property is used to make Grid animatable.
        public static readonly DependencyProperty AnimateRequestedProperty =
            DependencyProperty.RegisterAttached("AnimateRequested", typeof(object), typeof(AnimateBehavior),
                new PropertyMetadata(null, OnAnimateRequestedChanged));

        /// <summary>
        /// Only a Grid receiving a Point is handled; a null or non-Point value leaves the grid
        /// where it is.
        /// </summary>
        private static void OnAnimateRequestedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Grid grid)
            {
                if(e.NewValue is Point newValue)
                {
                    TimeSpan animationTime = TimeSpan.FromMilliseconds(1000.0); // default of 1 second

                    // have two Point values so we can calc the duration
                    if(e.OldValue is Point oldValue)
                    {
                        // From (0,0) to (300,400) the distance is 500, giving 500 +
                        // 500*1000/425.25 ≈ 1675.8 ms.
                        animationTime = TimeSpan.FromMilliseconds(GetDuration(oldValue, newValue));
                    }

                    // With no animation running or held, the base value is where the grid stands
                    // (0 when never placed), and the slide starts there.
                    double left = Canvas.GetLeft(grid), top = Canvas.GetTop(grid);
                    bool fromPlace = !grid.HasAnimatedProperties;

                    // The base values are the destination, so once the animations end and hold at
                    // To, the grid's value and base value agree.
                    Canvas.SetLeft(grid, newValue.X);
                    Canvas.SetTop(grid, newValue.Y);

                    // Otherwise only To is set, so each animation starts from the grid's current
                    // animated position.
                    DoubleAnimation animateLeft = new DoubleAnimation
                    {
                        From = fromPlace ? (double.IsNaN(left) ? 0 : left) : (double?)null,
                        To = newValue.X,
                        Duration = animationTime,
                    };

                    DoubleAnimation animateTop = new DoubleAnimation
                    {
                        From = fromPlace ? (double.IsNaN(top) ? 0 : top) : (double?)null,
                        To = newValue.Y,
                        Duration = animationTime
                    };

                    // Beginning an animation on a property that already has one replaces it by
                    // default, and with From left null the new slide continues from the current
                    // animated position.
                    grid.BeginAnimation(Canvas.LeftProperty, animateLeft);
                    grid.BeginAnimation(Canvas.TopProperty, animateTop);
                }
            }
        }

        private static double GetDuration(Point oldValue, Point newValue)
        {
            // Scaling by 1000 before dividing by _maxDistance keeps the result in milliseconds.
            double currDistance = DistanceBetween(oldValue, newValue) * 1000;

            double currDuration = currDistance / _maxDistance;
            double duration = _minimumAnimationTime + currDuration;

            return duration;
        }

        private static double DistanceBetween(Point oldValue, Point newValue)
        {
            double xDiff = oldValue.X - newValue.X;
            double yDiff = oldValue.Y - newValue.Y;
            double distance = Math.Sqrt((xDiff * xDiff) + (yDiff * yDiff));
            // Rounds to two decimals with midpoints away from zero, e.g. 3.14159 becomes 3.14.
            return Math.Round(distance, 2, MidpointRounding.AwayFromZero);
        }
    }
}
