/*
 * Keeps a Windows notification-area icon and its right-click menu in step with the VPN connection,
 * the main window and the display language, and shows balloon tips, Windows toasts or error
 * modals. State arrives two ways: application events from the event aggregator, subscribed in the
 * constructor, and direct callbacks from the VPN controller. Both routes end in SetNotifyIcon or
 * SetPauseDropDownMenu, which pick the icon resource and enable or relabel menu entries. Handlers
 * address menu entries by position (0 open/close, 1 update, 2 pause, 3 connect switch, 4
 * separator, 5 exit), so the order built in Create is a fixed contract. Create is expected to run
 * before the handlers that reach _notifyIcon directly, and UI changes from event callbacks are
 * queued onto the WPF dispatcher.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Draberia.ViewModels;
using Draberia.Model;
using Microsoft.Win32;

namespace Draberia.Services
{
    internal class TrayService : ITrayService, IDisposable
    {
        private readonly ILogger _log;
        private readonly IEventAggregator _eventAggregator;
        private readonly MBVpnControllerClass _vpnControllerClass;
        private NotifyIcon _notifyIcon;
        /// <summary>
        /// Base name of the embedded .ico now shown (connected, connecting, disconnected or error).
        /// It is reused when the display settings change and to choose the switch label after a
        /// language change.
        /// </summary>
        private string _iconName;
        private const string _programName = "Draberia Privacy";
        private const string _toasterIconFilename = "toastericon.png";
        private const int _toolTipTimeout = 2000;
        /// <summary>
        /// The two request flags are set when the tray menu or the UI asks for a connection change.
        /// Both clear once SetNotifyIcon reaches Connected or Disconnected, so a confirmation
        /// balloon follows only a requested change and not the Connecting or Disconnecting steps.
        /// </summary>
        private bool _trayRequestedConnectionChange = false;
        private bool _uiRequestedConnectionChange = false;
        private bool _isMainWindowOpen = false;
        /// <summary>
        /// Starts false and turns true only when the main window reports it opened or closed.
        /// OpenCloseMainWindow clears it after each request, so further clicks are dropped until
        /// the window answers.
        /// </summary>
        private bool _canProcessClickEvents = false;
        private bool _isSubscribedToToastCallback = false;
        /// <summary>
        /// False until the Connect page is first shown. While false, SetNotifyIcon keeps the switch
        /// entry hidden, and the default branch of SetNotifyIcon sets it back to false.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Set only for Connected with tooltip data and cleared on every SetNotifyIcon call. A
        /// non-null value means the multi-line tooltip is live and gets refreshed on hover and on
        /// language change.
        /// </summary>
        private TooltipData _tooltipData = null;
        /// <summary>
        /// Read once at construction; OnToastNotificationEvent uses these to choose between a toast
        /// and a balloon tip.
        /// </summary>
        private int _windowsMajorVersion;
        private int _windowsBuild;

        /// <summary>
        /// Only stores dependencies and wires subscriptions; the icon and menu exist only after
        /// Create, so Create should run before these events start to flow.
        /// </summary>
        public TrayService(ILogger logger, IEventAggregator eventAggregator, MBVpnControllerClass vpnControllerClass)
        {
            _log = logger.ForContext<TrayService>();
            _eventAggregator = eventAggregator;
            _vpnControllerClass = vpnControllerClass;

            _windowsMajorVersion = Environment.OSVersion.Version.Major;
            _windowsBuild = Environment.OSVersion.Version.Build;

            _eventAggregator.Subscribe<ConnectionStateChanged>(OnConnectionStateChanged);
            _eventAggregator.Subscribe<UIRequestedConnectionStateChange>(OnUIRequestedConnectionStateChange);
            _eventAggregator.Subscribe<UpdateAvailableChanged>(OnUpdateAvailableChanged);
            _eventAggregator.Subscribe<MainWindowClosed>(OnMainWindowClosed);
            _eventAggregator.Subscribe<MainWindowOpened>(OnMainWindowOpened);
            _eventAggregator.Subscribe<PageChanged>(OnPageChanged);
            _eventAggregator.Subscribe<LanguageChanged>(OnLanguageChanged);
            _eventAggregator.Subscribe<TrayNotificationEvent>(OnTrayNotificationEvent);
            _eventAggregator.Subscribe<ToastNotificationEvent>(OnToastNotificationEvent);

            // Controller callbacks only refresh the pause entry and may show the connected
            // balloon; icon changes come through the aggregator's ConnectionStateChanged instead.
            _vpnControllerClass.ConnectionStateChanged += OnVPNConnectionStateChanged;
            _vpnControllerClass.KillSwitchStatusChanged += OnKillSwitchStatusChanged;
            // Icons are reloaded at the new small-icon size whenever display settings change.
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }

        /// <summary>
        /// Builds the menu in the fixed index order the handlers rely on, then creates the icon,
        /// shows it and applies the first state.
        /// </summary>
        public void Create()
        {
                var contextMenuItemClicked = new ToolStripItemClickedEventHandler(ContextMenuItemClicked);

                var contextMenu = new ContextMenuStrip();
                contextMenu.ItemClicked += contextMenuItemClicked;
                 
                // Tags, not the translated texts, identify entries in ContextMenuItemClicked, so
                // relabelling on a language change does not affect dispatch.
                var item = new ToolStripMenuItem { Text = TranslationService.GetValue("Open") };
                item.Tag = "Open";
                item.Font = new System.Drawing.Font(item.Font, System.Drawing.FontStyle.Bold);
                contextMenu.Items.Add(item);

                // Hidden until UpdateAvailableChanged reports an update; the image is attached
                // only if the pack resource is found.
                var updateItem = new ToolStripMenuItem { Text = TranslationService.GetValue("UpdateAvailable"), Visible = false };
                var updateIcon = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,/Resources/TrayIcons/update.png"));
                if (updateIcon != null)
                {
                    updateItem.Image = System.Drawing.Image.FromStream(updateIcon.Stream);
                }
                updateItem.Tag = "Update";
                contextMenu.Items.Add(updateItem);

                // Enabled only if the controller is connected at this moment; SetPauseDropDownMenu
                // at the end of Create then applies the kill-switch rule as well.
                var pauseItem = new ToolStripMenuItem { Text = TranslationService.GetValue("Pause"), Enabled = _vpnControllerClass.GetConnectionState() == _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED };
                pauseItem.DropDown = new ContextMenuStrip { ShowImageMargin = false };
                // Each tag is parsed in PauseDropDownItemClicked and cast to VPNPauseType, so it
                // has to hold the integer value of the intended pause type.
                var item15 = new ToolStripMenuItem { Text = TranslationService.GetValue("For15Mins"), Tag = "0" };
                var item30 = new ToolStripMenuItem { Text = TranslationService.GetValue("For30Mins"), Tag = "1" };
                var item1Hour = new ToolStripMenuItem { Text = TranslationService.GetValue("For1Hour"), Tag = "2" };
                pauseItem.DropDownItems.Add(item15);
                pauseItem.DropDownItems.Add(item30);
                pauseItem.DropDownItems.Add(item1Hour);
                // Submenu clicks go to their own handler. The pause entry itself has no tag, so a
                // click on it matches no case in ContextMenuItemClicked.
                pauseItem.DropDownItemClicked += PauseDropDownItemClicked;
                contextMenu.Items.Add(pauseItem);

                item = new ToolStripMenuItem { Text = TranslationService.GetValue("Connect") };
                item.Tag = "Switch";
                contextMenu.Items.Add(item);

                contextMenu.Items.Add(new ToolStripSeparator());

                item = new ToolStripMenuItem { Text = TranslationService.GetValue("Exit") };
                item.Tag = "Exit";
                contextMenu.Items.Add(item);

                _notifyIcon = new NotifyIcon();
                _notifyIcon.MouseClick += MouseClick;
                // The connected time in the tooltip is brought up to date when the pointer is over the icon.
                _notifyIcon.MouseMove += delegate { if (_tooltipData != null) SetNotifyIconText(GetTooltipText(_tooltipData)); };
                // Clicking any balloon, error balloons included, asks for the main window to open.
                _notifyIcon.BalloonTipClicked += delegate { _eventAggregator.Publish(new MainWindowOpenRequested()); };
                _notifyIcon.ContextMenuStrip = contextMenu;
                _notifyIcon.Visible = true;
                _notifyIcon.Text = _programName;

                // Sets the first icon before any connection event arrives; with _isLoaded still
                // false, the switch entry ends up hidden.
                SetNotifyIcon(ConnectionState.Unlicensed, null, null);
                SetPauseDropDownMenu();
        }

        public void Dispose()
        {
            // Disposing the NotifyIcon takes it out of the notification area; the null check lets
            // Dispose run even before Create.
            _notifyIcon?.Dispose();
        }

        private void MouseClick(object sender, MouseEventArgs e)
        {
            // Only left clicks toggle the window; right clicks are handled by the
            // ContextMenuStrip.
            if (e.Button == MouseButtons.Left)
            {
                OpenCloseMainWindow();
            }
        }

        private void ContextMenuItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Items without a tag, such as the pause entry and the separator, match no case and do
            // nothing.
            switch (e.ClickedItem.Tag?.ToString())
            {
                case "Open":
                    OpenCloseMainWindow();
                    break;
                case "Switch":
                    // Marks the change as tray-requested so SetNotifyIcon shows a confirmation
                    // balloon once the new state settles.
                    _trayRequestedConnectionChange = true;
                    _eventAggregator.Publish(new ConnectionStateChangeRequested());
                    break;
                case "Update":
                    _eventAggregator.Publish(new PageChanged(PageType.Settings, 2));
                    _eventAggregator.Publish(new MainWindowOpenRequested());
                    _eventAggregator.Publish(new CloseSettingsTutorialRequested());
                    break;
                case "Exit":
                    // Relaunches this executable elevated with the confirmexit argument and waits
                    // for it. Only a confirmed result ends the process, and Dispose runs first so
                    // the icon is removed.
                    string currentProcessMainModule = Process.GetCurrentProcess().MainModule.FileName;

                    bool isConfirmed = ExecuteCmd(currentProcessMainModule, "confirmexit");

                    if (isConfirmed)
                    {
                        _log.Information("Draberia Privacy shutting down.");
                        Dispose();
                        Environment.Exit(0);
                    }
                    break;
            }
        }

        private void PauseDropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // A tag that is missing or not an integer publishes nothing, but the pause entry is
            // still disabled below.
            if (Int32.TryParse(e.ClickedItem.Tag?.ToString(), out int pauseType))
            {
                _eventAggregator.Publish(new TrayRequestedPauseVPN((VPNPauseType)pauseType));
            }

            // Index 2 is the pause entry. It stays disabled until the next connection or
            // kill-switch event runs SetPauseDropDownMenu.
            _notifyIcon.ContextMenuStrip.Items[2].Enabled = false;
        }

        private void OpenCloseMainWindow()
        {
            // A new request goes out only after the last one was answered; the window's Opened and
            // Closed events re-arm the flag.
            if (_canProcessClickEvents)
            {
                _canProcessClickEvents = false;

                if (_isMainWindowOpen)
                {
                    _eventAggregator.Publish(new MainWindowCloseRequested());
                }
                else
                {
                    _eventAggregator.Publish(new MainWindowOpenRequested());
                }
            }
        }

        private void OnConnectionStateChanged(ConnectionStateChanged obj)
        {
            // BeginInvoke queues SetNotifyIcon onto the WPF dispatcher, so it runs on the UI
            // thread whatever thread publishes, and the publisher does not wait.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                SetNotifyIcon(obj.ConnectionState, obj.ErrorData, obj.TooltipData);
            }), null);
        }

        private void OnUIRequestedConnectionStateChange(UIRequestedConnectionStateChange obj)
        {
            // Only sets the flag; whether a balloon appears is decided later, when SetNotifyIcon
            // sees Connected or Disconnected.
            _uiRequestedConnectionChange = true;
        }

        private void OnUpdateAvailableChanged(UpdateAvailableChanged obj)
        {
            // The entry is fetched on the calling thread but its visibility changes on the
            // dispatcher. SetNotifyIcon calls this with false to hide the entry.
            var updateMenuItem = _notifyIcon.ContextMenuStrip.Items[1];
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                updateMenuItem.Visible = obj.Available;
            }), null);
        }

        private void OnMainWindowClosed(MainWindowClosed obj)
        {
            // Both window events re-arm click handling and relabel entry 0, which works as an
            // open/close toggle.
            _canProcessClickEvents = true;
            _isMainWindowOpen = false;

            var menuItem = _notifyIcon?.ContextMenuStrip?.Items[0];
            if (menuItem != null)
            {
                menuItem.Text = TranslationService.GetValue("Open");
            }
        }

        private void OnMainWindowOpened(MainWindowOpened obj)
        {
            _canProcessClickEvents = true;
            _isMainWindowOpen = true;

            var menuItem = _notifyIcon?.ContextMenuStrip?.Items[0];
            if (menuItem != null)
            {
                menuItem.Text = TranslationService.GetValue("Close");
            }
        }

        private void OnPageChanged(PageChanged viewChanged)
        {
            // The switch entry (Items[3]; the pause entry is never hidden) is revealed the first
            // time the Connect page is shown after load or after an unlicensed reset.
            if (!_isLoaded && viewChanged.PageType == PageType.Connect)
            {
                _isLoaded = true;
                var menuItem = _notifyIcon?.ContextMenuStrip?.Items[3];
                if (menuItem != null)
                {
                    menuItem.Visible = true;
                }
            }
        }

        private void OnLanguageChanged(LanguageChanged languageChanged)
        {
            // Entries are relabelled by index; index 4 is the separator and has no text. If the
            // menu does not exist yet, the assignment through the null ?. result throws and the
            // catch only logs it.
            try
            {
                (_notifyIcon?.ContextMenuStrip?.Items[0]).Text = _isMainWindowOpen ? TranslationService.GetValue("Close") : TranslationService.GetValue("Open");
                (_notifyIcon?.ContextMenuStrip?.Items[1]).Text = TranslationService.GetValue("UpdateAvailable");
                (_notifyIcon?.ContextMenuStrip?.Items[2]).Text = TranslationService.GetValue("Pause");
                (_notifyIcon?.ContextMenuStrip?.Items[3]).Text = _iconName == "connected" ? TranslationService.GetValue("Disconnect") : TranslationService.GetValue("Connect");
                (_notifyIcon?.ContextMenuStrip?.Items[5]).Text = TranslationService.GetValue("Exit");

                var pauseMenuItem = _notifyIcon?.ContextMenuStrip?.Items[2] as ToolStripMenuItem;
                pauseMenuItem.DropDownItems[0].Text = TranslationService.GetValue("For15Mins");
                pauseMenuItem.DropDownItems[1].Text = TranslationService.GetValue("For30Mins");
                pauseMenuItem.DropDownItems[2].Text = TranslationService.GetValue("For1Hour");

                // Also re-translates the pause tooltip, which depends on the current state.
                SetPauseDropDownMenu();

                if (_tooltipData != null)
                {
                    SetNotifyIconText(GetTooltipText(_tooltipData));
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Failed to update tray icon context menu after language change.");
            }
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Rebuilds the resource name from _iconName the same way SetNotifyIcon does and
            // reloads it at the small-icon size for the new display.
            using (var iconStream = Assembly.GetExecutingAssembly()?.GetManifestResourceStream("Draberia.Resources.TrayIcons." + _iconName + ".ico"))
            {
                _notifyIcon.Icon = new System.Drawing.Icon(iconStream, SystemInformation.SmallIconSize);
            }
        }

        private void OnVPNConnectionStateChanged(_MBVpnConnectionState newState, _MBVpnStatusCode statusCode)
        {
            // This connected balloon comes from the controller callback and does not depend on the
            // request flags that SetNotifyIcon checks.
            if (newState == _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED && _isMainWindowOpen == false)
            {
                _notifyIcon.ShowBalloonTip(_toolTipTimeout, _programName, TranslationService.GetValue("VpnConnected"),
                    System.Windows.Forms.ToolTipIcon.Info);                
            }
            // The pause entry is refreshed on every state change, connected or not.
            SetPauseDropDownMenu();
        }

        private void OnKillSwitchStatusChanged(bool newVal)
        {
            // The kill switch only decides whether pause is offered while connected.
            SetPauseDropDownMenu();
        }

        private void SetPauseDropDownMenu()
        {
            // The entry is looked up now, but the connection state is read inside the queued
            // callback, so the decision uses the state at the moment the dispatcher runs it.
            var pauseMenuItem = _notifyIcon.ContextMenuStrip.Items[2] as ToolStripMenuItem;

            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // States other than disconnected and connected leave the entry's enabled state and
                // tooltip unchanged.
                switch (_vpnControllerClass.GetConnectionState())
                {
                    case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_DISCONNECTED:
                        pauseMenuItem.ToolTipText = TranslationService.GetValue("PauseUnavailableDisconnected");
                        pauseMenuItem.Enabled = false;
                        break;

                    case _MBVpnConnectionState.MBVPN_CONNECTION_STATE_CONNECTED:
                        // Pausing is offered only when connected with the kill switch off; the
                        // empty tooltip clears any earlier reason.
                        if (_vpnControllerClass.KillSwitchEnabled)
                        {
                            pauseMenuItem.ToolTipText = TranslationService.GetValue("PauseUnavailableKillswitch");
                            pauseMenuItem.Enabled = false;
                        }
                        else
                        {
                            pauseMenuItem.Enabled = true;
                            pauseMenuItem.ToolTipText = "";
                        }
                        break;
                }
            }), null);
        }

        private void SetNotifyIcon(ConnectionState connectionState, ErrorData errorData, TooltipData tooltipData)
        {
            // Index 3 is the connect/disconnect switch. Each branch sets its visibility, and the
            // transitional states keep its text while disabling it.
            var menuItem = _notifyIcon.ContextMenuStrip.Items[3];

            _notifyIcon.Text = _programName;
            // Reset on every call, so the hover refresh stops unless this call is Connected with
            // tooltip data; the plain program name replaces any multi-line tooltip.
            _tooltipData = null;

            switch (connectionState)
            {
                case ConnectionState.Connected:
                    _iconName = "connected";
                    menuItem.Text = TranslationService.GetValue("Disconnect");
                    menuItem.Visible = true;
                    menuItem.Enabled = true;
                    // A balloon confirms only a change the tray or UI asked for, and only while
                    // the main window is closed. Both flags clear here even when the window is
                    // open.
                    if (_trayRequestedConnectionChange || _uiRequestedConnectionChange)
                    {
                        _trayRequestedConnectionChange = false;
                        _uiRequestedConnectionChange = false;

                        if (!_isMainWindowOpen)
                        {
                            _notifyIcon.ShowBalloonTip(_toolTipTimeout, _programName, TranslationService.GetValue("VpnConnected"),
                            System.Windows.Forms.ToolTipIcon.Info);
                        }
                    }

                    if (tooltipData != null)
                    {
                        _tooltipData = tooltipData;
                        SetNotifyIconText(GetTooltipText(_tooltipData));
                    }
                    break;
                case ConnectionState.Connecting:
                case ConnectionState.Disconnecting:
                    // Both transitional states share the connecting icon and disable the switch,
                    // so it can't be clicked until the change completes.
                    _iconName = "connecting";
                    menuItem.Visible = true;
                    menuItem.Enabled = false;
                    break;
                case ConnectionState.Disconnected:
                    _iconName = "disconnected";
                    menuItem.Text = TranslationService.GetValue("Connect");
                    menuItem.Visible = true;
                    menuItem.Enabled = true;
                    if (_trayRequestedConnectionChange || _uiRequestedConnectionChange)
                    {
                        _trayRequestedConnectionChange = false;
                        _uiRequestedConnectionChange = false;

                        if (!_isMainWindowOpen)
                        {
                        _notifyIcon.ShowBalloonTip(_toolTipTimeout, _programName, TranslationService.GetValue("VpnDisconnected"),
                        System.Windows.Forms.ToolTipIcon.Info);
                        }
                    }
                    break;
                case ConnectionState.Error:
                    // With the window open, the plain disconnected icon is used and the error goes
                    // to an in-app modal. With it closed, the error icon and an error balloon are
                    // shown.
                    _iconName = _isMainWindowOpen ? "disconnected" : "error";
                    menuItem.Visible = true;
                    menuItem.Enabled = true;
                    if (errorData != null)
                    {
                        if (_isMainWindowOpen == false)
                        {
                            _notifyIcon.ShowBalloonTip(_toolTipTimeout, errorData.Title, errorData.Message, ToolTipIcon.Error);
                        }
                        else
                        {
                            _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(
                            _eventAggregator, errorData.Title, errorData.Message, "MB404104")));
                        }
                    }
                    break;
                // Every other state hides the switch and clears _isLoaded, so the switch returns
                // only when the Connect page is shown again. With error data it also hides the
                // update entry and reports the error like the Error case.
                default:
                    _iconName = "disconnected";
                    menuItem.Visible = false;
                    _isLoaded = false;
                    if (errorData != null)
                    {
                        OnUpdateAvailableChanged(new UpdateAvailableChanged(false));
                        if (_isMainWindowOpen == false)
                        {
                            _notifyIcon.ShowBalloonTip(_toolTipTimeout, errorData.Title, errorData.Message, ToolTipIcon.Error);
                        }
                        else
                        {
                            _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(
                            _eventAggregator, errorData.Title, errorData.Message, "MB404104")));
                        }
                    }
                    break;
            }

            // The name comes from _iconName; for example, connected gives
            // Draberia.Resources.TrayIcons.connected.ico. SmallIconSize picks the size for the
            // current display.
            using (var iconStream = Assembly.GetExecutingAssembly()?.GetManifestResourceStream("Draberia.Resources.TrayIcons." + _iconName + ".ico"))
            {
                _notifyIcon.Icon = new System.Drawing.Icon(iconStream, SystemInformation.SmallIconSize);
            }

            // Runs after the switch, so it overrides the Visible = true set by the branches until
            // the Connect page has been shown.
            if (_isLoaded == false)
            {
                menuItem.Visible = false;
            }
        }

        private void SetNotifyIconText(string tooltip)
        {
            // Text of 128 characters or more is cut to its first 127; for example, a 150-character
            // tooltip keeps 127.
            if (tooltip.Length >= 128)
            {
                tooltip = tooltip.Substring(0, 127);
            }

            // The private "_text" field (named "text" in older WinForms) is set by
            // reflection so the longer multi-line tooltip skips the length check on the public
            // Text property. "UpdateIcon" is called only once the icon has been added to the
            // shell; before that, the stored text is used when the icon is added.
            var niType = typeof(NotifyIcon);
            var fieldFlags = BindingFlags.NonPublic | BindingFlags.Instance;
            niType.GetField("_text", fieldFlags).SetValue(_notifyIcon, tooltip);
            if ((bool)niType.GetField("_added", fieldFlags).GetValue(_notifyIcon))
            {
                niType.GetMethod("UpdateIcon", fieldFlags).Invoke(_notifyIcon, new object[] { true });
            }
        }

        private string GetTooltipText(TooltipData tooltipData)
        {
            // Builds four lines: the program name, the exit server with the entry server in
            // brackets when set, the connected duration, and the VPN IP. Labels come from
            // TranslationService, and each detail line is indented by two spaces.
            StringBuilder builder = new StringBuilder();
            
            builder.Append(_programName).Append(Environment.NewLine);
            builder.Append($"  {TranslationService.GetValue("TrayIconConnected")}: {tooltipData?.ExitServer}");

            if (tooltipData?.EntryServer != null)
            {
                builder.Append(" (" + TranslationService.GetValue("Via") + " " + tooltipData?.EntryServer + ")");
            }
            builder.Append(Environment.NewLine);
            // Callers pass only the stored non-null _tooltipData, which this line needs because it
            // reads ConnectTime directly.
            builder.Append($"  {TranslationService.GetValue("Duration")}: {GetConnectedTime(tooltipData.ConnectTime)}").Append(Environment.NewLine);
            builder.Append($"  {TranslationService.GetValue("VpnIp")}: {tooltipData?.IpAddress}");
            return builder.ToString();
        }

        private string GetConnectedTime(DateTime dateTime)
        {
            StringBuilder builder = new StringBuilder();
            // ConnectTime is taken as UTC. Example: 1 day 2 h 5 min gives "1d  2h  5m", and 0 h 0
            // min gives " 0m". Hours appear only when non-zero, while minutes always appear for a
            // non-negative span.
            TimeSpan timeSpan = DateTime.UtcNow - dateTime;
            if (timeSpan.Days > 0)
            {
                builder.Append($"{timeSpan.Days}d ");
            }

            if (timeSpan.Hours > 0 && timeSpan.Hours < 24)
            {
                builder.Append($" {timeSpan.Hours}h ");
            }

            if (timeSpan.Minutes >= 0 && timeSpan.Minutes < 60)
            {
                builder.Append($" {timeSpan.Minutes}m");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Starts the program through the shell with the runas verb, which makes Windows ask for
        /// elevation, and blocks the calling thread until the program exits.
        /// </summary>
        private bool ExecuteCmd(string cmd, string parameters)
        {
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.Verb = "runas";
                    process.StartInfo.FileName = cmd;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.Arguments = parameters;

                    process.Start();
                    process.WaitForExit();

                    int exitCode = process.ExitCode;

                    _log.Information($"UAC Prompt - {exitCode is 2}");

                    // Only exit code 2 counts as confirmed; any other code returns false, and the
                    // app keeps running.
                    return exitCode is 2;
                } 
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Error 1223 is logged as the user declining the prompt, and any other Win32
                // failure as an error. Both fall through to return false.
                if (ex.NativeErrorCode == 1223)
                {
                    _log.Information("User declined elevation in UAC prompt when exiting the application");
                }
                else
                {
                    _log.Error(ex, "Unexpected error");
                }
            }
            return false;
        }

        private void OnTrayNotificationEvent(TrayNotificationEvent trayNotificationEvent)
        {
            // Notifications are suppressed entirely while the main window is open.
            if (!_isMainWindowOpen)
            {
                _notifyIcon.ShowBalloonTip(_toolTipTimeout, trayNotificationEvent.Title, trayNotificationEvent.Message,
                        System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        private void OnToastNotificationEvent(ToastNotificationEvent toastNotificationEvent)
        {
            if (!_isMainWindowOpen)
            {
                // Toasts are used only from major version 10 and build 17763 upward; otherwise the
                // same title and message go to a balloon tip.
                if (_windowsMajorVersion >= 10 && _windowsBuild >= 17763)
                {
                    ShowToast(toastNotificationEvent);
                }
                else
                {
                    _notifyIcon.ShowBalloonTip(_toolTipTimeout, toastNotificationEvent.Title, toastNotificationEvent.Message,
                        System.Windows.Forms.ToolTipIcon.Info);
                }
            }
        }

        private void ShowToast(ToastNotificationEvent toastNotificationEvent)
        {
            // The activation handler is attached once for the life of the process. The flag keeps
            // later toasts from adding more handlers, which would publish each action several
            // times.
            if (!_isSubscribedToToastCallback)
            {
                ToastNotificationManagerCompat.OnActivated += toastArgs =>
                {
                    // Invoke runs the switch on the WPF dispatcher before publishing; any argument
                    // not listed below is ignored.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // ToastClicked is the argument of the toast body itself; the other strings
                        // can arrive only through the event's Button1Args or Button2Args.
                        switch (toastArgs.Argument)
                        {
                            case "Snooze15MinsClicked":
                                _eventAggregator.Publish(new TrayRequestedPauseVPN(VPNPauseType.Pause15Mins));
                                break;
                            case "ToastClicked":
                                if (!_isMainWindowOpen)
                                {
                                    _eventAggregator.Publish(new MainWindowOpenRequested());
                                }
                                _eventAggregator.Publish(new PageChanged(PageType.Connect, 0));
                                break;
                            case "NotNowClicked":
                                _eventAggregator.Publish(new ConnectionStateChangeRequested());
                                break;
                            case "ManageSettingsClicked":
                                if (!_isMainWindowOpen)
                                {
                                    _eventAggregator.Publish(new MainWindowOpenRequested());                                    
                                }
                                _eventAggregator.Publish(new PageChanged(PageType.Settings, 0));
                                break;
                        }
                    });
                };
                _isSubscribedToToastCallback = true;
            }

            // The logo is read from toastericon.png in the application's base directory, through a
            // file URI built from that path.
            ToastContentBuilder toast = new ToastContentBuilder().SetToastDuration(ToastDuration.Short)
                .AddAppLogoOverride(
                    new Uri(Path.Join("file://", AppDomain.CurrentDomain.BaseDirectory, _toasterIconFilename)),
                    ToastGenericAppLogoCrop.Circle, _programName)
                .AddText(toastNotificationEvent.Title)
                .AddText(toastNotificationEvent.Message)
                .AddArgument("ToastClicked");

            // Two buttons need both texts. With only the first text, one button is added, and a
            // second text on its own adds no buttons.
            if (!string.IsNullOrEmpty(toastNotificationEvent.Button1Text) &&
                !string.IsNullOrEmpty(toastNotificationEvent.Button2Text))
            {
                toast.AddButton(toastNotificationEvent.Button1Text, ToastActivationType.Foreground, toastNotificationEvent.Button1Args)
                    .AddButton(toastNotificationEvent.Button2Text, ToastActivationType.Foreground, toastNotificationEvent.Button2Args);
            }
            else if (!string.IsNullOrEmpty(toastNotificationEvent.Button1Text))
            {
                toast.AddButton(toastNotificationEvent.Button1Text, ToastActivationType.Foreground, toastNotificationEvent.Button1Args);
            }

            toast.Show();
        }
    }
}
