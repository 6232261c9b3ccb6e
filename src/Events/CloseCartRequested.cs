/*
 * Empty marker message; WindowService reacts to it by starting a background license re-check.
 */
namespace Draberia.Events
{
    class CloseCartRequested
    {
    }
}
