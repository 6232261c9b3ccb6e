/*
 * Builds every page view model once, chooses the start page from the licence state and registry
 * flags, and then follows events: PageChanged swaps the shown page, ModalOpenEvent and
 * ModalCloseEvent set or clear the modal, and KeystoneCheckCompleted sends a connect-side user
 * whose licence has lapsed to the expired page. The start page reaches the view by the same
 * PageChanged path as any later page change. _currentPageType, set in OnPageChanged, is what the
 * licence check reads to decide whether to act.
 */
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Model;
using Draberia.Services;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    /// <summary>
    /// The main window's DataContext: holds the page view models, shows one page at a time and
    /// one modal over it. Events may arrive on any thread, so only properties change here.
    /// </summary>
    internal class MainWindowViewModel : ObservableObject, IMainWindowViewModel
    {
        private readonly ILogger _log;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegistryService _registryService;
        private readonly MBVpnLicenseController _licenseController;
        private readonly PageConnectViewModel _pageConnectViewModel;
        private readonly PageSettingsViewModel _pageSettingsViewModel;
        private readonly PageConnectionRulesViewModel _pageConnectionRulesViewModel;
        private readonly PageLicenseViewModel _pageLicenseViewModel;
        private readonly PageLicenseExpiredViewModel _pageLicenseExpiredViewModel;
        private readonly PageNewDeviceViewModel _pageNewDeviceViewModel;
        private readonly PageOnboardingViewModel _pageOnboardingViewModel;
        /// <summary>
        /// The last page type OnPageChanged saw. Only OnKeystoneCheckCompleted reads it, to tell
        /// whether the user is on a page that needs a licence.
        /// </summary>
        private PageType _currentPageType;
        private object _currentPageViewModel;
        private IModal _currentModalViewModel;
        private RelayCommand _continueCommand;
        private RelayCommand _closeCommand;

        internal MainWindowViewModel(ILogger logger, IEventAggregator eventAggregator, IRegistryService registryService, ILicensingService licensingService, IDialogService dialogService, MBVpnServiceController serviceController)
        {
            _log = logger.ForContext<MainWindowViewModel>();
            _eventAggregator = eventAggregator;
            _registryService = registryService;
            _licenseController = serviceController.LicenseController;

            // These page view models live as long as this object and are reused on every visit, so
            // their state, such as a selected tab, carries over. Only the welcome page is built
            // anew each time.
            _pageConnectViewModel = new PageConnectViewModel(logger, eventAggregator, registryService, licensingService, serviceController);
            _pageSettingsViewModel = new PageSettingsViewModel(logger, eventAggregator, registryService, licensingService, serviceController);
            _pageConnectionRulesViewModel = new PageConnectionRulesViewModel(logger, eventAggregator, dialogService, serviceController);
            _pageLicenseViewModel = new PageLicenseViewModel(logger, eventAggregator, _licenseController, serviceController, registryService);
            _pageLicenseExpiredViewModel = new PageLicenseExpiredViewModel(logger, eventAggregator, _licenseController);
            _pageNewDeviceViewModel = new PageNewDeviceViewModel(logger, eventAggregator, _licenseController);
            _pageOnboardingViewModel = new PageOnboardingViewModel(eventAggregator);

            // The subscriptions come before the publish below so that OnPageChanged can receive
            // the start page and fill CurrentPageViewModel.
            _eventAggregator.Subscribe<PageChanged>(OnPageChanged);
            _eventAggregator.Subscribe<ModalOpenEvent>(OnModalOpenEvent);
            _eventAggregator.Subscribe<ModalCloseEvent>(OnModalCloseEvent);
            _eventAggregator.Subscribe<KeystoneCheckCompleted>(OnKeystoneCheckCompleted);

            // The start page goes out as a PageChanged, so page view models that subscribe to it
            // see their page shown.
            _eventAggregator.Publish(new PageChanged(GetStartPage()));
        }

        /// <summary>
        /// The page view model shown in the window; the Activated page shows this view model.
        /// </summary>
        public object CurrentPageViewModel
        {
            get => _currentPageViewModel;
            // Raises PropertyChanged on every set, even when the same view model is set again.
            private set
            {
                _currentPageViewModel = value;
                OnPropertyChanged(nameof(CurrentPageViewModel));
            }
        }

        /// <summary>
        /// The modal shown over the page, null when none.
        /// </summary>
        public IModal CurrentModalViewModel
        {
            get => _currentModalViewModel;
            private set
            {
                _currentModalViewModel = value;
                OnPropertyChanged(nameof(CurrentModalViewModel));
            }
        }

        /// <summary>
        /// The Activated page's button.
        /// </summary>
        public ICommand ContinueCommand => _continueCommand ?? (_continueCommand = new RelayCommand(() => _eventAggregator.Publish(new PageChanged(PageType.Connect))));

        /// <summary>
        /// The window's close button.
        /// </summary>
        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand(() => _eventAggregator.Publish(new MainWindowCloseRequested())));

        /// <summary>
        /// Checks run in a fixed order: a licensed state wins, then an expired one, and only a user
        /// who is neither sees the welcome or license page. The welcome flag is cleared as it is
        /// read, so it shows once: a first start gives Welcome, and the next start with the same
        /// licence state gives License. Calling this method therefore writes to the registry.
        /// </summary>
        private PageType GetStartPage()
        {
            if (IsLicensed())
            {
                return PageType.Connect;
            }

            if (IsExpired())
            {
                return PageType.LicenseExpired;
            }

            if (_registryService.GetShowWelcome())
            {
                _registryService.SetShowWelcome(false);
                return PageType.Welcome;
            }

            return PageType.License;
        }

        private bool IsLicensed()
        {
            var state = _licenseController.LicenseState;
            // EXPIRING_SOON comes from a separate enum and is cast to the interop type. An
            // expiring licence and a trial entitlement both count as licensed.
            return state == _MBVpnLicenseStateEnum.stsLicensed
                || state == (_MBVpnLicenseStateEnum)MBVpnLicenseState.EXPIRING_SOON
                || state == _MBVpnLicenseStateEnum.LicenseStateEntitlementTrial;
        }

        private bool IsExpired()
        {
            var state = _licenseController.LicenseState;
            // A state in neither this list nor IsLicensed's makes GetStartPage fall through to the
            // welcome or license page.
            return state == _MBVpnLicenseStateEnum.stsExpired
                || state == _MBVpnLicenseStateEnum.stsExpiredDevice
                || state == _MBVpnLicenseStateEnum.TrialIsExpired;
        }

        private void OnPageChanged(PageChanged pageChanged)
        {
            _log.Information($"Showing page {pageChanged.PageType}.");
            // This is recorded before the switch. A page type with no case below still updates it,
            // while the shown view model stays as it was.
            _currentPageType = pageChanged.PageType;

            switch (pageChanged.PageType)
            {
                case PageType.Welcome:
                    // Built only now, because it starts its timer to onboarding when built.
                    CurrentPageViewModel = new PageWelcomeViewModel(_eventAggregator);
                    break;
                case PageType.Onboarding:
                    CurrentPageViewModel = _pageOnboardingViewModel;
                    break;
                case PageType.License:
                    // PageIndex is cast to a wizard step and set before the page is shown, so the
                    // view opens on that step rather than on the one left last time.
                    _pageLicenseViewModel.CurrentPage = (WizardPage)pageChanged.PageIndex;
                    CurrentPageViewModel = _pageLicenseViewModel;
                    break;
                case PageType.Activated:
                    // The window view model itself serves as the page here, and its
                    // ContinueCommand leads on to Connect.
                    CurrentPageViewModel = this;
                    break;
                case PageType.LicenseExpired:
                    CurrentPageViewModel = _pageLicenseExpiredViewModel;
                    break;
                case PageType.Connect:
                    CurrentPageViewModel = _pageConnectViewModel;
                    if (_registryService.GetShowWelcomeTutorial())
                    {
                        // Stored before the modal is built, so a PageChanged it publishes does not
                        // open it again.
                        _registryService.SetShowWelcomeTutorial(false);
                        _eventAggregator.Publish(new ModalOpenEvent(new ModalWelcomeTutorialViewModel(_eventAggregator)));
                    }
                    break;
                case PageType.Settings:
                    // Here PageIndex is the tab index. The settings tutorial sends 0 for the
                    // General tab and 1 for the Network tab.
                    _pageSettingsViewModel.SelectedTabIndex = pageChanged.PageIndex;
                    CurrentPageViewModel = _pageSettingsViewModel;
                    if (_registryService.GetShowSettingsTutorial())
                    {
                        // The flag is cleared before publishing because the tutorial's pages
                        // publish PageChanged for Settings themselves. Without this, each of those
                        // events would open another tutorial.
                        _registryService.SetShowSettingsTutorial(false);
                        _eventAggregator.Publish(new ModalOpenEvent(new ModalSettingsTutorialViewModel(_eventAggregator)));
                    }
                    break;
                case PageType.ConnectionRules:
                    CurrentPageViewModel = _pageConnectionRulesViewModel;
                    break;
                case PageType.NewDevice:
                    _pageNewDeviceViewModel.CurrentPage = (WizardPage)pageChanged.PageIndex;
                    CurrentPageViewModel = _pageNewDeviceViewModel;
                    break;
            }
        }

        private void OnModalOpenEvent(ModalOpenEvent modalOpenEvent)
        {
            // Replaces any modal already shown. This method publishes no ModalCloseEvent for the
            // replaced one, so its IsOk is not set here.
            CurrentModalViewModel = modalOpenEvent.ModalViewModel;
        }

        private void OnModalCloseEvent(ModalCloseEvent modalCloseEvent)
        {
            // A modal that was already replaced by another one does not hide the one shown.
            if (CurrentModalViewModel == modalCloseEvent.ModalViewModel)
            {
                CurrentModalViewModel = null;
            }
        }

        private void OnKeystoneCheckCompleted(KeystoneCheckCompleted keystoneCheckCompleted)
        {
            // Only these four pages need a valid licence. On any other page the check result is
            // ignored.
            var onConnectSide = _currentPageType == PageType.Connect
                || _currentPageType == PageType.Settings
                || _currentPageType == PageType.ConnectionRules
                || _currentPageType == PageType.NewDevice;

            // Example: on Settings with state stsExpired the method goes on. On Settings with
            // stsLicensed, or on the License page with any state, it returns here.
            if (!onConnectSide || IsLicensed())
            {
                return;
            }

            _log.Information($"Licence check found the licence gone (state {_licenseController.LicenseState}).");

            // Once OnPageChanged handles this, _currentPageType is LicenseExpired, so later checks
            // return early until a connect-side page is shown again.
            _eventAggregator.Publish(new PageChanged(PageType.LicenseExpired));

            // Only TrialIsExpired gets the trial wording. Every other unlicensed state,
            // stsExpiredDevice included, gets the subscription wording.
            var errorData = _licenseController.LicenseState == _MBVpnLicenseStateEnum.TrialIsExpired
                ? new ErrorData(TranslationService.GetValue("TrialExpiredNotification"), TranslationService.GetValue("TrialExpiredMessage"))
                : new ErrorData(TranslationService.GetValue("SubscriptionExpiredNotification"), TranslationService.GetValue("SubscriptionExpiredMessage"));

            // Reports the connection as Unlicensed, with the chosen title and message, to whatever
            // handles connection state changes.
            _eventAggregator.Publish(new ConnectionStateChanged(ConnectionState.Unlicensed, errorData));
        }
    }
}
