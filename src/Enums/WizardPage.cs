/*
 * The three wizard pages, in their order of declaration.
 */
namespace Draberia.Enums
{
    public enum WizardPage
    {
        Page1,
        Page2,
        Page3,
    }
}
