/*
 * Immutable message reporting a server location change: an IsOk flag together with the exit and
 * entry server ids.
 */
namespace Draberia.Events
{
    internal class ServerLocationChanged
    {
        internal bool IsOk { get; }

        internal string ExitServerId { get; }

        internal string EntryServerId { get; }

        internal ServerLocationChanged(bool isOk, string exitServerId, string entryServerId)
        {
            IsOk = isOk;
            ExitServerId = exitServerId;
            EntryServerId = entryServerId;
        }
    }
}
