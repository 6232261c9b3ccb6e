using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Extensions;
using Draberia.Interfaces;
using Draberia.Model;
using Draberia.Services;
using Draberia.Vpn.Interop;
using Newtonsoft.Json;
using Serilog;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace Draberia.ViewModels
{
    partial class PageLicenseViewModel : ObservableObject, IDataErrorInfo
    {
        #region Private Fields
        private readonly ILogger _log;
        private readonly IEventAggregator _eventAggregator;
        private readonly MBVpnLicenseController _licenseController;
        private readonly MBVpnServiceController _serviceController;
        private readonly IRegistryService _registryService;
        private WizardPage _currentPage;
        private bool _isActivating;
        private string _email;
        private bool _isValidEmail;
        private SecureString _password;
        private bool _isValidPassword;
        private string _licenseKeyOrMBCode;
        private ActivationType _activationType;
        private RelayCommand _activateCommand;
        private RelayCommand _signInCommand;
        private RelayCommand<string> _actionCommand;

        /// <summary>
        /// This charset holds 31 symbols: A-Z without I, L and O, plus the digits 2-9. Its order
        /// fixes the checksum characters, so reordering it makes every existing key fail
        /// validation.
        /// </summary>
        private const string _keyCharset = "ABCDEFGHJKMNPQRSTUVWXYZ23456789";
        /// <summary>
        /// Only the 17 body characters are checked against this set. The three check characters are
        /// instead matched against symbols taken from _keyCharset.
        /// </summary>
        private const string _allowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890";
        #endregion
        #region Constructors
        /// <summary>
        /// Page License ViewModel Constructor
        /// </summary>
        /// <param name="logger">Logging</param>
        /// <param name="eventAggregator">Event Aggregator</param>
        /// <param name="licenseController">License Controller</param>
        /// <param name="serviceController">Service Controller</param>
        /// <param name="registryService">Registry Service</param>
        internal PageLicenseViewModel(ILogger logger, IEventAggregator eventAggregator, MBVpnLicenseController licenseController, MBVpnServiceController serviceController, IRegistryService registryService)
        {
            _log = logger.ForContext<PageLicenseViewModel>();
            _eventAggregator = eventAggregator;
            _serviceController = serviceController;
            _licenseController = licenseController;
            _registryService = registryService;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Current page being shown to the user
        /// </summary>
        public WizardPage CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        /// <summary>
        /// Property to control whether the back button is visible on the page or not
        /// </summary>
        public bool IsBackVisible
        {
            // Going back is offered only when the license is deactivated or expired.
            get { return _licenseController.LicenseState == _MBVpnLicenseStateEnum.MBVpnLicenseStateDeactivated || _licenseController.LicenseState == _MBVpnLicenseStateEnum.MBVpnLicenseStateExpired; }
        }

        /// <summary>
        /// Property to bind to the Email textbox 
        /// </summary>
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;

                // for some reason, WPF is binding modified textbox to both fields on the screen. As a work-around, resetting LicenseKeyOrMBCode after Email value changes.
                if(CurrentPage == WizardPage.Page1)
                    LicenseKeyOrMBCode = string.Empty;

                OnPropertyChanged("Email");
            }
        }

        /// <summary>
        /// Property to bind to the Password textbox
        /// </summary>
        public SecureString Password
        {
            get { return _password; }
            set
            {
                _password = value;

                // for some reason, WPF is binding modified textbox to both fields on the screen. As a work-around, resetting LicenseKeyOrMBCode after Password value changes.
                if (CurrentPage == WizardPage.Page1)
                    LicenseKeyOrMBCode = string.Empty;

                OnPropertyChanged("Password");
                // Changing the password refreshes the Sign In state even before validation runs.
                _signInCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Property to bind to the License Key/MB Code textbox 
        /// </summary>
        public string LicenseKeyOrMBCode
        {
            get { return _licenseKeyOrMBCode; }
            set
            {
                // A null value throws at Trim. Trimming means stray spaces around a pasted key do
                // not affect validation.
                _licenseKeyOrMBCode = value.Trim();

                // Entering a key on Page2 clears the sign-in fields, and Email/Password clear this
                // field only on Page1. Each setter clears the other side only on its own page, so
                // the setters never call each other in a loop.
                if (CurrentPage == WizardPage.Page2)
                {
                    Email = string.Empty;
                    Password = new SecureString();
                }

                OnPropertyChanged("LicenseKeyOrMBCode");
            }
        }

        /// <summary>
        /// isActivating property is set to true when the app is authenticating the Email and Password / License Key / MB Code
        /// </summary>
        public bool IsActivating
        {
            get { return _isActivating; }
            set
            {
                _isActivating = value;
                OnPropertyChanged("IsActivating");
                OnPropertyChanged("ActivateContent");
                OnPropertyChanged("SignInContent");
                _activateCommand?.RaiseCanExecuteChanged();
                _signInCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// String to bind to the Activate button text so it changes based on the authentication status.
        /// </summary>
        public string ActivateContent
        {
            get
            {
                if (!IsActivating)
                    return TranslationService.GetValue("Activate");
                else
                    return TranslationService.GetValue("Activating");
            }
        }

        /// <summary>
        /// String to bind to the Sign In button text 
        /// </summary>
        public string SignInContent
        {
            get
            {
                if (!IsActivating)
                    return TranslationService.GetValue("SignIn");
                else
                    return TranslationService.GetValue("SigningIn");
            }
        }

        /// <summary>
        /// Commant to bind to the Sign In button click event
        /// </summary>
        public ICommand SignInCommand
        {
            get
            {
                return _signInCommand ?? (_signInCommand = new RelayCommand(ExecuteSignInCommand,
                    () => _isValidEmail && _isValidPassword && !IsActivating));
            }
        }

        /// <summary>
        /// Commant to bind to the Activate button click event
        /// </summary>
        public ICommand ActivateCommand
        {
            get
            {
                return _activateCommand ?? (_activateCommand = new RelayCommand(ExecuteActivateCommand,
                    () => _activationType != ActivationType.NotDefined && !IsActivating));
            }
        }

        /// <summary>
        /// Action command for each hyperlink on the dialog
        /// </summary>
        public ICommand ActionCommand
        {
            get
            {
                return _actionCommand ?? (_actionCommand = new RelayCommand<string>(ExecuteActionCommand));
            }
        }

        /// <see cref="IDataErrorInfo.Error" />
        public string Error { get { return null; } }  // this is not used by WPF as we are using the item indexer

        /// <summary>
        /// COntrols the Email, Password and LicenseorMBCode validation
        /// </summary>
        public string this[string propertyName]
        {
            // WPF calls this indexer for validation. It has side effects: it recomputes
            // _activationType, _isValidEmail and _isValidPassword, and refreshes the button
            // states. The commands' CanExecute checks rely on it having run.
            get
            {
                // is this for the LicenseKeyorMBCode property?
                if (propertyName == "LicenseKeyOrMBCode" && LicenseKeyOrMBCode != null)
                {
                    // find the activation type i.e. license key or mb code
                    FindActivationType();

                    // update activate button state
                    _activateCommand?.RaiseCanExecuteChanged();

                    // if the license key or mb code is not valid, show error message in red below the textbox
                    if (_activationType == ActivationType.NotDefined && !string.IsNullOrEmpty(LicenseKeyOrMBCode))
                    {
                        return TranslationService.GetValue("InvalidLicenseKeyOrMBCode");
                    }
                }

                // is this for the Email property?
                if (propertyName == "Email" && Email != null)
                {
                    // validate email entered
                    _isValidEmail = IsValidEmail(Email);

                    // update sign in button state
                    _signInCommand?.RaiseCanExecuteChanged();

                    // if the email entered is not valid, show error message in red below the textbox
                    if (!_isValidEmail && !string.IsNullOrEmpty(Email))
                    {
                        return TranslationService.GetValue("InvalidEmail");
                    }
                }

                // is this for the Password property?
                if (propertyName == "Password" && Password != null)
                {
                    // validate password entered
                    _isValidPassword = Password?.Length >= 8;

                    // update sign in button state
                    _signInCommand?.RaiseCanExecuteChanged();

                    // if password entered is not valid, show error message in red below the textbox
                    if (!_isValidPassword && Password?.Length != 0)
                    {
                        return TranslationService.GetValue("InvalidPassword");
                    }
                }

                // no issues with the property, return null.
                return null;
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Gets the activation type by validating the license key or the MB Code entered.
        /// </summary>
        private void FindActivationType()
        {
            // The license key test runs first, so text that passes the checksum is always treated
            // as a key. Anything else must match the MB code pattern, or it is NotDefined.
            if (IsValidLicenseKey(LicenseKeyOrMBCode))
                _activationType = ActivationType.ByLicenseyKey;
            else if (IsValidMBCode(LicenseKeyOrMBCode))
                _activationType = ActivationType.ByMBCode;
            else
                _activationType = ActivationType.NotDefined;
        }
        /// <summary>
        /// Executes the signin command by authenticating with Draberia cloud and then activating the returned license.
        /// </summary>
        private void ExecuteSignInCommand()
        {
            // show authenticating spinner 
            IsActivating = true;

            BackgroundWorker bw = new BackgroundWorker();
            // DoWork runs on a thread-pool thread. A null or empty token leaves e.Result null, so
            // no activation is attempted.
            bw.DoWork += (sender, e) =>
            {
                var token = GetToken();
                if (!string.IsNullOrEmpty(token))
                    e.Result = GetLicense(token);
            };

            // BackgroundWorker raises this event on the context that started it, which is the UI
            // thread here, so bound properties can be set directly.
            bw.RunWorkerCompleted += (sender, e) =>
            {
                bw.Dispose();

                // hide authenticating spinner
                IsActivating = false;

                // If a valid license is returned from the authentication process, activate the license.
                if (e.Result != null)
                    ActivateLicenseKey(e.Result as string, _MBVpnLicenseRedeemMethod.ID_LICENSE_REDEEM_METHOD_HOLOCRON);
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Executes the activate command by activating the license using the license key or MB Code entered.
        /// </summary>
        private void ExecuteActivateCommand()
        {
            // if the text entered is valid license key, activate by license key
            if (_activationType == ActivationType.ByLicenseyKey)
                ActivateLicenseKey(LicenseKeyOrMBCode, _MBVpnLicenseRedeemMethod.ID_LICENSE_REDEEM_METHOD_KEYSTONE);
            
            // if the text entered is valid MB Code, activate by MB Code
            else if (_activationType == ActivationType.ByMBCode)
                ActivateMBCode(LicenseKeyOrMBCode);

            // this should never happen. Log a message if it does.
            else
                _log.Error("Activate button clicked without entering a valid license key or MB Code. This should never happen.");
        }

        /// <summary>
        /// Activates the license using the license key and the redeem method passed.
        /// </summary>
        /// <param name="licenseKey">key to use for activation</param>
        /// <param name="redeemMethod">method used to generate the license key</param>
        private void ActivateLicenseKey(string licenseKey, _MBVpnLicenseRedeemMethod redeemMethod)
        {
            // show activating spinner
            IsActivating = true;

            // use background worker to activate the license key
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += (sender, e) => 
            {
                try
                {
                    e.Result = (_licenseController as IMBVpnLicenseControllerV5).ActivateV2(licenseKey, redeemMethod);
                }
                catch (Exception exception)
                {
                    _log.Error(exception, "Unexpected error was encountered while trying to activate the license.");
                    // Any exception is turned into GeneralError, so the completion handler can
                    // always unbox e.Result as a return code.
                    e.Result = _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerGeneralError;
                }
            };

            // Both activation paths share one completion handler, which clears the spinner and
            // shows any error.
            worker.RunWorkerCompleted += (sender, e) => ActivationRunWorkerCompleted(sender, e);

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Activates the license using the MB Code passed
        /// </summary>
        /// <param name="MBCode">MB Code to use for activation</param>
        private void ActivateMBCode(string MBCode)
        {
            // show activating spinner
            IsActivating = true;

            // use background worker to activate the MB Code
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += (sender, e) =>
            {
                try
                {
                    // remove the MB prefix
                    if (MBCode.StartsWith("MB-"))
                        MBCode = MBCode.Remove(0, 3);

                    // activate license
                    e.Result =(_licenseController as IMBVpnLicenseControllerV5).ActivateOneTimeCode(MBCode);
                }
                catch (Exception exception)
                {
                    _log.Error(exception, "Unexpected error was encountered while trying to activate the MB Code.");
                    e.Result = _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerGeneralError;
                }
            };

            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ActivationRunWorkerCompleted);

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// runWorker Activation completed event handler. Shows modal pop-up to the user if an error is returned by the cloud function.
        /// </summary>
        private void ActivationRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // default error message
            string errorMsg = string.Empty;

            // default the additional info
            string additionalInfo = string.Empty;

            // default Error Code
            string errorCode = null;

            // Additional button text
            string additionalButtonText = null;

            // Additional button link
            string additionalButtonLink = null;

            // store the result of activation
            _MBVpnLicenseControllerReturnCode result = (_MBVpnLicenseControllerReturnCode)e.Result;

            // based on the response, update error messages.
            switch (result)
            {
                // activated successfully
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerSuccess:

                    _log.Information($"Activation completed successfully and returned code {(int)result}.");

                    // move to success page
                    _eventAggregator.Publish(new PageChanged(PageType.Activated));

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerKeyBlacklisted:

                    errorMsg = TranslationService.GetValue("LicenseKeyInactive");
                    additionalInfo = TranslationService.GetValue("KeyBlacklisted");
                    errorCode = "MB403100";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerKeyRefunded:

                    errorMsg = TranslationService.GetValue("LicenseKeyInactive");
                    additionalInfo = TranslationService.GetValue("KeyRefunded");
                    errorCode = "MB403105";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerKeyNotValid:
   
                    // KeyNotValid is reported differently depending on whether the current text
                    // was classified as an MB code or as a license key.
                    if (_activationType == ActivationType.ByMBCode)
                    {
                        errorMsg = TranslationService.GetValue("MBCodeError");
                        additionalInfo = TranslationService.GetValue("MBCodeNotFound");
                        errorCode = "MB403101";
                    }
                    else
                    {
                        errorMsg = TranslationService.GetValue("LicenseKeyIssue");
                        additionalInfo = TranslationService.GetValue("KeyNotFound");
                        errorCode = "MB404102";
                    }

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerKeyDisabled:

                    errorMsg = TranslationService.GetValue("LicenseIssue");
                    additionalInfo = TranslationService.GetValue("KeyDisabled");
                    errorCode = "MB403106";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerKeyBadFormat:

                    errorMsg = TranslationService.GetValue("LicenseKeyIssue");
                    additionalInfo = TranslationService.GetValue("BadKeyFormat");
                    errorCode = "MB404102";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerKeyExpired:

                    errorMsg = TranslationService.GetValue("LicenseKeyExpired");
                    additionalInfo = TranslationService.GetValue("KeyExpired");
                    errorCode = "MB403102";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerKeyAbuse:

                    errorMsg = TranslationService.GetValue("LicenseIssue");
                    additionalInfo = TranslationService.GetValue("KeyAbused");
                    errorCode = "MB403101";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerProductMismatch:

                    errorMsg = TranslationService.GetValue("LicenseKeyIssue");
                    additionalInfo = TranslationService.GetValue("ProductMismatch");
                    errorCode = "MB403103";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerGeneralCommError:

                    errorMsg = TranslationService.GetValue("NetworkError");
                    additionalInfo = TranslationService.GetValue("NetworkGeneralError");
                    errorCode = "MB404104";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerNoRouteToServerError:

                    errorMsg = TranslationService.GetValue("NetworkError");
                    additionalInfo = TranslationService.GetValue("NetworkConnectionError");
                    errorCode = "MB404104";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerUnableToVerifyInstallation:

                    errorMsg = TranslationService.GetValue("LicenseIssue");
                    additionalInfo = TranslationService.GetValue("InstallationNotFound");
                    errorCode = "MB404101";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerEntitlementNotFound:

                    errorMsg = TranslationService.GetValue("LicenseIssue");
                    additionalInfo = TranslationService.GetValue("EntitlementNotFound");
                    errorCode = "MB404102";

                    break;
                // BadConfigError and SSLNotTrustedError set no errorCode, so their dialog shows no
                // support code.
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerBadConfigError:

                    errorMsg = TranslationService.GetValue("NetworkError");
                    additionalInfo = TranslationService.GetValue("BadProxyError");

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerGeneralError:

                    errorMsg = TranslationService.GetValue("Error");
                    additionalInfo = TranslationService.GetValue("UnknownError");
                    errorCode = "MB404103";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerLicenseAlreadyInUse:

                    errorMsg = TranslationService.GetValue("NoAvailableDevices");
                    additionalInfo = TranslationService.GetValue("NoAvailableDevicesMessage");
                    errorCode = "MB403101";

                    additionalButtonText = TranslationService.GetValue("ManageAccount");
                    additionalButtonLink = "https://account.example/";

                    break;
                case _MBVpnLicenseControllerReturnCode.MBVpnLicenseControllerSSLNotTrustedError:

                    errorMsg = TranslationService.GetValue("SslError");
                    additionalInfo = TranslationService.GetValue("SslErrorMessage");

                    break;
            }

            // if an error message is present, show an error pop-up
            if (!string.IsNullOrEmpty(errorMsg) || !string.IsNullOrEmpty(additionalInfo))
            {             
                // Failures are logged with the numeric return code and the untranslated details
                // text.
                _log.Error($"Activation failed and returned code {(int)result}. {additionalInfo}");               // Event Log it

                // Show modal error dialog
                _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(_eventAggregator, errorMsg, additionalInfo, errorCode, additionalButtonText, additionalButtonLink)));
            }

            // hide activating spinner
            IsActivating = false;
        }

        /// <summary>
        /// Executes hyperlink action command for each hyperlink on the page
        /// </summary>
        private void ExecuteActionCommand(string parameter)
        {
            switch (parameter)
            {
                /* 
                 * Support Links 
                 */
                // Open the Forgot Password page
                case "forgotpassword":
                    // Each parameter string must match the CommandParameter used in the view
                    // exactly, including case. An unknown value does nothing.
                    _eventAggregator.Publish(new OpenUrlEvent("https://account.example/en/forgot-password"));
                    break;
                // Open the "Buy Privacy VPN" page
                case "nosubscription":
                    _eventAggregator.Publish(new OpenUrlEvent("https://links.example/link/vpn"));
                    break;
                // Open the "Create Draberia Account" page
                case "noaccount":
                    _eventAggregator.Publish(new OpenUrlEvent("https://account.example/en/register"));
                    break;
                // Open the "Find my premium license key" page
                case "findlicensekey":
                    _eventAggregator.Publish(new OpenUrlEvent("https://support.example/hc/en-us/articles/find-my-premium-license-key"));
                    break;
                // Open the "What is an MB Code" page
                case "WhatIsAnMBCode":
                    _eventAggregator.Publish(new OpenUrlEvent("https://links.example/support/privacy/windows/mb-code"));
                    break;
                /* 
                 * Bottom Action Links
                 */
                // Show page 2 (license key or MB Code)
                case "IHaveLicenseKeyOrMBCode":
                    // Switching pages changes which setter clears the other input.
                    CurrentPage = WizardPage.Page2;
                    break;
                // Show page 1 (email and password)
                case "BackToSignIn":
                    CurrentPage = WizardPage.Page1;
                    break;
                // Show the not licensed page
                case "back":
                    // "back" leaves the license page altogether.
                    _eventAggregator.Publish(new PageChanged(PageType.LicenseExpired));
                    break;
            }
         }

        /// <summary>
        /// Check whether the Email address entered is valid format or not
        /// </summary>
        /// <param name="input">Email Address</param>
        /// <returns>true if it is valid, false otherwise"</returns>
        private bool IsValidEmail(string input)
        {
            // shortcut
            if (string.IsNullOrWhiteSpace(input))
                return false;

            // Not exactly one @ then return false
            if (input.Count(c => c == '@') != 1)
                return false;

            // get the index of "@" within the Email
            var at = input.IndexOf("@", StringComparison.Ordinal);

            // The last dot must come after the single "@" and must not be the final character, so
            // "a@b" and "a@b." are both rejected.
            var lastDot = input.LastIndexOf(".", StringComparison.Ordinal);

            if (lastDot < at)
                return false; // . should be after @

            // A trailing dot is rejected before MailAddress parsing is attempted.
            if (lastDot == input.Length - 1)
                return false;

            try
            {
                var addr = new MailAddress(input);
                // The parsed address must equal the input exactly. This rejects forms MailAddress
                // accepts but that are not a bare address, such as a display name with angle
                // brackets.
                return addr.Address == input;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Check whether the License Key entered is valid format or not
        /// </summary>
        /// <param name="value">License Key</param>
        /// <returns>true if it is valid, false otherwise"</returns>      
        private bool IsValidLicenseKey(string value)
        {
            try
            {
                // Clean the value
                var key = value.ToUpper().Replace("-", "");
                if (key.Length != 20)
                    return false;

                // Check the key
                var keyBody = key.Substring(0, 17);
                // Except works as a set difference, so repeated characters don't matter. The only
                // question is whether any body character falls outside _allowedChars.
                if (keyBody.Except(_allowedChars).Any())
                    return false;

                // Keystone v2 style checksum
                var keyCheck = key.Substring(17, 3);
                var s = keyBody.MD5().Substring(0, 8);
                // Only the first 8 characters of the hash are read as a hexadecimal UInt32. If
                // they are not valid hex, Convert throws and the catch below reports the key as
                // invalid.
                var keyHash = Convert.ToUInt32(s, 16) % 29791;
                // These are the base-31 digits, most significant first. For example, keyHash 1000
                // gives 1000 / 961 = 1, then (1000 % 961) / 31 = 39 / 31 = 1, then 39 % 31 = 8,
                // which maps to "BBJ".
                var keyHashBase32 = new[] { keyHash / (31 * 31), (keyHash % (31 * 31)) / 31, (keyHash % (31 * 31)) % 31 };
                var checkTest = $"{_keyCharset[(int)keyHashBase32[0]]}{_keyCharset[(int)keyHashBase32[1]]}{_keyCharset[(int)keyHashBase32[2]]}";
                if (keyCheck != checkTest)
                    return false;

                // License key is valid
                return true;
            }
            catch (Exception exception)
            {
                _log.Error(exception, "Failed to validate the license key.");
                return false;
            }
        }

        /// <summary>
        /// Check whether the MB code entered is valid format or not
        /// </summary>
        /// <param name="value">MB code</param>
        /// <returns>true if it is valid, false otherwise"</returns>
        private bool IsValidMBCode(string value)
        {
            try
            {
                // The match is case-sensitive and anchored. It needs an upper-case "MB-" followed
                // by at least six digits or upper-case letters, so "MB-ABC123" matches but
                // "mb-abc123" does not.
                return Regex.Match(value, @"^MB-[0-9A-Z]{6,}$").Success;
            }
            catch (Exception exception)
            {
                _log.Error(exception, "Failed to validate the MB Code.");
                return false;
            }
        }
        /// <summary>
        /// Method to use the credentails the user entered in the sign-in page (email and password) 
        /// </summary>
        /// <returns>user token, or null</returns>
        private string GetToken()
        {
            try
            {
                // create request object

                // url for staging environment
                const string stagingSsoServer = "https://sso-staging.example/auth";

                // url for production environment
                const string prodSsoServer = "https://sso.example/auth";

                // The staging server is chosen only when Staging is exactly "yes". Any other
                // value, or a missing controller, selects production.
                var request = (HttpWebRequest)WebRequest.Create(_licenseController?.Staging == "yes" ? stagingSsoServer : prodSsoServer);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.UserAgent = "Draberia Privacy/" + _serviceController?.ProductVersion;

                var userName = Email;
                // The password leaves the SecureString here as plain text, because it has to go
                // into the JSON body.
                var password = Password.ToUnsecureString();
                var generateHolocronUserToken = true;

                //create post data
                var postData = JsonConvert.SerializeObject(new { email = userName, password = password, generate_holocron_token = generateHolocronUserToken });

                //get request stream
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    //write postdata to request stream
                    streamWriter.Write(postData);
                }

                // get response and receive the data
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        var tokenData = JsonConvert.DeserializeObject<TokenData>(streamReader.ReadToEnd());

                        // The token is used only when the service reports success. Otherwise this
                        // method returns null.
                        if (tokenData.Success)
                            return tokenData.Auth.HolocronUserToken;
                        else
                        {
                            // Only the listed error values open a dialog. Any other error returns
                            // null silently, and the spinner simply stops.
                            if (tokenData.Error == "invalid_credentials" || tokenData.Error == "empty_password")
                            {
                                _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(_eventAggregator, TranslationService.GetValue("SignInFailed"), TranslationService.GetValue("SignInFailedMessage"), "MB405108")));
                            }
                            else if (tokenData.Error == "access_locked")
                            {
                                _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(_eventAggregator, TranslationService.GetValue("AccountLocked"), TranslationService.GetValue("AccountLockedMessage"), "MB405100")));
                            }
                            else if (tokenData.Error == "account_set_up_disabled" || tokenData.Error == "account_set_up_required")
                            {
                                // An account-setup error shows the pending dialog only for the
                                // provisioned and pre_provisioned statuses.
                                if (tokenData.Details.UserStatus == "provisioned" || tokenData.Details.UserStatus == "pre_provisioned")
                                {
                                    _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(_eventAggregator, TranslationService.GetValue("AccountPending"), TranslationService.GetValue("AccountPendingMessage"), "MB405101")));
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error(exception, "Authentication failed.");

                // pop up error if an error is returned by the authentication service
                _eventAggregator.Publish(new ModalOpenEvent(new ModalErrorViewModel(_eventAggregator, TranslationService.GetValue("NetworkError"), TranslationService.GetValue("NetworkConnectionError"), "MB404104")));
            }
            return null;
        }
        #endregion
        #region Activation Type ENUM
        /// <summary>
        /// The license activation type can be either the the license key or the MB Code.
        /// </summary>
        private enum ActivationType
        {
            /// <summary>
            /// NotDefined keeps Activate disabled and is also the state for empty text.
            /// </summary>
            NotDefined,
            ByLicenseyKey,
            ByMBCode
        };
        #endregion
    }
}
