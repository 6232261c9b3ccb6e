using System;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Services;

namespace Draberia.ViewModels
{
    /// <summary>
    /// Five-page tour of the settings page. Each page shows the tab of the setting it is about and
    /// scrolls the network tab to it; the tour closes on skip, after the last page, or when the
    /// tray asks for it.
    /// </summary>
    internal class ModalSettingsTutorialViewModel : ObservableObject, IModal
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Guid _closeSettingsTutorialRequestedToken;
        private SettingsTutorialPage _currentPage;
        private RelayCommand _nextCommand;
        private RelayCommand _backCommand;
        private RelayCommand _skipCommand;

        internal ModalSettingsTutorialViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _closeSettingsTutorialRequestedToken = _eventAggregator.Subscribe<CloseSettingsTutorialRequested>(OnCloseSettingsTutorialRequested);
        }

        public bool IsOk { get; set; }

        public SettingsTutorialPage CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
                OnPropertyChanged(nameof(Header));
                OnPropertyChanged(nameof(Content));
            }
        }

        /// <summary>
        /// The page names match the keys, e.g. "SettingsTutorialPage2Header".
        /// </summary>
        public string Header => TranslationService.GetValue($"SettingsTutorial{CurrentPage}Header");

        public string Content => TranslationService.GetValue($"SettingsTutorial{CurrentPage}Content");

        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNextCommand));

        public ICommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(ExecuteBackCommand));

        public ICommand SkipCommand => _skipCommand ?? (_skipCommand = new RelayCommand(Close));

        private void ExecuteNextCommand()
        {
            if (CurrentPage == SettingsTutorialPage.Page5)
            {
                Close();
                return;
            }

            ShowPage(CurrentPage + 1);
        }

        private void ExecuteBackCommand()
        {
            if (CurrentPage != SettingsTutorialPage.Page1)
            {
                ShowPage(CurrentPage - 1);
            }
        }

        private void ShowPage(SettingsTutorialPage page)
        {
            CurrentPage = page;

            switch (page)
            {
                // Welcome and auto connect: the General tab.
                case SettingsTutorialPage.Page1:
                case SettingsTutorialPage.Page2:
                    _eventAggregator.Publish(new PageChanged(PageType.Settings, 0));
                    break;
                // Trust local devices heads the Network tab.
                case SettingsTutorialPage.Page3:
                    _eventAggregator.Publish(new PageChanged(PageType.Settings, 1));
                    _eventAggregator.Publish(new ScrollNetworkTabRequested(ScrollDirection.Up));
                    break;
                // Connection rules and kill switch sit low on the Network tab.
                case SettingsTutorialPage.Page4:
                case SettingsTutorialPage.Page5:
                    _eventAggregator.Publish(new PageChanged(PageType.Settings, 1));
                    _eventAggregator.Publish(new ScrollNetworkTabRequested(ScrollDirection.Down));
                    break;
            }
        }

        private void OnCloseSettingsTutorialRequested(CloseSettingsTutorialRequested obj)
        {
            Close();
        }

        private void Close()
        {
            _eventAggregator.Unsubscribe(_closeSettingsTutorialRequestedToken);
            _eventAggregator.Publish(new ModalCloseEvent(this));
        }
    }
}
