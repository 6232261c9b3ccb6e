/*
 * Static helpers that show an OK-only message box with an error or warning icon, using header as
 * the window caption and message as the body.
 */
using System.Windows;

namespace Draberia.Services
{
    public class MessageBoxService
    {
        public static void ShowError(string header, string message)
        {
            MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowWarning(string header, string message)
        {
            MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
