using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using SkiaSharp;
using System.Text.RegularExpressions;

namespace LorriLin.Code
{
    /// <summary>
    /// Class Acesso, foi criada para mantter centralizado variáveis de acesso ao BackEnd
    /// </summary>
    public static class Acesso
    {
        /// <summary>
        /// Hash
        /// </summary>
        public static string Hash { get; set; }
        /// <summary>
        /// Conta
        /// </summary>
        public static string Conta { get; set; }
        /// <summary>
        /// Tipo de Acesso
        /// </summary>
        public static string tipo { get; set; }
        /// <summary>
        /// Nome da Conta
        /// </summary>
        public static string Nome { get; set; }
        /// <summary>
        /// Codigo da Conta
        /// </summary>
        public static string CodigoConta { get; set; }
        /// <summary>
        /// API Middle
        /// </summary>
        public static string MiddleAPI { get; set; }
        /// <summary>
        /// ModeloTrabalho
        /// </summary>
        public static string ModeloTrabalho { get; set; }
        /// <summary>
        /// TrocarSenha
        /// </summary>
        public static string TrocarSenha { get; set; }
        /// <summary>
        /// Usuario
        /// </summary>
        public static string Usuario { get; set; }
        /// <summary>
        /// Senha
        /// </summary>
        public static string Senha { get; set; }
        /// <summary>
        /// Provedor do API do Mapa
        /// </summary>
        public static string APIMapProvedor { get; set; }
        /// <summary>
        /// Chave do API do Mapa
        /// </summary>
        public static string APIMapChave { get; set; }
        /// <summary>
        /// endpoint
        /// </summary>
        public static string EndPoint { get; set; }
        /// <summary>
        /// Chave de Acesso
        /// </summary>
        public static string ChaveAcesso { get; set; }
        //fim classe
    }
    /// <summary>
    /// Class de funças auxilares
    /// </summary>
    class clsFuncoes
    {
        /// <summary>
        /// Abrir o Google Play Store no aplicativo para atualização de versão
        /// </summary>
        [Obsolete]
        public static void ChamaroGooglePlay()
        {
            // Opens the store page through the market scheme, with the package id taken from
            // clsVG.Aplicativo.
            Device.OpenUri(new Uri("market://details?id=" + clsVG.Aplicativo));
        }
        /// <summary>
        /// Compartilhar
        /// </summary>
        /// <param name="text">Texto</param>
        /// <param name="titulo">Titulo</param>
        public static async Task ShareText(string text, string titulo)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Text = text,
                Title = titulo
            });
        }
        /// <summary>
        /// Compartilhar
        /// </summary>
        /// <param name="uri">Uri</param>
        /// <param name="titulo">Titulo</param>
        public static async Task ShareUri(string uri, string titulo)
        {
            
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = uri,
                Title = titulo
            });
        }
        /// <summary>
        /// Compartilhar
        /// </summary>
        /// <param name="file">Caminho do Arquivo</param>
        /// <param name="titulo">Titulo</param>
        public static async Task ShareFile(string file, string titulo)
        {

            // The path is wrapped in a ShareFile as it is, so it has to point to a file the share
            // sheet can reach.
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = titulo,
                File = new ShareFile(file)
            });
        }
        /// <summary>
        /// Agora
        /// </summary>
        /// <returns>Retorna Formato YYYYMMDDHHNNSS</returns>
        public static string Agora()
        {
            // Uses local time, not UTC, so values from different time zones do not compare
            // directly.
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }
        /// <summary>
        /// Hoje
        /// </summary>
        /// <returns>Retorna Formato YYYYMMDD</returns>
        public static string Hoje()
        {
            return DateTime.Now.ToString("yyyyMMdd");
        }
        /// <summary>
        /// Hoje_DMA
        /// </summary>
        /// <returns>Retorna Formato DD/MM/YYYY</returns>
        public static string Hoje_DMA()
        {
            // The "/" in a format string is the culture's date separator, so under a culture that
            // uses "-" or "." the result will not read DD/MM/YYYY.
            return DateTime.Now.ToString("dd/MM/yyyy");
        }
        /// <summary>
        /// Formaro de Data e Hora da Classe DateTime
        /// </summary>
        public static DateTime Retorna_Formato_Data(string dado, string formato)
        {
            // Stays MinValue when the format is neither of the two known ones, so callers must
            // check for MinValue rather than expect an exception.
            DateTime data = DateTime.MinValue;
            try
            {
                dado = dado.Trim();
                // The format is compared lower-cased and trimmed, so "DD/MM/YYYY HH:MM:SS" matches
                // too.
                formato = formato.Trim().ToLower();
                if (formato == "dd/mm/yyyy hh:mm:ss")
                {
                    string[] dado_data = dado.Split('/');
                    if (dado_data[2].Length > 4)
                    {
                        // Splitting "05/03/2024 14:30" on "/" leaves "2024 14:30" in the third
                        // part; the text after the four year digits is the time, here "14:30".
                        string hora = dado_data[2].Substring(4, dado_data[2].Length - 4).Trim();
                        dado_data[2] = dado_data[2].Substring(0, 4);
                        string[] h = hora.Split(':');
                        if (h.Length == 3)
                        {
                            data = new DateTime(int.Parse(dado_data[2]), int.Parse(dado_data[1]), int.Parse(dado_data[0]), int.Parse(h[0]), int.Parse(h[1]), int.Parse(h[2]));
                        }
                        else if (h.Length == 2)
                        {
                            // With only hours and minutes, seconds are set to 0, so "14:30" gives
                            // 14:30:00.
                            data = new DateTime(int.Parse(dado_data[2]), int.Parse(dado_data[1]), int.Parse(dado_data[0]), int.Parse(h[0]), int.Parse(h[1]), 0);
                        }
                        else
                        {
                            throw new Exception("Tamanho inválido na conversão de data formato " + formato);
                        }
                    }
                    else
                    {
                        // A third part of four characters or fewer means there is no time, so the
                        // result is at midnight.
                        data = new DateTime(int.Parse(dado_data[2]), int.Parse(dado_data[1]), int.Parse(dado_data[0]));
                    }
                }
                else if (formato == "yyyymmddhhmmss")
                {
                    // Accepts 14, 12 or 8 digits, for example "20240305143000", "202403051430" or
                    // "20240305"; any other length throws.
                    if (dado.Length == 14)
                    {
                        data = new DateTime(
                            int.Parse(dado.Substring(0, 4)),
                            int.Parse(dado.Substring(4, 2)),
                            int.Parse(dado.Substring(6, 2)),
                            int.Parse(dado.Substring(8, 2)),
                            int.Parse(dado.Substring(10, 2)),
                            int.Parse(dado.Substring(12, 2))
                        );
                    }
                    else if (dado.Length == 12)
                    {
                        data = new DateTime(
                            int.Parse(dado.Substring(0, 4)),
                            int.Parse(dado.Substring(4, 2)),
                            int.Parse(dado.Substring(6, 2)),
                            int.Parse(dado.Substring(8, 2)),
                            int.Parse(dado.Substring(10, 2)),
                            0
                        );
                    }
                    else if (dado.Length == 8)
                    {
                        data = new DateTime(
                            int.Parse(dado.Substring(0, 4)),
                            int.Parse(dado.Substring(4, 2)),
                            int.Parse(dado.Substring(6, 2))
                        );
                    }
                    else
                    {
                        throw new Exception("Tamanho inválido na conversão de data formato " + formato);
                    }
                }
            }
            catch (Exception vErro)
            {
                // Every failure, including a null argument or a bad number, is thrown again as a
                // plain Exception with the format in its message, so the original exception type
                // is lost.
                throw new Exception("Ocorreu um erro no formato " + formato + ", erro: " + vErro.Message);
            }
            return data;
        }
        /// <summary>
        /// Função auxiliar de Formatação de Data
        /// </summary>
        /// <param name="dt">Data de Entrada</param>
        /// <param name="Formato">Aceita Apenas: dd/mm/yyyy, dd/mm/yyyy hh:mm:ss, yyyy-mm-dd, compactadatahora, yyyy-mm-dd hh:mm:ss</param>
        /// <returns>Retorna a data no formato pedido, com Hora ou não</returns>
        public static string Formata_DataHora(string dt, string Formato)
        {
            string f = "";
            Formato = Formato.Trim().ToLower();
            dt = dt.Trim();
            // The input is the compact form yyyyMMdd[HHmmss], for example "20240305143000" gives
            // "05/03/2024".
            if (Formato == "dd/mm/yyyy" && dt.Length >= 8)
            {
                f = dt.Substring(6, 2) + "/" + dt.Substring(4, 2) + "/" + dt.Substring(0, 4);
            }
            else if (Formato == "dd/mm/yyyy hh:mm:ss" && dt.Length >= 8)
            {
                f = dt.Substring(6, 2) + "/" + dt.Substring(4, 2) + "/" + dt.Substring(0, 4);
                if (dt.Length >= 14)
                {
                    f = f + " " + dt.Substring(8, 2) + ":" + dt.Substring(10, 2) + ":" + dt.Substring(12, 2);
                }
                else
                {
                    // Input with fewer than 14 characters gets a midnight time, so "20240305"
                    // gives "05/03/2024 00:00:00".
                    f += " 00:00:00";
                }
            }
            else if (Formato == "yyyy-mm-dd" && dt.Length >= 8)
            {
                f = dt.Substring(0, 4) + "-" + dt.Substring(4, 2) + "-" + dt.Substring(6, 2);
            }
            else if (Formato == "compactadatahora" && dt.Length >= 10)
            {
                // This branch reads the other way: the input is "dd/MM/yyyy[ HH:mm[:ss]]", so
                // "05/03/2024 14:30" gives "202403051430" followed by "00".
                f = dt.Substring(6, 4) + dt.Substring(3, 2) + dt.Substring(0, 2);
                // Only lengths 19 and 16 add a time; any other length returns just the eight date
                // digits.
                if (dt.Length == 19)
                {
                    f = f + dt.Substring(11, 2) + dt.Substring(14, 2) + dt.Substring(17, 2);
                }
                else if (dt.Length == 16)
                {
                    f = f + dt.Substring(11, 2) + dt.Substring(14, 2) + "00";
                }
            }
            else if (Formato == "yyyy-mm-dd hh:mm:ss" && dt.Length >= 8)
            {
                f = dt.Substring(0, 4) + "-" + dt.Substring(4, 2) + "-" + dt.Substring(6, 2);
                if (dt.Length >= 14)
                {
                    f = f + " " + dt.Substring(8, 2) + ":" + dt.Substring(10, 2) + ":" + dt.Substring(12, 2);
                }
                else
                {
                    f += " 00:00:00";
                }
            }
            // An unknown format, or input shorter than 8 characters, returns an empty string.
            return f;
        }
        /// <summary>
        /// Texto formatado retira caracteres especiais
        /// </summary>
        /// <param name="texto">Passar o texto para ser formatado.</param>
        /// <returns>Texto sem caracteres especiais</returns>
        public static string Formata_Texto(string texto)
        {

            if (string.IsNullOrEmpty(texto))
            {
                // Null is handled as empty input, so the result is "" and never null.
                texto = "";
            }
            texto = texto.Replace("\"", "");
            // Each character in this string is replaced by the character at the same index in the
            // replacement string below, so both strings must stay in the same order and have the
            // same length.
            string s = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëè&ÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç'\\¿;";
            for (int x = 0; x < s.Length; x++)
            {
                char c = s[x];
                // The replacement is trimmed, so an entry that maps to a space removes the
                // character instead of replacing it with a space.
                texto = texto.Replace(c.ToString().Trim(), "AAAAAAaaaaaEEEEeeeeeIIIIiiiiOOOOOoooooUUUuuuuCc --,"[x].ToString().Trim());
            }
            // Only one pass is made, so a run of three or more spaces is only shortened and not
            // reduced to one space.
            texto = texto.Replace("  ", " ");
            // Replace all special characters
            // Keeps only digits, ASCII letters of either case, whitespace and punctuation; any
            // other symbol left after the mapping above is removed.
            string regex = @"(?i)[^0-9a-z\s\p{P}]";
            Regex rgx = new Regex(regex);
            // The result is trimmed and upper-cased, so callers always get capital letters.
            return rgx.Replace(texto, "").Trim().ToUpper();
        }
        /// <summary>
        /// Val
        /// </summary>
        public static float Val(string numero)
        {
            // Parsing uses the current culture, so "1,5" and "1.5" can give different values on
            // different devices; null or text that is not a number gives 0.
            if (float.TryParse(numero, out float x))
                return x;
            else return 0;
        }
        /// <summary>
        /// Função para rotacionar a imagem de forma estatica
        /// </summary>
        /// <param name="arquivo">Caminho da Imagem</param>
        /// <param name="angulo">Angulo da rotação, padrão -90</param>
        public static void Image_Rotate(String arquivo, int angulo = -90)
        {
            try
            {
                // A quality outside the range from the minimum to 100 is reset to 100 in the
                // shared setting, which changes it for every later encode.
                if (clsVG.API_Qualidade_Imagem < clsVG.API_Qualidade_Imagem_Minima || clsVG.API_Qualidade_Imagem > 100)
                {
                    clsVG.API_Qualidade_Imagem = 100;
                }
                // The whole image is decoded into memory before File.Create truncates the same
                // path, so the source is read before it is overwritten.
                using (SKBitmap source = SKBitmap.Decode(arquivo))
                {
                    using (SKBitmap rotated = RotateAngle(source, angulo))
                    {
                        using (SKImage image = SKImage.FromBitmap(rotated))
                        {
                            using (var destination = System.IO.File.Create(arquivo))
                            {
                                // The output is always JPEG, whatever the format of the input
                                // file.
                                image.Encode(SKEncodedImageFormat.Jpeg, clsVG.API_Qualidade_Imagem).SaveTo(destination);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and raised to the caller, which shows them; the file may be
                // left truncated if the failure happens after File.Create.
                Console.WriteLine("Erro no processo de rotação de imagem:" + ex.Message);
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Função para compactar imagem
        /// </summary>
        /// <param name="arquivo">Imagem a ser compactada</param>
        /// <param name="apagarOriginal">True apaga o arquivo de Origem</param>
        public static string Image_Compact(String arquivo, bool apagarOriginal = true)
        {
            string novo_arq = "";
            try
            {
                // The output goes in the same folder, with "_c.jpg" added to the base name, so
                // "foto.png" becomes "foto_c.jpg".
                novo_arq = System.IO.Path.Combine(System.IO.Path.GetFullPath(arquivo).Replace(System.IO.Path.GetFileName(arquivo), ""), System.IO.Path.GetFileNameWithoutExtension(arquivo) + "_c.jpg");
                if (clsVG.API_Qualidade_Imagem < clsVG.API_Qualidade_Imagem_Minima || clsVG.API_Qualidade_Imagem > 100)
                {
                    clsVG.API_Qualidade_Imagem = 100;
                }
                using (SKBitmap source = SKBitmap.Decode(arquivo))
                {
                    using (SKImage image = SKImage.FromBitmap(source))
                    {
                        using (var destination = System.IO.File.Create(novo_arq))
                        {
                            image.Encode(SKEncodedImageFormat.Jpeg, clsVG.API_Qualidade_Imagem).SaveTo(destination);
                        }
                    }
                }
                // The original is deleted only after the compressed file exists, so a failed
                // encode never loses the photo.
                if (System.IO.File.Exists(novo_arq) && System.IO.File.Exists(arquivo) && apagarOriginal)
                {
                    System.IO.File.Delete(arquivo);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro no processo de compactação do arquivo:" + ex.Message);
                // On failure the original path is returned, so callers always get a usable file
                // name.
                novo_arq = arquivo;
            }
            return novo_arq;
        }
        /// <summary>
        /// Função sistema para rotacionar a imagem
        /// </summary>
        /// <param name="bitmap">SKBitmap</param>
        /// <param name="angle">Angulo da rotação</param>
        public static SKBitmap RotateAngle(SKBitmap bitmap, double angle)
        {
            double radians = Math.PI * angle / 180.0;
            float sine = (float)Math.Abs(Math.Sin(radians));
            float cosine = (float)Math.Abs(Math.Cos(radians));
            int originalWidth = bitmap.Width;
            int originalHeight = bitmap.Height;
            // The canvas is the bounding box of the rotated image; for 4000x3000 at -90 degrees,
            // sine is 1 and cosine is near 0, which gives 3000x4000. The int cast truncates, so an
            // odd angle can lose a pixel.
            var rotatedWidth = (int)(cosine * originalWidth + sine * originalHeight);
            var rotatedHeight = (int)(cosine * originalHeight + sine * originalWidth);
            var rotatedBitmap = new SKBitmap(rotatedWidth, rotatedHeight);
            using (var surface = new SKCanvas(rotatedBitmap))
            {
                // The origin is moved to the centre of the new canvas, rotated, and then shifted
                // back by half of the source size, so the image turns about its own centre. The
                // halves use integer division.
                surface.Translate(rotatedWidth / 2, rotatedHeight / 2);
                surface.RotateDegrees((float)angle);
                surface.Translate(-originalWidth / 2, -originalHeight / 2);
                surface.DrawBitmap(bitmap, new SKPoint());
            }
            return rotatedBitmap;
        }
        //end class
    }
}
