/*
 * Empty marker message that WindowService publishes when its main window closes.
 */
namespace Draberia.Events
{
    class MainWindowClosed
    {
    }
}
