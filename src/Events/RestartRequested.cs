/*
 * Message with no data; publishing it alone signals that a restart was requested.
 */
namespace Draberia.Events
{
    internal class RestartRequested
    {
    }
}
