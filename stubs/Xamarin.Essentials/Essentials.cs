// Stand-in for Xamarin.Essentials: the served 1.8.1 build throws NotImplementedInReferenceAssemblyException
// for Geolocation and Share off a phone. The position comes from the setting LORRILIN_GPS
// ("lat,lon", invariant); unset, it throws as a phone with location off. Share prints to the
// host's screen.
using System;
using System.Globalization;
using System.Threading.Tasks;
using LorriLin.Plataforma;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// In this stub the request and its accuracy are ignored, so a fresh fix is the same
        /// position as the last known one, where the library asks the device for a new reading.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLastKnownLocationAsync();

        public static Task<Location> GetLastKnownLocationAsync()
        {
            string gps = Environment.GetEnvironmentVariable("LORRILIN_GPS");
            if (string.IsNullOrWhiteSpace(gps))
                return Task.FromException<Location>(new InvalidOperationException("Location services are not enabled on device."));
            string[] partes = gps.Split(',');
            return Task.FromResult(new Location
            {
                Latitude = double.Parse(partes[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(partes[1], CultureInfo.InvariantCulture),
                Altitude = 0
            });
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Uri { get; set; }
        public string Title { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest pedido)
        {
            Host.Aviso("Compartilhar \"" + pedido.Title + "\": " + (pedido.Text ?? pedido.Uri));
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest pedido)
        {
            Host.Aviso("Compartilhar \"" + pedido.Title + "\": " + pedido.File.FullPath);
            return Task.CompletedTask;
        }
    }
}
