/*
 * View model for a page shown when the license or trial has expired: it picks a header from the
 * controller's license state and exposes two commands. Both commands set IsCheckingLicense, which
 * disables them, then do license work on a BackgroundWorker and clear the flag when the worker
 * completes. The purchase-completed command re-checks the license and publishes a PageChanged
 * event for either the Activated or the License page. The buy command publishes OpenCartRequested.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Services;
using Draberia.Vpn.Interop;
using Serilog;
using _MBVpnLicenseStateEnum = Draberia.Vpn.Interop._MBVpnLicenseStateEnum;

namespace Draberia.ViewModels
{
	internal class PageLicenseExpiredViewModel : ObservableObject
	{
		private readonly ILogger _log;
		private readonly IEventAggregator _eventAggregator;
		private readonly MBVpnLicenseController _licenseController;
		private readonly MBVpnLicenseControllerClass _licenseControllerClass;

		private bool _isCheckingLicense;
		private RelayCommand _buyNowCommand;
		private RelayCommand _completedMyPurchaseCommand;
		
		internal PageLicenseExpiredViewModel(
			ILogger logger,
			IEventAggregator eventAggregator,
			MBVpnLicenseController licenseController)
		{
			_log = logger.ForContext<PageLicenseExpiredViewModel>();
			_eventAggregator = eventAggregator;
			_licenseController = licenseController;
			// The `as` cast gives null when the controller is not this concrete class. The
			// purchase check then skips Check, matches no state and publishes the License page.
			_licenseControllerClass = _licenseController as MBVpnLicenseControllerClass;
		}

		public string Header
		{
			get
			{
				// Any state other than the two expired ones yields an empty header.
				if (_licenseController.LicenseState == _MBVpnLicenseStateEnum.LicenseIsExpired)
				{
					return TranslationService.GetValue("YourSubscriptionHasExpired");
				}

				if (_licenseController.LicenseState == _MBVpnLicenseStateEnum.TrialIsExpired)
				{
					return TranslationService.GetValue("YourTrialHasExpired");
				}

				return string.Empty;
			}
		}

		public bool IsCheckingLicense
		{
			get => _isCheckingLicense;
			set
			{
				_isCheckingLicense = value;

				OnPropertyChanged(nameof(IsCheckingLicense));
				
				// Makes bound buttons re-query their CanExecute predicates. The null checks cover
				// commands that have not yet been created lazily by their getters.
				_buyNowCommand?.RaiseCanExecuteChanged();
				_completedMyPurchaseCommand?.RaiseCanExecuteChanged();
			}
		}

		public ICommand BuyNowCommand => _buyNowCommand ?? (_buyNowCommand = new RelayCommand(ExecuteBuyNowCommand, () => !IsCheckingLicense));

		public ICommand CompletedMyPurchaseCommand => _completedMyPurchaseCommand ?? (_completedMyPurchaseCommand = new RelayCommand(ExecuteCompletedMyPurchaseCommand, () => !IsCheckingLicense));

		private void ExecuteCompletedMyPurchaseCommand()
		{
			IsCheckingLicense = true;

			var bw = new BackgroundWorker();
			bw.DoWork += (sender, e) =>
			{
				try
				{
					_licenseControllerClass?.Check();

					// Valid, expiring-soon and no-license states lead to the Activated page. Every
					// other state leads to the License page.
					if (_licenseControllerClass?.LicenseState == (Vpn.Interop._MBVpnLicenseStateEnum)MBVpnLicenseState.VALID_LICENSE
						|| _licenseControllerClass?.LicenseState == (Vpn.Interop._MBVpnLicenseStateEnum)MBVpnLicenseState.EXPIRING_SOON
						|| _licenseControllerClass?.LicenseState == (Vpn.Interop._MBVpnLicenseStateEnum)MBVpnLicenseState.NO_LICENSE)
					{
						_eventAggregator.Publish(new PageChanged(PageType.Activated));
					}
					else
					{
						_eventAggregator.Publish(new PageChanged(PageType.License));
					}

				}
				catch (Exception err)
				{
					_log.Error(err, "Unexpected error was encountered while trying to check license state.");
				}
			};
			
			// DoWork catches its own exceptions, so this still runs after a failed check and
			// re-enables the commands.
			bw.RunWorkerCompleted += (sender, e) =>
			{
				bw.Dispose();

				IsCheckingLicense = false;
			};
			bw.RunWorkerAsync();
		}

		private void ExecuteBuyNowCommand()
		{
			IsCheckingLicense = true;

			var bw = new BackgroundWorker();
			bw.DoWork += (sender, e) =>
			{
				try
				{
					// Check runs only when neither link is set. Otherwise the existing links are
					// used as they are.
					if (string.IsNullOrEmpty(_licenseControllerClass.UpgradeLink) && string.IsNullOrEmpty(_licenseControllerClass.RenewLink))
					{
						_licenseControllerClass.Check();
					}
				}
				catch (Exception err)
				{
					_log.Error(err, "Unexpected error was encountered while trying to check license state.");
				}
			};
			bw.RunWorkerCompleted += (sender, e) =>
			{
				bw.Dispose();

				IsCheckingLicense = false;

				{
					// Published after the flag is cleared, whether or not the check ran or
					// succeeded.
					_eventAggregator.Publish(new OpenCartRequested());
				}
			};
			bw.RunWorkerAsync();
		}
	}
}
