/*
 * Hop layouts for a connection: a single server, or multi-hop chosen automatically or manually.
 */
namespace Draberia.Enums
{
    public enum ConnectionMode
    {
        SingleHop,
        MultiHopAutomatic,
        MultiHopManual,
    }
}
