using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class ModalErrorViewModel : ObservableObject, IModal
    {
        internal ModalErrorViewModel(IEventAggregator eventAggregator, string title, string message, string errorCode, string buttonText = null, string buttonLink = null)
        {
        }
        public bool IsOk { get; set; }
    }
}
