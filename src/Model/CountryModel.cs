/*
 * Country entry that holds its cities and an IsSelected flag; the setter raises a change
 * notification on every assignment, even for unchanged values.
 */
using System.Collections.Generic;

namespace Draberia.Model
{
    public class CountryModel : DataModel
    {
        public IEnumerable<CityModel> Cities { get; set; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        bool _isSelected;
    }
}
