/*
 * Steps a modal tour through the WelcomeTutorialPage values and closes it by publishing a
 * ModalCloseEvent carrying itself, so whoever opened it can match the instance and read IsOk.
 * CurrentPage is the only state: Header, Content and IsLastPage are all computed from it, and the
 * commands move it one step at a time.
 */
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Services;

namespace Draberia.ViewModels
{
    /// <summary>
    /// The tour of the connect page shown the first time it opens: Next and Back move through the
    /// pages, Skip and Next on the last page close it.
    /// </summary>
    internal class ModalWelcomeTutorialViewModel : ObservableObject, IModal
    {
        private readonly IEventAggregator _eventAggregator;
        private WelcomeTutorialPage _currentPage;
        private RelayCommand _nextCommand;
        private RelayCommand _backCommand;
        private RelayCommand _skipCommand;

        internal ModalWelcomeTutorialViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Set to true only by Next on the last page; Skip closes with it still false, so a reader
        /// can tell a finished tour from a skipped one.
        /// </summary>
        public bool IsOk { get; set; }

        public WelcomeTutorialPage CurrentPage
        {
            get => _currentPage;
            // Raises change for the three derived properties as well, since the view has no other
            // way to learn that they moved with the page.
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
                OnPropertyChanged(nameof(Header));
                OnPropertyChanged(nameof(Content));
                OnPropertyChanged(nameof(IsLastPage));
            }
        }

        /// <summary>
        /// Page1 reads WelcomeTutorialPage1Header, and so on.
        /// </summary>
        public string Header => TranslationService.GetValue($"WelcomeTutorialPage{(int)CurrentPage + 1}Header");

        public string Content => TranslationService.GetValue($"WelcomeTutorialPage{(int)CurrentPage + 1}Content");

        /// <summary>
        /// Page4 is fixed here as the end, so a new page in the enum also needs this check moved.
        /// </summary>
        public bool IsLastPage => CurrentPage == WelcomeTutorialPage.Page4;

        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNextCommand));

        public ICommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(ExecuteBackCommand));

        public ICommand SkipCommand => _skipCommand ?? (_skipCommand = new RelayCommand(Close));

        private void ExecuteNextCommand()
        {
            if (IsLastPage)
            {
                IsOk = true;
                Close();
            }
            else
            {
                // Only reached before the last page, so the value never passes Page4.
                CurrentPage++;
            }
        }

        private void ExecuteBackCommand()
        {
            // Back on the first page does nothing rather than going below Page1.
            if (CurrentPage > WelcomeTutorialPage.Page1)
            {
                CurrentPage--;
            }
        }

        private void Close()
        {
            _eventAggregator.Publish(new ModalCloseEvent(this));
        }
    }
}
