/*
 * Keeps the Require VPN and Bypass VPN lists in step with the VPN controller, which holds the
 * rules as one JSON string. Showing the Connection Rules page reads the driver type and reloads
 * both lists. Each add, move or remove edits a list, writes both lists through SetConnectionRules
 * and then reloads them from GetConnectionRules, so the lists end up holding what the controller
 * returns. Adding runs as a chain of modals joined by OnModalCloseEvent: the add command stores
 * the target list in _addAction, and the value from the last modal goes to AddItem, which may park
 * a rule in _ruleToMove until a confirmation closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Model;
using Draberia.Services;
using Draberia.Vpn.Interop;
using Newtonsoft.Json;
using Serilog;

namespace Draberia.ViewModels
{
    /// <summary>
    /// The Require VPN and Bypass VPN lists of the connection rules. Items are added through the
    /// select-item modal and the application, IP address or port modal it leads to; an item already
    /// in the other list is moved only after a confirmation. Every change is written to the VPN
    /// controller as JSON and read back.
    /// </summary>
    internal class PageConnectionRulesViewModel : ObservableObject
    {
        /// <summary>
        /// These strings are written into the Action and Type of the rules this view model creates
        /// or moves, so they go into the JSON sent to the controller.
        /// </summary>
        private const string RequireVpnAction = "requireVPN";
        private const string DisableVpnAction = "disableVPN";
        private const string FilePathType = "filePath";
        private const string IpAddressType = "ipAddress";
        private const string PortNumberType = "portNumber";

        private readonly ILogger _log;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly MBVpnServiceController _serviceController;
        private readonly MBVpnControllerClass _vpnControllerClass;
        private RelayCommand _backCommand;
        private RelayCommand _addRequireVpnItemCommand;
        private RelayCommand _addBypassVpnItemCommand;
        private RelayCommand<ConnectionRule> _removeItemCommand;
        private bool _isBypassVpnAvailable = true;
        // The list the item being added goes to, from the add button until its modal closes.
        private _MBVpnConnectionRuleAction _addAction;
        // The rule waiting for the user's answer to the move confirmation, and that confirmation.
        private ConnectionRule _ruleToMove;
        private ModalConfirmationViewModel _moveConfirmation;

        internal PageConnectionRulesViewModel(ILogger logger, IEventAggregator eventAggregator, IDialogService dialogService, MBVpnServiceController serviceController)
        {
            _log = logger.ForContext<PageConnectionRulesViewModel>();
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _serviceController = serviceController;
            // OnPageChanged calls GetDriverConfiguration on this cast, so showing the page needs
            // the controller to be an MBVpnControllerClass.
            _vpnControllerClass = serviceController.VpnController as MBVpnControllerClass;

            // Both handlers stay subscribed for the life of the view model: page changes trigger a
            // reload, and modal closes drive the add and move chain.
            _eventAggregator.Subscribe<PageChanged>(OnPageChanged);
            _eventAggregator.Subscribe<ModalCloseEvent>(OnModalCloseEvent);
        }

        public ObservableCollection<ConnectionRule> RequireVpnItems { get; } = new ObservableCollection<ConnectionRule>();

        public ObservableCollection<ConnectionRule> BypassVpnItems { get; } = new ObservableCollection<ConnectionRule>();

        /// <summary>
        /// For example, 0 rules gives the NoItemsAdded text, 1 formats the singular key with 1, and
        /// 3 formats the plural key with 3.
        /// </summary>
        public string RequireVpnItemsText => GetCountText(RequireVpnItems.Count, "ItemInRequireVpnList", "ItemsInRequireVpnList");

        public string BypassVpnItemsText => GetCountText(BypassVpnItems.Count, "ItemInBypassVpnList", "ItemsInBypassVpnList");

        /// <summary>
        /// Bypassing the VPN is not possible with the WireGuardNT driver.
        /// </summary>
        public bool IsBypassVpnAvailable
        {
            get => _isBypassVpnAvailable;
            set
            {
                _isBypassVpnAvailable = value;
                OnPropertyChanged(nameof(IsBypassVpnAvailable));
                // The add-bypass button's enabled state depends on this flag, so the command must
                // re-check it; the null check covers the case where the command has not been
                // created yet.
                _addBypassVpnItemCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Each command is created on its first read and the same instance is returned after that.
        /// </summary>
        public ICommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(ExecuteBackCommand));

        public ICommand AddRequireVpnItemCommand => _addRequireVpnItemCommand ?? (_addRequireVpnItemCommand = new RelayCommand(() => ExecuteAddItemCommand(_MBVpnConnectionRuleAction.cpaRequireVPN)));

        /// <summary>
        /// This command can run only while IsBypassVpnAvailable is true.
        /// </summary>
        public ICommand AddBypassVpnItemCommand => _addBypassVpnItemCommand ?? (_addBypassVpnItemCommand = new RelayCommand(() => ExecuteAddItemCommand(_MBVpnConnectionRuleAction.cpaDisableVPN), () => IsBypassVpnAvailable));

        public ICommand RemoveItemCommand => _removeItemCommand ?? (_removeItemCommand = new RelayCommand<ConnectionRule>(ExecuteRemoveItemCommand));

        private static string GetCountText(int count, string oneKey, string manyKey)
        {
            switch (count)
            {
                case 0:
                    return TranslationService.GetValue("NoItemsAdded");
                case 1:
                    // A missing translation is formatted as an empty string rather than passed as
                    // null to string.Format.
                    return string.Format(TranslationService.GetValue(oneKey) ?? string.Empty, count);
                default:
                    return string.Format(TranslationService.GetValue(manyKey) ?? string.Empty, count);
            }
        }

        private void OnPageChanged(PageChanged pageChanged)
        {
            // Page changes for every page arrive here; only the Connection Rules page is handled.
            if (pageChanged.PageType != PageType.ConnectionRules)
            {
                return;
            }

            // The driver type is read each time the page is shown, and both lists are reloaded
            // from the controller.
            IsBypassVpnAvailable = _vpnControllerClass.GetDriverConfiguration() != _MBVpnDriverType.MBVpnDriverType_WGNT;
            LoadConnectionRules();
        }

        /// <summary>
        /// The lists are replaced only once the controller's JSON has been read, so a failed read
        /// leaves them as they were.
        /// </summary>
        private void LoadConnectionRules()
        {
            try
            {
                // The cast, the read and the parse are all inside the try, so a failure at any of
                // these steps is logged and not thrown.
                string jsonRules = ((IMBVpnControllerV5)_serviceController.VpnController).GetConnectionRules();
                var rules = JsonConvert.DeserializeObject<ConnectionRules>(jsonRules).Rules;

                RequireVpnItems.Clear();
                BypassVpnItems.Clear();
                foreach (var rule in rules)
                {
                    // ListFor sends any action other than cpaRequireVPN to the bypass list.
                    ListFor(rule.RuleAction).Add(rule);
                }
            }
            catch (Exception e)
            {
                _log.Error(e, "Could not read the connection rules.");
            }

            // Both count texts are raised even when the read fails, because the lists may have
            // changed before the failure.
            OnPropertyChanged(nameof(RequireVpnItemsText));
            OnPropertyChanged(nameof(BypassVpnItemsText));
        }

        /// <summary>
        /// Writes both lists to the controller in the shape it reads them, then reads them back.
        /// </summary>
        private void SaveConnectionRules()
        {
            try
            {
                // Require rules come first, followed by bypass rules. If this write fails, the
                // reload below restores the lists the controller still holds, which drops the
                // unsaved edit.
                var rules = new ConnectionRules { Rules = RequireVpnItems.Concat(BypassVpnItems).ToList() };
                ((IMBVpnControllerV5)_serviceController.VpnController).SetConnectionRules(JsonConvert.SerializeObject(rules));
            }
            catch (Exception e)
            {
                _log.Error(e, "Could not save the connection rules.");
            }

            // After the reload, the lists hold newly read rule objects, so references to earlier
            // items no longer point to list members.
            LoadConnectionRules();
        }

        private ObservableCollection<ConnectionRule> ListFor(_MBVpnConnectionRuleAction action)
        {
            // Any value that is not cpaRequireVPN maps to the bypass list.
            return action == _MBVpnConnectionRuleAction.cpaRequireVPN ? RequireVpnItems : BypassVpnItems;
        }

        /// <summary>
        /// The target is compared without regard to case for every type, not only file paths. For
        /// example, C:\App\a.exe matches c:\app\A.EXE when both are filePath rules.
        /// </summary>
        private static ConnectionRule Find(ObservableCollection<ConnectionRule> list, string target, string type)
        {
            // File paths are Windows paths, so their case does not matter.
            return list.FirstOrDefault(r => r.Type == type && string.Equals(r.Target, target, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// An item already in the list it is added to is not added again; one in the other list is
        /// moved only if the user confirms.
        /// </summary>
        private void AddItem(_MBVpnConnectionRuleAction action, string target, string type)
        {
            // A repeated add to the same list does nothing, and nothing is saved.
            if (Find(ListFor(action), target, type) != null)
            {
                return;
            }

            var otherAction = action == _MBVpnConnectionRuleAction.cpaRequireVPN ? _MBVpnConnectionRuleAction.cpaDisableVPN : _MBVpnConnectionRuleAction.cpaRequireVPN;
            var existing = Find(ListFor(otherAction), target, type);
            if (existing != null)
            {
                // The pending state is set before the confirmation opens, because
                // OnModalCloseEvent reads it when the confirmation closes. The modal type names
                // the list the item would move to.
                _ruleToMove = existing;
                _moveConfirmation = new ModalConfirmationViewModel(_eventAggregator,
                    action == _MBVpnConnectionRuleAction.cpaRequireVPN ? ModalType.ConfirmMoveToRequireVpn : ModalType.ConfirmMoveToBypassVpn);
                _eventAggregator.Publish(new ModalOpenEvent(_moveConfirmation));
                // Nothing is saved here; the move and its save wait for the confirmation to close
                // with OK.
                return;
            }

            ListFor(action).Add(new ConnectionRule
            {
                Action = action == _MBVpnConnectionRuleAction.cpaRequireVPN ? RequireVpnAction : DisableVpnAction,
                Target = target,
                Type = type,
            });
            // The save also reloads the lists, so this rule object is replaced by the one read
            // back from the controller.
            SaveConnectionRules();
        }

        /// <summary>
        /// The rule is moved to the list opposite its current one, whatever _addAction holds. For
        /// example, a rule in the bypass list with action disableVPN is removed there, gets action
        /// requireVPN, is added to the require list, and both lists are saved.
        /// </summary>
        private void MoveItem(ConnectionRule rule)
        {
            var from = ListFor(rule.RuleAction);
            var toAction = rule.RuleAction == _MBVpnConnectionRuleAction.cpaRequireVPN ? _MBVpnConnectionRuleAction.cpaDisableVPN : _MBVpnConnectionRuleAction.cpaRequireVPN;

            // This removal matches by Equals, so the rule must still be in the list for the move
            // to avoid leaving a copy behind.
            from.Remove(rule);
            rule.Action = toAction == _MBVpnConnectionRuleAction.cpaRequireVPN ? RequireVpnAction : DisableVpnAction;
            ListFor(toAction).Add(rule);
            SaveConnectionRules();
        }

        private void ExecuteBackCommand()
        {
            // Connection rules are opened from the Network tab of the settings page.
            _eventAggregator.Publish(new PageChanged(PageType.Settings, 1));
        }

        private void ExecuteAddItemCommand(_MBVpnConnectionRuleAction action)
        {
            // _addAction keeps this value until the next add and is read when the entry modal
            // closes with OK.
            _addAction = action;
            _eventAggregator.Publish(new ModalOpenEvent(new ModalSelectItemViewModel(_eventAggregator)));
        }

        private void ExecuteRemoveItemCommand(ConnectionRule rule)
        {
            // The rules are saved only when the rule was actually in its list.
            if (ListFor(rule.RuleAction).Remove(rule))
            {
                SaveConnectionRules();
            }
        }

        private void OnModalCloseEvent(ModalCloseEvent modalCloseEvent)
        {
            // Cancelling the move confirmation clears the pending move. Cancelling any other modal
            // leaves the state unchanged, so _addAction simply waits for the next add.
            if (!modalCloseEvent.ModalViewModel.IsOk)
            {
                if (modalCloseEvent.ModalViewModel == _moveConfirmation)
                {
                    _ruleToMove = null;
                    _moveConfirmation = null;
                }
                return;
            }

            // Modals are matched by their concrete type, so each closed modal with OK either opens
            // the next step of the add chain or adds the value it holds.
            switch (modalCloseEvent.ModalViewModel)
            {
                case ModalSelectItemViewModel selectItem:
                    switch (selectItem.SelectedType)
                    {
                        case _MBVpnConnectionRuleType.crtFilePath:
                            _eventAggregator.Publish(new ModalOpenEvent(new ModalSelectAppViewModel(_eventAggregator, _dialogService)));
                            break;
                        case _MBVpnConnectionRuleType.crtPortProtocol:
                            _eventAggregator.Publish(new ModalOpenEvent(new ModalPortViewModel(_eventAggregator)));
                            break;
                        // crtIPAddress and any type not listed above open the IP address modal.
                        default:
                            _eventAggregator.Publish(new ModalOpenEvent(new ModalIpAddressViewModel(_eventAggregator)));
                            break;
                    }
                    break;
                case ModalSelectAppViewModel selectApp:
                    AddItem(_addAction, selectApp.SelectedPath, FilePathType);
                    break;
                case ModalIpAddressViewModel ipAddress:
                    AddItem(_addAction, ipAddress.IpAddress, IpAddressType);
                    break;
                case ModalPortViewModel port:
                    AddItem(_addAction, port.Port, PortNumberType);
                    break;
                // Only this page's pending confirmation is acted on; other confirmation modals
                // that close with OK fall through.
                case ModalConfirmationViewModel confirmation when confirmation == _moveConfirmation:
                    // The pending rule is taken and cleared before the move, so one confirmation
                    // can move it only once.
                    var rule = _ruleToMove;
                    _ruleToMove = null;
                    _moveConfirmation = null;
                    MoveItem(rule);
                    break;
            }
        }
    }
}
