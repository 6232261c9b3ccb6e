/*
 * Immutable notification description made of a type, a file name and a day count that defaults to
 * zero.
 */
using Draberia.Enums;

namespace Draberia.Model
{
    public class NotificationData
    {
        public NotificationData(NotificationType type, string fileName, int days = 0)
        {
            Type = type;
            FileName = fileName;
            Days = days;
        }

        public NotificationType Type { get; }
        public string FileName { get; }
        public int Days { get; }
    }
}
