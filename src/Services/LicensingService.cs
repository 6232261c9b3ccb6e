/*
 * Wraps a VPN license controller and exposes its entitlement fields. An empty end date counts as a
 * perpetual license. For other licenses it runs a license check on a background worker, then logs
 * and publishes a completion event. It also reports how many minutes have passed since the
 * controller's last contact date.
 */
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Vpn.Interop;
using Serilog;
using System;
using System.ComponentModel;
using System.Threading;

namespace Draberia.Services
{
    internal class LicensingService : ILicensingService
    {
        private readonly ILogger _log;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMBVpnLicenseController _licenseController;

        public LicensingService(ILogger logger, IEventAggregator eventAggregator, IMBVpnLicenseController licenseController)
        {
            _log = logger.ForContext<LicensingService>();
            _eventAggregator = eventAggregator;
            _licenseController = licenseController;
        }

        public void KeystoneCheckAsync()
        {
            // Perpetual licenses skip the check entirely, so no completion event is published for
            // them.
            if (!IsPerpetualLicense())
            {
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += (s, e) =>
                {
                    _licenseController.Check();
                    // The 3-second wait delays the completion event after the check returns.
                    Thread.Sleep(3000);
                };
                bw.RunWorkerCompleted += (s, e) =>
                {
                    bw.Dispose();
                    _log.Information("Keystone Check completed.");
                    _eventAggregator.Publish(new KeystoneCheckCompleted());
                };
                bw.RunWorkerAsync();
            }
        }

        public string GetEntitlementEndDate()
        {
            return _licenseController.EntitlementEndDate;
        }
        
        public string GetEntitlementAutoRenew()
        {
            return _licenseController.EntitlementAutoRenew;
        }

        public string GetEntitlementTermType()
        {
            return _licenseController.EntitlementTermType;
        }

        public bool IsEnhancedAutoRenewFailed()
        {
            // Requires a controller that implements the V6 interface; only the exact lowercase
            // string "failed" counts.
            if ((_licenseController as IMBVpnLicenseControllerV6).EntitlementEnhancedAutoRenew == "failed")
            {
                return true;
            }
            return false;
        }

        public bool IsPerpetualLicense()
        {
            // Because of the null-conditional, a missing controller also counts as perpetual.
            return string.IsNullOrWhiteSpace(_licenseController?.EntitlementEndDate);
        }

        public int MinutesSinceLastKeystoneCheck()
        {
            if (DateTime.TryParse(_licenseController.LastContactDate, out DateTime lastKeystoneCheckDateTime))
            {
                // Partial minutes round up: a check 90 seconds ago gives 2. The date is parsed
                // with the current culture.
                return Convert.ToInt32(Math.Ceiling(DateTime.Now.Subtract(lastKeystoneCheckDateTime).TotalMinutes));
            }

            // Any date that does not parse, including null, lands here.
            return 1440; // return a day
        }
    }
}
