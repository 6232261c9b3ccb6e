/*
 * Message from the tray asking to pause the VPN for the chosen length.
 */
using Draberia.Enums;

namespace Draberia.Events
{
    internal class TrayRequestedPauseVPN
    {
        public TrayRequestedPauseVPN(VPNPauseType pauseType)
        {
            PauseType = pauseType;
        }

        public VPNPauseType PauseType { get; }
    }
}
