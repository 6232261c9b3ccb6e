/*
 * Holds one confirmation question for the modal host. ModalType, fixed at construction, selects
 * both the title and the message text. Continue or Cancel records the answer in IsOk and then
 * publishes ModalCloseEvent carrying this instance, so the opener can match the event to its own
 * modal and read the answer.
 */
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Services;

namespace Draberia.ViewModels
{
    /// <summary>
    /// Asks to confirm the change named by ModalType; whoever opened it reads IsOk when it closes.
    /// </summary>
    internal class ModalConfirmationViewModel : ObservableObject, IModal
    {
        private readonly IEventAggregator _eventAggregator;
        private RelayCommand _continueCommand;
        private RelayCommand _cancelCommand;

        internal ModalConfirmationViewModel(IEventAggregator eventAggregator, ModalType modalType)
        {
            _eventAggregator = eventAggregator;
            ModalType = modalType;
        }

        /// <summary>
        /// Starts false and stays false unless Continue is chosen; Cancel writes false explicitly.
        /// </summary>
        public bool IsOk { get; set; }

        public ModalType ModalType { get; }

        /// <summary>
        /// Title and Message look up the translation on each read and raise no change notice. This
        /// is enough because ModalType cannot change after construction.
        /// </summary>
        public string Title
        {
            get
            {
                switch (ModalType)
                {
                    // Auto-start and auto-connect share this title and, below, the same message.
                    // The two rule moves share a title but get their own messages.
                    case ModalType.ConfirmDisableAutoStart:
                    case ModalType.ConfirmDisableAutoConnect:
                        return TranslationService.GetValue("SettingConflict");
                    case ModalType.ConfirmDisconnect:
                        return TranslationService.GetValue("DisconnectConfirmation");
                    case ModalType.ConfirmKillSwitchEnable:
                        return TranslationService.GetValue("SettingConfirmation");
                    case ModalType.ConfirmMoveToBypassVpn:
                    case ModalType.ConfirmMoveToRequireVpn:
                        return TranslationService.GetValue("RuleConflict");
                    case ModalType.ConfirmSwitchToWireGuardNT:
                        return TranslationService.GetValue("WireGuardNTConfirmation");
                    // A ModalType with no case here gives an empty title, and Message likewise
                    // gives an empty message.
                    default:
                        return string.Empty;
                }
            }
        }

        public string Message
        {
            get
            {
                switch (ModalType)
                {
                    case ModalType.ConfirmDisableAutoStart:
                    case ModalType.ConfirmDisableAutoConnect:
                        return TranslationService.GetValue("SettingConfirmationMessage");
                    case ModalType.ConfirmDisconnect:
                        return TranslationService.GetValue("DisconnectConfirmationMessage");
                    case ModalType.ConfirmKillSwitchEnable:
                        return TranslationService.GetValue("KillSwitchConfirmation");
                    case ModalType.ConfirmMoveToBypassVpn:
                        return TranslationService.GetValue("ConfirmMoveToBypassVpn");
                    case ModalType.ConfirmMoveToRequireVpn:
                        return TranslationService.GetValue("ConfirmMoveToRequireVpn");
                    case ModalType.ConfirmSwitchToWireGuardNT:
                        return TranslationService.GetValue("WireGuardNTConfirmationBody");
                    default:
                        return string.Empty;
                }
            }
        }

        public ICommand ContinueCommand => _continueCommand ?? (_continueCommand = new RelayCommand(() => Close(true)));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(() => Close(false)));

        private void Close(bool isOk)
        {
            // IsOk is set before the close is published, so a ModalCloseEvent handler that reads
            // it sees the choice just made.
            IsOk = isOk;
            _eventAggregator.Publish(new ModalCloseEvent(this));
        }
    }
}
