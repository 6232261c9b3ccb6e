/*
 * Named exit reasons; their values follow declaration order starting from zero.
 */
namespace Draberia.Enums
{
    public enum ExitCodes
    {
        SecondInstance,
        ServiceNotFound,
        TrayExitConfirmed,
        ServiceStopping,
        Restart,
    }
}
