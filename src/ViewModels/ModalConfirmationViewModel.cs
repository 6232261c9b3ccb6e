using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class ModalConfirmationViewModel : ObservableObject, IModal
    {
        internal ModalConfirmationViewModel(IEventAggregator eventAggregator, ModalType modalType)
        {
            ModalType = modalType;
        }
        public bool IsOk { get; set; }
        public ModalType ModalType { get; }
    }
}
