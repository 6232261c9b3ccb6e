/*
 * Empty marker message that WindowService publishes after it shows a newly created main window.
 */
namespace Draberia.Events
{
    class MainWindowOpened
    {
    }
}
