/*
 * Closes a Window when its attached CloseRequest property changes from null to a non-null value.
 * Any other non-null assignment resets the property to null, which arms it for the next request.
 * Because the default is a fresh object, the first value set on a window only resets it.
 */
using System.Windows;

namespace Draberia.Behaviors
{
    public class CloseWindowBehavior
    {
        // This attached property is used to close Window.
        public static readonly DependencyProperty CloseRequestProperty =
            DependencyProperty.RegisterAttached("CloseRequest", typeof(object), typeof(CloseWindowBehavior),
                                                new FrameworkPropertyMetadata(new object(),
                                                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                        OnCloseRequestChanged));

        public static void SetCloseRequest(DependencyObject obj, object value)
        {
            obj.SetValue(CloseRequestProperty, value);
        }

        private static void OnCloseRequestChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null && e.NewValue != null)
            {
                if(sender is Window window)
                {
                    window.Close();
                }
            }
            else if (e.NewValue != null)
            {
                // Setting null here re-enters this callback with a null NewValue, which matches
                // neither branch. With the two-way default, the null also flows back to a bound
                // source.
                sender.SetValue(CloseRequestProperty, null);
            }
        }
    }
}
