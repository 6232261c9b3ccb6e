namespace Draberia.ViewModels
{
    internal partial class PageLicenseViewModel
    {
        // SKELETON: to be written.
        private string GetLicense(string token)
        {
            return null;
        }
    }
}
