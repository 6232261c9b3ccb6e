/*
 * Message carrying a URL, which WindowService hands to the shell to open.
 */
namespace Draberia.Events
{
    class OpenUrlEvent
    {
        public OpenUrlEvent(string url)
        {
            Url = url;
        }

        internal string Url { get; }
    }
}
