// Stand-in for the licence controller of the VPN service, the client of the licence server. It
// ALWAYS refuses: it starts deactivated and nothing moves it out of that state; activation and
// one-time codes are refused, and it has no store links.
namespace Draberia.Vpn.Interop
{
    public interface IMBVpnLicenseController
    {
        _MBVpnLicenseStateEnum LicenseState { get; }

        string Staging { get; }

        string Key { get; }

        string EntitlementEndDate { get; }

        string EntitlementAutoRenew { get; }

        string EntitlementTermType { get; }

        int EntitlementVolumePurchased { get; }

        int EntitlementVolumeUsed { get; }

        string LastContactDate { get; }

        void Check();
    }

    public interface MBVpnLicenseController : IMBVpnLicenseController
    {
    }

    public interface IMBVpnLicenseControllerV5
    {
        _MBVpnLicenseControllerReturnCode ActivateV2(string licenseKey, _MBVpnLicenseRedeemMethod redeemMethod);

        _MBVpnLicenseControllerReturnCode ActivateOneTimeCode(string code);

        _MBVpnLicenseControllerReturnCode GenerateOneTimeCode(out string code, out string expiration);
    }

    public interface IMBVpnLicenseControllerV6
    {
        string EntitlementEnhancedAutoRenew { get; }
    }

    public class MBVpnLicenseControllerClass : MBVpnLicenseController, IMBVpnLicenseControllerV5, IMBVpnLicenseControllerV6
    {
        public _MBVpnLicenseStateEnum LicenseState => _MBVpnLicenseStateEnum.MBVpnLicenseStateDeactivated;

        public string Staging => "no";

        public string Key => string.Empty;

        public string EntitlementEndDate => string.Empty;

        public string EntitlementAutoRenew => string.Empty;

        public string EntitlementTermType => string.Empty;

        public string EntitlementEnhancedAutoRenew => string.Empty;

        public int EntitlementVolumePurchased => 0;

        public int EntitlementVolumeUsed => 0;

        public string LastContactDate => string.Empty;

        public string UpgradeLink => string.Empty;

        public string RenewLink => string.Empty;

        /// <summary>
        /// The licence server is not reached: the state stays as it is.
        /// </summary>
        public void Check()
        {
        }

        public _MBVpnLicenseControllerReturnCode ActivateV2(string licenseKey, _MBVpnLicenseRedeemMethod redeemMethod)
        {
            return _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerKeyNotValid;
        }

        public _MBVpnLicenseControllerReturnCode ActivateOneTimeCode(string code)
        {
            return _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerKeyNotValid;
        }

        public _MBVpnLicenseControllerReturnCode GenerateOneTimeCode(out string code, out string expiration)
        {
            code = string.Empty;
            expiration = string.Empty;
            return _MBVpnLicenseControllerReturnCode.ReturnCodeErrorUnexpected;
        }
    }
}
