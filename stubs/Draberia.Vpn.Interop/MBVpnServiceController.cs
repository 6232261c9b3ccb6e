// Stand-in for the service controller of the VPN Windows service's COM interop: the entry point
// the tray client creates, handing out the licence, update and VPN controllers. Plain in-memory.
using System.Reflection;

namespace Draberia.Vpn.Interop
{
    public delegate void ServiceStoppingHandler();

    public interface MBVpnServiceController
    {
        string ProductVersion { get; }

        _MBVpnSCLogLevel LogLevel { get; set; }

        MBVpnLicenseController LicenseController { get; }

        MBVpnUpdateController UpdateController { get; }

        MBVpnController VpnController { get; }

        event ServiceStoppingHandler ServiceStopping;
    }

    public interface IMBVpnServiceControllerV2
    {
        bool AutoStartService { get; set; }
    }

    public class MBVpnServiceControllerClass : MBVpnServiceController, IMBVpnServiceControllerV2
    {
        public string ProductVersion => typeof(MBVpnServiceControllerClass).Assembly.GetName().Version.ToString(3);

        public _MBVpnSCLogLevel LogLevel { get; set; } = _MBVpnSCLogLevel.MBVpnSCLogLevelInfo;

        public bool AutoStartService { get; set; } = true;

        public MBVpnLicenseController LicenseController { get; } = new MBVpnLicenseControllerClass();

        public MBVpnUpdateController UpdateController { get; } = new MBVpnUpdateController();

        public MBVpnController VpnController { get; } = new MBVpnControllerClass();

        /// <summary>
        /// Raised by the real service before it stops; this stand-in never stops.
        /// </summary>
        public event ServiceStoppingHandler ServiceStopping;
    }
}
