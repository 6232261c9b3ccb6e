/*
 * File-picking dialog contract taking a filter, a title and a starting directory.
 */
namespace Draberia.Interfaces
{
    public interface IDialogService
    {
        string BrowseForFile(string filter, string title, string directory);
    }
}
