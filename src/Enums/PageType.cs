/*
 * Top-level pages the UI can switch between; a PageChanged message carries one of these.
 */
namespace Draberia.Enums
{
    public enum PageType
    {
        Welcome,
        License,
        Activated,
        Onboarding,
        Connect,
        Settings,
        ConnectionRules,
        LicenseExpired,
        NewDevice,
    }
}
