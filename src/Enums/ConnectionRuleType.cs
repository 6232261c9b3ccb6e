/*
 * Kind of target a connection rule matches: an executable, an IPv4 or IPv6 address.
 */
namespace Draberia.Enums
{
    public enum ConnectionRuleType
    {
        ExeFile,
        Ipv4Addr,
        Ipv6Addr,
    }
}
