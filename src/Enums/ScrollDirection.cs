/*
 * Direction carried by a ScrollNetworkTabRequested message.
 */
namespace Draberia.Enums
{
    public enum ScrollDirection
    {
        Down,
        Up,
    }
}
