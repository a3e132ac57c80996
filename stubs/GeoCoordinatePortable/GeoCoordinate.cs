// Stand-in for the GeoCoordinatePortable package, which is not served here: a point on the
// sphere and the great-circle distance between two points, in metres.
using System;

namespace GeoCoordinatePortable
{
    public class GeoCoordinate
    {
        const double RaioDaTerraEmMetros = 6371000;

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public double GetDistanceTo(GeoCoordinate outro)
        {
            double lat1 = Latitude * Math.PI / 180, lat2 = outro.Latitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (outro.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * RaioDaTerraEmMetros * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
