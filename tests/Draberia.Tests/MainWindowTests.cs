/*
 * Drives MainWindowViewModel through the event aggregator the way the running program does. It
 * covers first-run navigation, the start page chosen from licence state and the welcome flag, page
 * and modal switching with tutorials that open once, the DNS modal's IPv4 check, and the reaction
 * to a completed licence check. Build assembles the window from a FakeRegistry, a LicensingService
 * and a service controller, which is the default MBVpnServiceControllerClass unless a test passes
 * a FakeServiceController. Tests then publish events such as PageChanged or ModalOpenEvent and
 * inspect CurrentPageViewModel and CurrentModalViewModel. WaitFor and UseThreadPoolForWorkers are
 * internal so LicenseTests can reuse them through its static using.
 */
using System;
using System.Threading;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Services;
using Draberia.ViewModels;
using Draberia.Vpn.Interop;
using Serilog.Core;
using Xunit;
using S = Draberia.Vpn.Interop._MBVpnLicenseStateEnum;

namespace Draberia.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void FirstRun_GoesFromWelcomeThroughOnboardingToLicense()
        {
            // With ShowWelcome set, the window starts on the welcome page.
            var registry = new FakeRegistry { ShowWelcome = true };
            var mainWindow = Build(registry, out var aggregator);
            string url = null;
            aggregator.Subscribe<OpenUrlEvent>(e => url = e.Url);

            Assert.IsType<PageWelcomeViewModel>(mainWindow.CurrentPageViewModel);
            // The flag is already cleared at construction, before the welcome page has moved on,
            // so the page is not shown a second time.
            Assert.False(registry.ShowWelcome);

            // The welcome page moves on by itself after three seconds.
            Assert.True(WaitFor(() => mainWindow.CurrentPageViewModel is PageOnboardingViewModel));
            // WaitFor has already checked the type, so this cast cannot fail.
            var onboarding = (PageOnboardingViewModel)mainWindow.CurrentPageViewModel;

            onboarding.NeedSubscriptionCommand.Execute(null);
            // Need Subscription publishes an OpenUrlEvent. The test checks only that some URL was
            // sent, not its value.
            Assert.False(string.IsNullOrEmpty(url));

            onboarding.ActivateCommand.Execute(null);
            var license = Assert.IsType<PageLicenseViewModel>(mainWindow.CurrentPageViewModel);
            // Activate enters the licence page at its first wizard page.
            Assert.Equal(WizardPage.Page1, license.CurrentPage);
        }

        /// <summary>
        /// Every expired state opens the expired page whatever ShowWelcome says. A deactivated
        /// licence opens the licence page, or the welcome page first when ShowWelcome is set.
        /// </summary>
        [Theory]
        [InlineData(S.stsExpired, true, typeof(PageLicenseExpiredViewModel))]
        [InlineData(S.stsExpiredDevice, false, typeof(PageLicenseExpiredViewModel))]
        [InlineData(S.TrialIsExpired, false, typeof(PageLicenseExpiredViewModel))]
        [InlineData(S.MBVpnLicenseStateDeactivated, false, typeof(PageLicenseViewModel))]
        [InlineData(S.MBVpnLicenseStateDeactivated, true, typeof(PageWelcomeViewModel))]
        public void StartPage_FollowsTheLicenceState(S state, bool showWelcome, Type expected)
        {
            var registry = new FakeRegistry { ShowWelcome = showWelcome };

            // The FakeServiceController wraps the FakeLicenseController, and Build hands that same
            // LicenseController to LicensingService. The window and the service therefore see one
            // state.
            var mainWindow = Build(registry, out _, new FakeServiceController(new FakeLicenseController { LicenseState = state }));

            Assert.IsType(expected, mainWindow.CurrentPageViewModel);
            // Welcome is stored as shown only when it was shown.
            Assert.Equal(showWelcome && expected != typeof(PageWelcomeViewModel), registry.ShowWelcome);
        }

        [Fact]
        public void PagesAndModals_SwitchAndTutorialsOpenOnce()
        {
            // Both tutorial flags start set, so each tutorial can be checked to open once and
            // clear its flag.
            var registry = new FakeRegistry { ShowSettingsTutorial = true, ShowWelcomeTutorial = true };
            var mainWindow = Build(registry, out var aggregator);

            // PageChanged carries a page type and a tab index, so 2 selects the third tab.
            aggregator.Publish(new PageChanged(PageType.Settings, 2));
            var settings = Assert.IsType<PageSettingsViewModel>(mainWindow.CurrentPageViewModel);
            Assert.Equal(2, settings.SelectedTabIndex);
            var tutorial = Assert.IsType<ModalSettingsTutorialViewModel>(mainWindow.CurrentModalViewModel);
            Assert.False(registry.ShowSettingsTutorial);
            // Publishing ModalCloseEvent with the shown instance clears the current modal.
            aggregator.Publish(new ModalCloseEvent(tutorial));
            Assert.Null(mainWindow.CurrentModalViewModel);

            // Leaving Settings and returning reuses the same PageSettingsViewModel and only
            // updates its tab. The tutorial does not reopen because its flag is now false.
            aggregator.Publish(new PageChanged(PageType.ConnectionRules));
            aggregator.Publish(new PageChanged(PageType.Settings, 1));
            Assert.Same(settings, mainWindow.CurrentPageViewModel);
            Assert.Equal(1, settings.SelectedTabIndex);
            Assert.Null(mainWindow.CurrentModalViewModel);

            // One modal at a time; a replaced modal closing does not hide the shown one.
            var first = new ModalErrorViewModel(aggregator, "t", "m", null);
            var second = new ModalConfirmationViewModel(aggregator, ModalType.ConfirmDisconnect);
            aggregator.Publish(new ModalOpenEvent(first));
            // The second open replaces the first as the current modal.
            aggregator.Publish(new ModalOpenEvent(second));
            // OK on the first modal closes a modal that is no longer shown. That close must not
            // remove the second one.
            first.OkCommand.Execute(null);
            Assert.Same(second, mainWindow.CurrentModalViewModel);
            // Continue on the confirmation sets IsOk and closes it.
            second.ContinueCommand.Execute(null);
            Assert.True(second.IsOk);
            Assert.Null(mainWindow.CurrentModalViewModel);

            // The Activated page shows the main window's own view model; its button goes to Connect.
            aggregator.Publish(new PageChanged(PageType.Activated));
            Assert.Same(mainWindow, mainWindow.CurrentPageViewModel);
            // Continue from the Activated page opens the Connect page along with the welcome
            // tutorial, once, and clears that tutorial's flag.
            mainWindow.ContinueCommand.Execute(null);
            Assert.IsType<PageConnectViewModel>(mainWindow.CurrentPageViewModel);
            Assert.IsType<ModalWelcomeTutorialViewModel>(mainWindow.CurrentModalViewModel);
            Assert.False(registry.ShowWelcomeTutorial);
        }

        /// <summary>
        /// A plain address enables OK. A CIDR range is refused with the InvalidIPv4 error. Empty
        /// text shows no error, but OK stays disabled.
        /// </summary>
        [Theory]
        [InlineData("9.9.9.9", true, false)]
        [InlineData("10.0.0.0/8", false, true)]
        [InlineData("", false, false)]
        public void DnsModal_OkOnlyForAPlainIPv4Address(string ip, bool canOk, bool showsError)
        {
            var aggregator = new EventAggregator();
            IModal closed = null;
            aggregator.Subscribe<ModalCloseEvent>(e => closed = e.ModalViewModel);
            var dns = new ModalDnsViewModel(aggregator, "1.1.1.1") { Ip = ip };

            Assert.Equal(canOk, dns.OkCommand.CanExecute(null));
            Assert.Equal(showsError ? TranslationService.GetValue("InvalidIPv4") : null, dns["Ip"]);

            // Cancel must leave IsOk false and publish a close for this same modal.
            dns.CancelCommand.Execute(null);
            Assert.False(dns.IsOk);
            Assert.Same(dns, closed);
        }

        /// <summary>
        /// Trial expiry and subscription expiry on Connect and Settings open the expired page with
        /// matching notification text. On NewDevice, a deactivated licence gets the subscription
        /// text. On the Activated page, the check changes nothing.
        /// </summary>
        [Theory]
        [InlineData(S.TrialIsExpired, PageType.Connect, "TrialExpiredNotification", "TrialExpiredMessage")]
        [InlineData(S.stsExpired, PageType.Settings, "SubscriptionExpiredNotification", "SubscriptionExpiredMessage")]
        [InlineData(S.MBVpnLicenseStateDeactivated, PageType.NewDevice, "SubscriptionExpiredNotification", "SubscriptionExpiredMessage")]
        [InlineData(S.stsExpired, PageType.Activated, null, null)]
        public void LicenceCheck_OnTheConnectSide_ShowsExpiredWhenTheLicenceIsGone(S state, PageType page, string titleKey, string messageKey)
        {
            // The test begins behind the licence check: the page is shown as the program shows it,
            // and no fake reports a licence.
            var licenseController = new FakeLicenseController();
            // The same licenseController instance is kept so its state can be changed after the
            // window is built.
            var mainWindow = Build(new FakeRegistry(), out var aggregator, new FakeServiceController(licenseController));
            ConnectionStateChanged changed = null;
            // Only Unlicensed events are kept, so other connection-state events published
            // meanwhile cannot overwrite the captured one.
            aggregator.Subscribe<ConnectionStateChanged>(e => changed = e.ConnectionState == ConnectionState.Unlicensed ? e : changed);
            aggregator.Publish(new PageChanged(page));
            var shown = mainWindow.CurrentPageViewModel;

            // The state changes only after the page is shown. Any reaction therefore comes from
            // KeystoneCheckCompleted, not from start-up.
            licenseController.LicenseState = state;
            aggregator.Publish(new KeystoneCheckCompleted());

            // A null title marks the Activated row: the page stays, and no Unlicensed state is
            // published.
            if (titleKey == null)
            {
                Assert.Same(shown, mainWindow.CurrentPageViewModel);
                Assert.Null(changed);
                return;
            }
            Assert.IsType<PageLicenseExpiredViewModel>(mainWindow.CurrentPageViewModel);
            Assert.Equal(ConnectionState.Unlicensed, changed.ConnectionState);
            Assert.Equal(TranslationService.GetValue(titleKey), changed.ErrorData.Title);
            Assert.Equal(TranslationService.GetValue(messageKey), changed.ErrorData.Message);
        }

        // The main window as the program builds it, on the stand-in unless a test hands in another.
        internal static MainWindowViewModel Build(FakeRegistry registry, out EventAggregator aggregator, MBVpnServiceController serviceController = null)
        {
            // Must run before any view model that starts a BackgroundWorker is constructed.
            UseThreadPoolForWorkers();
            aggregator = new EventAggregator();
            serviceController = serviceController ?? new MBVpnServiceControllerClass();
            var licensingService = new LicensingService(Logger.None, aggregator, serviceController.LicenseController);
            return new MainWindowViewModel(Logger.None, aggregator, registry, licensingService, null, serviceController);
        }

        /// <summary>
        /// Polls every 20 ms for up to five seconds, then checks the condition once more so a
        /// success right at the deadline still counts. On timeout it returns false, which makes the
        /// caller's Assert.True fail instead of hang.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(20);
            return condition();
        }

        // BackgroundWorkers complete on the context that started them: without xunit's, on the pool.
        internal static void UseThreadPoolForWorkers() => SynchronizationContext.SetSynchronizationContext(null);
    }
}
