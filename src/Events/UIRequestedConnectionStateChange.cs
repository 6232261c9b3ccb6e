/*
 * Message with no data, signaling that the UI asked to change the connection state.
 */
namespace Draberia.Events
{
    internal class UIRequestedConnectionStateChange
    {
        public UIRequestedConnectionStateChange()
        {
        }
    }
}
