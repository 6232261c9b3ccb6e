/*
 * Tests the new-device wizard view model. It covers navigation for each OS, back navigation, a
 * refused code request and the remaining-devices text. Each test instance has its own aggregator
 * and records every PageChanged and ModalOpenEvent published on it. Modal events are added under a
 * lock because they can arrive from background work while the test thread reads the list. The view
 * model uses the LicenseController of a new MBVpnServiceControllerClass unless a
 * FakeLicenseController is passed in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Services;
using Draberia.ViewModels;
using Draberia.Vpn.Interop;
using Serilog.Core;
using Xunit;

namespace Draberia.Tests
{
    public class NewDeviceTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the aggregator and both lists start empty
        /// every time.
        /// </summary>
        private readonly EventAggregator _aggregator = new EventAggregator();
        private readonly List<PageChanged> _pages = new List<PageChanged>();
        private readonly List<ModalOpenEvent> _modals = new List<ModalOpenEvent>();

        public NewDeviceTests()
        {
            _aggregator.Subscribe<PageChanged>(e => _pages.Add(e));
            // This lock pairs with ModalShown, which reads the count under the same lock.
            _aggregator.Subscribe<ModalOpenEvent>(e => { lock (_modals) _modals.Add(e); });
        }

        private PageNewDeviceViewModel NewViewModel(MBVpnLicenseController licenseController = null) =>
            new PageNewDeviceViewModel(Logger.None, _aggregator, licenseController ?? new MBVpnServiceControllerClass().LicenseController);

        /// <summary>
        /// Uses the same five-second limit and 20 ms polling as MainWindowTests.WaitFor, timed here
        /// with a Stopwatch.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(5))
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        private bool ModalShown()
        {
            lock (_modals) return _modals.Count > 0;
        }

        [Fact]
        public void Job_WindowsGoesToCodePageAndRefusedCodeShowsError()
        {
            var vm = NewViewModel();

            // "Win" picks the OS and moves to page 2. The second call, with no parameter, moves on
            // to page 3, and reaching page 3 leads to the error dialog the test waits for.
            vm.NextCommand.Execute("Win");
            vm.NextCommand.Execute(null);

            Assert.Equal(WizardPage.Page3, vm.CurrentPage);
            Assert.True(WaitFor(ModalShown));
            // The list is read without the lock only after WaitFor has seen it filled.
            Assert.IsType<ModalErrorViewModel>(_modals[0].ModalViewModel);
        }

        /// <summary>
        /// Desktop systems go on to a third page, and page 2's button reads Next. Phones finish on
        /// page 2, and the button reads Done.
        /// </summary>
        [Theory]
        [InlineData("Win", OsType.Win, "Next", WizardPage.Page3)]
        [InlineData("Mac", OsType.Mac, "Next", WizardPage.Page3)]
        [InlineData("Android", OsType.Android, "Done", WizardPage.Page2)]
        [InlineData("Ios", OsType.Ios, "Done", WizardPage.Page2)]
        public void Next_MovesPerOs(string parameter, OsType os, string buttonKey, WizardPage lastPage)
        {
            var vm = NewViewModel();

            vm.NextCommand.Execute(parameter);

            Assert.Equal(WizardPage.Page2, vm.CurrentPage);
            Assert.Equal(os, vm.SelectedOs);
            Assert.Equal(TranslationService.GetValue(buttonKey), vm.Step2NextOrDoneButtonText);

            vm.NextCommand.Execute(null);

            Assert.Equal(lastPage, vm.CurrentPage);
            // Phones are done after the link page and go back to Settings' About tab.
            Assert.Equal(lastPage == WizardPage.Page2, _pages.Exists(p => p.PageType == PageType.Settings && p.PageIndex == 2));
        }

        /// <summary>
        /// Back from page 1 leaves the wizard for Settings at tab index 2. Back from a later page
        /// steps back one page.
        /// </summary>
        [Theory]
        [InlineData(WizardPage.Page1, WizardPage.Page1, true)]
        [InlineData(WizardPage.Page2, WizardPage.Page1, false)]
        [InlineData(WizardPage.Page3, WizardPage.Page2, false)]
        public void Back_MovesPerPage(WizardPage from, WizardPage expected, bool toSettings)
        {
            var vm = NewViewModel();
            vm.CurrentPage = from;

            vm.BackCommand.Execute(null);

            Assert.Equal(expected, vm.CurrentPage);
            Assert.Equal(toSettings, _pages.Exists(p => p.PageType == PageType.Settings && p.PageIndex == 2));
        }

        [Fact]
        public void GenerateNewCode_Refused_ShowsErrorAndStartsNoCountdown()
        {
            var vm = NewViewModel();
            vm.CurrentPage = WizardPage.Page3;

            // The code request is refused, so no code is stored, the countdown never starts and
            // the page does not change.
            vm.MBCodeCommand.Execute(null);

            Assert.True(WaitFor(() => ModalShown() && !vm.IsMBCodeGenerating));
            // Exactly one error dialog is expected.
            Assert.Single(_modals);
            Assert.IsType<ModalErrorViewModel>(_modals[0].ModalViewModel);
            Assert.Null(vm.MbCode);
            Assert.Equal(TimeSpan.Zero, vm.ProgressSeconds);
            Assert.Equal(WizardPage.Page3, vm.CurrentPage);
        }

        /// <summary>
        /// No free seats gives null. One free seat uses the singular key and more than one uses the
        /// plural key, each formatted with purchased minus used, for example 5 − 1 = 4.
        /// </summary>
        [Theory]
        [InlineData(3, 3, null)]
        [InlineData(3, 2, "DeviceRemaining")]
        [InlineData(5, 1, "DevicesRemaining")]
        public void RemainingDevices_TextByFreeSeats(int purchased, int used, string key)
        {
            var vm = NewViewModel(new FakeLicenseController { EntitlementVolumePurchased = purchased, EntitlementVolumeUsed = used });

            var expected = key == null ? null : string.Format(TranslationService.GetValue(key), purchased - used);
            Assert.Equal(expected, vm.RemainingDevices);
        }
    }
}
