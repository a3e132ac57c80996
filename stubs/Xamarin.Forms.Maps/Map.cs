// Stand-in for Xamarin.Forms.Maps (not served here; the map renderer is the phone's): the map keeps
// its region and pins, and the host's screen prints them.
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        public double Meters { get; private set; }

        public static Distance FromMeters(double metros) => new Distance { Meters = metros };
    }

    public class MapSpan
    {
        public Position Center { get; private set; }
        public Distance Radius { get; private set; }

        public static MapSpan FromCenterAndRadius(Position centro, Distance raio) => new MapSpan { Center = centro, Radius = raio };
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public MapType MapType { get; set; }

        public bool IsShowingUser { get; set; }

        public IList<Pin> Pins { get; } = new List<Pin>();

        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Here VisibleRegion changes at once; in Xamarin.Forms.Maps the platform renderer updates
        /// it only after the map has moved.
        /// </summary>
        public void MoveToRegion(MapSpan regiao) => VisibleRegion = regiao;
    }
}
