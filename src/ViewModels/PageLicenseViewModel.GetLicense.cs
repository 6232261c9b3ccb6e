using Draberia.Events;
using Draberia.Helpers;
using Draberia.Model;
using Draberia.Services;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;

namespace Draberia.ViewModels
{
    internal partial class PageLicenseViewModel
    {
        /// <summary>
        /// The product whose entitlement a key must hold to activate this client.
        /// </summary>
        private const string _productName = "Draberia Privacy";

        /// <summary>
        /// Method to use the user token to get the user's license key from the account server
        /// </summary>
        /// <param name="token">user token returned by GetToken</param>
        /// <returns>license key, or null</returns>
        private string GetLicense(string token)
        {
            try
            {
                // url for staging environment
                const string stagingHolocronServer = "https://holocron-staging.example/graphql";

                // url for production environment
                const string prodHolocronServer = "https://holocron.example/graphql";

                // The server is chosen exactly as GetToken chooses it.
                var url = _licenseController?.Staging == "yes" ? stagingHolocronServer : prodHolocronServer;

                using (var client = new WebClientWithTimeout(30000))
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Headers[HttpRequestHeader.UserAgent] = "Draberia Privacy/" + _serviceController?.ProductVersion;
                    client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;

                    //create post data: the user's keys with their entitlements
                    var postData = JsonConvert.SerializeObject(new { query = "{ viewer { keystoneKeys { licenseKey default entitlements { termStartsOn termEndsOn volumePurchased volumeUsed product { name code } } } } }" });

                    // send the request and receive the data
                    var holocronData = JsonConvert.DeserializeObject<HolocronData>(client.UploadString(url, postData));

                    // The default key is tried first; the first key holding an entitlement for this
                    // product is used.
                    var keystoneKey = holocronData?.Data?.Viewer?.KeystoneKeys?
                        .OrderByDescending(key => key.Default)
                        .FirstOrDefault(key => key.Entitlements != null && key.Entitlements.Any(entitlement => entitlement.Product != null && entitlement.Product.Any(product => product.Name == _productName)));

                    if (!string.IsNullOrEmpty(keystoneKey?.LicenseKey))
                        return keystoneKey.LicenseKey;

                    _log.Information("Sign in found no subscription for this product.");

                    // the account holds no key for this product
                    _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(_eventAggregator, TranslationService.GetValue("NoSubscriptionFound"), TranslationService.GetValue("NoSubscriptionFoundMessage"), null)));
                }
            }
            catch (Exception exception)
            {
                _log.Error(exception, "Getting the license key failed.");

                // pop up error if the account server could not be reached
                _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(_eventAggregator, TranslationService.GetValue("NetworkError"), TranslationService.GetValue("NetworkConnectionError"), "MB404104")));
            }
            return null;
        }
    }
}
