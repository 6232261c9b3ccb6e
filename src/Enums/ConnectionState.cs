/*
 * States a connection can be in, including error and unlicensed outcomes.
 */
namespace Draberia.Enums
{
    public enum ConnectionState
    {
        Connected,
        Connecting,
        Disconnected,
        Disconnecting,
        Error,
        Unlicensed,
    }
}
