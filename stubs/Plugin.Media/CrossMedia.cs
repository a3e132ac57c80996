// Stand-in for the Plugin.Media package (not served here): the camera is the image file named by
// the setting LORRILIN_CAMERA, and a photo taken or picked is a copy of it under the app's Personal
// folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public string Directory { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Camera Current { get; } = new Camera();
    }

    public class Camera
    {
        static string Imagem => Environment.GetEnvironmentVariable("LORRILIN_CAMERA") ?? "";

        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => File.Exists(Imagem);

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// SaveToAlbum and PhotoSize are ignored here, so the photo keeps the source file's full
        /// size, unlike Plugin.Media, which shrinks it to the chosen PhotoSize.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions opcoes) => Task.FromResult(Copia(opcoes.Directory ?? ""));

        public Task<MediaFile> PickPhotoAsync() => Task.FromResult(Copia("Galeria"));

        static MediaFile Copia(string pasta)
        {
            if (!File.Exists(Imagem))
                return null;
            string destino = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), pasta);
            Directory.CreateDirectory(destino);
            destino = Path.Combine(destino, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + Path.GetExtension(Imagem));
            File.Copy(Imagem, destino);
            return new MediaFile(destino);
        }
    }
}
