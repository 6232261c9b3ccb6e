/*
 * The four pages of the welcome tutorial, in declaration order.
 */
namespace Draberia.Enums
{
    public enum WelcomeTutorialPage
    {
        Page1,
        Page2,
        Page3,
        Page4,
    }
}
