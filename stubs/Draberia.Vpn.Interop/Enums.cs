// Stand-in for the enumerations of the VPN service's COM interop assembly: only the members the
// tray client names. Names that mean one state share one value.
namespace Draberia.Vpn.Interop
{
    public enum _MBVpnConnectionState
    {
        MBVPN_CONNECTION_STATE_DISCONNECTED,
        MBVPN_CONNECTION_STATE_CONNECTING,
        MBVPN_CONNECTION_STATE_CONNECTED,
        MBVPN_CONNECTION_STATE_DISCONNECTING,
    }

    public enum _MBVpnStatusCode
    {
        MBVPN_STATUS_OK,
        MBVPN_STATUS_DISCONNECTED_ANOTHER_VPN,
        MBVPN_STATUS_DISCONNECTED_ERROR,
        MBVPN_STATUS_SERVICE_ERROR,
        MBVPN_STATUS_VOS_REGISTRATION_ERROR,
    }

    public enum MBVpnLicenseState
    {
        VALID_LICENSE = 0,
        EXPIRING_SOON = 1,
        NO_LICENSE = 2,
    }

    public enum _MBVpnLicenseStateEnum
    {
        stsLicensed = MBVpnLicenseState.VALID_LICENSE,
        stsExpired = 3,
        MBVpnLicenseStateExpired = stsExpired,
        LicenseIsExpired = stsExpired,
        stsExpiredDevice = 4,
        TrialIsExpired = 5,
        LicenseStateEntitlementTrial = 6,
        MBVpnLicenseStateDeactivated = 7,
    }

    public enum _MBVpnLicenseControllerReturnCode
    {
        MBVpnLicenseControllerSuccess = 0,
        ReturnCodeSuccess = MBVpnLicenseControllerSuccess,
        MBVpnLicenseControllerGeneralError = 1,
        ReturnCodeErrorUnexpected = MBVpnLicenseControllerGeneralError,
        MBVpnLicenseControllerKeyBlacklisted,
        MBVpnLicenseControllerKeyRefunded,
        MBVpnLicenseControllerKeyNotValid,
        MBVpnLicenseControllerKeyDisabled,
        MBVpnLicenseControllerKeyBadFormat,
        MBVpnLicenseControllerKeyExpired,
        MBVpnLicenseControllerKeyAbuse,
        MBVpnLicenseControllerProductMismatch,
        MBVpnLicenseControllerGeneralCommError,
        MBVpnLicenseControllerNoRouteToServerError,
        MBVpnLicenseControllerUnableToVerifyInstallation,
        MBVpnLicenseControllerEntitlementNotFound,
        MBVpnLicenseControllerBadConfigError,
        MBVpnLicenseControllerLicenseAlreadyInUse,
        MBVpnLicenseControllerSSLNotTrustedError,
    }

    public enum _MBVpnLicenseRedeemMethod
    {
        ID_LICENSE_REDEEM_METHOD_KEYSTONE,
        ID_LICENSE_REDEEM_METHOD_HOLOCRON,
    }

    public enum _MBVpnSCLogLevel
    {
        MBVpnSCLogLevelInfo,
        MBVpnSCLogLevelDebug,
    }

    public enum _MBVpnDriverType
    {
        MBVpnDriverType_MBtun,
        MBVpnDriverType_WGNT,
    }

    /// <summary>
    /// Same order as the client's ConnectionMode, which is cast to and from it.
    /// </summary>
    public enum _MBVpnConnectionMode
    {
        MBVpnConnectionMode_SingleHop,
        MBVpnConnectionMode_MultiHopAutomatic,
        MBVpnConnectionMode_MultiHopManual,
    }

    public enum _MBVpnUpdatePackageType
    {
        MBVp_PackageApplication,
    }

    public enum _MBVpnConnectionRuleAction
    {
        cpaRequireVPN,
        cpaDisableVPN,
    }

    public enum _MBVpnConnectionRuleType
    {
        crtFilePath,
        crtIPAddress,
        crtPortProtocol,
    }
}
