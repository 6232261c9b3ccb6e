using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class ModalSelectAppViewModel : ObservableObject, IModal
    {
        internal ModalSelectAppViewModel(IEventAggregator eventAggregator)
        {
        }
        public bool IsOk { get; set; }
    }
}
