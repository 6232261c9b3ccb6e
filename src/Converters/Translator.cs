/*
 * Single shared indexer source for translated strings: XAML binds to Item[key], and Invalidate
 * raises one change for all indexer values so every such binding re-reads TranslationService.
 */
using Draberia.Services;
using System.ComponentModel;

namespace Draberia.Converters
{
    public class Translator : INotifyPropertyChanged
    {
        public static Translator Instance { get; } = new Translator();

        private Translator()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string this[string text] => TranslationService.GetValue(text);

        public void Invalidate()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
