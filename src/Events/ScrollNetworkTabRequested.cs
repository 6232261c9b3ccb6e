/*
 * Immutable message asking the network tab to scroll in the given direction.
 */
using Draberia.Enums;

namespace Draberia.Events
{
    internal class ScrollNetworkTabRequested
    {
        public ScrollDirection Direction { get; }

        public ScrollNetworkTabRequested(ScrollDirection direction)
        {
            Direction = direction;
        }
    }
}
