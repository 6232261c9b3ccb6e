/*
 * Immutable pair of an error title and a message, each kept exactly as given, including null.
 */
namespace Draberia.Model
{
    public class ErrorData
    {
        public ErrorData(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }
        public string Message { get; }
    }
}
