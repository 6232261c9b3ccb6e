using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class PageConnectViewModel : ObservableObject
    {
        internal PageConnectViewModel(ILogger logger, IEventAggregator eventAggregator, IRegistryService registryService, ILicensingService licensingService, MBVpnServiceController serviceController)
        {
        }

    }
}
