/*
 * The two UI color themes; a ThemeChanged message carries one.
 */
namespace Draberia.Enums
{
    public enum Theme
    {
        LightTheme,
        DarkTheme,
    }
}
