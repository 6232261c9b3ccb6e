/*
 * Listens on the event aggregator for window and URL requests and keeps at most one main window
 * and one cart window. Each window reference is cleared by that window's Closed handler, so a
 * request either builds a new window or activates the open one. Opening the cart picks a link from
 * the license controller and then shows either an embedded cart dialog or the default browser.
 * Closing the cart starts a background loop that re-checks the license on a growing delay. New
 * windows are placed in the screen corner next to the taskbar, and the main window is placed again
 * when display settings change.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;

using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Views;
using Draberia.Vpn.Interop;
using Microsoft.Win32;
using Serilog;

using WebBrowser = System.Windows.Forms.WebBrowser;

namespace Draberia.Services
{
    public class WindowService : IWindowService
    {
        /// <summary>
        /// 3 and 20 seconds immediately, and then at 60 seconds, 3 minutes, and 5 minutes
        /// </summary>
        readonly int[] _wait = new int[] { 3, 20, 60, 180, 300 };

        readonly ILogger _log;
        readonly IEventAggregator _eventAggregator;
        readonly IMainWindowViewModel _mainWindowViewModel;
        readonly MBVpnLicenseController _licenseController;
        readonly IRegistryService _registryService;

        MainWindow _mainWindow;
        CartWindow _cartWindow;

        public WindowService(ILogger logger,
                             IEventAggregator eventAggregator,
                             IMainWindowViewModel mainWindowViewModel,
                             MBVpnLicenseController licenseController,
                             IRegistryService registryService)
        {
            // ForContext tags each entry from this logger with the WindowService type.
            _log = logger.ForContext<WindowService>();
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe<MainWindowOpenRequested>(OnMainWindowOpenRequested);
            _eventAggregator.Subscribe<MainWindowCloseRequested>(OnMainWindowCloseRequested);
            _eventAggregator.Subscribe<OpenCartRequested>(OnOpenCartRequested);
            _eventAggregator.Subscribe<CloseCartRequested>(OnCloseCartRequested);
            _eventAggregator.Subscribe<OpenUrlEvent>(OnOpenUrlEvent);
            _mainWindowViewModel = mainWindowViewModel;
            _licenseController = licenseController;
            _registryService = registryService;
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }

        void OnOpenCartRequested(OpenCartRequested e)
        {
            try
            {
                // Works only with the concrete controller class; any other implementation makes
                // the request do nothing.
                if (_licenseController is MBVpnLicenseControllerClass licenseController)
                {
                    string url;
                    bool useCart = false;

                    // Renewal counts as needed only for the expired and expired-device states.
                    bool needsToRenew = licenseController.LicenseState == _MBVpnLicenseStateEnum.stsExpired ||
                                        licenseController.LicenseState == _MBVpnLicenseStateEnum.stsExpiredDevice;

                    // The upgrade link wins over the renew link, and without either a fixed web
                    // page is opened in the browser.
                    if (!string.IsNullOrEmpty(licenseController.UpgradeLink))
                    {
                        // Parameters are appended with &, so the link is expected to already
                        // contain a query string.
                        url = $"{licenseController.UpgradeLink}&vc=pn&lang={_registryService.GetLanguage()}";
                        useCart = true;
                    }
                    else if (!string.IsNullOrEmpty(licenseController.RenewLink))
                    {
                        url = $"{licenseController.RenewLink}&lang={_registryService.GetLanguage()}";
                        useCart = true;
                    }
                    else
                    {
                        url = $"https://links.example/link/vpn&vc=pd&lang={_registryService.GetLanguage()}";
                        useCart = false;
                    }

                    // The embedded cart is used only when a controller link exists, the license is
                    // expired, and the WebBrowser control reports major version 11 or higher;
                    // every other case opens the default browser.
                    if (useCart && needsToRenew && new WebBrowser().Version.Major >= 11)
                    {
                        if (_cartWindow == null)
                        {
                            // Browser emulation is set for this executable's name before the
                            // window that hosts the browser control is created.
                            _registryService.SetBrowserEmulation(Process.GetCurrentProcess().ProcessName + ".exe");
                            _cartWindow = new CartWindow(url, _eventAggregator);
                            // Clearing the field on close lets the next request build a new
                            // window.
                            _cartWindow.Closed += (s, @as) => _cartWindow = null;

                            var taskBarLocation = GetTaskBarLocation();
                            SetWindowLocation(_cartWindow, taskBarLocation, -5);
                            // ShowDialog blocks this handler until the cart closes, and by then
                            // the Closed handler has cleared the field.
                            _cartWindow?.ShowDialog();
                        }
                        else
                        {
                            _cartWindow?.Activate();
                        }
                    }
                    else
                    {
                        OpenUrl(url);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the request simply has no effect.
                _log.Error(ex, "Could not display cart window.");
            }
        }

        void OnCloseCartRequested(CloseCartRequested e)
        {
            // Runs the polling on a BackgroundWorker so the sleeps do not block the caller's
            // thread.
            var bw = new BackgroundWorker();
            bw.DoWork += (s, c) =>
            {
                var count = 0;
                if (_licenseController is MBVpnLicenseControllerClass licenseController)
                {
                    while (count < 5)
                    {
                        if (licenseController.LicenseState == _MBVpnLicenseStateEnum.stsLicensed)
                            return;

                        // Sleeps 3, 20, 60, 180 and then 300 seconds, indexed by count. If the
                        // license never becomes licensed, Check runs five times over about 563
                        // seconds, and the result of the fifth check is not read inside the loop.
                        Thread.Sleep(_wait[count] * 1000);

                        count++;

                        // Stops polling when a cart window has been opened again during the sleep.
                        if (_cartWindow != null)
                            break;

                        licenseController.Check();
                    }
                }
            };

            bw.RunWorkerCompleted += (s, p) =>
            {
                // Disposes the worker once DoWork ends, whether it returned early, broke out or
                // ran all five rounds.
                bw.Dispose();
            };

            bw.RunWorkerAsync();
        }

        void OnMainWindowOpenRequested(MainWindowOpenRequested mainWindowRequested)
        {
            try
            {
                if (_mainWindow == null)
                {
                    // Manual startup location lets the Left and Top values from SetWindowLocation
                    // take effect.
                    _mainWindow = new MainWindow { WindowStartupLocation = WindowStartupLocation.Manual };
                    _mainWindow.DataContext = _mainWindowViewModel;

                    var taskBarLocation = GetTaskBarLocation();
                    SetWindowLocation(_mainWindow, taskBarLocation, 4);

                    _mainWindow?.Show();
                    // Activate after Show brings the new window to the foreground.
                    _mainWindow?.Activate();
                    // On close, MainWindowClosed is published and the field is cleared, so the
                    // next request builds a new window using the same view model.
                    _mainWindow.Closed += (s, e) =>
                    {
                        _eventAggregator.Publish(new MainWindowClosed());
                        _mainWindow = null;
                    };
                    // Published only for newly created windows; activating an open window
                    // publishes nothing.
                    _eventAggregator.Publish(new MainWindowOpened());
                }
                else
                {
                    _mainWindow?.Activate();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Could not display main window.");
            }
        }

        void OnMainWindowCloseRequested(MainWindowCloseRequested obj)
        {
            // Does nothing when no main window is open; otherwise the Closed handler then
            // publishes MainWindowClosed.
            _mainWindow?.Close();
        }

        void OnOpenUrlEvent(OpenUrlEvent openUrlEvent)
        {
            OpenUrl(openUrlEvent.Url);
        }

        void OpenUrl(string url)
        {
            using (var process = new Process())
            {
                // UseShellExecute lets the shell open the URL with its registered handler, such as
                // the default browser.
                process.StartInfo = new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = url
                };
                process.Start();
            }
        }

        /// <summary>
        /// Infers the taskbar side from the primary work area. A left or top offset means Left or
        /// Top, and a work area that starts at 0 but is narrower than the screen means Right; for
        /// example, width 1860 on a 1920 screen gives Right. Anything else, including no reserved
        /// area at all, gives Bottom.
        /// </summary>
        TaskBarLocation GetTaskBarLocation()
        {
            if (SystemParameters.WorkArea.Left > 0)
                return TaskBarLocation.Left;
            if (SystemParameters.WorkArea.Top > 0)
                return TaskBarLocation.Top;
            if (SystemParameters.WorkArea.Left == 0 && SystemParameters.WorkArea.Width < SystemParameters.PrimaryScreenWidth)
                return TaskBarLocation.Right;
            return TaskBarLocation.Bottom;
        }

        /// <summary>
        /// Puts the window in the corner next to the taskbar, with a positive offset moving it
        /// inward. For a Bottom taskbar, a 1920x1040 work area, a 400x600 window and offset 4, the
        /// window lands at Left 1516 and Top 436; the cart's -5 pushes it slightly past the
        /// work-area edge. Width and Height must be set explicitly, because WPF leaves them NaN for
        /// auto-sized windows and the position would then be NaN.
        /// </summary>
        void SetWindowLocation(Window window, TaskBarLocation taskBarLocation, int offset)
        {
            switch (taskBarLocation)
            {
                case TaskBarLocation.Left:
                    window.Left = SystemParameters.PrimaryScreenWidth - SystemParameters.WorkArea.Width + offset;
                    window.Top = SystemParameters.PrimaryScreenHeight - window.Height - offset;
                    break;

                case TaskBarLocation.Top:
                    window.Left = SystemParameters.WorkArea.Width - window.Width - offset;
                    window.Top = SystemParameters.PrimaryScreenHeight - SystemParameters.WorkArea.Height + offset;
                    break;

                case TaskBarLocation.Right:
                    window.Left = SystemParameters.WorkArea.Width - window.Width - offset;
                    window.Top = SystemParameters.PrimaryScreenHeight - window.Height - offset;
                    break;

                default:
                    window.Left = SystemParameters.WorkArea.Width - window.Width - offset;
                    window.Top = SystemParameters.WorkArea.Height - window.Height - offset;
                    break;
            }
        }

        void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Only the main window is placed again; an open cart window keeps its position.
            if (_mainWindow != null)
            {
                var taskBarLocation = GetTaskBarLocation();
                SetWindowLocation(_mainWindow, taskBarLocation, 4);
            }
        }
    }
}
