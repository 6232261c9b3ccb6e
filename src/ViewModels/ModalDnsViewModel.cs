using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class ModalDnsViewModel : ObservableObject, IModal
    {
        internal ModalDnsViewModel(IEventAggregator eventAggregator, string ip)
        {
        }
        public bool IsOk { get; set; }
        public string Ip { get; set; }
    }
}
