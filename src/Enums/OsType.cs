/*
 * Operating systems the app tells apart: Android, iOS, Mac and Windows.
 */
namespace Draberia.Enums
{
    public enum OsType
    {
        Android,
        Ios,
        Mac,
        Win
    }
}
