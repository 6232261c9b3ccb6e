/*
 * Shows a single-file open dialog and returns the chosen path, or null if the user cancels.
 */
using Draberia.Interfaces;
using Microsoft.Win32;

namespace Draberia.Services
{
    public class DialogService : IDialogService
    {
        public string BrowseForFile(string filter, string title, string directory)
        {
            // With DereferenceLinks off, picking a shortcut returns the .lnk path itself rather
            // than its target.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                DereferenceLinks = false,
                Multiselect = false,
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = filter,
                Title = title,
                InitialDirectory = directory
            };
            var result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so both false and null lead to the null return.
            if(result == true)
            {
                return openFileDialog.FileName;
            }
            else
            {
                return null;
            }
        }
    }
}
