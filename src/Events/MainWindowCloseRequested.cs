/*
 * Empty marker message; WindowService closes the main window if one is open.
 */
namespace Draberia.Events
{
    class MainWindowCloseRequested
    {
    }
}
