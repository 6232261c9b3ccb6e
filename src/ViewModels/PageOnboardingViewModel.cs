/*
 * Cycles through four onboarding pages with delayed transitions. Next and Back set IsAnimating,
 * start a one-shot timer that changes the page after 200 ms, and start another that clears
 * IsAnimating after 450 ms. This leaves a gap of about 250 ms between the page change and the end
 * of the animating state. Paging wraps around in both directions. Activate disposes all three
 * timers and publishes PageChanged for the license page, and NeedSubscription publishes an
 * OpenUrlEvent.
 */
using System.Timers;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Timer = System.Timers.Timer;

namespace Draberia.ViewModels
{
    internal class PageOnboardingViewModel : ObservableObject
    {
        private readonly IEventAggregator _eventAggregator;
        private OnboardingPage _currentPage;
        private RelayCommand _nextCommand;
        private RelayCommand _backCommand;
        private RelayCommand _activateCommand;
        private RelayCommand _needSubscriptionCommand;
        private bool _isAnimating;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the page and flag setters
        /// raise PropertyChanged off the UI thread.
        /// </summary>
        private Timer _changePageNextTimer;
        private Timer _changePageBackTimer;
        private Timer _enableNavigationTimer;
        /// <summary>
        /// Delays are in milliseconds. The page changes before the animating state ends.
        /// </summary>
        private int _changePageDelay = 200;
        private int _enableNavigationDelay = 450;
        
        internal PageOnboardingViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // The timers are built here so the commands can start them without null checks.
            InitializeTimers();
        }

        public OnboardingPage CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new RelayCommand(ExecuteNextCommand);
                }
                
                return _nextCommand;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                {
                    _backCommand = new RelayCommand(ExecuteBackCommand);
                }
                
                return _backCommand;
            }
        }

        public ICommand ActivateCommand
        {
            get
            {
                if (_activateCommand == null)
                {
                    _activateCommand = new RelayCommand(ExecuteActivateCommand);
                }

                return _activateCommand;
            }
        }

        public ICommand NeedSubscriptionCommand
        {
            get
            {
                if (_needSubscriptionCommand == null)
                {
                    _needSubscriptionCommand = new RelayCommand(ExecuteNeedSubscriptionCommand);
                }

                return _needSubscriptionCommand;
            }
        }

        public bool IsAnimating
        {
            get => _isAnimating;
            set
            {
                _isAnimating = value;
                OnPropertyChanged(nameof(IsAnimating));
            }
        }

        private void ExecuteNextCommand()
        {
            // IsAnimating stays true until the enable-navigation timer fires 450 ms later.
            IsAnimating = true;
            _enableNavigationTimer.Start();
            _changePageNextTimer.Start();
        }

        private void ExecuteBackCommand()
        {
            IsAnimating = true;
            _enableNavigationTimer.Start();
            _changePageBackTimer.Start();
        }

        private void InitializeTimers()
        {
            // AutoReset is false, so each Start fires Elapsed only once.
            _changePageNextTimer = new Timer(_changePageDelay) {AutoReset = false};
            _changePageBackTimer = new Timer(_changePageDelay) {AutoReset = false};
            _enableNavigationTimer = new Timer(_enableNavigationDelay) {AutoReset = false};
            
            _changePageNextTimer.Elapsed += (sender, e) =>
            {
                ChangePageNext();
            };
            
            _changePageBackTimer.Elapsed += (sender, e) =>
            {
                ChangePageBack();
            };
            
            _enableNavigationTimer.Elapsed += (sender, e) =>
            {
                EnableNavigation();
            };
        }

        private void EnableNavigation()
        {
            _enableNavigationTimer.Stop();
            IsAnimating = false;
        }
        
        private void ChangePageBack()
        {
            _changePageBackTimer.Stop();
            // Reads the field directly. Page1 wraps back to Page4, and every other page steps down
            // one.
            switch (_currentPage)
            {
                case OnboardingPage.Page1:
                    CurrentPage = OnboardingPage.Page4;
                    break;
                case OnboardingPage.Page2:
                    CurrentPage = OnboardingPage.Page1;
                    break;
                case OnboardingPage.Page3:
                    CurrentPage = OnboardingPage.Page2;
                    break;
                case OnboardingPage.Page4:
                    CurrentPage = OnboardingPage.Page3;
                    break;
            }
        }

        private void ChangePageNext()
        {
            _changePageNextTimer.Stop();
            // Page4 wraps to Page1, and every other page steps up one.
            switch (_currentPage)
            {
                case OnboardingPage.Page1:
                    CurrentPage = OnboardingPage.Page2;
                    break;
                case OnboardingPage.Page2:
                    CurrentPage = OnboardingPage.Page3;
                    break;
                case OnboardingPage.Page3:
                    CurrentPage = OnboardingPage.Page4;
                    break;
                case OnboardingPage.Page4:
                    CurrentPage = OnboardingPage.Page1;
                    break;
            }
        }

        private void ExecuteActivateCommand()
        {
            // The timers are released before the view moves on to the license page, which the
            // event names with index 0.
            _changePageNextTimer.Dispose();
            _changePageBackTimer.Dispose();
            _enableNavigationTimer.Dispose();
            _eventAggregator.Publish(new PageChanged(PageType.License, 0));
        }
        
        private void ExecuteNeedSubscriptionCommand()
        {
            // The link is opened through an event, not directly.
            _eventAggregator.Publish(new OpenUrlEvent("https://links.vendor.example/link/vpn"));
        }
    }
}
