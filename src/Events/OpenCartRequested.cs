/*
 * Empty marker message; WindowService answers it with a cart window or a browser link.
 */
namespace Draberia.Events
{
    class OpenCartRequested
    {
    }
}
