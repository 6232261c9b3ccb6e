/*
 * Draws a circular countdown from two dependency properties. ProgressValue, a percentage, moves
 * the end point of an arc segment round a circle. SecondsValue, when given a TimeSpan, sets the
 * centre label and picks stroke and text brushes from application resources. Both act only through
 * property-changed callbacks, so this code runs only when a value changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using FontFamily = System.Windows.Media.FontFamily;
using Point = System.Windows.Point;

namespace Draberia.Views
{
    /// <summary>
    /// Interaction logic for CircleAnimation.xaml
    /// </summary>
    public partial class CircleAnimation
    {
        /// <summary>
        /// Default 0.0; values are treated as percents, where 100 is a full turn.
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register(nameof(ProgressValue), typeof(double),
                typeof(CircleAnimation), new PropertyMetadata(0.0, OnProgressValueChanged));

        /// <summary>
        /// Registered as object, not double, so a TimeSpan can be bound; the wrapper is object too.
        /// </summary>
        public static readonly DependencyProperty SecondsValueProperty =
            DependencyProperty.Register(nameof(SecondsValue), typeof(object),
                typeof(CircleAnimation), new PropertyMetadata(0.0, OnSecondsValueChanged));

        public CircleAnimation()
        {
            InitializeComponent();
        }

        public double ProgressValue
        {
            get { return (double) GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        public object SecondsValue
        {
            get { return GetValue(SecondsValueProperty); }
            set { SetValue(SecondsValueProperty, value); }
        }

        private static void OnProgressValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CircleAnimation circleAnimation)
            {
                // The circle has radius 15 centred at (16, 16), so the arc end stays within a box
                // from 1 to 31 on each axis.
                const double radius = 15;
                const double centerPos = 16;

                // Update the size of the circle ("radius" of the element).
                circleAnimation.ArcSeg.Size = new Size(radius, radius);

                // Converts the percent to an angle in radians, measured from the top and running
                // clockwise on screen. Example: 25 gives (90 − 90)° = 0, so x = 16 + 15 = 31 and y
                // = 16, the right side. 0 gives 90°, the point (16, 1) at the top. 50 gives −90°,
                // the point (16, 31) at the bottom.
                var angl = (90 - ((double) e.NewValue) / 100 * 360) * (Math.PI/180);
                double x = centerPos + (radius * Math.Cos(angl));
                double y = centerPos - (radius * Math.Sin(angl));

                // Update the pointer moving the circle.
                if (circleAnimation.ArcSeg != null)
                {
                    // From 50 percent on, the arc spans at least half the circle, so the large-arc
                    // flag must be set or the shorter path would be drawn.
                    circleAnimation.ArcSeg.IsLargeArc = (double)e.NewValue >= 50;
                    circleAnimation.ArcSeg.Point = new Point(x, y);
                }
            }
        }

        private static void OnSecondsValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CircleAnimation circleAnimation)
            {
                // If we got a timespan, update the label.
                if (e.NewValue is TimeSpan timeSpan)
                {
                    // Shows minutes and seconds with an escaped colon; hours are not shown, so 75
                    // seconds gives 1:15 and 3725 seconds gives 2:05.
                    circleAnimation.TextPart.Text = timeSpan.ToString("m\\:ss");

                    // Use green when the time remaining is greter than 10.
                    if (timeSpan.TotalSeconds > 10)
                    {
                        circleAnimation.EllipsePart.Stroke = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ColorLoadingAnimationForeground"];
                        circleAnimation.ArcPath.Stroke = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ColorLoadingAnimationBackground"];
                        circleAnimation.TextPart.Foreground = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ColorPrimaryText"];
                    }
                    else if(timeSpan.TotalSeconds == 0)
                    {
                        circleAnimation.EllipsePart.Stroke = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ColorLoadingAnimationBackground"];
                    }
                    else
                    {
                        // Use red to represent time remaining being less than or equal to 10.
                        circleAnimation.EllipsePart.Stroke = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ColorError"];
                        circleAnimation.ArcPath.Stroke = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ColorLoadingAnimationBackground"];
                        circleAnimation.TextPart.Foreground = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["ColorError"];
                    }
                }
            }
        }
    }
}
