/*
 * Maps a NotificationData to the translated caption of its action button, chosen by its Type. Each
 * of the five NotificationType values has its own key. A value that isn't NotificationData, or a
 * type outside these cases, yields null.
 */
using Draberia.Enums;
using Draberia.Model;
using Draberia.Services;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Draberia.Converters
{
    internal class NotificationButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is NotificationData data)
            {
                // Only Type matters here; Days and the other fields play no part in the caption.
                switch (data.Type)
                {
                    case NotificationType.SubscriptionExpiring:
                        return TranslationService.GetValue("RenewNow");
                    case NotificationType.TrialExpiring:
                        return TranslationService.GetValue("BuyNow");
                    case NotificationType.Update:
                        return TranslationService.GetValue("Install");
                    case NotificationType.Reminder:
                        return TranslationService.GetValue("Activate");
                    case NotificationType.UpdatePaymentMethod:
                        return TranslationService.GetValue("Edit");
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Passes the value through unchanged.
            return value;
        }
    }
}
