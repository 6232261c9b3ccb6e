using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class PageConnectionRulesViewModel : ObservableObject
    {
        internal PageConnectionRulesViewModel(ILogger logger, IEventAggregator eventAggregator, IDialogService dialogService, MBVpnServiceController serviceController)
        {
        }

    }
}
