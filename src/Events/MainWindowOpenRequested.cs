/*
 * Empty marker message; WindowService creates and shows the main window, or activates it.
 */
namespace Draberia.Events
{
    class MainWindowOpenRequested
    {
    }
}
