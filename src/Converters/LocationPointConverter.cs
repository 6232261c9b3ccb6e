using Draberia.Model;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Draberia.Converters
{
    /// <summary>
    /// Places a city on a world map whose size is the parameter ("width,height"), drawn in the
    /// equirectangular projection: longitude -180 to 180 from left to right, latitude 90 to -90
    /// from top to bottom. AnimateBehavior slides the marker there; other values give null.
    /// </summary>
    internal class LocationPointConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CityModel city)
            {
                var map = Size.Parse(parameter.ToString());
                return new Point((city.Longitude + 180) / 360 * map.Width, (90 - city.Latitude) / 180 * map.Height);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
