using System.Windows.Input;
using Draberia.Common;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;

namespace Draberia.ViewModels
{
    /// <summary>
    /// Asks which kind of item to add to a connection rules list: an application, an IP address or
    /// a port. Closes with IsOk and SelectedType set once a kind is chosen.
    /// </summary>
    internal class ModalSelectItemViewModel : ObservableObject, IModal
    {
        private readonly IEventAggregator _eventAggregator;
        private RelayCommand _applicationCommand;
        private RelayCommand _ipAddressCommand;
        private RelayCommand _portCommand;
        private RelayCommand _cancelCommand;

        internal ModalSelectItemViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public bool IsOk { get; set; }

        public _MBVpnConnectionRuleType SelectedType { get; private set; }

        public ICommand ApplicationCommand => _applicationCommand ?? (_applicationCommand = new RelayCommand(() => Select(_MBVpnConnectionRuleType.crtFilePath)));

        public ICommand IpAddressCommand => _ipAddressCommand ?? (_ipAddressCommand = new RelayCommand(() => Select(_MBVpnConnectionRuleType.crtIPAddress)));

        public ICommand PortCommand => _portCommand ?? (_portCommand = new RelayCommand(() => Select(_MBVpnConnectionRuleType.crtPortProtocol)));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(() => _eventAggregator.Publish(new ModalCloseEvent(this))));

        private void Select(_MBVpnConnectionRuleType type)
        {
            SelectedType = type;
            IsOk = true;
            _eventAggregator.Publish(new ModalCloseEvent(this));
        }
    }
}
