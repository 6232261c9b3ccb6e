/*
 * Holds the DNS address being edited in a modal. OkCommand is enabled by IsValidIPv4(false) on Ip,
 * the IDataErrorInfo indexer supplies the error text under the box, and closing publishes
 * ModalCloseEvent with IsOk set.
 */
using System.ComponentModel;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Events;
using Draberia.Extensions;
using Draberia.Interfaces;
using Draberia.Services;

namespace Draberia.ViewModels
{
    /// <summary>
    /// Edits the alternate DNS server; OK is enabled only for a plain IPv4 address.
    /// </summary>
    internal class ModalDnsViewModel : ObservableObject, IModal, IDataErrorInfo
    {
        private readonly IEventAggregator _eventAggregator;
        private string _ip;
        private RelayCommand _okCommand;
        private RelayCommand _cancelCommand;

        internal ModalDnsViewModel(IEventAggregator eventAggregator, string ip)
        {
            _eventAggregator = eventAggregator;
            // Set on the field, so no change notice or CanExecuteChanged is raised for the
            // starting value.
            _ip = ip;
        }

        public bool IsOk { get; set; }

        public string Ip
        {
            get => _ip;
            set
            {
                _ip = value;
                OnPropertyChanged(nameof(Ip));
                // The null check covers edits made before the view first reads OkCommand, when the
                // command does not exist yet. After that, each edit makes the OK button re-query
                // CanExecute.
                _okCommand?.RaiseCanExecuteChanged();
            }
        }

        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(() => Close(true), () => Ip.IsValidIPv4(false)));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(() => Close(false)));

        /// <see cref="IDataErrorInfo.Error" />
        public string Error => null;

        /// <summary>
        /// The error text under the box: only for text that is not a valid IPv4 address.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                // An empty box shows no error text, while OK still follows IsValidIPv4 alone.
                if (propertyName == nameof(Ip) && !string.IsNullOrEmpty(Ip) && !Ip.IsValidIPv4(false))
                {
                    return TranslationService.GetValue("InvalidIPv4");
                }

                return null;
            }
        }

        private void Close(bool isOk)
        {
            IsOk = isOk;
            _eventAggregator.Publish(new ModalCloseEvent(this));
        }
    }
}
