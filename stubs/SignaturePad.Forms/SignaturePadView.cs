// Stand-in for SignaturePad.Forms (not served here; the touch pad is the phone's): strokes are drawn
// by the host's `sign` command and rendered to an image with SkiaSharp.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : View
    {
        public float StrokeWidth { get; set; } = 2;
        public Color StrokeColor { get; set; } = Color.Black;
        public string CaptionText { get; set; }
        public Color CaptionTextColor { get; set; }

        /// <summary>
        /// Tracos and Traca are not members of the library's view, which takes strokes from touch;
        /// in this stub Traca is the only way strokes get in.
        /// </summary>
        public List<Point[]> Tracos { get; } = new List<Point[]>();

        public void Traca(params Point[] pontos)
        {
            Tracos.Add(pontos);
        }

        /// <summary>
        /// The aspect-ratio flag is never read here, and no scaling is done.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat formato, bool recortar, bool manterProporcao)
        {
            if (Tracos.Count == 0)
                return Task.FromResult<Stream>(null);

            var pontos = Tracos.SelectMany(t => t).ToList();
            float margem = StrokeWidth;
            float x0 = 0, y0 = 0;
            float largura = (float)(WidthRequest > 0 ? WidthRequest : pontos.Max(p => p.X) + margem);
            float altura = (float)(HeightRequest > 0 ? HeightRequest : pontos.Max(p => p.Y) + margem);
            if (recortar)
            {
                x0 = (float)pontos.Min(p => p.X) - margem;
                y0 = (float)pontos.Min(p => p.Y) - margem;
                largura = (float)pontos.Max(p => p.X) + margem - x0;
                altura = (float)pontos.Max(p => p.Y) + margem - y0;
            }

            using (var bitmap = new SKBitmap((int)largura + 1, (int)altura + 1))
            using (var tela = new SKCanvas(bitmap))
            using (var pincel = new SKPaint { Color = Cor(StrokeColor), StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, IsAntialias = true })
            {
                tela.Clear(Cor(BackgroundColor.IsDefault ? Color.White : BackgroundColor));
                foreach (var traco in Tracos)
                    for (int i = 1; i < traco.Length; i++)
                        tela.DrawLine((float)traco[i - 1].X - x0, (float)traco[i - 1].Y - y0, (float)traco[i].X - x0, (float)traco[i].Y - y0, pincel);
                var dados = SKImage.FromBitmap(bitmap).Encode(formato == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100);
                return Task.FromResult<Stream>(new MemoryStream(dados.ToArray()));
            }
        }

        static SKColor Cor(Color cor) => new SKColor((byte)(cor.R * 255), (byte)(cor.G * 255), (byte)(cor.B * 255), (byte)(cor.A * 255));
    }
}
