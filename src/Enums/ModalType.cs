/*
 * Confirmation dialogs the UI can show, one for each action that asks for confirmation.
 */
namespace Draberia.Enums
{
    public enum ModalType
    {
        ConfirmDisableAutoStart,
        ConfirmDisableAutoConnect,
        ConfirmDisconnect,
        ConfirmKillSwitchEnable,
        ConfirmMoveToBypassVpn,
        ConfirmMoveToRequireVpn,
        ConfirmSwitchToWireGuardNT,
    }
}
