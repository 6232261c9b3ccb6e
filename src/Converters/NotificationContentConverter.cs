/*
 * Builds the translated body text of a NotificationData by its Type, splicing in Days where the
 * message carries a count. The expiry messages switch to a today text when Days is zero or below.
 * The reminder message picks a singular text for exactly one, and otherwise formats the count into
 * a translation.
 */
using Draberia.Enums;
using Draberia.Model;
using Draberia.Services;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Draberia.Converters
{
    internal class NotificationContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is NotificationData data)
            {
                switch (data.Type)
                {
                    case NotificationType.SubscriptionExpiring:
                        if(data.Days > 0)
                        {
                            // With Days 3 this yields the expiry prefix, a space, 3, a space and
                            // the translated days word.
                            return $"{TranslationService.GetValue("SubscriptionExpiresNotification")} {data.Days} {TranslationService.GetValue("Days")}";
                        }
                        else
                        {
                            // A null translation is replaced by an empty string.
                            return TranslationService.GetValue("SubscriptionExpiresToday") ?? "";
                        }
                    case NotificationType.TrialExpiring:
                        if (data.Days > 0)
                        {
                            return $"{TranslationService.GetValue("TrialExpiresNotification")} {data.Days} {TranslationService.GetValue("Days")}";
                        }
                        else
                        {
                            return TranslationService.GetValue("TrialExpiresToday") ?? "";
                        }
                    case NotificationType.Update:
                        return TranslationService.GetValue("NewVersionNotification");
                    case NotificationType.Reminder:
                        // Days serves as the count of devices here, and exactly 1 picks the
                        // singular text.
                        if(data.Days == 1)
                        {
                            return TranslationService.GetValue("YouCanActivateOneMoreDevice");
                        }
                        // Days fills the translation's first format placeholder, e.g. 2; a null
                        // translation formats an empty string.
                        return string.Format(TranslationService.GetValue("YouCanActivateMoreDevices") ?? "", data.Days);
                    case NotificationType.UpdatePaymentMethod:
                        return TranslationService.GetValue("UpdatePaymentMethod");
                }
            }

            // Values that aren't NotificationData, and unlisted types, yield null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
