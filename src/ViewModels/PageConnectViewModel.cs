/*
 * Keeps the connect page's view state in step with the VPN controller and with the rest of the app
 * through the event aggregator. Controller state changes arrive in OnVpnConnectionStateChanged,
 * which sets the status flags and then republishes a ConnectionStateChanged for other listeners.
 * User and tray requests arrive as commands or events and turn into Connect or Disconnect calls. A
 * server change while connected is a reroute: disconnect, then connect again once the disconnect
 * completes. A pause disconnects and a one-second timer reconnects at its end, while licence
 * checks add notifications, at most one per type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Model;
using Draberia.Services;
using Draberia.Vpn.Interop;
using Newtonsoft.Json.Linq;
using Serilog;
using Timer = System.Timers.Timer;

namespace Draberia.ViewModels
{
    /// <summary>
    /// The main page: connection state and switch, server location, pause, IP address and
    /// notifications. The VPN controller raises its events from another thread.
    /// </summary>
    internal class PageConnectViewModel : ObservableObject
    {
        private const string _paymentMethodUrl = "https://my.draberia.com/en/login";
        /// <summary>
        /// Seconds before a pause ends at which PauseTick sends its reconnect toast, once per
        /// pause.
        /// </summary>
        private const int _pauseToastSeconds = 15;
        private readonly ILogger _log;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegistryService _registryService;
        private readonly ILicensingService _licensingService;
        private readonly MBVpnServiceController _serviceController;
        private readonly MBVpnControllerClass _vpnControllerClass;
        /// <summary>
        /// Raises Elapsed on a thread-pool thread, so PauseTick shares the pause fields with the
        /// other handlers under _pauseLock.
        /// </summary>
        private readonly Timer _pauseTimer;
        /// <summary>
        /// Guards _pauseEndTime, _isPauseToastShown and IsPaused, so the timer thread and the pause
        /// handlers change them together.
        /// </summary>
        private readonly object _pauseLock = new object();
        private RelayCommand _toggleConnectionCommand;
        private RelayCommand _changeLocationCommand;
        private RelayCommand _settingsCommand;
        private RelayCommand<NotificationData> _notificationCommand;
        private RelayCommand<NotificationData> _dismissNotificationCommand;
        private bool _isConnecting;
        private bool _isDisconnecting;
        private bool _isConnected;
        private bool _isKillSwitch;
        private bool _isAutoConnecting;
        private bool _isPaused;
        private bool _isRerouting;
        // Set when this page asks for a connection, so a connection the service starts on its own
        // can be told apart.
        private bool _isConnectRequested;
        /// <summary>
        /// Known only from MainWindowOpened and MainWindowClosed, so it is false until the first
        /// MainWindowOpened. It decides whether news also goes to the tray and whether the
        /// disconnect question first opens the window.
        /// </summary>
        private bool _isMainWindowOpen;
        /// <summary>
        /// Reset at each pause start, so a restarted countdown can show its toast again.
        /// </summary>
        private bool _isPauseToastShown;
        /// <summary>
        /// UTC end of the current pause; PauseTick subtracts the tick time from it.
        /// </summary>
        private DateTime _pauseEndTime;
        private string _pauseTimeLeft;
        /// <summary>
        /// Start of the current connection for the tray tooltip. It is reset on each CONNECTED
        /// event and at construction, so a connection already up at start counts from construction.
        /// </summary>
        private DateTime _connectTime;
        private string _ipAddress;
        private CityModel _exitServer;
        private CityModel _entryServer;
        private PageServerSelectionViewModel _serverSelection;
        private ModalConfirmationViewModel _disconnectConfirmation;
        private List<NotificationData> _notifications = new List<NotificationData>();

        internal PageConnectViewModel(ILogger logger, IEventAggregator eventAggregator, IRegistryService registryService, ILicensingService licensingService, MBVpnServiceController serviceController)
        {
            _log = logger.ForContext<PageConnectViewModel>();
            _eventAggregator = eventAggregator;
            _registryService = registryService;
            _licensingService = licensingService;
            _serviceController = serviceController;
            _vpnControllerClass = (MBVpnControllerClass)serviceController.VpnController;

            // Built once; these same CityModel objects are later enabled or disabled and handed to
            // the server selection, so every lookup by id here returns them.
            Locations = CreateLocations(_vpnControllerClass.GetServerList());
            var cities = Locations.SelectMany(x => x.Cities).ToList();
            // Restores the exit server saved by OnServerLocationChanged and falls back to the
            // first city when the saved id matches none. With an empty list it stays null and the
            // controller gets a null exit id.
            _exitServer = cities.FirstOrDefault(x => x.Id == _registryService.GetLastLocation()) ?? cities.FirstOrDefault();
            // Null when the controller's entry id is null or matches no city.
            _entryServer = cities.FirstOrDefault(x => x.Id == _vpnControllerClass.EntryServerId);
            _vpnControllerClass.ExitServerId = _exitServer?.Id;

            // Only the connected flag is read at start; the other flags wait for the controller's
            // next state event.
            _isConnected = _vpnControllerClass.GetConnectionState() == _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED;
            _connectTime = DateTime.UtcNow;
            _isKillSwitch = _vpnControllerClass.KillSwitchEnabled;
            _ipAddress = _vpnControllerClass.GetIpAddress();

            _pauseTimer = new Timer(1000);
            // The time is passed in, so PauseTick can also be called with a chosen time.
            _pauseTimer.Elapsed += (s, e) => PauseTick(DateTime.UtcNow);

            _vpnControllerClass.ConnectionStateChanged += OnVpnConnectionStateChanged;
            _vpnControllerClass.KillSwitchStatusChanged += OnKillSwitchStatusChanged;

            _eventAggregator.Subscribe<ConnectionStateChangeRequested>(OnConnectionStateChangeRequested);
            _eventAggregator.Subscribe<TrayRequestedPauseVPN>(OnTrayRequestedPauseVPN);
            _eventAggregator.Subscribe<ServerLocationChanged>(OnServerLocationChanged);
            _eventAggregator.Subscribe<ModalCloseEvent>(OnModalCloseEvent);
            _eventAggregator.Subscribe<UpdateAvailableChanged>(OnUpdateAvailableChanged);
            _eventAggregator.Subscribe<KeystoneCheckCompleted>(OnKeystoneCheckCompleted);
            _eventAggregator.Subscribe<PageChanged>(OnPageChanged);
            _eventAggregator.Subscribe<MainWindowOpened>(x => _isMainWindowOpen = true);
            _eventAggregator.Subscribe<MainWindowClosed>(x => _isMainWindowOpen = false);
        }

        /// <summary>
        /// Also reached through ConnectionStateChangeRequested, so the tray and the button take the
        /// same path.
        /// </summary>
        public ICommand ToggleConnectionCommand => _toggleConnectionCommand ?? (_toggleConnectionCommand = new RelayCommand(ExecuteToggleConnectionCommand));

        public ICommand ChangeLocationCommand => _changeLocationCommand ?? (_changeLocationCommand = new RelayCommand(ExecuteChangeLocationCommand));

        public ICommand SettingsCommand => _settingsCommand ?? (_settingsCommand = new RelayCommand(() => _eventAggregator.Publish(new PageChanged(PageType.Settings))));

        public ICommand NotificationCommand => _notificationCommand ?? (_notificationCommand = new RelayCommand<NotificationData>(ExecuteNotificationCommand));

        /// <summary>
        /// Dismissing builds a new list without that entry and assigns it, so the property raises
        /// its change.
        /// </summary>
        public ICommand DismissNotificationCommand => _dismissNotificationCommand ?? (_dismissNotificationCommand = new RelayCommand<NotificationData>(x => Notifications = _notifications.Where(n => n != x).ToList()));

        public List<CountryModel> Locations { get; }

        // The seven values ConnectionStatusMultiConverter reads, in its order.
        public bool IsDisconnecting
        {
            get => _isDisconnecting;
            set
            {
                _isDisconnecting = value;
                OnPropertyChanged(nameof(IsDisconnecting));
            }
        }

        public bool IsConnecting
        {
            get => _isConnecting;
            set
            {
                _isConnecting = value;
                OnPropertyChanged(nameof(IsConnecting));
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public bool IsKillSwitch
        {
            get => _isKillSwitch;
            set
            {
                _isKillSwitch = value;
                OnPropertyChanged(nameof(IsKillSwitch));
            }
        }

        public bool IsAutoConnecting
        {
            get => _isAutoConnecting;
            set
            {
                _isAutoConnecting = value;
                OnPropertyChanged(nameof(IsAutoConnecting));
            }
        }

        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                _isPaused = value;
                OnPropertyChanged(nameof(IsPaused));
            }
        }

        public bool IsRerouting
        {
            get => _isRerouting;
            set
            {
                _isRerouting = value;
                OnPropertyChanged(nameof(IsRerouting));
            }
        }

        /// <summary>
        /// Minutes and seconds left of a pause, e.g. "14:59".
        /// </summary>
        public string PauseTimeLeft
        {
            get => _pauseTimeLeft;
            set
            {
                _pauseTimeLeft = value;
                OnPropertyChanged(nameof(PauseTimeLeft));
            }
        }

        /// <summary>
        /// The VPN address while connected, otherwise this machine's own address.
        /// </summary>
        public string IpAddress
        {
            get => _ipAddress;
            set
            {
                _ipAddress = value;
                OnPropertyChanged(nameof(IpAddress));
            }
        }

        public bool IsIpHidden
        {
            // Read from and written to the registry on each access, so the setting persists
            // without a field here.
            get => _registryService.GetHideIp();
            set
            {
                _registryService.SetHideIp(value);
                OnPropertyChanged(nameof(IsIpHidden));
            }
        }

        /// <summary>
        /// Asked of the controller on each read; the view learns of a change only when
        /// OnPageChanged raises it.
        /// </summary>
        public ConnectionMode ConnectionMode => (ConnectionMode)_vpnControllerClass.GetConnectionMode();

        public CityModel ExitServer
        {
            get => _exitServer;
            set
            {
                _exitServer = value;
                OnPropertyChanged(nameof(ExitServer));
            }
        }

        /// <summary>
        /// The first server, shown in manual multi-hop only.
        /// </summary>
        public CityModel EntryServer
        {
            get => _entryServer;
            set
            {
                _entryServer = value;
                OnPropertyChanged(nameof(EntryServer));
            }
        }

        /// <summary>
        /// The server selection shown over this page while the location is being changed.
        /// </summary>
        public PageServerSelectionViewModel ServerSelection
        {
            get => _serverSelection;
            set
            {
                _serverSelection = value;
                OnPropertyChanged(nameof(ServerSelection));
            }
        }

        /// <summary>
        /// Replaced as a whole on every change, so a change from another thread reaches the view.
        /// </summary>
        public List<NotificationData> Notifications
        {
            get => _notifications;
            set
            {
                _notifications = value;
                OnPropertyChanged(nameof(Notifications));
            }
        }

        /// <summary>
        /// The ids in the server list are city ids whose first two letters are the country id.
        /// </summary>
        private static List<CountryModel> CreateLocations(string jsonServers)
        {
            // Example: ids "ab01" and "ab02" share the key "ab" and form one CountryModel, named
            // after the first city's country field.
            return JArray.Parse(jsonServers)
                .Select(s => new CityModel
                {
                    Id = (string)s["id"],
                    Name = (string)s["city"],
                    CountryName = (string)s["country"],
                    Latitude = (double)s["latitude"],
                    Longitude = (double)s["longitude"],
                    SupportsMultiHop = (bool)s["multiHop"],
                })
                .GroupBy(c => c.Id.Substring(0, 2))
                .Select(g => new CountryModel { Id = g.Key, Name = g.First().CountryName, Cities = g.ToList() })
                .ToList();
        }

        /// <summary>
        /// Runs for every controller state change. It sets the flags first and publishes last, so
        /// PublishConnectionState sees IsRerouting as this step left it.
        /// </summary>
        internal void OnVpnConnectionStateChanged(_MBVpnConnectionState newState, _MBVpnStatusCode statusCode)
        {
            _log.Information($"VPN connection state: {newState}, status: {statusCode}");

            switch (newState)
            {
                case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTING:
                    // Only a connect this page did not start, with auto-connect on insecure
                    // networks enabled, counts as an auto connect and gets the two-button toast.
                    if (!_isConnectRequested && _vpnControllerClass.AutoConnectInsecureNetworks)
                    {
                        IsAutoConnecting = true;
                        _eventAggregator.Publish(new ToastNotificationEvent(TranslationService.GetValue("VpnConnecting"),
                            TranslationService.GetValue("VpnConnectingDescPublicNetwork"),
                            TranslationService.GetValue("NotNow"), "NotNowClicked",
                            TranslationService.GetValue("ManageSettings"), "ManageSettingsClicked"));
                    }
                    // Cleared on each CONNECTING, so the next connect this page did not start is
                    // recognised again.
                    _isConnectRequested = false;
                    // Any connect ends a pause, whether it comes from PauseTick, the user or the
                    // service.
                    StopPause();
                    IsDisconnecting = false;
                    IsConnecting = true;
                    break;
                case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED:
                    _connectTime = DateTime.UtcNow;
                    IsConnecting = false;
                    IsAutoConnecting = false;
                    IsRerouting = false;
                    IsConnected = true;
                    // The address changes with the tunnel, so it is read again here and again on
                    // disconnect.
                    IpAddress = _vpnControllerClass.GetIpAddress();
                    break;
                case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_DISCONNECTING:
                    IsConnected = false;
                    // A reroute shows as connecting all through.
                    IsDisconnecting = !IsRerouting;
                    break;
                case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_DISCONNECTED:
                    IsConnected = false;
                    IsDisconnecting = false;
                    IsAutoConnecting = false;
                    IpAddress = _vpnControllerClass.GetIpAddress();
                    // Second half of a reroute. A disconnect with an OK status connects again and
                    // leaves IsConnecting set; an error status ends the reroute and clears the
                    // connecting display.
                    if (IsRerouting && statusCode == _MBVpnStatusCode.MBVPN_STATUS_OK)
                    {
                        Connect();
                    }
                    else
                    {
                        IsRerouting = false;
                        IsConnecting = false;
                    }
                    break;
            }

            // Published for every state, after the flags above are set.
            PublishConnectionState(newState, statusCode);
        }

        private void PublishConnectionState(_MBVpnConnectionState state, _MBVpnStatusCode statusCode)
        {
            // An error status takes precedence over any state, including a reroute.
            if (statusCode != _MBVpnStatusCode.MBVPN_STATUS_OK)
            {
                _eventAggregator.Publish(new ConnectionStateChanged(ConnectionState.Error, GetErrorData(statusCode)));
                return;
            }

            // During a reroute, the disconnecting and disconnected steps are all reported as
            // Connecting.
            if (IsRerouting)
            {
                _eventAggregator.Publish(new ConnectionStateChanged(ConnectionState.Connecting, null));
                return;
            }

            switch (state)
            {
                case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED:
                    // The entry server is named only when the user chose it (manual multi-hop).
                    var entryServer = ConnectionMode == ConnectionMode.MultiHopManual ? EntryServer?.Name : null;
                    _eventAggregator.Publish(new ConnectionStateChanged(ConnectionState.Connected, null,
                        new TooltipData(entryServer, ExitServer?.Name, _connectTime, IpAddress)));
                    break;
                case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTING:
                    _eventAggregator.Publish(new ConnectionStateChanged(ConnectionState.Connecting, null));
                    break;
                case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_DISCONNECTING:
                    _eventAggregator.Publish(new ConnectionStateChanged(ConnectionState.Disconnecting, null));
                    break;
                default:
                    _eventAggregator.Publish(new ConnectionStateChanged(ConnectionState.Disconnected, null));
                    break;
            }
        }

        /// <summary>
        /// Maps the three known failure codes to titled messages; any other code gets the generic
        /// service error.
        /// </summary>
        private static ErrorData GetErrorData(_MBVpnStatusCode statusCode)
        {
            switch (statusCode)
            {
                case _MBVpnStatusCode.MBVPN_STATUS_DISCONNECTED_ANOTHER_VPN:
                    return new ErrorData(TranslationService.GetValue("ConnectionIssue"), TranslationService.GetValue("DisconnectedAnotherVPN"));
                case _MBVpnStatusCode.MBVPN_STATUS_DISCONNECTED_ERROR:
                    return new ErrorData(TranslationService.GetValue("ConnectionIssue"), TranslationService.GetValue("DisconnectedError"));
                case _MBVpnStatusCode.MBVPN_STATUS_VOS_REGISTRATION_ERROR:
                    return new ErrorData(TranslationService.GetValue("VosRegistrationServerError"), TranslationService.GetValue("VosRegistrationServerErrorBody"));
                default:
                    return new ErrorData(TranslationService.GetValue("VpnServiceError"), TranslationService.GetValue("VpnServiceErrorBody"));
            }
        }

        private void OnKillSwitchStatusChanged(bool newVal)
        {
            IsKillSwitch = newVal;
        }

        private void Connect()
        {
            // Marks the connect as this page's own before calling the controller, so the
            // CONNECTING event finds the mark even if raised at once.
            _isConnectRequested = true;
            _vpnControllerClass.Connect();
        }

        private void ExecuteToggleConnectionCommand()
        {
            // Goes by the controller's live state, not by the flags here; in DISCONNECTING no case
            // matches and the toggle does nothing.
            switch (_vpnControllerClass.GetConnectionState())
            {
                case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_DISCONNECTED:
                    _eventAggregator.Publish(new UIRequestedConnectionStateChange());
                    Connect();
                    break;
                case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED:
                case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTING:
                    // With the kill switch on, OnModalCloseEvent disconnects once the user confirms.
                    if (_vpnControllerClass.KillSwitchEnabled)
                    {
                        // Kept so OnModalCloseEvent can recognise this modal's close by reference.
                        _disconnectConfirmation = new ModalConfirmationViewModel(_eventAggregator, ModalType.ConfirmDisconnect);
                        _eventAggregator.Publish(new ModalOpenEvent(_disconnectConfirmation));
                        // From the tray or a toast the window may be closed: the question needs it.
                        if (!_isMainWindowOpen)
                        {
                            _eventAggregator.Publish(new MainWindowOpenRequested());
                        }
                    }
                    else
                    {
                        _eventAggregator.Publish(new UIRequestedConnectionStateChange());
                        _vpnControllerClass.Disconnect();
                    }
                    break;
            }
        }

        private void OnConnectionStateChangeRequested(ConnectionStateChangeRequested obj)
        {
            ExecuteToggleConnectionCommand();
        }

        private void OnModalCloseEvent(ModalCloseEvent modalCloseEvent)
        {
            // Every modal's close arrives here; only the kept confirmation instance is acted on,
            // so closing the tutorial or another modal does nothing.
            if (_disconnectConfirmation != null && ReferenceEquals(modalCloseEvent.ModalViewModel, _disconnectConfirmation))
            {
                // Cleared before acting, so a repeated close event for the same modal cannot
                // disconnect a second time.
                _disconnectConfirmation = null;
                if (modalCloseEvent.ModalViewModel.IsOk)
                {
                    _eventAggregator.Publish(new UIRequestedConnectionStateChange());
                    _vpnControllerClass.Disconnect();
                }
            }
        }

        private void ExecuteChangeLocationCommand()
        {
            // Read once, so every city is judged against the same mode that is passed to the
            // selection.
            var connectionMode = ConnectionMode;
            // In multi-hop modes only the cities that support it can be chosen. This also enables
            // again an entry that an earlier, cancelled selection disabled.
            foreach (var country in Locations)
            {
                foreach (var city in country.Cities)
                {
                    city.IsEnabled = connectionMode == ConnectionMode.SingleHop || city.SupportsMultiHop;
                }
                // A country stays choosable only while at least one of its cities is; for example,
                // in multi-hop a country with no multi-hop city is disabled.
                country.IsEnabled = country.Cities.Any(x => x.IsEnabled);
            }

            // Setting this shows the selection; OnServerLocationChanged sets it back to null
            // whether the choice was kept or cancelled.
            ServerSelection = new PageServerSelectionViewModel(_eventAggregator, Locations, EntryServer, ExitServer, connectionMode);
        }

        private void OnServerLocationChanged(ServerLocationChanged serverLocationChanged)
        {
            ServerSelection = null;

            if (!serverLocationChanged.IsOk)
            {
                return;
            }

            var cities = Locations.SelectMany(x => x.Cities).ToList();
            // An id that matches no city keeps the current exit server.
            ExitServer = cities.FirstOrDefault(x => x.Id == serverLocationChanged.ExitServerId) ?? ExitServer;
            _vpnControllerClass.ExitServerId = ExitServer.Id;
            // A null entry id leaves the entry server as it was.
            if (serverLocationChanged.EntryServerId != null)
            {
                EntryServer = cities.FirstOrDefault(x => x.Id == serverLocationChanged.EntryServerId);
                _vpnControllerClass.EntryServerId = serverLocationChanged.EntryServerId;
            }
            // Saved so the constructor restores this exit server at the next start.
            _registryService.SetLastLocation(ExitServer.Id);

            // Only a full connection is rerouted; while not connected, the new servers apply to
            // the next connect.
            if (_vpnControllerClass.GetConnectionState() == _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED)
            {
                // Reconnects through the new servers: disconnect now, connect again once
                // disconnected (OnVpnConnectionStateChanged).
                IsRerouting = true;
                IsConnecting = true;
                _vpnControllerClass.Disconnect();
            }
        }

        private void OnTrayRequestedPauseVPN(TrayRequestedPauseVPN trayRequestedPauseVPN)
        {
            // A pause needs a connection without kill switch; a new pause (e.g. the toast's
            // snooze) while paused restarts the countdown.
            bool isConnected = _vpnControllerClass.GetConnectionState() == _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED;
            if ((!isConnected && !IsPaused) || _vpnControllerClass.KillSwitchEnabled)
            {
                _log.Information("Pause refused: not connected or kill switch enabled.");
                return;
            }

            // Pause30Mins gives 30 minutes, Pause1Hour gives 60, and any other type gives 15.
            int minutes;
            switch (trayRequestedPauseVPN.PauseType)
            {
                case VPNPauseType.Pause30Mins:
                    minutes = 30;
                    break;
                case VPNPauseType.Pause1Hour:
                    minutes = 60;
                    break;
                default:
                    minutes = 15;
                    break;
            }

            // The end time, toast flag and display are set together, so a tick running at the same
            // moment never sees a new end with an old toast flag.
            lock (_pauseLock)
            {
                _pauseEndTime = DateTime.UtcNow.AddMinutes(minutes);
                _isPauseToastShown = false;
                IsPaused = true;
                PauseTimeLeft = FormatTimeLeft(TimeSpan.FromMinutes(minutes));
            }
            _pauseTimer.Start();

            // Disconnects only when a connection exists; a new pause while already paused just
            // moves the end time.
            if (isConnected)
            {
                _vpnControllerClass.Disconnect();
            }
        }

        /// <summary>
        /// Called each second by the pause timer with the current UTC time: updates the time left,
        /// sends the reconnect toast 15 seconds before the end and reconnects at the end.
        /// </summary>
        internal void PauseTick(DateTime utcNow)
        {
            // Connect is called after the lock is released, so the controller call and the state
            // events it may raise run without holding _pauseLock.
            bool isEnded = false;
            lock (_pauseLock)
            {
                // A tick that arrives after StopPause, or after a pause has already ended, does
                // nothing.
                if (!IsPaused)
                {
                    return;
                }

                var timeLeft = _pauseEndTime - utcNow;
                if (timeLeft <= TimeSpan.Zero)
                {
                    isEnded = true;
                }
                else
                {
                    PauseTimeLeft = FormatTimeLeft(timeLeft);
                    // Example: with the end 20 s away nothing is sent; the first tick at 15 s or
                    // less sends the toast, and the flag stops repeats until a new pause resets
                    // it.
                    if (!_isPauseToastShown && timeLeft.TotalSeconds <= _pauseToastSeconds)
                    {
                        _isPauseToastShown = true;
                        _eventAggregator.Publish(new ToastNotificationEvent(TranslationService.GetValue("VpnReconnectingFromPauseTitle"),
                            TranslationService.GetValue("VpnReconnectingFromPauseDesc"),
                            TranslationService.GetValue("Snooze15Mins"), "Snooze15MinsClicked"));
                    }
                }
            }

            if (isEnded)
            {
                // The timer is stopped first, so no later tick repeats the reconnect.
                StopPause();
                Connect();
            }
        }

        private void StopPause()
        {
            lock (_pauseLock)
            {
                // Stopping under the lock makes a tick that already holds the lock finish first,
                // and any later tick sees IsPaused false.
                _pauseTimer.Stop();
                IsPaused = false;
            }
        }

        private static string FormatTimeLeft(TimeSpan timeLeft)
        {
            // Whole minutes come from TotalMinutes and seconds are padded to two digits: with 90.6
            // s left, TotalMinutes is 1.51 and Seconds is 30, giving "1:30".
            return $"{(int)timeLeft.TotalMinutes}:{timeLeft.Seconds:00}";
        }

        private void OnPageChanged(PageChanged pageChanged)
        {
            if (pageChanged.PageType == PageType.Connect)
            {
                // The mode may have changed while another page was shown; raising the change makes
                // the view read the controller again.
                OnPropertyChanged(nameof(ConnectionMode));
                // The tray learns the state the connect page shows.
                PublishConnectionState(_vpnControllerClass.GetConnectionState(), _MBVpnStatusCode.MBVPN_STATUS_OK);
                CheckNotifications();
            }
        }

        private void OnKeystoneCheckCompleted(KeystoneCheckCompleted obj)
        {
            CheckNotifications();
        }

        private void OnUpdateAvailableChanged(UpdateAvailableChanged updateAvailableChanged)
        {
            if (updateAvailableChanged.Available)
            {
                // Without data from the event, a bare Update entry is made; either way it replaces
                // any earlier Update entry.
                AddNotification(updateAvailableChanged.NotificationData ?? new NotificationData(NotificationType.Update, null));
            }
            else
            {
                // When no update is available, every Update entry is removed.
                Notifications = _notifications.Where(x => x.Type != NotificationType.Update).ToList();
            }
        }

        /// <summary>
        /// Expiring subscription or trial (once per day count), free device seats (once) and a
        /// failed automatic renewal (at most once a day).
        /// </summary>
        private void CheckNotifications()
        {
            // As the settings page reads it: only an end date without auto renewal expires, and a
            // subscription is announced 30 days ahead, any other term 5 days ahead.
            if (!_licensingService.IsPerpetualLicense()
                && _licensingService.GetEntitlementAutoRenew() == "no"
                && DateTime.TryParse(_licensingService.GetEntitlementEndDate(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var expirationDate))
            {
                // Whole days, rounded up, against local now: 3.2 days left gives 4, and an end
                // already passed gives zero or less.
                var days = (int)Math.Ceiling((expirationDate - DateTime.Now).TotalDays);
                bool isSubscription = string.Equals(_licensingService.GetEntitlementTermType(), "subscription", StringComparison.OrdinalIgnoreCase);
                // The last announced count is stored, so each distinct day count is announced
                // once; for example, a trial shown at 5 days is not shown again until it reads 4.
                if (days <= (isSubscription ? 30 : 5) && _registryService.GetLastNotification() != days)
                {
                    _registryService.SetLastNotification(days);
                    AddNotification(new NotificationData(isSubscription ? NotificationType.SubscriptionExpiring : NotificationType.TrialExpiring, null, days));
                }
            }

            var licenseController = _serviceController.LicenseController;
            var freeSeats = licenseController.EntitlementVolumePurchased - licenseController.EntitlementVolumeUsed;
            // The stored reminder is nonzero after the first announcement, so free seats are
            // announced once for as long as that value stays.
            if (freeSeats > 0 && _registryService.GetLastReminder() == 0)
            {
                _registryService.SetLastReminder(freeSeats);
                AddNotification(new NotificationData(NotificationType.Reminder, null, freeSeats));
            }

            // Stored as an invariant yyyy-MM-dd string and compared as text, so the payment notice
            // shows at most once per local calendar day.
            var today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (_licensingService.IsEnhancedAutoRenewFailed() && _registryService.GetUpdatePaymentMethodLastShownDate() != today)
            {
                _registryService.SetUpdatePaymentMethodLastShownDate(today);
                AddNotification(new NotificationData(NotificationType.UpdatePaymentMethod, null));
            }
        }

        /// <summary>
        /// Replaces a notification of the same type; while the main window is closed the news also
        /// goes to the tray.
        /// </summary>
        private void AddNotification(NotificationData notificationData)
        {
            // One entry per type: any existing entry of the type is dropped, and the new one goes
            // first.
            var notifications = _notifications.Where(x => x.Type != notificationData.Type).ToList();
            notifications.Insert(0, notificationData);
            Notifications = notifications;

            // The list is updated either way; the tray gets the news only while the window is
            // closed.
            if (!_isMainWindowOpen)
            {
                _eventAggregator.Publish(GetTrayNotification(notificationData));
            }
        }

        private static TrayNotificationEvent GetTrayNotification(NotificationData notificationData)
        {
            switch (notificationData.Type)
            {
                case NotificationType.SubscriptionExpiring:
                    // A day count above zero is named in the title; zero or less uses the
                    // expires-today text.
                    return new TrayNotificationEvent(notificationData.Days > 0
                        ? $"{TranslationService.GetValue("SubscriptionExpiresNotification")} {notificationData.Days} {TranslationService.GetValue("Days")}"
                        : TranslationService.GetValue("SubscriptionExpiresToday"), TranslationService.GetValue("SubscriptionExpiresMessage"));
                case NotificationType.TrialExpiring:
                    return new TrayNotificationEvent(notificationData.Days > 0
                        ? $"{TranslationService.GetValue("TrialExpiresNotification")} {notificationData.Days} {TranslationService.GetValue("Days")}"
                        : TranslationService.GetValue("TrialExpiresToday"), TranslationService.GetValue("TrialExpiresMessage"));
                case NotificationType.Reminder:
                    // One free seat has its own text; otherwise the count is formatted into the
                    // translated pattern, with an empty pattern if the translation comes back
                    // null.
                    return new TrayNotificationEvent(TranslationService.GetValue("Reminder"), notificationData.Days == 1
                        ? TranslationService.GetValue("YouCanActivateOneMoreDevice")
                        : string.Format(TranslationService.GetValue("YouCanActivateMoreDevices") ?? "", notificationData.Days));
                case NotificationType.UpdatePaymentMethod:
                    return new TrayNotificationEvent(TranslationService.GetValue("ActionRequired"), TranslationService.GetValue("UpdatePaymentMethod"));
                // Update, and any type without its own case, ends up here.
                default:
                    return new TrayNotificationEvent(TranslationService.GetValue("NewVersionNotification"), TranslationService.GetValue("NewVersionMessage"));
            }
        }

        private void ExecuteNotificationCommand(NotificationData notificationData)
        {
            // A null argument, or a type without a case, does nothing.
            switch (notificationData?.Type)
            {
                case NotificationType.Update:
                    _eventAggregator.Publish(new PageChanged(PageType.Settings, 2));
                    break;
                case NotificationType.SubscriptionExpiring:
                case NotificationType.TrialExpiring:
                    _eventAggregator.Publish(new OpenCartRequested());
                    break;
                case NotificationType.Reminder:
                    _eventAggregator.Publish(new PageChanged(PageType.NewDevice));
                    break;
                case NotificationType.UpdatePaymentMethod:
                    _eventAggregator.Publish(new OpenUrlEvent(_paymentMethodUrl));
                    break;
            }
        }
    }
}
