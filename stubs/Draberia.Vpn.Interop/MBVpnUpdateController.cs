// Stand-in for the update controller of the VPN service, the client of the update server: every
// check answers that no update is available, so nothing is ever downloaded.
namespace Draberia.Vpn.Interop
{
    public delegate void UpdateAvailableHandler(_MBVpnUpdatePackageType updPkgType, bool pUpdateAvailable, string pNewVersion);

    public delegate void UpdateDownloadedHandler(string pFilePath, _MBVpnUpdatePackageType updPkgType, string pNewVersion, bool downloadSuccessful);

    public class MBVpnUpdateController
    {
        public event UpdateAvailableHandler UpdateAvailable;

        /// <summary>
        /// Raised by the real service when a package has been downloaded; never raised here.
        /// </summary>
        public event UpdateDownloadedHandler UpdateDownloaded;

        public void Update(bool userInitiated)
        {
            UpdateAvailable?.Invoke(_MBVpnUpdatePackageType.MBVp_PackageApplication, false, string.Empty);
        }
    }
}
