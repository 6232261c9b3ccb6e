/*
 * Immutable message that carries a new connection state along with its error details. It also
 * carries optional tooltip data, which stays null when the caller leaves it out.
 */
using Draberia.Enums;
using Draberia.Model;

namespace Draberia.Events
{
    class ConnectionStateChanged
    {
        internal ConnectionStateChanged(ConnectionState connectionState, ErrorData errorData, TooltipData tooltipData = null)
        {
            ConnectionState = connectionState;
            ErrorData = errorData;
            TooltipData = tooltipData;
        }

        internal ConnectionState ConnectionState { get; }
        internal ErrorData ErrorData { get; }
        internal TooltipData TooltipData { get; }
    }
}
