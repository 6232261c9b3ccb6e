/*
 * Picks the translated connection-status text from seven bound flags, read in this order:
 * disconnecting, connecting, private network, kill switch, auto-connection mode, paused,
 * rerouting. Checks run by priority: connecting first, refined by rerouting and then by auto mode,
 * then paused, disconnecting, private network, kill switch, and otherwise public.
 */
using Draberia.Services;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Draberia.Converters
{
    public class ConnectionStatusMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that isn't a bool, such as an unset binding, counts as false; values must
            // hold at least seven entries or indexing throws.
            var isDisconnecting = values[0] is bool ? (bool)values[0] : false;
            var isConnecting = values[1] is bool ? (bool)values[1] : false;
            var onPrivateNetwork = values[2] is bool ? (bool)values[2] : false;
            var useKillSwitch = values[3] is bool ? (bool)values[3] : false;
            var autoConnectionMode = values[4] is bool ? (bool)values[4] : false;
            var vpnPaused = values[5] is bool ? (bool)values[5] : false;
            var rerouting = values[6] is bool ? (bool)values[6] : false;

            // For example, connecting and paused both true yields Connecting, because the paused
            // check is never reached.
            if(isConnecting)
            {
                if(rerouting)
                {
                    return TranslationService.GetValue("Rerouting");
                }
                else
                {
                    if (!autoConnectionMode)
                    {
                        return TranslationService.GetValue("Connecting");
                    }
                    else
                    {
                        return TranslationService.GetValue("AutoConnecting");
                    }
                }
            }

            if(vpnPaused)
            {
                return TranslationService.GetValue("ConnectionPausedFor");
            }

            if (isDisconnecting)
            {
                return TranslationService.GetValue("Disconnecting");
            }

            if (onPrivateNetwork)
            {
                return TranslationService.GetValue("ConnectionPrivate");
            }

            if (useKillSwitch)
            {
                return TranslationService.GetValue("ConnectionKillSwitch");
            }

            return TranslationService.GetValue("ConnectionPublic");
        }

        /// <summary>
        /// The binding is one-way in effect: nothing is converted back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
