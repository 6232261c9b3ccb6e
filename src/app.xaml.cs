/*
 * Starts the tray process. Depending on the arguments and on whether it is the first instance, it
 * stops the VPN Windows service and exits, exits because another instance is running, or connects
 * to the VPN service over COM and builds the shared services. All services share one event
 * aggregator, and theme, restart and window-opening requests travel through it as published
 * events. The process has no normal shutdown path and ends through Environment.Exit with a code
 * for each cause: 0 for a second instance, 1 for an unhandled exception, 2 for a service stop, 3
 * when the service is stopping, 4 for a restart, or ServiceNotFound.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Logging;
using Draberia.Services;
using Draberia.ViewModels;
using Draberia.Views;
using Draberia.Vpn.Interop;
using Microsoft.Win32;
using Serilog;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MessageBox = System.Windows.MessageBox;

namespace Draberia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private readonly Version _version = typeof(App).Assembly.GetName().Version;
        private ILogger _log;
        private MBVpnServiceController _vpnServiceController;
        private IRegistryService _registryService;
        private ILicensingService _licensingService;
        private IEventAggregator _eventAggregator;
        private IWindowService _windowService;
        private ITrayService _trayService;
        private IDialogService _dialogService;
        private IMainWindowViewModel _mainWindowViewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Closing windows never ends the app; it stays alive for the tray until one of the
            // Environment.Exit calls below.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            try
            {
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                // Stop the VPN service if exit was confirmed.
                if (principal.IsInRole(WindowsBuiltInRole.Administrator) && e.Args.Contains("confirmexit"))
                {
                    // Starts sc elevated through the runas verb with a hidden window; Start does
                    // not wait, so the process exits below while sc may still be running.
                    using (var p = new Process())
                    {
                        p.StartInfo.UseShellExecute = true;
                        p.StartInfo.Verb = "runas";
                        p.StartInfo.FileName = "sc";
                        p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        p.StartInfo.Arguments = "stop mbvpnservice";
                        p.Start();
                    }

                    Environment.Exit(2);
                }

                _log = LogConfiguration.CreateLogger();
                var singleInstanceService = new SingleInstanceService(_log);

                if (singleInstanceService.IsFirstInstance())
                {
                    _log.Information($"Tray application {_version} starting up.");

                    // Launches of later instances arrive here as OnArgumentsReceived.
                    singleInstanceService.OnArgumentsReceived += OnArgumentsReceived;

                    Current.DispatcherUnhandledException += CurrentDispatcherUnhandledException;
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
                    System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;

                    // COM throws when the service is not registered, so a missing service shows
                    // here.
                    MBVpnLicenseController licenseController;
                    MBVpnControllerClass vpnController;
                    try
                    {
                        _vpnServiceController = new MBVpnServiceControllerClass();
                        licenseController = _vpnServiceController.LicenseController;
                        // Read and discarded only so that a failure to reach the update controller
                        // is caught by this block too; the cast below likewise throws here if the
                        // type differs.
                        _ = _vpnServiceController.UpdateController;
                        vpnController = (MBVpnControllerClass)_vpnServiceController.VpnController;
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex, "MBVpnService not found.");
                        MessageBoxService.ShowError(TranslationService.GetValue("Error"), TranslationService.GetValue("ServiceNotFound"));
                        Environment.Exit((int)ExitCodes.ServiceNotFound);
                        // Never reached, since Exit ends the process, but it lets the compiler
                        // treat both controllers as assigned after the block.
                        return;
                    }

                    _eventAggregator = new EventAggregator();
                    _registryService = new RegistryService();
                    _licensingService = new LicensingService(_log, _eventAggregator, licenseController);
                    _dialogService = new DialogService();

                    // Language and theme are set before anything shows text or colours.
                    TranslationService.LanguageCode = _registryService.GetLanguage();
                    _eventAggregator.Subscribe<ThemeChanged>(OnThemeChanged);
                    _eventAggregator.Subscribe<RestartRequested>(OnRestartRequested);
                    // OnThemeChanged is subscribed first, so this publish reaches it and the saved
                    // theme is applied at once.
                    _eventAggregator.Publish(new ThemeChanged(_registryService.GetDarkMode() ? Theme.DarkTheme : Theme.LightTheme));

                    // The tray is created before the main window view model publishes its start
                    // page, so the tray sees the first Connect page and shows its switch item.
                    _trayService = new TrayService(_log, _eventAggregator, vpnController);
                    _trayService.Create();
                    // OnServiceStopping exits the tray when the VPN service stops.
                    _vpnServiceController.ServiceStopping += OnServiceStopping;

                    _mainWindowViewModel = new MainWindowViewModel(_log, _eventAggregator, _registryService, _licensingService, _dialogService, _vpnServiceController);
                    // The window service takes the view model, so it is built second.
                    _windowService = new WindowService(_log, _eventAggregator, _mainWindowViewModel, licenseController, _registryService);

                    // "nowin" is the auto-launch start: no window opens, and the tray is told the
                    // window is closed so that its clicks count.
                    if (e.Args.Contains("nowin"))
                    {
                        _eventAggregator.Publish(new MainWindowClosed());
                    }
                    else
                    {
                        _eventAggregator.Publish(new MainWindowOpenRequested());
                    }
                }
                else
                {
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                // _log is null if the failure came before the logger existed; in that case the
                // exception is not recorded and startup carries on to base.OnStartup.
                _log?.Error(ex, "Fatal error during startup.");
            }

            base.OnStartup(e);
        }

        private void OnArgumentsReceived(string args)
        {
            _log.Information("Second instance started. Tray application will display main window.");

            // Show the main window.
            Current.Dispatcher.Invoke(() =>
            {
                _eventAggregator.Publish(new MainWindowOpenRequested());
            });
        }

        private void OnServiceStopping()
        {
            // The tray is disposed here because Environment.Exit ends the process without WPF's
            // normal shutdown.
            _trayService.Dispose();
            _log.Information("MBVpnService is stopping. Tray application will exit.");
            Environment.Exit(3);
        }

        private void OnThemeChanged(ThemeChanged themeChanged)
        {
            // Swaps the first merged resource dictionary, so App.xaml must have one at index 0;
            // for example, DarkTheme becomes Themes/DarkTheme.xaml.
            Current.Resources.MergedDictionaries[0].Source = new Uri($"Themes/{themeChanged.Theme}.xaml", UriKind.RelativeOrAbsolute);
        }

        private void OnRestartRequested(RestartRequested obj)
        {
            _trayService.Dispose();

            // cmd waits two seconds through choice, which defaults to Y after its timeout, then
            // runs this executable by its quoted path. The delay gives this process time to exit
            // before the new one checks for a running instance.
            var argument = "/C choice /C Y /N /D Y /T 2 & " + "\"" + Process.GetCurrentProcess().MainModule.FileName + "\"";
          
            Process.Start(new ProcessStartInfo()
            {
                Arguments = argument,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe",
            });

            // Close tray.
            Environment.Exit(4);
        }

        /// <summary>
        /// Only logged; the process keeps running.
        /// </summary>
        private void TaskSchedulerUnobservedTaskException(
            object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            // The message names the event-args type, which shows which of the three hooks caught
            // the exception.
            _log.Error(e.Exception, $"{e.GetType()} was caught!");
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; in that case as yields null and only the
            // message is logged.
            _log.Error(e.ExceptionObject as Exception, $"{e.GetType()} was caught!");

            Environment.Exit(1);
        }

        private void CurrentDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            _log.Error(e.Exception, $"{e.GetType()} was caught!");
            // Marked handled so the dispatcher does not treat it as fatal, then the process ends
            // with code 1 anyway.
            e.Handled = true;

            Environment.Exit(1);
        }
    }
}
