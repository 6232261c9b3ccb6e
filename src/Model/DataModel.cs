/*
 * Base for the location models: Name and Id raise no notifications, while IsEnabled starts true
 * and notifies on every set.
 */
using Draberia.Common;

namespace Draberia.Model
{
    public class DataModel : ObservableObject
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
        bool _isEnabled = true;
    }
}
