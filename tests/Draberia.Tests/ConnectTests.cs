/*
 * Exercises the connect page's view model against the in-memory VPN service controller, driving it
 * through its commands and through events published on a shared EventAggregator. A catch-all
 * subscription made in the constructor records every published event in _events, so tests can
 * check the order and content of requests, state changes, toasts, modals and page changes.
 * Connection changes finish asynchronously, so tests poll with WaitFor, which gives up after five
 * seconds and then asserts. xUnit builds a fresh instance for each test, so the registry,
 * licensing and service fields start clean every time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Model;
using Draberia.Services;
using Draberia.ViewModels;
using Draberia.Vpn.Interop;
using Serilog;
using Xunit;
using static Draberia.Vpn.Interop._MBVpnConnectionState;

namespace Draberia.Tests
{
    public class ConnectTests
    {
        /// <summary>
        /// The test and the view model share this aggregator, so the test's own publishes are
        /// recorded alongside the view model's.
        /// </summary>
        private readonly EventAggregator _aggregator = new EventAggregator();
        /// <summary>
        /// The tests poll this list while events may still be arriving, so every read and write
        /// takes a lock on the list itself.
        /// </summary>
        private readonly List<object> _events = new List<object>();
        private readonly FakeRegistry _registry = new FakeRegistry();
        private readonly FakeLicensing _licensing = new FakeLicensing();
        /// <summary>
        /// The view model gets this service unless Create is handed another one. Its VPN controller
        /// is also reached through Vpn, so tests can set the kill switch, mode and state directly.
        /// </summary>
        private readonly MBVpnServiceControllerClass _service = new MBVpnServiceControllerClass();

        public ConnectTests()
        {
            // Subscribing for object is how events of every type reach the list; the helpers below
            // filter it by type afterwards.
            _aggregator.Subscribe<object>(e => { lock (_events) _events.Add(e); });
        }

        /// <summary>
        /// The cast works because MBVpnServiceControllerClass creates an MBVpnControllerClass. A
        /// service passed to Create is not reached through this property.
        /// </summary>
        private MBVpnControllerClass Vpn => (MBVpnControllerClass)_service.VpnController;

        /// <summary>
        /// A logger with no sinks writes nothing. A service passed in replaces _service, as the
        /// reminder test does with FakeServiceController.
        /// </summary>
        private PageConnectViewModel Create(MBVpnServiceController service = null) =>
            new PageConnectViewModel(new LoggerConfiguration().CreateLogger(), _aggregator, _registry, _licensing, service ?? _service);

        /// <summary>
        /// The list is copied under the lock, so the caller gets a snapshot that later publishes
        /// cannot change.
        /// </summary>
        private List<T> Events<T>()
        {
            lock (_events) return _events.OfType<T>().ToList();
        }

        /// <summary>
        /// Returns null before any state has been published; only the callers that use ?. allow for
        /// that.
        /// </summary>
        private ConnectionStateChanged LastState() => Events<ConnectionStateChanged>().LastOrDefault();

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for up to five seconds. The final Assert evaluates the condition
            // again, so a timeout fails the test instead of letting it continue.
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(5)) Thread.Sleep(20);
            Assert.True(condition());
        }

        private void Connect(PageConnectViewModel vm)
        {
            vm.ToggleConnectionCommand.Execute(null);
            // Both the view model flag and the last published state must report connected before
            // the test continues.
            WaitFor(() => vm.IsConnected && LastState()?.ConnectionState == ConnectionState.Connected);
        }

        /// <summary>
        /// Turns seven booleans into 0s and 1s in this fixed order: disconnecting, connecting,
        /// connected, kill switch, auto-connecting, paused, rerouting. For example, "0001000" means
        /// only IsKillSwitch is true.
        /// </summary>
        private static string Flags(PageConnectViewModel vm) => string.Concat(new[] { vm.IsDisconnecting, vm.IsConnecting, vm.IsConnected,
            vm.IsKillSwitch, vm.IsAutoConnecting, vm.IsPaused, vm.IsRerouting }.Select(b => b ? "1" : "0"));

        [Fact]
        public void ConnectThenDisconnect_PublishesRequestThenStates()
        {
            var vm = Create();
            Connect(vm);
            // The tooltip comes from the last Connected state. The test expects no entry server,
            // New York as the exit, and the same IP address in the tooltip and on the view model.
            var tooltip = LastState().TooltipData;
            Assert.Equal((null, "New York", "203.0.113.10", "203.0.113.10"), (tooltip.EntryServer, tooltip.ExitServer, tooltip.IpAddress, vm.IpAddress));
            // ConnectTime is compared with UtcNow, so it must be a UTC time no more than five
            // seconds old.
            Assert.InRange(DateTime.UtcNow - tooltip.ConnectTime, TimeSpan.Zero, TimeSpan.FromSeconds(5));

            vm.ToggleConnectionCommand.Execute(null);
            WaitFor(() => LastState().ConnectionState == ConnectionState.Disconnected);
            List<string> order;
            // Keeps only UI requests and state names and drops every other event type. Each
            // toggle's request must then appear before the states the service reports for it.
            lock (_events)
                order = _events.Select(e => e is UIRequestedConnectionStateChange ? "UI" : (e as ConnectionStateChanged)?.ConnectionState.ToString())
                    .Where(x => x != null).ToList();
            Assert.Equal(new[] { "UI", "Connecting", "Connected", "UI", "Disconnecting", "Disconnected" }, order);
            Assert.False(vm.IsConnected);
        }

        [Fact]
        public void DisconnectWithKillSwitch_AsksFirstAndDisconnectsOnlyOnOk()
        {
            var vm = Create();
            // The kill switch is set after Create, and the assert expects IsKillSwitch to follow
            // the controller's setting anyway.
            Vpn.KillSwitchEnabled = true;
            Assert.True(vm.IsKillSwitch);
            Connect(vm);

            // With the main window open, the toggle only publishes a confirmation modal. Closing
            // it without setting IsOk must leave the connection up and ask for no window.
            _aggregator.Publish(new MainWindowOpened());
            vm.ToggleConnectionCommand.Execute(null);
            var modal = Assert.IsType<ModalConfirmationViewModel>(Events<ModalOpenEvent>().Single().ModalViewModel);
            _aggregator.Publish(new ModalCloseEvent(modal));
            Assert.Equal(MBVPN_CONNECTION_STATE_CONNECTED, Vpn.GetConnectionState());
            Assert.Empty(Events<MainWindowOpenRequested>());

            // From the tray with the window closed, the window opens for the question.
            _aggregator.Publish(new MainWindowClosed());
            // The tray's request arrives while the window is closed, so the view model is expected
            // to ask once for the window before it shows the question again.
            _aggregator.Publish(new ConnectionStateChangeRequested());
            Assert.Single(Events<MainWindowOpenRequested>());
            // Last picks the second confirmation, because the first one is still among the
            // recorded events.
            modal = (ModalConfirmationViewModel)Events<ModalOpenEvent>().Last().ModalViewModel;
            modal.IsOk = true;
            _aggregator.Publish(new ModalCloseEvent(modal));
            WaitFor(() => LastState().ConnectionState == ConnectionState.Disconnected);
            // After the disconnect, only the kill switch flag remains set.
            Assert.Equal("0001000", Flags(vm));
        }

        [Theory]
        [InlineData(ConnectionMode.SingleHop, null, "de_fra", false)]
        [InlineData(ConnectionMode.MultiHopManual, "us_nyc", "de_ber", true)]
        public void ChangeLocation_AppliesServersStoresExitAndReroutesWhenConnected(ConnectionMode mode, string entryId, string exitId, bool connected)
        {
            // The mode is set on the controller before Create, so the view model starts in it. The
            // cast requires both enums to share their numeric values.
            Vpn.SetConnectionMode((_MBVpnConnectionMode)mode);
            var vm = Create();
            if (connected) Connect(vm);

            vm.ChangeLocationCommand.Execute(null);
            var selection = vm.ServerSelection;
            var cities = selection.Locations.SelectMany(c => c.Cities).ToList();
            // The city jp_tyo must be selectable in single-hop mode and disabled in manual
            // multi-hop mode.
            Assert.Equal(mode == ConnectionMode.SingleHop, cities.Single(c => c.Id == "jp_tyo").IsEnabled);
            if (entryId != null)
            {
                // Back keeps the entry that the tree still shows; an exit that has since become the entry is dropped.
                selection.NewEntryServer = cities.Single(c => c.Id == entryId);
                // Picks the entry and moves on; after a chosen exit and Back, Next must still be
                // allowed, because the entry is still selected.
                selection.NextCommand.Execute(null);
                selection.NewExitServer = cities.Single(c => c.Id == exitId);
                selection.BackCommand.Execute(null);
                Assert.True(selection.NextCommand.CanExecute(null));
                selection.NewEntryServer = cities.Single(c => c.Id == exitId);
                // Making the previous exit the new entry drops that exit, so Change has no exit
                // left and cannot execute.
                selection.NextCommand.Execute(null);
                Assert.False(selection.ChangeCommand.CanExecute(null));
                selection.BackCommand.Execute(null);
                selection.NewEntryServer = cities.Single(c => c.Id == entryId);
                // Restoring the original entry reaches phase two again, ready for the exit choice
                // below.
                selection.NextCommand.Execute(null);
                Assert.True(selection.IsPhaseTwo);
            }
            selection.NewExitServer = cities.Single(c => c.Id == exitId);
            // Change is expected to close the selection and apply the exit to the view model, the
            // controller and the registry's LastLocation. The entry is applied too; it stays null
            // in single-hop mode.
            selection.ChangeCommand.Execute(null);

            Assert.Null(vm.ServerSelection);
            Assert.Equal((exitId, exitId, exitId, entryId), (vm.ExitServer.Id, Vpn.ExitServerId, _registry.LastLocation, Vpn.EntryServerId));
            // Rerouting happens only when a connection exists, and it shows as connecting.
            Assert.Equal(connected, vm.IsRerouting);
            if (connected)
            {
                Assert.True(vm.IsConnecting);
                WaitFor(() => !vm.IsRerouting && LastState().ConnectionState == ConnectionState.Connected);
                var states = Events<ConnectionStateChanged>().Select(e => e.ConnectionState).ToList();
                // Skip(2) drops the Connecting and Connected of the first Connect. After that, the
                // reroute may repeat states, but Distinct must yield only Connecting then
                // Connected.
                Assert.Equal(new[] { ConnectionState.Connecting, ConnectionState.Connected }, states.Skip(2).Distinct());
                Assert.Equal(("New York", "Berlin"), (LastState().TooltipData.EntryServer, LastState().TooltipData.ExitServer));
            }
        }

        [Fact]
        public void Pause_DisconnectsToastsBeforeTheEndSnoozesAndReconnects()
        {
            var vm = Create();
            Connect(vm);
            // Pausing for 30 minutes while connected sets IsPaused, shows "30:00" and disconnects.
            _aggregator.Publish(new TrayRequestedPauseVPN(VPNPauseType.Pause30Mins));
            Assert.True(vm.IsPaused);
            Assert.Equal("30:00", vm.PauseTimeLeft);
            WaitFor(() => LastState().ConnectionState == ConnectionState.Disconnected);

            // PauseTick is given the time to test. The two ticks put the reconnect toast's
            // threshold between 20 and 10 seconds before the pause ends, counted from slightly
            // after the pause began.
            vm.PauseTick(DateTime.UtcNow.AddMinutes(29).AddSeconds(40));
            Assert.Empty(Events<ToastNotificationEvent>());
            vm.PauseTick(DateTime.UtcNow.AddMinutes(29).AddSeconds(50));
            var toast = Assert.Single(Events<ToastNotificationEvent>());
            Assert.Equal((TranslationService.GetValue("VpnReconnectingFromPauseTitle"), TranslationService.GetValue("VpnReconnectingFromPauseDesc"),
                TranslationService.GetValue("Snooze15Mins"), "Snooze15MinsClicked"), (toast.Title, toast.Message, toast.Button1Text, toast.Button1Args));
            // About ten seconds remain, so the minutes field reads 0.
            Assert.StartsWith("0:", vm.PauseTimeLeft);

            // The toast's snooze restarts the countdown at 15 minutes.
            _aggregator.Publish(new TrayRequestedPauseVPN(VPNPauseType.Pause15Mins));
            vm.PauseTick(DateTime.UtcNow.AddMinutes(14).AddSeconds(50));
            Assert.Equal(2, Events<ToastNotificationEvent>().Count);
            Assert.Equal(MBVPN_CONNECTION_STATE_DISCONNECTED, Vpn.GetConnectionState());
            vm.PauseTick(DateTime.UtcNow.AddMinutes(15).AddSeconds(1));
            Assert.False(vm.IsPaused);
            WaitFor(() => vm.IsConnected);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void Pause_RefusedWhileDisconnectedOrWithKillSwitch(bool connected, bool killSwitch)
        {
            // The pause must be ignored in both cases: when disconnected, and when connected with
            // the kill switch on. The service state stays as it was.
            var vm = Create();
            Vpn.KillSwitchEnabled = killSwitch;
            if (connected) Connect(vm);
            _aggregator.Publish(new TrayRequestedPauseVPN(VPNPauseType.Pause15Mins));
            Assert.False(vm.IsPaused);
            Assert.Equal(connected ? MBVPN_CONNECTION_STATE_CONNECTED : MBVPN_CONNECTION_STATE_DISCONNECTED, Vpn.GetConnectionState());
        }

        [Fact]
        public void Pause_EndsWhenTheUserConnects()
        {
            var vm = Create();
            Connect(vm);
            _aggregator.Publish(new TrayRequestedPauseVPN(VPNPauseType.Pause1Hour));
            // One hour is shown as 60:00, so minutes are not carried into hours.
            Assert.Equal("60:00", vm.PauseTimeLeft);
            WaitFor(() => LastState().ConnectionState == ConnectionState.Disconnected);
            // Connecting during the pause must end the pause.
            Connect(vm);
            Assert.False(vm.IsPaused);
        }

        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, false)]
        [InlineData(true, true, false)]
        public void AutoConnect_ByTheServiceOnUntrustedNetworks_ShowsToast(bool untrustedSetting, bool byUser, bool expected)
        {
            var vm = Create();
            // Sets the service's auto-connect on insecure networks. The subscription below
            // captures the flags at the moment Connecting is published.
            Vpn.AutoConnectInsecureNetworks = untrustedSetting;
            string flagsWhileConnecting = null;
            _aggregator.Subscribe<ConnectionStateChanged>(e => { if (e.ConnectionState == ConnectionState.Connecting) flagsWhileConnecting = Flags(vm); });
            // A user toggle goes through the view model. Otherwise the controller connects by
            // itself, as the service would.
            if (byUser) vm.ToggleConnectionCommand.Execute(null); else Vpn.Connect();
            WaitFor(() => vm.IsConnected);

            // Auto-connecting is set while connecting only when the service started the connection
            // with the setting on ("0100100"). By the time the connection is up it must be clear
            // again.
            Assert.Equal(expected ? "0100100" : "0100000", flagsWhileConnecting);
            Assert.False(vm.IsAutoConnecting);
            var toast = Events<ToastNotificationEvent>().SingleOrDefault();
            Assert.Equal(expected, toast != null);
            if (expected)
            {
                // The insecure-network toast has a "not now" button and a manage-settings button,
                // and its texts come from TranslationService.
                Assert.Equal((TranslationService.GetValue("VpnConnecting"), TranslationService.GetValue("VpnConnectingDescPublicNetwork"), "NotNowClicked", "ManageSettingsClicked"),
                    (toast.Title, toast.Message, toast.Button1Args, toast.Button2Args));
                // "Not now" asks for the same toggle as the tray's switch item.
                _aggregator.Publish(new ConnectionStateChangeRequested());
                WaitFor(() => LastState().ConnectionState == ConnectionState.Disconnected);
            }
        }

        [Theory]
        [InlineData(MBVPN_CONNECTION_STATE_CONNECTING, false, ConnectionState.Connecting, "0100000")]
        [InlineData(MBVPN_CONNECTION_STATE_CONNECTED, false, ConnectionState.Connected, "0010000")]
        [InlineData(MBVPN_CONNECTION_STATE_DISCONNECTING, false, ConnectionState.Disconnecting, "1000000")]
        [InlineData(MBVPN_CONNECTION_STATE_DISCONNECTED, false, ConnectionState.Disconnected, "0000000")]
        [InlineData(MBVPN_CONNECTION_STATE_DISCONNECTED, true, ConnectionState.Disconnected, "0001000")]
        public void ServiceState_GivesTheSevenValuesAndThePublishedState(_MBVpnConnectionState state, bool killSwitch, ConnectionState published, string flags)
        {
            Vpn.KillSwitchEnabled = killSwitch;
            var vm = Create();
            // Calls the state handler directly with an OK status. Only a connected state may carry
            // tooltip data, and none carries error data.
            vm.OnVpnConnectionStateChanged(state, _MBVpnStatusCode.MBVPN_STATUS_OK);
            Assert.Equal(flags, Flags(vm));
            Assert.Equal((published, null, published == ConnectionState.Connected), (LastState().ConnectionState, LastState().ErrorData, LastState().TooltipData != null));
        }

        [Theory]
        [InlineData(_MBVpnStatusCode.MBVPN_STATUS_DISCONNECTED_ANOTHER_VPN, "ConnectionIssue", "DisconnectedAnotherVPN")]
        [InlineData(_MBVpnStatusCode.MBVPN_STATUS_DISCONNECTED_ERROR, "ConnectionIssue", "DisconnectedError")]
        [InlineData(_MBVpnStatusCode.MBVPN_STATUS_SERVICE_ERROR, "VpnServiceError", "VpnServiceErrorBody")]
        [InlineData(_MBVpnStatusCode.MBVPN_STATUS_VOS_REGISTRATION_ERROR, "VosRegistrationServerError", "VosRegistrationServerErrorBody")]
        public void ServiceError_PublishesErrorWithItsTexts(_MBVpnStatusCode statusCode, string titleKey, string messageKey)
        {
            var vm = Create();
            // A disconnect that comes with an error status is published as Error, with the title
            // and message for that status.
            vm.OnVpnConnectionStateChanged(MBVPN_CONNECTION_STATE_DISCONNECTED, statusCode);
            var error = LastState();
            Assert.Equal((ConnectionState.Error, TranslationService.GetValue(titleKey), TranslationService.GetValue(messageKey)),
                (error.ConnectionState, error.ErrorData.Title, error.ErrorData.Message));
        }

        [Fact]
        public void UpdateNotification_ShowsGoesToTrayWhileClosedActsAndIsDismissed()
        {
            var vm = Create();
            var update = new NotificationData(NotificationType.Update, "setup.exe");
            // An available update is listed once and also sent to the tray while the main window
            // is closed.
            _aggregator.Publish(new UpdateAvailableChanged(true, update));
            Assert.Same(update, Assert.Single(vm.Notifications));
            Assert.Equal(TranslationService.GetValue("NewVersionNotification"), Assert.Single(Events<TrayNotificationEvent>()).Title);

            vm.NotificationCommand.Execute(update);
            var page = Events<PageChanged>().Single();
            // Acting on the update opens Settings at page index 2; dismissing it removes it from
            // the list.
            Assert.Equal((PageType.Settings, 2), (page.PageType, page.PageIndex));
            vm.DismissNotificationCommand.Execute(update);
            Assert.Empty(vm.Notifications);

            _aggregator.Publish(new MainWindowOpened());
            // With the window open, the same update is listed again but no second tray
            // notification is sent.
            _aggregator.Publish(new UpdateAvailableChanged(true, update));
            Assert.Single(vm.Notifications);
            Assert.Single(Events<TrayNotificationEvent>());
        }

        [Theory]
        [InlineData("subscription", "no", 10, 0, NotificationType.SubscriptionExpiring)]
        [InlineData("subscription", "no", 40, 0, null)]
        [InlineData("subscription", "yes", 10, 0, null)]
        [InlineData("subscription", "no", 10, 10, null)]
        [InlineData("trial", "no", 3, 0, NotificationType.TrialExpiring)]
        [InlineData("trial", "no", 10, 0, null)]
        public void ExpiringNotification_WithinItsPeriodOncePerDayCount(string termType, string autoRenew, int days, int lastNotification, NotificationType? expected)
        {
            // The end date is set 30 minutes short of the given number of days, and Days must
            // still equal that number. An expiry notice is expected only for a subscription
            // without auto-renew within 10 days, or a trial within 3 days. It is also skipped when
            // LastNotification already holds the same day count.
            _licensing.EndDate = DateTime.Now.AddDays(days).AddMinutes(-30).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            _licensing.AutoRenew = autoRenew;
            _licensing.TermType = termType;
            _registry.LastNotification = lastNotification;
            var vm = Create();
            // Showing the connect page is what triggers the notification checks.
            _aggregator.Publish(new PageChanged(PageType.Connect));

            Assert.Equal(expected, vm.Notifications.SingleOrDefault()?.Type);
            if (expected != null)
            {
                // The registry records the day count, so the same notice is not shown again for
                // that count; acting on it must request the cart.
                Assert.Equal((days, days), (vm.Notifications[0].Days, _registry.LastNotification));
                vm.NotificationCommand.Execute(vm.Notifications[0]);
                Assert.Single(Events<OpenCartRequested>());
            }
        }

        [Theory]
        [InlineData(3, 1, 0, true)]
        [InlineData(3, 1, 2, false)]
        [InlineData(1, 1, 0, false)]
        public void ReminderNotification_OnceWhenSeatsAreFree(int purchased, int used, int lastReminder, bool expected)
        {
            _registry.LastReminder = lastReminder;
            // Free seats are purchased minus used. With 3 and 1, a reminder for 2 is shown when
            // LastReminder is 0, and not when it is already 2; with 1 and 1 there is no reminder.
            var vm = Create(new FakeServiceController(new FakeLicenseController { EntitlementVolumePurchased = purchased, EntitlementVolumeUsed = used }));
            _aggregator.Publish(new PageChanged(PageType.Connect));

            Assert.Equal(expected, vm.Notifications.Any(n => n.Type == NotificationType.Reminder && n.Days == purchased - used));
            if (expected)
            {
                Assert.Equal(2, _registry.LastReminder);
                vm.NotificationCommand.Execute(vm.Notifications[0]);
                // Acting on the reminder goes to the new-device page.
                Assert.Equal(PageType.NewDevice, Events<PageChanged>().Last().PageType);
            }
        }

        [Theory]
        [InlineData(true, "", true)]
        [InlineData(true, "today", false)]
        [InlineData(false, "", false)]
        public void PaymentMethodNotification_AtMostOnceADayAfterLicenceCheck(bool renewFailed, string lastShown, bool expected)
        {
            // The last-shown date uses the invariant yyyy-MM-dd form, so a value equal to today
            // suppresses the notice. The notice appears only after a licence check that reports a
            // failed renewal.
            var today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            _licensing.RenewFailed = renewFailed;
            _registry.PaymentShown = lastShown == "today" ? today : lastShown;
            var vm = Create();
            _aggregator.Publish(new KeystoneCheckCompleted());

            Assert.Equal(expected, vm.Notifications.Any(n => n.Type == NotificationType.UpdatePaymentMethod));
            if (expected)
            {
                // Showing the notice stores today's date; acting on it publishes a single
                // OpenUrlEvent.
                Assert.Equal(today, _registry.PaymentShown);
                vm.NotificationCommand.Execute(vm.Notifications[0]);
                Assert.StartsWith("https://my.draberia.com/", Events<OpenUrlEvent>().Single().Url);
            }
        }

        [Fact]
        public void WelcomeTutorial_MovesThroughPagesAndCloses()
        {
            var tutorial = new ModalWelcomeTutorialViewModel(_aggregator);
            Assert.Equal(TranslationService.GetValue("WelcomeTutorialPage1Header"), tutorial.Header);
            // Back on the first page stays there.
            tutorial.BackCommand.Execute(null);
            Assert.Equal(WelcomeTutorialPage.Page1, tutorial.CurrentPage);
            // Three Nexts reach page 4; Back returns to page 3, and Next shows page 4's content
            // without closing.
            for (int i = 0; i < 3; i++) tutorial.NextCommand.Execute(null);
            tutorial.BackCommand.Execute(null);
            Assert.Equal(WelcomeTutorialPage.Page3, tutorial.CurrentPage);
            tutorial.NextCommand.Execute(null);
            Assert.Equal(TranslationService.GetValue("WelcomeTutorialPage4Content"), tutorial.Content);
            Assert.Empty(Events<ModalCloseEvent>());
            // Next on the last page closes the tutorial with a ModalCloseEvent carrying it.
            tutorial.NextCommand.Execute(null);
            Assert.Same(tutorial, Events<ModalCloseEvent>().Single().ModalViewModel);

            var skipped = new ModalWelcomeTutorialViewModel(_aggregator);
            // Skip closes the tutorial from the first page.
            skipped.SkipCommand.Execute(null);
            Assert.Same(skipped, Events<ModalCloseEvent>().Last().ModalViewModel);
        }
    }
}
