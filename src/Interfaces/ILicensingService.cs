/*
 * Licensing queries; entitlement end date, auto-renew and term type come back as strings, not
 * typed values.
 */
namespace Draberia.Interfaces
{
    public interface ILicensingService
    {
        void KeystoneCheckAsync();

        string GetEntitlementEndDate();

        string GetEntitlementAutoRenew();

        string GetEntitlementTermType();

        bool IsEnhancedAutoRenewFailed();

        int MinutesSinceLastKeystoneCheck();

        bool IsPerpetualLicense();
    }
}
