/*
 * Immutable message carrying a title and text for a tray notification.
 */
namespace Draberia.Events
{
    internal class TrayNotificationEvent
    {
        internal TrayNotificationEvent(string title, string message)
        {
            Title = title;
            Message = message;
        }

        internal string Title { get; }

        internal string Message { get; }
    }
}
