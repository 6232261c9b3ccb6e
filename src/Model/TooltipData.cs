/*
 * Immutable connection snapshot for display: the entry and exit server names, the connect time and
 * the IP address, all stored as passed in.
 */
using System;

namespace Draberia.Model
{
    public class TooltipData
    {
        public TooltipData(string entryServer, string exitServer, DateTime connectTime, string ipAddress)
        {
            EntryServer = entryServer;
            ExitServer = exitServer;
            ConnectTime = connectTime;
            IpAddress = ipAddress;
        }

        public string EntryServer { get; }
        public string ExitServer { get; }
        public DateTime ConnectTime { get; }
        public string IpAddress { get; }
    }
}
