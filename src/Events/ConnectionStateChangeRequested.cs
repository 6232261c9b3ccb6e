/*
 * Empty marker message with no data, so only its type identifies it.
 */
namespace Draberia.Events
{
    class ConnectionStateChangeRequested
    {
    }
}
