/*
 * Message carrying the modal view model being opened, stored exactly as passed in.
 */
using Draberia.Interfaces;

namespace Draberia.Events
{
    class ModalOpenEvent
    {
        internal ModalOpenEvent(IModal modal)
        {
            ModalViewModel = modal;
        }

        internal IModal ModalViewModel { get; }
    }
}
