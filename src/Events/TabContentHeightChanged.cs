/*
 * Immutable message carrying the new height of the tab content.
 */
namespace Draberia.Events
{
    internal class TabContentHeightChanged
    {
        public TabContentHeightChanged(double height)
        {
            Height = height;
        }

        public double Height { get; }
    }
}
