using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class ModalSelectItemViewModel : ObservableObject, IModal
    {
        internal ModalSelectItemViewModel(IEventAggregator eventAggregator)
        {
        }
        public bool IsOk { get; set; }
    }
}
