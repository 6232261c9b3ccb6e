/*
 * Tests the connection rules page and its modals: adding applications, IPv4 addresses and ports to
 * the Require VPN and Bypass VPN lists through the select-item modal, validating the IP and port
 * modals, moving an item between the lists after a confirmation, and tying the bypass list to the
 * driver type. CreatePage subscribes to ModalOpenEvent and PageChanged, so each step can read the
 * newest modal with Last. File choice goes through a dialog service whose answer the test sets
 * beforehand.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.ViewModels;
using Draberia.Vpn.Interop;
using Serilog;
using Xunit;

namespace Draberia.Tests
{
    // On Linux the rules' JSON cannot be read or written (ConnectionRule.Image is a WPF type), so
    // the page logs those failures and these tests follow the lists the page keeps.
    public class ConnectionRulesTests
    {
        private readonly EventAggregator _aggregator = new EventAggregator();
        private readonly MBVpnServiceControllerClass _service = new MBVpnServiceControllerClass();
        private readonly FakeDialogService _dialog = new FakeDialogService();
        /// <summary>
        /// Modals are kept in the order they open, so the last entry is always the newest.
        /// </summary>
        private readonly List<IModal> _opened = new List<IModal>();
        private readonly List<PageChanged> _pages = new List<PageChanged>();

        private PageConnectionRulesViewModel CreatePage()
        {
            var page = new PageConnectionRulesViewModel(new LoggerConfiguration().CreateLogger(), _aggregator, _dialog, _service);
            // The subscriptions are made after the constructor, so any modal opened during
            // construction is not recorded.
            _aggregator.Subscribe<ModalOpenEvent>(e => _opened.Add(e.ModalViewModel));
            _aggregator.Subscribe<PageChanged>(e => _pages.Add(e));
            // Publishing the ConnectionRules page change is what makes the page load its state;
            // the driver test publishes it again to reload.
            _aggregator.Publish(new PageChanged(PageType.ConnectionRules));
            return page;
        }

        /// <summary>
        /// Fails the test when the newest modal is of another type, so each helper step also checks
        /// the chain of modals.
        /// </summary>
        private T Last<T>() => Assert.IsType<T>(_opened.Last());

        // Add button -> select-item modal -> the chosen kind's modal, filled in and confirmed.
        private void AddIp(PageConnectionRulesViewModel page, bool bypass, string ip)
        {
            (bypass ? page.AddBypassVpnItemCommand : page.AddRequireVpnItemCommand).Execute(null);
            // The select-item modal's IP choice opens the IP modal, which is then filled in and
            // confirmed.
            Last<ModalSelectItemViewModel>().IpAddressCommand.Execute(null);
            Last<ModalIpAddressViewModel>().IpAddress = ip;
            Last<ModalIpAddressViewModel>().OkCommand.Execute(null);
        }

        private void AddPort(PageConnectionRulesViewModel page, string port)
        {
            page.AddRequireVpnItemCommand.Execute(null);
            Last<ModalSelectItemViewModel>().PortCommand.Execute(null);
            Last<ModalPortViewModel>().Port = port;
            Last<ModalPortViewModel>().OkCommand.Execute(null);
        }

        [Fact]
        public void AddsApplicationIpAndPortToTheListsRemovesAndGoesBack()
        {
            var page = CreatePage();
            Assert.Equal("No items added", page.RequireVpnItemsText);

            page.AddRequireVpnItemCommand.Execute(null);
            Last<ModalSelectItemViewModel>().ApplicationCommand.Execute(null);
            // The path is set before Browse. The test expects the chosen application to be added
            // without a separate OK, shown by its file name only.
            _dialog.Path = "/opt/tools/tool.exe";
            Last<ModalSelectAppViewModel>().BrowseCommand.Execute(null);
            AddIp(page, true, "10.1.0.0/16");
            AddPort(page, "443");

            Assert.Equal(new[] { "tool.exe", "443" }, page.RequireVpnItems.Select(r => r.DisplayValue));
            Assert.Equal(new[] { "requireVPN", "requireVPN" }, page.RequireVpnItems.Select(r => r.Action));
            Assert.Equal(new[] { "filePath", "portNumber" }, page.RequireVpnItems.Select(r => r.Type));
            // The texts count items with singular or plural, as in "1 item" and "2 items". Only
            // the Require VPN list's text starts with "Blocking".
            Assert.Equal("Blocking 2 items in Require VPN list", page.RequireVpnItemsText);
            var ip = Assert.Single(page.BypassVpnItems);
            Assert.Equal(("10.1.0.0/16", "ipAddress", _MBVpnConnectionRuleAction.cpaDisableVPN), (ip.Target, ip.Type, ip.RuleAction));
            Assert.Equal("1 item in Bypass VPN list", page.BypassVpnItemsText);

            page.RemoveItemCommand.Execute(page.RequireVpnItems[0]);
            Assert.Equal("Blocking 1 item in Require VPN list", page.RequireVpnItemsText);
            page.RemoveItemCommand.Execute(ip);
            Assert.Equal("No items added", page.BypassVpnItemsText);

            page.BackCommand.Execute(null);
            // Back returns to Settings at page index 1.
            Assert.Equal((PageType.Settings, 1), (_pages.Last().PageType, _pages.Last().PageIndex));
        }

        [Theory]
        [InlineData("192.168.1.10", true)]
        [InlineData("10.0.0.0/8", true)]
        [InlineData("10.0.0.0/32", true)]
        [InlineData("10.0.0.0/0", false)]
        [InlineData("10.0.0.0/33", false)]
        [InlineData("10.0.0/8", false)]
        [InlineData("256.0.0.1", false)]
        [InlineData("1.2.3.x", false)]
        [InlineData("+1.2.3.4", false)]
        [InlineData("", false)]
        public void IpAddressModalClosesOnlyOnAValidIPv4OrCidr(string ip, bool valid)
        {
            var closed = new List<IModal>();
            _aggregator.Subscribe<ModalCloseEvent>(e => closed.Add(e.ModalViewModel));
            // Plain dotted addresses and prefixes from 1 to 32 are accepted. A /0 or /33 prefix, a
            // missing octet, an octet over 255, letters, a leading sign and an empty string are
            // all rejected.
            var modal = new ModalIpAddressViewModel(_aggregator) { IpAddress = ip };

            modal.OkCommand.Execute(null);

            // A valid address sets IsOk, closes the modal once and clears the error. An invalid
            // one keeps the modal open and shows the message.
            Assert.Equal(valid, modal.IsOk);
            Assert.Equal(valid ? 1 : 0, closed.Count);
            Assert.Equal(valid ? string.Empty : "Please enter a valid IPv4 address", modal.ErrorMessage);
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("65535", true)]
        [InlineData("0", false)]
        [InlineData("65536", false)]
        [InlineData("-1", false)]
        [InlineData("80a", false)]
        [InlineData("", false)]
        public void PortModalClosesOnlyOnAPortFrom1To65535(string port, bool valid)
        {
            var closed = new List<IModal>();
            _aggregator.Subscribe<ModalCloseEvent>(e => closed.Add(e.ModalViewModel));
            // The port must be a plain whole number from 1 to 65535; 0, 65536, a negative number,
            // trailing letters and empty input are refused.
            var modal = new ModalPortViewModel(_aggregator) { Port = port };

            modal.OkCommand.Execute(null);

            Assert.Equal(valid, modal.IsOk);
            Assert.Equal(valid ? 1 : 0, closed.Count);
            Assert.Equal(valid ? string.Empty : "Port number must be between 1 and 65535", modal.ErrorMessage);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ItemInTheOtherListMovesOnlyWhenTheConfirmationIsOk(bool ok)
        {
            var page = CreatePage();
            AddIp(page, false, "8.8.8.8");

            // Adding to the Bypass list an address already in the Require list opens a
            // confirmation. Until that confirmation closes, the Require list is unchanged.
            AddIp(page, true, "8.8.8.8");
            var confirmation = Last<ModalConfirmationViewModel>();
            Assert.Single(page.RequireVpnItems);
            confirmation.IsOk = ok;
            _aggregator.Publish(new ModalCloseEvent(confirmation));

            // Only OK moves the item, and the moved item takes the bypass action cpaDisableVPN.
            Assert.Equal(ok ? 0 : 1, page.RequireVpnItems.Count);
            Assert.Equal(ok ? 1 : 0, page.BypassVpnItems.Count);
            Assert.All(page.BypassVpnItems, r => Assert.Equal(_MBVpnConnectionRuleAction.cpaDisableVPN, r.RuleAction));
        }

        [Fact]
        public void ItemAlreadyInTheSameListIsNotAddedAgain()
        {
            var page = CreatePage();
            AddPort(page, "8080");
            int opened = _opened.Count;

            AddPort(page, "8080");

            Assert.Single(page.RequireVpnItems);
            // A duplicate in the same list still opens the select-item and port modals, but no
            // confirmation follows and the list keeps one entry.
            Assert.Equal(opened + 2, _opened.Count);
        }

        [Theory]
        [InlineData(_MBVpnDriverType.MBVpnDriverType_MBtun, true)]
        [InlineData(_MBVpnDriverType.MBVpnDriverType_WGNT, false)]
        public void BypassVpnIsUnavailableWithWireGuardNT(_MBVpnDriverType driver, bool available)
        {
            var page = CreatePage();
            ((MBVpnControllerClass)_service.VpnController).SetDriverConfiguration(driver);

            _aggregator.Publish(new PageChanged(PageType.ConnectionRules));

            // With the WireGuardNT driver the Bypass list and its add command are unavailable; the
            // Require list can always be added to.
            Assert.Equal(available, page.IsBypassVpnAvailable);
            Assert.Equal(available, page.AddBypassVpnItemCommand.CanExecute(null));
            Assert.True(page.AddRequireVpnItemCommand.CanExecute(null));
        }

        [Fact]
        public void SelectAppListsRunningProcessesAndKeepsOpenWhenBrowseIsCancelled()
        {
            var closed = new List<IModal>();
            _aggregator.Subscribe<ModalCloseEvent>(e => closed.Add(e.ModalViewModel));
            var modal = new ModalSelectAppViewModel(_aggregator, _dialog);
            string self = Process.GetCurrentProcess().MainModule.FileName;
            // The test's own process must be listed exactly once, by its main module's path.
            var entry = Assert.Single(modal.Processes, p => p.Path == self);

            // _dialog.Path is never set here, so Browse gets null, which acts as a cancel and
            // leaves the modal open.
            modal.BrowseCommand.Execute(null);
            Assert.Empty(closed);

            // Selecting a listed process sets IsOk and its path and closes the modal.
            modal.SelectCommand.Execute(entry);
            Assert.True(modal.IsOk);
            Assert.Equal(self, modal.SelectedPath);
            Assert.Same(modal, Assert.Single(closed));
        }

        private class FakeDialogService : IDialogService
        {
            public string Path { get; set; }

            /// <summary>
            /// Ignores the filter, title and directory; a null Path stands for a cancelled dialog.
            /// </summary>
            public string BrowseForFile(string filter, string title, string directory) => Path;
        }
    }
}
