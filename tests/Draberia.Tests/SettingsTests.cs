/*
 * Tests PageSettingsViewModel across its tabs. It covers general and network settings that write
 * to the registry, the service and the VPN controller. It also covers the About tab's date, links
 * and log level, confirmations that hold a change until OK, tunnel-driver selection across a
 * language change, the renew prompt, update checks, and the settings tutorial's navigation. Each
 * test gets a fresh aggregator, MBVpnServiceControllerClass, FakeRegistry and FakeLicensing. Every
 * published event is recorded in order, so Last<T> returns the newest event of a type and Opened
 * returns the newest opened modal. Answer plays the user's part in closing a modal: it sets IsOk,
 * then publishes ModalCloseEvent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Services;
using Draberia.ViewModels;
using Draberia.Vpn.Interop;
using Serilog;
using Xunit;

namespace Draberia.Tests
{
    public class SettingsTests
    {
        private readonly EventAggregator _agg = new EventAggregator();
        private readonly MBVpnServiceControllerClass _service = new MBVpnServiceControllerClass();
        private readonly FakeRegistry _registry = new FakeRegistry();
        private readonly FakeLicensing _licensing = new FakeLicensing();
        private readonly List<object> _published = new List<object>();
        private readonly PageSettingsViewModel _vm;

        public SettingsTests()
        {
            // A single subscription on object is how the list receives events of every type the
            // tests later look up.
            _agg.Subscribe<object>(_published.Add);
            _vm = new PageSettingsViewModel(new LoggerConfiguration().CreateLogger(), _agg, _registry, _licensing, _service);
        }

        /// <summary>
        /// The cast gives access to the settable properties of the service's VpnController.
        /// </summary>
        private MBVpnControllerClass Vpn => (MBVpnControllerClass)_service.VpnController;

        /// <summary>
        /// LastOrDefault returns null when no event of that type was published, which the null
        /// assertions rely on.
        /// </summary>
        private T Last<T>() => _published.OfType<T>().LastOrDefault();

        private IModal Opened => Last<ModalOpenEvent>()?.ModalViewModel;

        private void Answer(IModal modal, bool ok)
        {
            // IsOk is set before the close is published, so the view model sees the answer when
            // the close arrives.
            modal.IsOk = ok;
            _agg.Publish(new ModalCloseEvent(modal));
        }

        [Fact]
        public void General_SettingsWriteThroughAndReadBack()
        {
            // Each setter writes through at once. The asserts read both the backing store and the
            // getter back.
            _vm.IsAutoLaunch = true;
            _vm.IsAutoConnectOnLaunch = true;
            _vm.IsAutoConnectUntrustedNetworks = true;
            _vm.IsDarkMode = true;
            Assert.Contains("English", _vm.Languages);
            // The language setter stores the culture code, so "English" is stored as "en-US", and
            // it publishes LanguageChanged.
            _vm.Language = "English";

            Assert.True(_registry.AutoLaunch && _service.AutoStartService && _vm.IsAutoLaunch);
            Assert.True(Vpn.AutoConnect && _vm.IsAutoConnectOnLaunch);
            Assert.True(Vpn.AutoConnectInsecureNetworks && _vm.IsAutoConnectUntrustedNetworks);
            Assert.True(_registry.DarkMode && _vm.IsDarkMode);
            Assert.Equal(Theme.DarkTheme, Last<ThemeChanged>().Theme);
            Assert.Equal("en-US", _registry.Language);
            Assert.NotNull(Last<LanguageChanged>());

            _vm.ViewSettingsTutorialCommand.Execute(null);
            Assert.IsType<ModalSettingsTutorialViewModel>(Opened);
        }

        [Fact]
        public void Network_SettingsWriteThroughAndReadBack()
        {
            _vm.IsTrustLocalDevices = false;
            // Both the controller flag and the getter must be false.
            Assert.False(Vpn.AllowLocalTraffic || _vm.IsTrustLocalDevices);

            // The override is set on the controller directly, so the DNS modal opens with an
            // existing value.
            Vpn.DNSServerOverride = "1.1.1.1";
            _vm.EditCommand.Execute(null);
            var dns = Assert.IsType<ModalDnsViewModel>(Opened);
            dns.Ip = "9.9.9.9";
            // OK with a new address writes it to the controller, shows it as the status and makes
            // Clear available.
            Answer(dns, true);
            Assert.Equal("9.9.9.9", Vpn.DNSServerOverride);
            Assert.Equal("9.9.9.9", _vm.AlternateDnsStatus);
            Assert.True(_vm.IsClearVisible);
            // Clear removes the override, and the status falls back to the NotConfigured text.
            _vm.ClearCommand.Execute(null);
            Assert.Equal(TranslationService.GetValue("NotConfigured"), _vm.AlternateDnsStatus);
            Assert.False(_vm.IsClearVisible);

            // The index is the ConnectionMode value cast to int, which maps onto the controller's
            // own enum.
            _vm.ConnectionModeIndex = (int)ConnectionMode.MultiHopManual;
            Assert.Equal(_MBVpnConnectionMode.MBVpnConnectionMode_MultiHopManual, Vpn.GetConnectionMode());

            // Turning the kill switch off takes effect at once with no modal. Only turning it on
            // asks first, as the confirmation rows show.
            Vpn.KillSwitchEnabled = true;
            _vm.IsKillSwitch = false;
            Assert.False(Vpn.KillSwitchEnabled || _vm.IsKillSwitch);

            Vpn.SetDriverConfiguration(_MBVpnDriverType.MBVpnDriverType_WGNT);
            // Choosing MBtun by its translated name switches the driver without a confirmation.
            // Only WireGuardNT asks first.
            _vm.TunnelDriverIndex = _vm.AvailableTunnelDrivers.IndexOf(TranslationService.GetValue("DraberiaMBtun"));
            Assert.Equal(_MBVpnDriverType.MBVpnDriverType_MBtun, Vpn.GetDriverConfiguration());

            // Settings stay editable while connecting and become unavailable once connected.
            _agg.Publish(new ConnectionStateChanged(ConnectionState.Connecting, null));
            Assert.True(_vm.IsPropertyAvailable);
            _agg.Publish(new ConnectionStateChanged(ConnectionState.Connected, null));
            Assert.False(_vm.IsPropertyAvailable);
        }

        [Fact]
        public void About_ShowsAndOpensWhatItShould()
        {
            // EndDate is an ISO date string, and the default en-US language shows it month first.
            _licensing.EndDate = "2030-03-07";
            Assert.Equal(_service.ProductVersion, _vm.Version);
            Assert.Equal("03/07/2030", _vm.SubscriptionExpirationDate);
            Assert.Equal(TranslationService.GetValue("ExpiresOn"), _vm.ExpirationMessageTitle);

            // Update Subscription opens the cart through an event, not through a URL.
            _vm.UpdateSubscriptionCommand.Execute(null);
            Assert.NotNull(Last<OpenCartRequested>());
            _vm.UpdatePaymentMethodCommand.Execute(null);
            Assert.Equal("https://my.draberia.com/en/login", Last<OpenUrlEvent>().Url);
            // The "eula" parameter selects which page is linked.
            _vm.LearnMoreCommand.Execute("eula");
            Assert.Equal("https://www.draberia.com/eula", Last<OpenUrlEvent>().Url);

            // Debug logging is pushed to the service's LogLevel and then read back.
            _vm.IsDebugLogLevel = true;
            Assert.Equal(_MBVpnSCLogLevel.MBVpnSCLogLevelDebug, _service.LogLevel);
            Assert.True(_vm.IsDebugLogLevel);
        }

        /// <summary>
        /// Each row sets up a state in which the change needs confirmation, then answers OK or
        /// Cancel. In the two disable rows, the kill switch being on is what makes the change ask
        /// first.
        /// </summary>
        [Theory]
        [InlineData(ModalType.ConfirmDisableAutoStart, true)]
        [InlineData(ModalType.ConfirmDisableAutoStart, false)]
        [InlineData(ModalType.ConfirmDisableAutoConnect, true)]
        [InlineData(ModalType.ConfirmDisableAutoConnect, false)]
        [InlineData(ModalType.ConfirmKillSwitchEnable, true)]
        [InlineData(ModalType.ConfirmKillSwitchEnable, false)]
        [InlineData(ModalType.ConfirmSwitchToWireGuardNT, true)]
        [InlineData(ModalType.ConfirmSwitchToWireGuardNT, false)]
        public void Confirmation_IsDeferredAndOnlyOkApplies(ModalType type, bool ok)
        {
            int wgnt = _vm.AvailableTunnelDrivers.IndexOf("WireGuardNT");
            int mbtun = _vm.AvailableTunnelDrivers.IndexOf(TranslationService.GetValue("DraberiaMBtun"));
            Func<bool> applied;
            switch (type)
            {
                case ModalType.ConfirmDisableAutoStart:
                    _registry.AutoLaunch = Vpn.KillSwitchEnabled = true;
                    _vm.IsAutoLaunch = false;
                    applied = () => !_registry.AutoLaunch && !_service.AutoStartService;
                    break;
                case ModalType.ConfirmDisableAutoConnect:
                    Vpn.AutoConnect = Vpn.KillSwitchEnabled = true;
                    _vm.IsAutoConnectOnLaunch = false;
                    applied = () => !Vpn.AutoConnect;
                    break;
                case ModalType.ConfirmKillSwitchEnable:
                    // With AutoStartService off, enabling the kill switch must also turn on auto
                    // launch, the auto-start service and auto connect, and applied checks all of
                    // them.
                    _service.AutoStartService = false;
                    _vm.IsKillSwitch = true;
                    applied = () => Vpn.KillSwitchEnabled && _registry.AutoLaunch && _service.AutoStartService && Vpn.AutoConnect;
                    break;
                default:
                    // On Cancel, the index must return to MBtun's, which the row's last assert
                    // expects as the controller's driver before the request.
                    _vm.TunnelDriverIndex = wgnt;
                    applied = () => Vpn.GetDriverConfiguration() == _MBVpnDriverType.MBVpnDriverType_WGNT;
                    break;
            }

            var modal = Assert.IsType<ModalConfirmationViewModel>(Opened);
            Assert.Equal(type, modal.ModalType);
            // Nothing is applied while the modal is open.
            Assert.False(applied());

            Answer(modal, ok);

            // OK applies the whole change, and Cancel leaves all of it undone.
            Assert.Equal(ok, applied());
            if (type == ModalType.ConfirmSwitchToWireGuardNT)
            {
                Assert.Equal(ok ? wgnt : mbtun, _vm.TunnelDriverIndex);
            }
        }

        [Theory]
        [InlineData(_MBVpnDriverType.MBVpnDriverType_WGNT, "WireGuardNT")]
        [InlineData(_MBVpnDriverType.MBVpnDriverType_MBtun, "Draberia MBtun")]
        public void LanguageChange_KeepsTheControllersDriverSelected(_MBVpnDriverType driver, string name)
        {
            var before = _vm.AvailableTunnelDrivers;
            Vpn.SetDriverConfiguration(driver);

            // LanguageChanged builds a new list because the driver names are translated. The index
            // is then taken again from the controller's driver instead of being kept.
            _agg.Publish(new LanguageChanged());

            Assert.NotSame(before, _vm.AvailableTunnelDrivers);
            Assert.Equal(name, _vm.AvailableTunnelDrivers[_vm.TunnelDriverIndex]);
        }

        /// <summary>
        /// With 45 days left, a subscription is outside the notify period and the prompt is hidden.
        /// With 30 days left it shows RenewNow. A trial shows BuyNow even with 200 days left.
        /// MinutesSinceCheck over five makes the getter start a licence check first.
        /// </summary>
        [Theory]
        [InlineData("subscription", 45, 0, false, null)]
        [InlineData("subscription", 30, 0, true, "RenewNow")]
        [InlineData("subscription", 30, 10, true, "RenewNow")]
        [InlineData("trial", 200, 0, true, "BuyNow")]
        public void SubscriptionDate_RenewPromptFollowsNotifyPeriod(string term, int daysLeft, int minutesSinceCheck, bool visible, string contentKey)
        {
            // The round-trip "o" format with the invariant culture keeps the stored string
            // independent of the machine's culture.
            _licensing.EndDate = DateTime.Now.AddDays(daysLeft).ToString("o", CultureInfo.InvariantCulture);
            _licensing.AutoRenew = "no";
            _licensing.TermType = term;
            _licensing.MinutesSinceCheck = minutesSinceCheck;

            // Reading the date is what works out visibility and may start the check.
            _ = _vm.SubscriptionExpirationDate;

            Assert.Equal(visible, _vm.IsUpdateSubscriptionVisible);
            // A stale licence check is started, and the link text waits for its completion.
            Assert.Equal(minutesSinceCheck > 5 ? 1 : 0, _licensing.Checks);
            if (minutesSinceCheck > 5)
            {
                // The content stays null until KeystoneCheckCompleted arrives.
                Assert.Null(_vm.UpdateSubscriptionContent);
                _agg.Publish(new KeystoneCheckCompleted());
            }
            Assert.Equal(contentKey == null ? null : TranslationService.GetValue(contentKey), _vm.UpdateSubscriptionContent);
        }

        [Theory]
        [InlineData("en-US", "03/07/2030")]
        [InlineData("fr-FR", "07/03/2030")]
        public void SubscriptionDate_OrderFollowsLanguage(string languageCode, string expected)
        {
            // The current culture is saved because setting LanguageCode may change it. The finally
            // block restores both so later tests are unaffected.
            var culture = CultureInfo.CurrentCulture;
            _licensing.EndDate = "2030-03-07";
            try
            {
                TranslationService.LanguageCode = languageCode;
                Assert.Equal(expected, _vm.SubscriptionExpirationDate);
            }
            finally
            {
                TranslationService.LanguageCode = "en-US";
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ActivateNewDevice_WithNoFreeDevice_ShowsTheDialog()
        {
            // The stand-in licence has as many devices used as purchased (none).
            _vm.ActivateNewCommand.Execute(null);

            // With no free device, an error dialog opens and no PageChanged to the wizard is
            // published.
            Assert.IsType<ModalErrorViewModel>(Opened);
            Assert.Null(Last<PageChanged>());
        }

        [Fact]
        public void CheckForUpdates_StandInFindsNone()
        {
            _vm.CheckForUpdatesCommand.Execute(null);

            // The check starts and stays in progress. No update is found, so no
            // UpdateAvailableChanged is published.
            Assert.True(_vm.IsCheckInProgress);
            Assert.Equal(TranslationService.GetValue("CheckingForUpdates"), _vm.CheckForUpdatesContent);
            Assert.False(_vm.IsUpdateAvailable);
            Assert.Null(Last<UpdateAvailableChanged>());
        }

        [Fact]
        public void UpdateDownloaded_OffersInstall()
        {
            // The stand-in never downloads, so its event is raised here as the service would.
            var handler = (UpdateDownloadedHandler)typeof(MBVpnUpdateController)
                .GetField("UpdateDownloaded", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_service.UpdateController);
            // The handler comes from the non-public UpdateDownloaded field through reflection.
            // IsCheckInProgress is set first so the test can see the download end it.
            _vm.IsCheckInProgress = true;

            handler("setup.exe", _MBVpnUpdatePackageType.MBVp_PackageApplication, "2.0.0", true);

            Assert.True(_vm.IsUpdateAvailable);
            Assert.False(_vm.IsCheckInProgress);
            // The version passed in is shown with a "v" prefix.
            Assert.Equal("v2.0.0", _vm.NewVersion);
            Assert.True(Last<UpdateAvailableChanged>().Available);
        }

        [Fact]
        public void Tutorial_EachPageShowsItsTabAndScrollsTheNetworkTab()
        {
            // The tutorial is built on the test's aggregator. Each PageChanged is recorded as type
            // plus index, and each scroll request as its direction.
            var tutorial = new ModalSettingsTutorialViewModel(_agg);
            var steps = new List<string>();
            _agg.Subscribe<PageChanged>(p => steps.Add($"{p.PageType}{p.PageIndex}"));
            _agg.Subscribe<ScrollNetworkTabRequested>(s => steps.Add(s.Direction.ToString()));

            // Four Next steps from the first page reach Page5, and four Back steps return.
            for (int i = 0; i < 4; i++)
            {
                tutorial.NextCommand.Execute(null);
            }
            Assert.Equal(SettingsTutorialPage.Page5, tutorial.CurrentPage);
            Assert.Equal(TranslationService.GetValue("SettingsTutorialPage5Header"), tutorial.Header);
            for (int i = 0; i < 4; i++)
            {
                tutorial.BackCommand.Execute(null);
            }

            // The sequence fixes both the tab that each step shows and the scroll direction it
            // asks for, in order.
            Assert.Equal(new[] { "Settings0", "Settings1", "Up", "Settings1", "Down", "Settings1", "Down",
                "Settings1", "Down", "Settings1", "Up", "Settings0", "Settings0" }, steps);
            // Moving between pages never closes the tutorial.
            Assert.Null(Last<ModalCloseEvent>());
        }

        [Theory]
        [InlineData("skip")]
        [InlineData("next")]
        [InlineData("tray")]
        public void Tutorial_Closes(string how)
        {
            var tutorial = new ModalSettingsTutorialViewModel(_agg);
            var trayRequests = 0;
            _agg.Subscribe<CloseSettingsTutorialRequested>(_ => trayRequests++);
            // Three ways to close are tested: Skip, Next on the last page, and a
            // CloseSettingsTutorialRequested from the tray.
            if (how == "skip")
            {
                tutorial.SkipCommand.Execute(null);
            }
            else if (how == "next")
            {
                // Next on Page5 closes the tutorial rather than advancing.
                tutorial.CurrentPage = SettingsTutorialPage.Page5;
                tutorial.NextCommand.Execute(null);
            }
            else
            {
                _agg.Publish(new CloseSettingsTutorialRequested());
            }

            Assert.Same(tutorial, Last<ModalCloseEvent>().ModalViewModel);
            // Once closed, a later tray request closes nothing more.
            _agg.Publish(new CloseSettingsTutorialRequested());
            // A single close event confirms that the later request closed nothing.
            Assert.Single(_published.OfType<ModalCloseEvent>());
            // The tutorial unsubscribes while the request is published: a later subscriber still hears it.
            Assert.Equal(how == "tray" ? 2 : 1, trayRequests);
        }
    }
}
