/*
 * Immutable message describing a toast: a title and text plus up to two buttons, each with display
 * text and an argument string. The three constructors fill in zero, one or two buttons. Button
 * properties a constructor doesn't fill stay null.
 */
namespace Draberia.Events
{
    internal class ToastNotificationEvent
    {
        internal string Title { get; }

        internal string Message { get; }

        internal string Button1Text { get; }

        internal string Button2Text { get; }

        internal string Button1Args { get; }

        internal string Button2Args { get; }

        internal ToastNotificationEvent(string title, string message)
        {
            Title = title;
            Message = message;
        }

        internal ToastNotificationEvent(string title, string message, string button1Text, string button1Args)
        {
            Title = title;
            Message = message;
            Button1Text = button1Text;
            Button1Args = button1Args;
        }

        internal ToastNotificationEvent(string title, string message, string button1Text, string button1Args, string button2Text, string button2Args)
        {
            Title = title;
            Message = message;
            Button1Text = button1Text;
            Button2Text = button2Text;
            Button1Args = button1Args;
            Button2Args = button2Args;
        }
    }
}
