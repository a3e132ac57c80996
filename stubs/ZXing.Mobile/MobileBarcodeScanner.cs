// Stand-in for ZXing.Net.Mobile (not served here; the scanner is the phone's camera): the camera is
// the image file named by the setting LORRILIN_CAMERA, decoded with ZXing.Net.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
    }

    public class MobileBarcodeScanner
    {
        public string TopText { get; set; }
        public string BottomText { get; set; }

        public Task<Result> Scan(MobileBarcodeScanningOptions opcoes) => Task.Run(() =>
        {
            string arquivo = Environment.GetEnvironmentVariable("LORRILIN_CAMERA") ?? "";
            if (!File.Exists(arquivo))
                return null;
            using (var original = SKBitmap.Decode(arquivo))
            using (var imagem = original.Copy(SKColorType.Rgba8888))
            {
                var fonte = new RGBLuminanceSource(imagem.Bytes, imagem.Width, imagem.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                var leitor = new BarcodeReaderGeneric();
                leitor.Options.TryHarder = true;
                return leitor.Decode(fonte);
            }
        });
    }
}
