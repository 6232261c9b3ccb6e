/*
 * Immutable message telling whether an update is available, with optional NotificationData that
 * defaults to null.
 */
using Draberia.Model;

namespace Draberia.Events
{
    internal class UpdateAvailableChanged
    {
        internal bool Available { get; }

        internal NotificationData NotificationData { get; }

        internal UpdateAvailableChanged(bool available, NotificationData notificationData = null)
        {
            Available = available;
            NotificationData = notificationData;
        }
    }
}
