using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class ModalWelcomeTutorialViewModel : ObservableObject, IModal
    {
        internal ModalWelcomeTutorialViewModel(IEventAggregator eventAggregator)
        {
        }
        public bool IsOk { get; set; }
    }
}
