/*
 * Location entry that adds a country name, coordinates and a multi-hop flag to the shared base
 * model.
 */
namespace Draberia.Model
{
    public class CityModel : DataModel
    {
        public string CountryName { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool SupportsMultiHop { get; set; }
    }
}
