/*
 * Backs the settings page: it exposes license, update, language, theme, DNS, connection-rule and
 * tunnel-driver settings as bindable properties and commands, and most of these read and write
 * straight through to the VPN service controllers, the registry service and the licensing service.
 * Some changes need consent: enabling the kill switch, turning off auto-launch or auto-connect
 * while the kill switch is on, and switching to WireGuardNT. These only open a confirmation modal,
 * and OnModalCloseEvent applies them once that modal closes with OK. Navigation, links and modals
 * go out as events on the event aggregator, and the class listens for language, license-check,
 * connection-state and modal-close events as well as the update controller's availability and
 * download events. Languages must be read before Language, because Languages builds the
 * name-to-code map that Language looks values up in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Model;
using Draberia.Services;
using Newtonsoft.Json;
using Serilog;
using MBVPNLib = Draberia.Vpn.Interop;
using static Draberia.Vpn.Interop._MBVpnLicenseStateEnum;
using System.Threading.Tasks;
using System.Diagnostics;

namespace Draberia.ViewModels
{
    /// <summary>
    /// Many getters query the controllers or registry on every read instead of caching, so raising
    /// PropertyChanged is enough to make the view re-read current values.
    /// </summary>
    internal class PageSettingsViewModel : ObservableObject, IPageSettingsViewModel
    {
        private readonly ILogger _log;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegistryService _registryService;
        private readonly ILicensingService _licensingService;
        private readonly MBVPNLib.MBVpnServiceController _serviceController;
        /// <summary>
        /// The same VpnController object cast to the concrete class; the as-cast gives null when
        /// the object is of another type.
        /// </summary>
        private readonly MBVPNLib.MBVpnControllerClass _vpnControllerClass;
        private readonly MBVPNLib.MBVpnUpdateController _updateController;
        private readonly MBVPNLib.MBVpnLicenseController _licenseController;
        private readonly MBVPNLib.MBVpnController _vpnController;
        private RelayCommand _backCommand;
        private RelayCommand _activateNewCommand;
        private RelayCommand<string> _learnMoreCommand;
        private RelayCommand _updateSubscriptionCommand;
        private RelayCommand _updatePaymentMethodCommand;
        private RelayCommand _checkForUpdatesCommand;
        private RelayCommand _installCommand;
        private RelayCommand _editCommand;
        private RelayCommand _clearCommand;
        private RelayCommand _connectionRulesCommand;
        private RelayCommand _viewSettingsTutorialCommand;
        private bool _isUpdateAvailable;
        private bool _isCheckInProgress;
        /// <summary>
        /// Set only by UpdateController_UpdateDownloaded after a successful application download;
        /// null until then.
        /// </summary>
        private string _newInstallerPath;
        private bool _isUpdateSubscriptionVisible;
        private string _updateSubscriptionContent;
        private List<string> _languages;
        /// <summary>
        /// Maps a language display name to its code, seeded with English; built by the Languages
        /// getter.
        /// </summary>
        private Dictionary<string, string> _languagesDictionary;
        /// <summary>
        /// Caches the display name, not the language code.
        /// </summary>
        private string _language;
        private bool _isPropertyAvailable;
        private int _selectedTabIndex;
        private int _tunnelDriverIndex;
        private string _newVersion = string.Empty;
        /// <summary>
        /// Days before expiry at which the renewal prompt shows: 30 for subscription terms, 5
        /// otherwise. It stays 0 until SubscriptionExpirationDate is first read, and
        /// GetRenewUpgradeLink does nothing for 0.
        /// </summary>
        private int _notifyPeriod;
        private List<string> _availableTunnelDrivers;
        /// <summary>
        /// Maps each driver type to its position in AvailableTunnelDrivers.
        /// </summary>
        private readonly Dictionary<MBVPNLib._MBVpnDriverType, int> _driverTypeIndexes;

        /// <summary>
        /// The controller fields must be assigned before CreateAvailableTunnelDriverList runs,
        /// because that method queries _vpnControllerClass.
        /// </summary>
        internal PageSettingsViewModel(ILogger logger, IEventAggregator eventAggregator, IRegistryService registryService, ILicensingService licensingService, MBVPNLib.MBVpnServiceController serviceController)
        {
            _log = logger.ForContext<PageSettingsViewModel>();
            _eventAggregator = eventAggregator;
            _registryService = registryService;
            _licensingService = licensingService;
            _serviceController = serviceController;
            _vpnControllerClass = serviceController.VpnController as MBVPNLib.MBVpnControllerClass;
            _vpnController = serviceController.VpnController;
            _licenseController = serviceController.LicenseController;
            _updateController = serviceController.UpdateController;

            // The list keeps its order when it is rebuilt with translated names, so each driver's
            // index is found once here.
            AvailableTunnelDrivers = CreateAvailableTunnelDriverList();
            // IndexOf gives -1 for a driver that was not added to the list because it is not
            // available.
            _driverTypeIndexes = new Dictionary<MBVPNLib._MBVpnDriverType, int>
            {
                { MBVPNLib._MBVpnDriverType.MBVpnDriverType_WGNT, AvailableTunnelDrivers.IndexOf("WireGuardNT") },
                { MBVPNLib._MBVpnDriverType.MBVpnDriverType_MBtun, AvailableTunnelDrivers.IndexOf(TranslationService.GetValue("DraberiaMBtun")) }
            };
            // The current driver configuration must be one of the two keys above for this lookup
            // to succeed.
            _tunnelDriverIndex = _driverTypeIndexes[_vpnControllerClass.GetDriverConfiguration()];

            // The Language setter here also publishes LanguageChanged, so a language picked on
            // this page rebuilds the driver list too.
            _eventAggregator.Subscribe<LanguageChanged>(OnLanguageChanged);
            _eventAggregator.Subscribe<KeystoneCheckCompleted>(OnKeystoneCheckCompleted);
            _eventAggregator.Subscribe<ConnectionStateChanged>(OnConnectionStateChanged);
            _eventAggregator.Subscribe<ModalCloseEvent>(OnModalCloseEvent);
            // Updates arrive as controller events; ExecuteCheckForUpdatesCommand only starts the
            // check.
            _updateController.UpdateAvailable += UpdateController_UpdateAvailable;
            _updateController.UpdateDownloaded += UpdateController_UpdateDownloaded;
        }

        public IEventAggregator EventAggregator => _eventAggregator;

        public string ExpirationMessageTitle
        {
            get
            {
                // The auto-renew flag is compared as text; any value other than "yes" or "no",
                // null included, falls to the last branch and shows the plain expiry title.
                if (_serviceController.LicenseController.EntitlementAutoRenew == "yes")
                {
                    return TranslationService.GetValue("RenewsOn");
                }
                else if (_serviceController.LicenseController.EntitlementAutoRenew == "no")
                {
                    // The trial title is used only when the license controller is the concrete
                    // class and reports the trial entitlement state; every other case shows the
                    // plain expiry title.
                    if (!(_licenseController is MBVPNLib.MBVpnLicenseControllerClass licenseController)
                        || licenseController.LicenseState != MBVPNLib._MBVpnLicenseStateEnum.LicenseStateEntitlementTrial)
                    {
                        return TranslationService.GetValue("ExpiresOn");
                    }
                    else
                    {
                        return TranslationService.GetValue("TrialExpiresOn");
                    }
                }
                else
                {
                    return TranslationService.GetValue("ExpiresOn");
                }
            }
        }

        public string LicenseKey => _serviceController.LicenseController.Key;

        /// <summary>
        /// Each command is created on first read and then reused.
        /// </summary>
        public ICommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(ExecuteBackCommand));

        public ICommand EditCommand => _editCommand ?? (_editCommand = new RelayCommand(ExecuteEditCommand));
        /// <summary>
        /// Goes through the AlternateDnsStatus setter, so the empty override is written to the
        /// controller, the status text falls back to the not-configured text and the clear button
        /// is hidden.
        /// </summary>
        public ICommand ClearCommand => _clearCommand ?? (_clearCommand = new RelayCommand(() => AlternateDnsStatus = string.Empty));

        public ICommand CheckForUpdatesCommand => _checkForUpdatesCommand ?? (_checkForUpdatesCommand = new RelayCommand(ExecuteCheckForUpdatesCommand));

        public ICommand InstallCommand => _installCommand ?? (_installCommand = new RelayCommand(ExecuteInstallCommand));

        public ICommand UpdateSubscriptionCommand => _updateSubscriptionCommand ?? (_updateSubscriptionCommand = new RelayCommand(ExecuteUpdateSubscriptionCommand));

        public ICommand UpdatePaymentMethodCommand => _updatePaymentMethodCommand ?? (_updatePaymentMethodCommand = new RelayCommand(ExecuteUpdatePaymentMethodCommand));

        public ICommand ActivateNewCommand => _activateNewCommand ?? (_activateNewCommand = new RelayCommand(ExecuteActivateNewCommand));

        public ICommand LearnMoreCommand => _learnMoreCommand ?? (_learnMoreCommand = new RelayCommand<string>(ExecuteLearnMoreCommand));

        public ICommand ConnectionRulesCommand => _connectionRulesCommand ?? (_connectionRulesCommand = new RelayCommand(ExecuteConnectionRulesCommand));

        public ICommand ViewSettingsTutorialCommand => _viewSettingsTutorialCommand ?? (_viewSettingsTutorialCommand = new RelayCommand(ExecuteViewSettingsTutorialCommand));

        /// <summary>
        /// Set by OnConnectionStateChanged.
        /// </summary>
        public bool IsPropertyAvailable
        {
            get => _isPropertyAvailable;
            set
            {
                _isPropertyAvailable = value;
                OnPropertyChanged(nameof(IsPropertyAvailable));
            }
        }

        public bool IsAutoLaunch
        {
            get => _registryService.GetAutoLaunch();

            set
            {
                // Turning auto-launch off while the kill switch is on writes nothing and only asks
                // for confirmation; OnModalCloseEvent applies it on OK. Turning it on is always
                // applied at once.
                if (!value && IsKillSwitch)
                {
                    _eventAggregator.Publish(new ModalOpenEvent(new ModalConfirmationViewModel(_eventAggregator, ModalType.ConfirmDisableAutoStart)));
                    return;
                }

                _registryService.SetAutoLaunch(value);
                // The service's auto-start flag is kept in step only when the controller
                // implements the V2 interface.
                if (_serviceController is MBVPNLib.IMBVpnServiceControllerV2 serviceControllerV2)
                {
                    serviceControllerV2.AutoStartService = value;
                }
            }
        }

        public bool IsAutoConnectOnLaunch
        {
            get => _vpnControllerClass.AutoConnect;

            set
            {
                // Same guard as IsAutoLaunch: while the kill switch is on, disabling waits for
                // confirmation in OnModalCloseEvent.
                if (!value && IsKillSwitch)
                {
                    _eventAggregator.Publish(new ModalOpenEvent(new ModalConfirmationViewModel(_eventAggregator, ModalType.ConfirmDisableAutoConnect)));
                    return;
                }

                _vpnControllerClass.AutoConnect = value;
            }
        }

        public bool IsAutoConnectUntrustedNetworks
        {
            get => _vpnControllerClass.AutoConnectInsecureNetworks;

            set => _vpnControllerClass.AutoConnectInsecureNetworks = value;
        }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;

            set
            {
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public bool IsDarkMode
        {
            get => _registryService.GetDarkMode();

            set
            {
                // The choice is saved before the theme event goes out, so the getter already
                // returns the new value when handlers run.
                _registryService.SetDarkMode(value);

                if (value)
                {
                    _eventAggregator.Publish(new ThemeChanged(Theme.DarkTheme));
                }
                else
                {
                    _eventAggregator.Publish(new ThemeChanged(Theme.LightTheme));
                }
            }
        }

        public List<string> Languages
        {
            get
            {
                // Built once, on first read; later reads return the cached list.
                if (_languages == null)
                {
                    _languages = new List<string>();
                    _languagesDictionary = new Dictionary<string, string>
                    {
                        { "English", "en-US" }
                    };
                    Assembly assembly = Assembly.GetExecutingAssembly();

                    foreach (var translationsResource in GetAvailableTranslationFiles(assembly))
                    {
                        string languageName = GetLanguageName(assembly, translationsResource);
                        // The code is the last dotted part before ".ini"; for a resource named
                        // "App.Lang.fr-FR.ini", GetFileNameWithoutExtension gives
                        // "App.Lang.fr-FR", GetExtension gives ".fr-FR" and the dot is removed,
                        // leaving "fr-FR".
                        string languageCode = Path.GetExtension(Path.GetFileNameWithoutExtension(translationsResource)).Replace(".", "");
                        // Files with no readable Language.Name are skipped, and so are repeated
                        // names: the first resource found keeps the name, and a file named
                        // "English" never replaces the seeded entry.
                        if (!string.IsNullOrWhiteSpace(languageName) && !_languagesDictionary.ContainsKey(languageName))
                        {
                            _languagesDictionary.Add(languageName, languageCode);
                            _languages.Add(languageName);
                        }
                    }
                    // Sorted alphabetically first, then English is put in front, so ["Français",
                    // "Deutsch"] becomes ["English", "Deutsch", "Français"].
                    _languages = _languages.OrderBy(x => x).ToList();
                    _languages.Insert(0, "English");
                }

                return _languages;
            }
        }

        public string Language
        {
            get
            {
                // Resolved once from the stored code: "fr-FR" finds the pair with that value and
                // yields its display name. A missing code is treated as "en-US", and a code with
                // no matching pair gives the default pair, whose null key becomes "English".
                if (_language == null)
                {
                    _language = _registryService.GetLanguage() ?? "en-US";
                    // Needs _languagesDictionary, so Languages must already have been read.
                    var langPair = _languagesDictionary.FirstOrDefault(x => x.Value == _language);
                    _language = langPair.Key;
                    _language = _language ?? "English";
                }
                return _language;
            }

            set
            {
                // A name not in the map is still cached, but it changes neither the translation
                // code nor the saved setting.
                _language = value;
                if (_languagesDictionary.ContainsKey(value))
                {
                    TranslationService.LanguageCode = _languagesDictionary[value];
                    _registryService.SetLanguage(_languagesDictionary[value]);
                    // These properties build their text from TranslationService, so raising them
                    // makes the view fetch the text again in the new language.
                    OnPropertyChanged(nameof(AlternateDnsStatus));
                    OnPropertyChanged(nameof(ConnectionRulesStatus));
                    OnPropertyChanged(nameof(SubscriptionExpirationDate));
                    OnPropertyChanged(nameof(InstallCommand));
                    OnPropertyChanged(nameof(CheckForUpdatesContent));
                    OnPropertyChanged(nameof(ExpirationMessageTitle));
                    // Published after TranslationService.LanguageCode has changed, so handlers,
                    // OnLanguageChanged among them, already see the new language.
                    _eventAggregator.Publish(new LanguageChanged());
                }
            }
        }

        public bool IsTrustLocalDevices
        {
            get => _vpnController.AllowLocalTraffic;

            set => _vpnController.AllowLocalTraffic = value;
        }

        public bool IsDebugLogLevel
        {
            // True only at exactly the debug level; any other level reads as false.
            get => _serviceController.LogLevel == MBVPNLib._MBVpnSCLogLevel.MBVpnSCLogLevelDebug;

            // Clearing the box sets the info level, whatever level was active before.
            set => _serviceController.LogLevel = value ? MBVPNLib._MBVpnSCLogLevel.MBVpnSCLogLevelDebug : MBVPNLib._MBVpnSCLogLevel.MBVpnSCLogLevelInfo;
        }

        public bool IsKillSwitch
        {
            get => _vpnControllerClass.KillSwitchEnabled;

            set
            {
                // Enabling only opens a confirmation, and OnModalCloseEvent switches it on.
                // Disabling is applied at once.
                if (value)
                {
                    _eventAggregator.Publish(new ModalOpenEvent(new ModalConfirmationViewModel(_eventAggregator, ModalType.ConfirmKillSwitchEnable)));
                }
                else
                {
                    _vpnControllerClass.KillSwitchEnabled = value;
                }
            }
        }

        public string AlternateDnsStatus
        {
            // An empty or null override shows the translated not-configured text; otherwise the
            // stored address is shown as is.
            get => string.IsNullOrEmpty(_vpnControllerClass?.DNSServerOverride) ? TranslationService.GetValue("NotConfigured") : _vpnControllerClass?.DNSServerOverride;
            set
            {
                _vpnControllerClass.DNSServerOverride = value;
                OnPropertyChanged(nameof(AlternateDnsStatus));
                // IsClearVisible is derived from the same override, so it is refreshed together
                // with the status.
                OnPropertyChanged(nameof(IsClearVisible));
            }
        }

        public string ConnectionRulesStatus
        {
            get
            {
                try
                {
                    int nRules = 0;
                    // A controller without the V5 interface, unreadable JSON, or a missing Rules
                    // list all end up in the catch below, which logs and shows the not-configured
                    // text.
                    string jsonRules = ((MBVPNLib.IMBVpnControllerV5)_vpnController).GetConnectionRules();
                    nRules = JsonConvert.DeserializeObject<ConnectionRules>(jsonRules).Rules.Count;

                    // For example, 3 rules take the default case and format the plural text with
                    // 3; exactly 1 rule uses the singular text.
                    switch (nRules)
                    {
                        case 0:
                            return TranslationService.GetValue("NotConfigured");
                        case 1:
                            // A missing translation becomes an empty format string, so the status
                            // is then empty.
                            return string.Format((TranslationService.GetValue("ItemAdded") ?? string.Empty), nRules);
                        default:
                            return string.Format((TranslationService.GetValue("ItemsAdded") ?? string.Empty), nRules);
                    }
                }
                catch (Exception e)
                {
                    _log.Error(e, "Could not process connection rules JSON.");
                }
                return TranslationService.GetValue("NotConfigured");
            }
        }

        public bool IsClearVisible => !string.IsNullOrEmpty(_vpnControllerClass?.DNSServerOverride);

        public bool IsEnhancedAutoRenewFailed => _licensingService.IsEnhancedAutoRenewFailed();

        public string SubscriptionExpirationDate
        {
            get
            {
                // This getter has side effects: every read hides the renewal prompt first and then
                // works out again whether to show it.
                IsUpdateSubscriptionVisible = false;
                // A perpetual license never shows the prompt.
                if (_licensingService.IsPerpetualLicense())
                {
                    return TranslationService.GetValue("NeverExpires");
                }

                // Parsed with the invariant culture; if parsing fails, the error is logged and the
                // date shows as empty.
                if (DateTime.TryParse(_licensingService.GetEntitlementEndDate(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var expirationdate))
                {
                    if (_licensingService.GetEntitlementAutoRenew() == "no")
                    {
                        // Whole days left, rounded up: 10.3 days gives 11. A date already past
                        // gives zero or less, which is always inside the notify period.
                        var remainingDays = Math.Ceiling((expirationdate - DateTime.Now).TotalDays);
                        _notifyPeriod = string.Equals(_licensingService.GetEntitlementTermType(), "subscription", StringComparison.OrdinalIgnoreCase) ? 30 : 5;
                        // A non-subscription term (period 5) shows the prompt whatever the days
                        // left; a subscription shows it only within 30 days.
                        IsUpdateSubscriptionVisible = remainingDays <= _notifyPeriod || _notifyPeriod == 5;

                        if (IsUpdateSubscriptionVisible)
                        {
                            var lastKeystoneCheck = _licensingService.MinutesSinceLastKeystoneCheck();
                            // If the last license check is more than five minutes old, a new check
                            // is started without awaiting it. The KeystoneCheckCompleted event
                            // then leads to OnKeystoneCheckCompleted, which sets the link text and
                            // raises this property again. Otherwise the text is set right away.
                            if (lastKeystoneCheck > 5)
                            {
                                _licensingService.KeystoneCheckAsync();
                            }
                            else
                            {
                                GetRenewUpgradeLink(_notifyPeriod);
                            }
                        }
                    }

                    // The order follows the translation language, not the system culture: en-US
                    // shows the month first and every other language the day first. The "/" in
                    // these patterns is replaced by the current culture's date separator.
                    return TranslationService.LanguageCode == "en-US"
                        ? expirationdate.ToString(@"MM/dd/yyyy")
                        : expirationdate.ToString(@"dd/MM/yyyy");
                }

                _log.Error("The subscription expiration date could not be read.");
                return string.Empty;
            }
        }

        public bool IsUpdateSubscriptionVisible
        {
            get => _isUpdateSubscriptionVisible;

            set
            {
                _isUpdateSubscriptionVisible = value;
                OnPropertyChanged(nameof(IsUpdateSubscriptionVisible));
            }
        }

        public string UpdateSubscriptionContent
        {
            get => _updateSubscriptionContent;

            set
            {
                _updateSubscriptionContent = value;
                OnPropertyChanged(nameof(UpdateSubscriptionContent));
            }
        }

        /// <summary>
        /// Falls back to "1.0.0" when the controller or its version is null.
        /// </summary>
        public string Version => (_serviceController?.ProductVersion) ?? "1.0.0";

        public string NewVersion
        {
            get => _newVersion;

            set
            {
                _newVersion = value;
                OnPropertyChanged(nameof(NewVersion));
            }
        }

        public bool IsUpdateAvailable
        {
            get => _isUpdateAvailable;

            set
            {
                _isUpdateAvailable = value;
                OnPropertyChanged(nameof(IsUpdateAvailable));
            }
        }

        public bool IsCheckInProgress
        {
            get => _isCheckInProgress;

            set
            {
                _isCheckInProgress = value;
                OnPropertyChanged(nameof(IsCheckInProgress));
                // CheckForUpdatesContent depends on this flag, so it is raised as well.
                OnPropertyChanged(nameof(CheckForUpdatesContent));
            }
        }

        public string CheckForUpdatesContent => IsCheckInProgress ? TranslationService.GetValue("CheckingForUpdates") : TranslationService.GetValue("LatestVersion");

        public int ConnectionModeIndex
        {
            // The index is the connection-mode enum's numeric value, and the setter casts it back
            // without checking the range.
            get => (int)_vpnControllerClass.GetConnectionMode();

            set
            {
                _vpnControllerClass.SetConnectionMode((MBVPNLib._MBVpnConnectionMode)value);
                OnPropertyChanged(nameof(ConnectionModeIndex));
            }
        }

        public int TunnelDriverIndex
        {
            get => _tunnelDriverIndex;
            set
            {
                // Picking the WireGuardNT entry only asks for confirmation, yet the index below is
                // stored anyway. OK applies the driver in OnModalCloseEvent; cancel sets the index
                // back to MBtun. Any other index applies MBtun at once.
                if (value == _driverTypeIndexes[MBVPNLib._MBVpnDriverType.MBVpnDriverType_WGNT])
                {
                    _eventAggregator.Publish(new ModalOpenEvent(new ModalConfirmationViewModel(_eventAggregator, ModalType.ConfirmSwitchToWireGuardNT)));
                }
                else
                {
                    _vpnControllerClass.SetDriverConfiguration(MBVPNLib._MBVpnDriverType.MBVpnDriverType_MBtun);
                }

                _tunnelDriverIndex = value;
                OnPropertyChanged(nameof(TunnelDriverIndex));
            }
        }

        public List<string> AvailableTunnelDrivers
        {
            get => _availableTunnelDrivers;
            set
            {
                _availableTunnelDrivers = value;
                OnPropertyChanged(nameof(AvailableTunnelDrivers));
            }
        }

        /// <summary>
        /// Lists WireGuardNT first and MBtun second, each only if available. Only the MBtun name is
        /// translated, which is why the constructor looks it up through TranslationService.
        /// </summary>
        private List<string> CreateAvailableTunnelDriverList()
        {
            var result = new List<string>();

            if (_vpnControllerClass.IsDriverAvailable(MBVPNLib._MBVpnDriverType.MBVpnDriverType_WGNT))
            {
                result.Add("WireGuardNT");
            }

            if (_vpnControllerClass.IsDriverAvailable(MBVPNLib._MBVpnDriverType.MBVpnDriverType_MBtun))
            {
                result.Add(TranslationService.GetValue("DraberiaMBtun"));
            }

            return result;
        }

        private IEnumerable<string> GetAvailableTranslationFiles(Assembly assembly)
        {
            // Every embedded resource ending in ".ini" counts as a translation file.
            return assembly.GetManifestResourceNames().Where(str => str.EndsWith(".ini"));
        }

        private string GetLanguageName(Assembly assembly, string resourceName)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                // The counter includes blank and comment lines, so the limit below counts lines
                // read, not content lines.
                byte lineNumber = 0; string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;

                    // Blank lines and lines starting with '/' are skipped but still counted.
                    if (!string.IsNullOrWhiteSpace(line) && line[0] != '/')
                    {
                        if (line.StartsWith("Language.Name="))
                        {
                            string[] parts = line.Split('=');
                            // A value that itself contains '=' splits into more than two parts and
                            // gives an empty name, so that language is left out.
                            if (parts.Length != 2)
                                return string.Empty;

                            return parts[1].Trim();
                        }
                        else if (lineNumber > 5) break;
                    }
                }
                return string.Empty;
            }
        }

        private void OnLanguageChanged(LanguageChanged obj)
        {
            // The list is rebuilt so the MBtun entry shows its translated name. The current driver
            // is then read again and the index raised, so the selection points at the rebuilt
            // list.
            AvailableTunnelDrivers = CreateAvailableTunnelDriverList();
            _tunnelDriverIndex = _driverTypeIndexes[_vpnControllerClass.GetDriverConfiguration()];
            OnPropertyChanged(nameof(TunnelDriverIndex));
        }

        private void OnKeystoneCheckCompleted(KeystoneCheckCompleted obj)
        {
            OnPropertyChanged(nameof(IsEnhancedAutoRenewFailed));
            // Uses the period stored by the last read of SubscriptionExpirationDate; raising that
            // property then runs its getter again.
            GetRenewUpgradeLink(_notifyPeriod);
            OnPropertyChanged(nameof(SubscriptionExpirationDate));
        }

        private void OnConnectionStateChanged(ConnectionStateChanged obj)
        {
            // True only while the tunnel is connecting or disconnecting; every other state sets it
            // to false.
            IsPropertyAvailable = obj.ConnectionState == ConnectionState.Connecting || obj.ConnectionState == ConnectionState.Disconnecting;
        }

        private void ExecuteBackCommand()
        {
            // Resets the tab so the page opens on its first tab the next time it is shown.
            SelectedTabIndex = 0;

            _eventAggregator.Publish(new PageChanged(PageType.Connect));
        }

        private void ExecuteConnectionRulesCommand()
        {
            _eventAggregator.Publish(new PageChanged(PageType.ConnectionRules));
        }

        private void ExecuteCheckForUpdatesCommand()
        {
            IsCheckInProgress = true;
            // Results come back through UpdateController_UpdateAvailable and
            // UpdateController_UpdateDownloaded; a successful download also clears the in-progress
            // flag before the timer below.
            _serviceController.UpdateController.Update(true);

            // If the update check takes longer to respond than the time to provide results, exit this state with no results reflected.
            Task.Delay(new TimeSpan(0, 0, 20)).ContinueWith((x) =>
            {
                IsCheckInProgress = false;
            });
        }

        private void ExecuteInstallCommand()
        {
            try
            {
                // Disposing the Process object frees only its handle; the started installer keeps
                // running.
                using (Process process = new Process())
                {
                    // With shell execute, the "runas" verb asks Windows for elevation. A refused
                    // prompt, or a null path because no download has finished yet, makes Start
                    // throw, and the catch below logs it.
                    process.StartInfo = new ProcessStartInfo()
                    {
                        UseShellExecute = true,
                        Verb = "runas",
                        FileName = _newInstallerPath
                    };

                    process.Start();
                }
            }
            catch (Exception e)
            {
                _log.Error(e, "Could not launch the new installer.");
            }
        }

        private void ExecuteEditCommand()
        {
            // The modal receives the current override; the address it returns is applied in
            // OnModalCloseEvent.
            _eventAggregator.Publish(new ModalOpenEvent(new ModalDnsViewModel(_eventAggregator, _vpnControllerClass?.DNSServerOverride)));
        }

        private void ExecuteUpdateSubscriptionCommand()
        {
            _eventAggregator.Publish(new OpenCartRequested());
        }

        private void ExecuteUpdatePaymentMethodCommand()
        {
            _eventAggregator.Publish(new OpenUrlEvent("https://my.draberia.com/en/login"));
        }

        private void ExecuteActivateNewCommand()
        {
            // The license is checked first so the device counts compared below are current.
            _licenseController.Check();
            // When every purchased device slot is in use, an error modal with an error code and an
            // account link is shown instead of the new-device page.
            if (_licenseController.EntitlementVolumeUsed == _licenseController.EntitlementVolumePurchased)
            {
                _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(_eventAggregator,
                    TranslationService.GetValue("NoAvailableDevices"), TranslationService.GetValue("NoAvailableDevicesMessage"),
                    "MB403101", TranslationService.GetValue("ManageAccount"), "https://my.draberia.com/")));
            }
            else
            {
                _eventAggregator.Publish(new PageChanged(PageType.NewDevice));
            }
        }

        private void ExecuteLearnMoreCommand(string parameter)
        {
            // The key comes from the command parameter; null or an unknown key opens the general
            // privacy support page.
            switch (parameter)
            {
                case "releasehistory":
                    _eventAggregator.Publish(new OpenUrlEvent("https://links.draberia.com/support/windows/release-history"));
                    break;
                case "network":
                    _eventAggregator.Publish(new OpenUrlEvent("https://links.draberia.com/support/privacy/adv-settings"));
                    break;
                case "thirdpartynotices":
                    _eventAggregator.Publish(new OpenUrlEvent("https://links.draberia.com/support-thirdpartynotices"));
                    break;
                case "eula":
                    _eventAggregator.Publish(new OpenUrlEvent("https://www.draberia.com/eula"));
                    break;
                case "whatsnew":
                    _eventAggregator.Publish(new OpenUrlEvent("https://links.draberia.com/support/privacy/windows/release-history"));
                    break;
                default:
                    _eventAggregator.Publish(new OpenUrlEvent("https://links.draberia.com/support/privacy"));
                    break;
            }
        }

        private void ExecuteViewSettingsTutorialCommand()
        {
            _eventAggregator.Publish(new ModalOpenEvent(new ModalSettingsTutorialViewModel(_eventAggregator)));
        }

        private void OnModalCloseEvent(ModalCloseEvent modalCloseEvent)
        {
            if (modalCloseEvent.ModalViewModel is ModalDnsViewModel viewModel)
            {
                // Only OK stores the address; the return keeps DNS modals out of the confirmation
                // handling below.
                if (viewModel.IsOk)
                {
                    AlternateDnsStatus = viewModel.Ip;
                }
                return;
            }
            
            if (modalCloseEvent.ModalViewModel is ModalConfirmationViewModel modalConfirmation)
            {
                if (modalConfirmation.IsOk)
                {
                    if (modalConfirmation.ModalType == ModalType.ConfirmDisableAutoConnect)
                    {
                        // Writing the controller directly skips the setter's kill-switch guard,
                        // which would otherwise open the modal again.
                        _vpnControllerClass.AutoConnect = false;
                        OnPropertyChanged(nameof(IsAutoConnectOnLaunch));
                        return;
                    }

                    if (modalConfirmation.ModalType == ModalType.ConfirmDisableAutoStart)
                    {
                        // Does the same as the IsAutoLaunch setter's normal path; it only runs
                        // after the user confirmed.
                        _registryService.SetAutoLaunch(false);
                        if (_serviceController is MBVPNLib.IMBVpnServiceControllerV2 serviceControllerV2)
                        {
                            serviceControllerV2.AutoStartService = false;
                        }
                        OnPropertyChanged(nameof(IsAutoLaunch));
                    }

                    if (modalConfirmation.ModalType == ModalType.ConfirmKillSwitchEnable)
                    {
                        // Enabling the kill switch also turns on auto-launch, service auto-start
                        // and auto-connect, the same settings whose disabling the setters guard
                        // while the kill switch is on.
                        _vpnControllerClass.KillSwitchEnabled = true;
                        OnPropertyChanged(nameof(IsKillSwitch));
                        _registryService.SetAutoLaunch(true);
                        if (_serviceController is MBVPNLib.IMBVpnServiceControllerV2 serviceControllerV2)
                        {
                            serviceControllerV2.AutoStartService = true;
                        }
                        _vpnControllerClass.AutoConnect = true;
                        OnPropertyChanged(nameof(IsAutoConnectOnLaunch));
                        OnPropertyChanged(nameof(IsAutoLaunch));
                    }

                    if (modalConfirmation.ModalType == ModalType.ConfirmSwitchToWireGuardNT)
                    {
                        // The list index already moved to WireGuardNT in the TunnelDriverIndex
                        // setter, so only the driver is written here.
                        _vpnControllerClass.SetDriverConfiguration(MBVPNLib._MBVpnDriverType.MBVpnDriverType_WGNT);
                        return;
                    }
                }
                else if (!modalConfirmation.IsOk && modalConfirmation.ModalType == ModalType.ConfirmSwitchToWireGuardNT)
                {
                    // Going through the setter takes its MBtun branch, which writes the MBtun
                    // driver and raises the index change. Other cancelled confirmations need no
                    // undo, because nothing was written before the modal.
                    TunnelDriverIndex = _driverTypeIndexes[MBVPNLib._MBVpnDriverType.MBVpnDriverType_MBtun];
                }
            }
        }

        private void UpdateController_UpdateAvailable(MBVPNLib._MBVpnUpdatePackageType updPkgType, bool pUpdateAvailable, string pNewVersion)
        {
            // Only logs. The page state changes once the package has been downloaded.
            if (pUpdateAvailable && updPkgType == MBVPNLib._MBVpnUpdatePackageType.MBVp_PackageApplication)
            {
                _log.Information($"New update available: {pUpdateAvailable}. Version: {pNewVersion}");
            }
        }

        private void UpdateController_UpdateDownloaded(string pFilePath, MBVPNLib._MBVpnUpdatePackageType updPkgType, string pNewVersion, bool downloadSuccessful)
        {
            if (downloadSuccessful && updPkgType == MBVPNLib._MBVpnUpdatePackageType.MBVp_PackageApplication)
            {
                _log.Information($"New installer downloaded: {downloadSuccessful}. Version: {pNewVersion}. Path: {pFilePath}");
                // The path stored here is the file ExecuteInstallCommand starts.
                _newInstallerPath = pFilePath;
                IsUpdateAvailable = downloadSuccessful;
                IsCheckInProgress = false;
                // The version text is shown with a "v" prefix.
                NewVersion = "v" + pNewVersion;
                // Announces the update to other listeners, with the installer path in the
                // notification data.
                _eventAggregator.Publish(new UpdateAvailableChanged(true, new NotificationData(NotificationType.Update, pFilePath)));
            }
        }

        private void GetRenewUpgradeLink(int notifyPeriod)
        {
            // 30 (subscription) gives the renew text and 5 gives the buy text; any other period,
            // such as the initial 0, leaves the text as it was.
            if (notifyPeriod == 30)
            {
                UpdateSubscriptionContent = TranslationService.GetValue("RenewNow");
            }

            if (notifyPeriod == 5)
            {
                UpdateSubscriptionContent = TranslationService.GetValue("BuyNow");
            }
        }
    }
}
