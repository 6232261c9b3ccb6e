/*
 * Tests the licence page view model. It covers refused activations and their error dialogs, the
 * key-or-code checks that turn Activate on or off, email and password checks for sign-in, the
 * dialog shown for each controller return code, and the purchase flow on the expired page. Tests
 * either build the whole main window through MainWindowTests.Build, or build a lone
 * PageLicenseViewModel through NewLicensePage. Errors are read the way WPF binding reads them: set
 * the property, then query the string indexer. Activation finishes in the background, so results
 * are polled with WaitFor, which gives up after five seconds.
 */
using System.Security;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Services;
using Draberia.ViewModels;
using Draberia.Vpn.Interop;
using Serilog.Core;
using Xunit;
using static Draberia.Tests.MainWindowTests;
using R = Draberia.Vpn.Interop._MBVpnLicenseControllerReturnCode;

namespace Draberia.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// Each row pairs one input form, an MB code or a dashed licence key, with the title,
        /// message and error code the refusal dialog must carry. Both rows run against the default
        /// MBVpnServiceControllerClass that Build uses.
        /// </summary>
        [Theory]
        [InlineData("MB-ABC123", "MBCodeError", "MBCodeNotFound", "MB403101")]
        [InlineData("ABCDE-FGHJK-MNPQR-ST52A", "LicenseKeyIssue", "KeyNotFound", "MB404102")]
        public void Activation_IsRefusedByTheStandIn_AndShowsTheRefusalDialog(string input, string titleKey, string messageKey, string errorCode)
        {
            // Assert.IsType fails the test unless the default controller and a default
            // FakeRegistry leave the main window on the licence page.
            var mainWindow = Build(new FakeRegistry(), out _);
            var license = Assert.IsType<PageLicenseViewModel>(mainWindow.CurrentPageViewModel);
            // The action parameter moves the wizard to the key entry step. The other tests reach
            // that step by setting CurrentPage to Page2 directly.
            license.ActionCommand.Execute("IHaveLicenseKeyOrMBCode");

            Enter(license, input);
            // Enter's validation must already have enabled Activate. Without it the Execute below
            // would start nothing, and the wait would time out.
            Assert.True(license.ActivateCommand.CanExecute(null));
            license.ActivateCommand.Execute(null);

            // The wait needs both the modal and IsActivating false, so the dialog is checked only
            // after the background activation has finished.
            Assert.True(WaitFor(() => mainWindow.CurrentModalViewModel != null && !license.IsActivating));
            AssertDialog(Assert.IsType<ModalErrorViewModel>(mainWindow.CurrentModalViewModel), titleKey, messageKey, errorCode);
            // A refusal keeps the user on the same licence page instance rather than navigating
            // away.
            Assert.Same(license, mainWindow.CurrentPageViewModel);
        }

        /// <summary>
        /// Dashed keys pass, including one in lowercase with spaces around it. Changing a single
        /// character, either the last one or to a symbol, is refused. "MB-" followed by six
        /// uppercase letters and digits passes, but five characters or a lowercase prefix fail. A
        /// null valid marks empty input.
        /// </summary>
        [Theory]
        [InlineData("ABCDE-FGHJK-MNPQR-ST52A", true)]
        [InlineData("  testk-ey000-00000-01xss ", true)]
        [InlineData("ABCDE-FGHJK-MNPQR-ST52B", false)]
        [InlineData("ABCDE-FGHJK-MNPQR-S!52A", false)]
        [InlineData("MB-ABC123", true)]
        [InlineData("MB-ABC12", false)]
        [InlineData("mb-abc123", false)]
        [InlineData("", null)]
        public void LicenseKeyOrMBCode_ChecksumAndPatternDecideActivate(string input, bool? valid)
        {
            // A plain MBVpnLicenseControllerClass is enough here, because no activation runs and
            // only validation is checked.
            var license = NewLicensePage(new MBVpnLicenseControllerClass(), out _);
            // The page is placed straight on the entry step.
            license.CurrentPage = WizardPage.Page2;

            var error = Enter(license, input);

            // Empty text shows no error, but leaves Activate off.
            Assert.Equal(valid == true, license.ActivateCommand.CanExecute(null));
            // Every rejected input gets the same translated message. Accepted and empty input both
            // get null from the indexer.
            Assert.Equal(valid == false ? TranslationService.GetValue("InvalidLicenseKeyOrMBCode") : null, error);
        }

        /// <summary>
        /// An 8-character password enables sign-in. Seven characters give InvalidPassword. An empty
        /// password or an empty email shows no error but still blocks sign-in. A missing domain
        /// ending, a trailing dot, two at signs or a display-name form each give InvalidEmail.
        /// </summary>
        [Theory]
        [InlineData("user@example.com", 8, null, null, true)]
        [InlineData("user@example.com", 7, null, "InvalidPassword", false)]
        [InlineData("user@example.com", 0, null, null, false)]
        [InlineData("", 8, null, null, false)]
        [InlineData("user@example", 8, "InvalidEmail", null, false)]
        [InlineData("user@example.", 8, "InvalidEmail", null, false)]
        [InlineData("us@er@example.com", 8, "InvalidEmail", null, false)]
        [InlineData("User <user@example.com>", 8, "InvalidEmail", null, false)]
        public void SignIn_ValidatesEmailAndPassword(string email, int passwordLength, string emailErrorKey, string passwordErrorKey, bool canSignIn)
        {
            var license = NewLicensePage(new MBVpnLicenseControllerClass(), out _);
            // The password is built one character at a time into a SecureString, which is the type
            // the view model's Password takes.
            var password = new SecureString();
            for (var i = 0; i < passwordLength; i++)
                password.AppendChar('p');

            // As WPF does: set each box's value, then ask the indexer for its error.
            license.Email = email;
            var emailError = license["Email"];
            license.Password = password;
            var passwordError = license["Password"];

            // Rows with no error pass a null key. For them the test expects GetValue(null) to
            // equal the indexer's no-error value.
            Assert.Equal(TranslationService.GetValue(emailErrorKey), emailError);
            Assert.Equal(TranslationService.GetValue(passwordErrorKey), passwordError);
            Assert.Equal(canSignIn, license.SignInCommand.CanExecute(null));
        }

        /// <summary>
        /// Each row sets the controller's return code and expects a dialog title, message and error
        /// code. BadConfigError is the only row with no error code.
        /// </summary>
        [Theory]
        [InlineData(R.MBVpnLicenseControllerKeyBlacklisted, "LicenseKeyInactive", "KeyBlacklisted", "MB403100")]
        [InlineData(R.MBVpnLicenseControllerKeyRefunded, "LicenseKeyInactive", "KeyRefunded", "MB403105")]
        [InlineData(R.MBVpnLicenseControllerKeyDisabled, "LicenseIssue", "KeyDisabled", "MB403106")]
        [InlineData(R.MBVpnLicenseControllerKeyExpired, "LicenseKeyExpired", "KeyExpired", "MB403102")]
        [InlineData(R.MBVpnLicenseControllerProductMismatch, "LicenseKeyIssue", "ProductMismatch", "MB403103")]
        [InlineData(R.MBVpnLicenseControllerNoRouteToServerError, "NetworkError", "NetworkConnectionError", "MB404104")]
        [InlineData(R.MBVpnLicenseControllerBadConfigError, "NetworkError", "BadProxyError", null)]
        [InlineData(R.MBVpnLicenseControllerGeneralError, "Error", "UnknownError", "MB404103")]
        [InlineData(R.MBVpnLicenseControllerLicenseAlreadyInUse, "NoAvailableDevices", "NoAvailableDevicesMessage", "MB403101")]
        public void ActivationReturnCode_ShowsItsDialog(R code, string titleKey, string messageKey, string errorCode)
        {
            // The FakeLicenseController's Answer is the code that activation gets back. The
            // aggregator is kept because no main window exists here to hold the dialog, so it is
            // caught from ModalOpenEvent.
            var license = NewLicensePage(new FakeLicenseController { Answer = code }, out var aggregator);
            ModalErrorViewModel error = null;
            // The handler stores the dialog, and WaitFor below polls until it has been set.
            aggregator.Subscribe<ModalOpenEvent>(e => error = e.ModalViewModel as ModalErrorViewModel);
            license.CurrentPage = WizardPage.Page2;
            // This key passes validation, as in the first row of
            // LicenseKeyOrMBCode_ChecksumAndPatternDecideActivate, so Activate is enabled.
            Enter(license, "ABCDE-FGHJK-MNPQR-ST52A");

            license.ActivateCommand.Execute(null);

            Assert.True(WaitFor(() => error != null));
            AssertDialog(error, titleKey, messageKey, errorCode);
            // Only the device limit offers the account link.
            Assert.Equal(code == R.MBVpnLicenseControllerLicenseAlreadyInUse, error.IsButtonVisible);
        }

        /// <summary>
        /// The test goes back from the licence page to the expired page. It checks that Buy Now
        /// publishes OpenCartRequested, and that Completed My Purchase re-checks the licence and
        /// returns to the licence page.
        /// </summary>
        [Fact]
        public void ExpiredPage_BuyNowOpensTheCart_CompletedPurchaseReturnsToLicense()
        {
            var mainWindow = Build(new FakeRegistry(), out var aggregator);
            var cartRequested = false;
            aggregator.Subscribe<OpenCartRequested>(e => cartRequested = true);
            var license = Assert.IsType<PageLicenseViewModel>(mainWindow.CurrentPageViewModel);
            // Back must be visible on the licence page, or the "back" step below would not be one
            // a user could take.
            Assert.True(license.IsBackVisible);
            license.ActionCommand.Execute("back");
            var expired = Assert.IsType<PageLicenseExpiredViewModel>(mainWindow.CurrentPageViewModel);

            expired.BuyNowCommand.Execute(null);
            // The wait also requires IsCheckingLicense to be false, so the next command starts
            // while no check is in progress.
            Assert.True(WaitFor(() => cartRequested && !expired.IsCheckingLicense));

            // The stand-in still refuses after the check, so the licence page comes back.
            expired.CompletedMyPurchaseCommand.Execute(null);
            Assert.True(WaitFor(() => mainWindow.CurrentPageViewModel is PageLicenseViewModel && !expired.IsCheckingLicense));
        }

        /// <summary>
        /// Builds a licence page without a main window. UseThreadPoolForWorkers must run first so
        /// BackgroundWorker completions go to the pool instead of xunit's context.
        /// </summary>
        private static PageLicenseViewModel NewLicensePage(MBVpnLicenseController licenseController, out EventAggregator aggregator)
        {
            UseThreadPoolForWorkers();
            aggregator = new EventAggregator();
            // Logger.None discards all log output.
            return new PageLicenseViewModel(Logger.None, aggregator, licenseController, new MBVpnServiceControllerClass(), new FakeRegistry());
        }

        /// <summary>
        /// Title and message are compared with their translated keys. The error code is compared as
        /// given, null included.
        /// </summary>
        private static void AssertDialog(ModalErrorViewModel error, string titleKey, string messageKey, string errorCode)
        {
            Assert.Equal(TranslationService.GetValue(titleKey), error.Title);
            Assert.Equal(TranslationService.GetValue(messageKey), error.Message);
            Assert.Equal(errorCode, error.ErrorCode);
        }

        // Types into the licence key box as WPF does: sets the value, then asks for its error.
        private static string Enter(PageLicenseViewModel license, string input)
        {
            // The property must be set first, because the indexer reports the error for the
            // current value.
            license.LicenseKeyOrMBCode = input;
            return license["LicenseKeyOrMBCode"];
        }
    }
}
