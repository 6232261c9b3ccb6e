/*
 * Immutable message announcing which Theme is now in effect.
 */
using Draberia.Enums;

namespace Draberia.Events
{
    internal class ThemeChanged
    {
        internal Theme Theme { get; }

        internal ThemeChanged(Theme theme)
        {
            Theme = theme;
        }
    }
}
