/*
 * Pause lengths offered for the VPN: 15 minutes, 30 minutes, one hour.
 */
namespace Draberia.Enums
{
    public enum VPNPauseType
    {
        Pause15Mins,
        Pause30Mins,
        Pause1Hour,
    }
}
