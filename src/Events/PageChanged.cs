/*
 * Immutable message announcing a switch to another page, with an optional index within that page
 * defaulting to 0.
 */
using Draberia.Enums;

namespace Draberia.Events
{
    internal class PageChanged
    {
        internal PageType PageType { get; }
        internal int PageIndex { get; }

        internal PageChanged(PageType pageType, int pageIndex = 0)
        {
            PageType = pageType;
            PageIndex = pageIndex;
        }
    }
}
