/*
 * Collects a port number in a modal, using the same flow as the IP address modal. The text is
 * checked only when OK is pressed, a failure sets ErrorMessage and keeps the modal open, and any
 * edit clears that text. A valid port sets IsOk and publishes ModalCloseEvent.
 */
using System.Globalization;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Services;

namespace Draberia.ViewModels
{
    /// <summary>
    /// Asks for a port number from 1 to 65535. OK closes only on a valid number; otherwise the
    /// error text shows and the modal stays open.
    /// </summary>
    internal class ModalPortViewModel : ObservableObject, IModal
    {
        private readonly IEventAggregator _eventAggregator;
        private RelayCommand _okCommand;
        private RelayCommand _cancelCommand;
        /// <summary>
        /// Starts empty, so pressing OK before typing anything fails the parse and shows the error.
        /// </summary>
        private string _port = string.Empty;
        private string _errorMessage = string.Empty;

        internal ModalPortViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public bool IsOk { get; set; }

        public string Port
        {
            get => _port;
            set
            {
                _port = value;
                OnPropertyChanged(nameof(Port));
                // Clears the previous error as soon as the text changes.
                ErrorMessage = string.Empty;
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(ExecuteOkCommand));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(() => _eventAggregator.Publish(new ModalCloseEvent(this))));

        /// <summary>
        /// Traced: "443" passes. "0" and "65536" parse but fail the range check. "+80", " 80" and
        /// "8,080" fail the parse. "99999999999" overflows int, so TryParse returns false and it is
        /// rejected too.
        /// </summary>
        private void ExecuteOkCommand()
        {
            // Digits only: no sign, spaces or separators.
            if (!int.TryParse(Port, NumberStyles.None, CultureInfo.InvariantCulture, out int port) || port < 1 || port > 65535)
            {
                ErrorMessage = TranslationService.GetValue("InvalidPort");
                return;
            }

            // Only validity is recorded here. The number itself stays in Port as text for the
            // opener to read.
            IsOk = true;
            _eventAggregator.Publish(new ModalCloseEvent(this));
        }
    }
}
