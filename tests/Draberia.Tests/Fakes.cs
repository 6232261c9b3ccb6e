/*
 * In-memory implementations of the registry, licensing and service interfaces used by the tests.
 * Each keeps its values in public fields or settable properties; tests set them before creating a
 * view model and read them afterwards, and nothing is persisted. The licence and service
 * controller classes derive from the interop classes and hide members with new. Because they
 * re-list the interfaces, calls made through those interfaces reach the members declared here.
 */
using Draberia.Interfaces;
using Draberia.Vpn.Interop;

namespace Draberia.Tests
{
    /// <summary>
    /// The registry settings in memory.
    /// </summary>
    internal sealed class FakeRegistry : IRegistryService
    {
        public bool ShowWelcome, ShowWelcomeTutorial, ShowSettingsTutorial, HideIp, AutoLaunch, DarkMode;
        public string Language, LastLocation, PaymentShown;
        /// <summary>
        /// The two counters hold the day count of the last expiry notice and the free-seat count of
        /// the last reminder; the view model writes them back.
        /// </summary>
        public int LastNotification, LastReminder;

        public bool GetShowWelcome() => ShowWelcome; public void SetShowWelcome(bool value) => ShowWelcome = value;
        public bool GetShowWelcomeTutorial() => ShowWelcomeTutorial; public void SetShowWelcomeTutorial(bool value) => ShowWelcomeTutorial = value;
        public bool GetShowSettingsTutorial() => ShowSettingsTutorial; public void SetShowSettingsTutorial(bool value) => ShowSettingsTutorial = value;
        public bool GetHideIp() => HideIp; public void SetHideIp(bool value) => HideIp = value;
        public bool GetAutoLaunch() => AutoLaunch; public void SetAutoLaunch(bool value) => AutoLaunch = value;
        public bool GetDarkMode() => DarkMode; public void SetDarkMode(bool value) => DarkMode = value;
        public string GetLanguage() => Language; public void SetLanguage(string value) => Language = value;
        public string GetLastLocation() => LastLocation; public void SetLastLocation(string value) => LastLocation = value;
        public string GetUpdatePaymentMethodLastShownDate() => PaymentShown; public void SetUpdatePaymentMethodLastShownDate(string value) => PaymentShown = value;
        public int GetLastNotification() => LastNotification; public void SetLastNotification(int value) => LastNotification = value;
        public int GetLastReminder() => LastReminder; public void SetLastReminder(int value) => LastReminder = value;
        /// <summary>
        /// Does nothing; the tests need no browser emulation.
        /// </summary>
        public void SetBrowserEmulation(string fileName) { }
    }

    /// <summary>
    /// Entitlement data set by the test; the licence check itself is not faked.
    /// </summary>
    internal sealed class FakeLicensing : ILicensingService
    {
        /// <summary>
        /// All three default to empty, which IsPerpetualLicense treats as perpetual, so expiry
        /// notices need EndDate to be set.
        /// </summary>
        public string EndDate = string.Empty, AutoRenew = string.Empty, TermType = string.Empty;
        public bool RenewFailed;
        /// <summary>
        /// MinutesSinceCheck stays 0 unless set. Checks counts the KeystoneCheckAsync calls.
        /// </summary>
        public int MinutesSinceCheck, Checks;

        public void KeystoneCheckAsync() => Checks++;
        public string GetEntitlementEndDate() => EndDate;
        public string GetEntitlementAutoRenew() => AutoRenew;
        public string GetEntitlementTermType() => TermType;
        public bool IsEnhancedAutoRenewFailed() => RenewFailed;
        public int MinutesSinceLastKeystoneCheck() => MinutesSinceCheck;
        public bool IsPerpetualLicense() => string.IsNullOrWhiteSpace(EndDate);
    }

    /// <summary>
    /// The stand-in licence controller with entitlement data, a refused state and a refusal code
    /// set by the test, as the view models see it through its interfaces. It reports no licence.
    /// </summary>
    internal sealed class FakeLicenseController : MBVpnLicenseControllerClass, MBVpnLicenseController, IMBVpnLicenseController, IMBVpnLicenseControllerV5, IMBVpnLicenseControllerV6
    {
        public int Checks;
        /// <summary>
        /// By default the licence state reads deactivated, and ActivateV2 returns Answer,
        /// KeyNotValid, whatever key or method it gets.
        /// </summary>
        public new _MBVpnLicenseStateEnum LicenseState { get; set; } = _MBVpnLicenseStateEnum.MBVpnLicenseStateDeactivated;
        public _MBVpnLicenseControllerReturnCode Answer { get; set; } = _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerKeyNotValid;
        public new string EntitlementEndDate { get; set; } = string.Empty;
        public new string EntitlementEnhancedAutoRenew { get; set; } = string.Empty;
        public new string LastContactDate { get; set; } = string.Empty;
        public new int EntitlementVolumePurchased { get; set; }
        public new int EntitlementVolumeUsed { get; set; }
        /// <summary>
        /// Counted with Interlocked, so calls from other threads are not lost.
        /// </summary>
        public new void Check() => System.Threading.Interlocked.Increment(ref Checks);
        public new _MBVpnLicenseControllerReturnCode ActivateV2(string key, _MBVpnLicenseRedeemMethod method) => Answer;
    }

    /// <summary>
    /// The stand-in service handing out another licence controller.
    /// </summary>
    internal sealed class FakeServiceController : MBVpnServiceControllerClass, MBVpnServiceController
    {
        /// <summary>
        /// Sets the hidden property. Because MBVpnServiceController is re-listed, reads through
        /// that interface return this controller rather than the base's.
        /// </summary>
        public FakeServiceController(MBVpnLicenseController licenseController) => LicenseController = licenseController;
        public new MBVpnLicenseController LicenseController { get; }
    }
}
