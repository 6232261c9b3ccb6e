using Draberia.Common;
using Draberia.Enums;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;

namespace Draberia.ViewModels
{
    // SKELETON: to be written.
    internal class MainWindowViewModel : ObservableObject, IMainWindowViewModel
    {
        internal MainWindowViewModel(ILogger logger, IEventAggregator eventAggregator, IRegistryService registryService, ILicensingService licensingService, IDialogService dialogService, MBVpnServiceController serviceController)
        {
        }

    }
}
