/*
 * Collects an IPv4 address in a modal and checks it only when OK is pressed. A failed check puts
 * the error text in ErrorMessage and keeps the modal open, and any later edit clears that text. A
 * passing address sets IsOk and publishes ModalCloseEvent, while Cancel publishes it with IsOk
 * left false.
 */
using System.Windows.Input;
using Draberia.Common;
using Draberia.Events;
using Draberia.Extensions;
using Draberia.Interfaces;
using Draberia.Services;

namespace Draberia.ViewModels
{
    /// <summary>
    /// Asks for an IPv4 address, with or without a CIDR prefix. OK closes only on a valid address;
    /// otherwise the error text shows and the modal stays open.
    /// </summary>
    internal class ModalIpAddressViewModel : ObservableObject, IModal
    {
        private readonly IEventAggregator _eventAggregator;
        private RelayCommand _okCommand;
        private RelayCommand _cancelCommand;
        /// <summary>
        /// Both start empty rather than null, so the box and the error line start blank.
        /// </summary>
        private string _ipAddress = string.Empty;
        private string _errorMessage = string.Empty;

        internal ModalIpAddressViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public bool IsOk { get; set; }

        public string IpAddress
        {
            get => _ipAddress;
            set
            {
                _ipAddress = value;
                OnPropertyChanged(nameof(IpAddress));
                // Clears the error on every edit, so an old error does not stay beside text the
                // user is still fixing.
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

        private void ExecuteOkCommand()
        {
            // Passes true here, while the DNS modal passes false. The text is checked only on OK,
            // not as it is typed.
            if (!IpAddress.IsValidIPv4(true))
            {
                ErrorMessage = TranslationService.GetValue("InvalidIPv4");
                return;
            }

            IsOk = true;
            _eventAggregator.Publish(new ModalCloseEvent(this));
        }
    }
}
