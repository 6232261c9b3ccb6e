using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class ModalPortViewModel : ObservableObject, IModal
    {
        internal ModalPortViewModel(IEventAggregator eventAggregator)
        {
        }
        public bool IsOk { get; set; }
    }
}
