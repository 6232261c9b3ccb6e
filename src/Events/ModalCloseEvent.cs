/*
 * Message carrying the modal view model being closed, stored exactly as passed in.
 */
using Draberia.Interfaces;

namespace Draberia.Events
{
    class ModalCloseEvent
    {
        internal ModalCloseEvent(IModal modal)
        {
            ModalViewModel = modal;
        }

        internal IModal ModalViewModel { get; }
    }
}
