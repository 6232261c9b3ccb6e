/*
 * The five pages of the settings tutorial, in declaration order.
 */
namespace Draberia.Enums
{
    public enum SettingsTutorialPage
    {
        Page1,
        Page2,
        Page3,
        Page4,
        Page5,
    }
}
