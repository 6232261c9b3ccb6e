using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class ModalIpAddressViewModel : ObservableObject, IModal
    {
        internal ModalIpAddressViewModel(IEventAggregator eventAggregator)
        {
        }
        public bool IsOk { get; set; }
    }
}
