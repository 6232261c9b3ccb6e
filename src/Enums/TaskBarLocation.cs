/*
 * Screen edge the taskbar sits on: left, top, right or bottom.
 */
namespace Draberia.Enums
{
    public enum TaskBarLocation
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
