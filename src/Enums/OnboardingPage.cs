/*
 * The four onboarding pages, in their order of declaration.
 */
namespace Draberia.Enums
{
    public enum OnboardingPage
    {
        Page1,
        Page2,
        Page3,
        Page4
    }
}
