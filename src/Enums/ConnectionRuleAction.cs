/*
 * What a connection rule does with matched traffic: require the VPN or bypass it.
 */
namespace Draberia.Enums
{
    public enum ConnectionRuleAction
    {
        RequireVpn,
        BypassVpn,
    }
}
