/*
 * Kinds of notification; the notification converters pick button and body text by these.
 */
namespace Draberia.Enums
{
    public enum NotificationType
    {
        Update,
        TrialExpiring,
        SubscriptionExpiring,
        Reminder,
        UpdatePaymentMethod
    }
}
