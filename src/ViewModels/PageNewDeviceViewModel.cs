/*
 * Runs a three-page wizard for adding a device. Page 1 takes an OS from the Next command's
 * parameter, page 2 shows the download link for that OS, and for Win and Mac page 3 asks the
 * license controller for a one-time code on a background worker. When the code arrives it is shown
 * with an "MB-" prefix, and a second, longer-lived worker counts down the seconds until it
 * expires, driving ProgressSeconds and ProgressPercentage. Asking for a new code while a countdown
 * runs cancels that worker and sets _bwRestart, so its completed handler starts it again with the
 * new timeout. Leaving the wizard from either end publishes a PageChanged event.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Services;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    internal class PageNewDeviceViewModel : ObservableObject
    {
        private readonly ILogger _log;
        private readonly IEventAggregator _eventAggregator;
        private readonly MBVpnLicenseController _licenseController;
        private WizardPage _currentPage;
        private OsType _selectedOs;
        /// <summary>
        /// Starts as the same link that Next assigns for Win and Mac.
        /// </summary>
        private string _downloadUrl = "https://downloads.example/getvpn";
        private RelayCommand _backCommand;
        private RelayCommand<string> _nextCommand;
        private RelayCommand _copyCommand;
        private RelayCommand _generateMBCodeCommand;
        private string _mbCode;
        private TimeSpan _progressSeconds;
        private double _progressPercentage;
        /// <summary>
        /// Fallback countdown length, used when the expiry string can't be parsed or is already
        /// past on the local clock.
        /// </summary>
        private readonly TimeSpan _defaultTimeout = TimeSpan.FromSeconds(75);
        /// <summary>
        /// Length of the current countdown. The worker reads it each time it starts, and
        /// ProgressChanged uses it to size each percentage step.
        /// </summary>
        private TimeSpan _timeout;
        private string _step2NextOrDoneButtonText = TranslationService.GetValue("Next");
        /// <summary>
        /// Countdown worker. It is null when no countdown exists and is reused across restarts
        /// until a run ends without one.
        /// </summary>
        private BackgroundWorker _bw;
        /// <summary>
        /// Set when a new code arrives while the countdown is running. The worker's completed
        /// handler consumes it and resets it to false.
        /// </summary>
        private bool _bwRestart;
        private bool _isMBCodeGenerating;

        internal PageNewDeviceViewModel(ILogger logger, IEventAggregator eventAggregator, MBVpnLicenseController licenseController)
        {
            _log = logger.ForContext<PageNewDeviceViewModel>();
            _eventAggregator = eventAggregator;
            _licenseController = licenseController;
        }

        public WizardPage CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        public OsType SelectedOs
        {
            get => _selectedOs;
            set
            {
                _selectedOs = value;
                OnPropertyChanged(nameof(SelectedOs));
            }
        }

        public string DownloadUrl
        {
            get => _downloadUrl;
            set
            {
                _downloadUrl = value;
                OnPropertyChanged(nameof(DownloadUrl));
            }
        }

        public string MbCode
        {
            get => _mbCode;
            set
            {
                _mbCode = value;
                OnPropertyChanged(nameof(MbCode));
            }
        }

        public TimeSpan ProgressSeconds
        {
            get => _progressSeconds;
            set
            {
                _progressSeconds = value;
                OnPropertyChanged(nameof(ProgressSeconds));
            }
        }

        public double ProgressPercentage
        {
            get => _progressPercentage;
            set
            {
                _progressPercentage = value;
                OnPropertyChanged(nameof(ProgressPercentage));
            }
        }

        public string Step2NextOrDoneButtonText
        {
            get => _step2NextOrDoneButtonText;
            set
            {
                _step2NextOrDoneButtonText = value;
                OnPropertyChanged(nameof(Step2NextOrDoneButtonText));
            }
        }

        public bool IsMBCodeGenerating
        {
            get => _isMBCodeGenerating;
            set
            {
                _isMBCodeGenerating = value;
                OnPropertyChanged(nameof(IsMBCodeGenerating));
            }
        }

        /// <summary>
        /// Each command is built on first access and then cached in its field.
        /// </summary>
        public ICommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(ExecuteBackCommand));

        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand<string>(ExecuteNextCommand));

        public ICommand CopyCommand => _copyCommand ?? (_copyCommand = new RelayCommand(ExecuteCopyCommand));

        public ICommand MBCodeCommand => _generateMBCodeCommand ?? (_generateMBCodeCommand = new RelayCommand(GenerateMBCodeCommand));

        public string RemainingDevices
        {
            get
            {
                // Purchased minus used. For example, 5 purchased and 3 used gives 2, which takes
                // the plural template. Exactly 1 takes the singular template, 0 yields null, and
                // any other value takes the plural one. A missing translation formats an empty
                // string.
                int result = _licenseController.EntitlementVolumePurchased - _licenseController.EntitlementVolumeUsed;
                var res = string.Empty;

                switch (result)
                {
                    case 0:
                        return null;
                    case 1:
                        res = string.Format(TranslationService.GetValue("DeviceRemaining") ?? string.Empty, result);
                        break;
                    default:
                        res = string.Format(TranslationService.GetValue("DevicesRemaining") ?? string.Empty, result);
                        break;
                }

                return res;
            }
        }

        /// <summary>
        /// On page 1 Back leaves the wizard by publishing PageChanged for the settings page with
        /// argument 2. Pages 2 and 3 step back one page.
        /// </summary>
        private void ExecuteBackCommand()
        {
            switch (CurrentPage)
            {
                case WizardPage.Page1:
                    _eventAggregator.Publish(new PageChanged(PageType.Settings, 2));
                    break;
                case WizardPage.Page2:
                    CurrentPage = WizardPage.Page1;
                    break;
                case WizardPage.Page3:
                    CurrentPage = WizardPage.Page2;
                    break;
            }
        }

        private void ExecuteNextCommand(string parameter)
        {
            switch (CurrentPage)
            {
                case WizardPage.Page1:
                    // If the parameter doesn't parse as an OsType, the wizard still moves to page
                    // 2 and keeps the previous OS and link.
                    if (Enum.TryParse(parameter, out OsType selectedOs))
                    {
                        SelectedOs = selectedOs;
                        // "Done" is the default because phones and tablets finish on page 2. Win
                        // and Mac override it with "Next", since only they go on to page 3.
                        Step2NextOrDoneButtonText = TranslationService.GetValue("Done");
                        switch (selectedOs)
                        {
                            case OsType.Win:
                                DownloadUrl = "https://downloads.example/getvpn";
                                Step2NextOrDoneButtonText = TranslationService.GetValue("Next");
                                break;
                            case OsType.Mac:
                                DownloadUrl = "https://downloads.example/getvpn";
                                Step2NextOrDoneButtonText = TranslationService.GetValue("Next");
                                break;
                            case OsType.Android:
                                DownloadUrl = "https://play.google.com/store/apps/details?id=org.example.vpnapp";
                                break;
                            case OsType.Ios:
                                DownloadUrl = "https://apps.apple.com/us/app/example-vpn/id0000000000";
                                break;
                        }
                    }

                    CurrentPage = WizardPage.Page2;
                    break;

                case WizardPage.Page2:
                    if (SelectedOs == OsType.Win || SelectedOs == OsType.Mac)
                    {
                        CurrentPage = WizardPage.Page3;
                        // The page switches first, so page 3 is showing while the code request
                        // runs and IsMBCodeGenerating is true.
                        GenerateMBCodeCommand();
                    }
                    else
                    {
                        // phone/tablet: we are done
                        _eventAggregator.Publish(new PageChanged(PageType.Settings, 2));
                    }

                    break;
                case WizardPage.Page3:
                    _eventAggregator.Publish(new PageChanged(PageType.Settings, 2));
                    break;
            }
        }

        /// <summary>
        /// Page 2 copies the download link and page 3 copies the code. Page 1 copies nothing.
        /// </summary>
        private void ExecuteCopyCommand()
        {
            switch (CurrentPage)
            {
                case WizardPage.Page2:
                    Clipboard.SetText(DownloadUrl);
                    break;
                case WizardPage.Page3:
                    Clipboard.SetText(MbCode);
                    break;
            }
        }

        /// <summary>
        /// Each call builds a fresh worker for the controller request. Any exception is logged and
        /// turned into an unexpected-error tuple with empty strings, so the completed handler
        /// always receives a tuple.
        /// </summary>
        private void GenerateMBCodeCommand()
        {
            IsMBCodeGenerating = true;
            var bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                try
                {
                    var returnCode = (_licenseController as IMBVpnLicenseControllerV5).GenerateOneTimeCode(out var code, out var expiration);
                    e.Result = Tuple.Create(returnCode, code, expiration);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, "Unexpected error was encountered while trying to activate the MB Code.");
                    e.Result = Tuple.Create(_MBVpnLicenseControllerReturnCode.ReturnCodeErrorUnexpected, string.Empty, string.Empty);
                }
            };

            bw.RunWorkerCompleted += GenerationMBCodeRunWorkerCompleted;
            bw.RunWorkerAsync();
        }

        private void GenerationMBCodeRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The tuple holds the return code, the raw code, and the expiry as text, in that
            // order.
            var result = e.Result as Tuple<_MBVpnLicenseControllerReturnCode, string, string>;

            if (result.Item1 == _MBVpnLicenseControllerReturnCode.ReturnCodeSuccess)
            {
                MbCode = $"MB-{result.Item2}";
                
                // This default stands only if the expiry branch below doesn't replace it.
                double secondsUntilExpire = _defaultTimeout.TotalSeconds;

                // if the returnCode was success, the expiration should be correct.
                if (DateTime.TryParse(result.Item3, CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiration))
                {
                    // Remaining time is measured against local time and rounded up, e.g. 74.2 s
                    // left becomes 75 s; an expiry already past on the local clock (clock skew, a
                    // slow reply) takes the 75 seconds default.
                    var sec = (expiration - DateTime.Now).TotalSeconds;
                    secondsUntilExpire = sec > 0 ? Math.Ceiling(sec) : _defaultTimeout.TotalSeconds;
                    _timeout = TimeSpan.FromSeconds(secondsUntilExpire);
                }
                else
                {
                    _log.Error("The one time code expiration time could not be read. Defaulting to 75 seconds timeout.");
                    _timeout = _defaultTimeout;
                }

                // The display starts at the full timeout and the bar at zero before any countdown
                // tick.
                ProgressSeconds = _timeout;

                ProgressPercentage = 0;

                // if the progress bar worker hasnt been created, create one
                if (_bw == null)
                {
                    // Created once per countdown and kept across restarts. Its handlers close over
                    // the field, not over a local.
                    _bw = new BackgroundWorker();

                    _bw.DoWork += (d, s) =>
                    {
                        // The countdown length and percentage step are read at each run, so a
                        // restart takes the new code's.
                        var seconds = (int)_timeout.TotalSeconds;

                        // Each pass sleeps one second, checks for cancellation, then reports the
                        // remaining seconds. With 75 s it reports 74 down to 0 over about 75 s. A
                        // cancel stops early, and the loop then makes the final report.
                        while (seconds > 0)
                        {
                            Thread.Sleep(1000);
                            if (_bw.CancellationPending)
                            {
                                break;
                            }

                            seconds -= 1;
                            _bw.ReportProgress(0, seconds);
                        }

                        // 100% progress, final value
                        _bw.ReportProgress(100, 0);
                    };

                    // Runs when the loop ends. With a restart pending it shows the new timeout and
                    // reruns the same worker. Otherwise it zeroes the display, disposes the worker
                    // and clears the field, so the next code creates a fresh one.
                    _bw.RunWorkerCompleted += (y, @as) =>
                    {
                        ProgressPercentage = 0;

                        if (_bwRestart)
                        {
                            ProgressSeconds = _timeout;
                            _bwRestart = false;
                            _bw.RunWorkerAsync();
                        }
                        else
                        {
                            ProgressSeconds = TimeSpan.Zero;
                            _bw.Dispose();
                            _bw = null;
                        }
                    };

                    // Each report sets the remaining time from UserState and adds one step of 100
                    // / timeout. With 75 s each step is about 1.333, so 75 ticks reach about 100.
                    _bw.ProgressChanged += (bw, by) =>
                    {
                        ProgressSeconds = TimeSpan.FromSeconds((int)by.UserState);
                        ProgressPercentage += 100.0 / _timeout.TotalSeconds;
                    };

                    // Both flags must be set before the worker starts: without them ReportProgress
                    // and CancelAsync throw InvalidOperationException.
                    _bw.WorkerSupportsCancellation = true;
                    _bw.WorkerReportsProgress = true;
                    _bw.RunWorkerAsync();
                }
                // in case the progress bar worker has been created already and is still running, attempt to gracefully stop it and start it again.
                else
                {
                    // CancelAsync only sets CancellationPending, so the loop notices it after its
                    // current sleep, which can take up to a second. Only then does the completed
                    // handler see _bwRestart and start over.
                    _bw.CancelAsync();
                    _bwRestart = true;
                }
            }
            else
            {
                // On failure the numeric return code is logged and an error modal is published.
                // MbCode and any running countdown are left as they were.
                _log.Error($"GenerateOneTimeCode failed and returned code {(int)result.Item1}. ");
                _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(_eventAggregator, TranslationService.GetValue("MBCodeError"), TranslationService.GetValue("MBCodeGenerateError"), "MB404103")));
            }

            // Cleared on both the success path and the failure path.
            IsMBCodeGenerating = false;
        }
    }
}
