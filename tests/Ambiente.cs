using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DTO;
using LorriLin.Code.DAL;
using LorriLin.Droid;
using LorriLin.Plataforma;
using LorriLin.Servidor;
using SkiaSharp;
using Xunit;
using ZXing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorriLin.Tests
{
    /// <summary>
    /// A new phone for each test: its own Personal folder, no session, the server started afresh
    /// from its seed, and the app started through the host as a driver would start it.
    /// </summary>
    public abstract class Ambiente : IDisposable
    {
        static readonly int Porta = PortaLivre();
        protected const string Gps = "-23.5505,-46.6333";
        protected readonly string Pasta = Path.Combine(Path.GetTempPath(), "lorrilin-" + Guid.NewGuid().ToString("N"));
        protected Servidor.Servidor Servidor;

        static Ambiente()
        {
            Environment.SetEnvironmentVariable("LORRILIN_SERVIDOR", "http://127.0.0.1:" + Porta);
            Environment.SetEnvironmentVariable("LORRILIN_MAPA", "http://127.0.0.1:" + Porta + "/v2/");
        }

        protected Ambiente()
        {
            Environment.SetEnvironmentVariable("HOME", Pasta);
            Environment.SetEnvironmentVariable("LORRILIN_GPS", Gps);
            Environment.SetEnvironmentVariable("LORRILIN_CAMERA", null);
            Environment.SetEnvironmentVariable("LORRILIN_ANDROID", null);
            new Autenticacao().Logout();
            DorvaLorDAL.Servidor_Reconsulta_Horario();
            SobeServidor(Estado.Carrega(Path.Combine(AppContext.BaseDirectory, "dados.json")));
        }

        public void Dispose() => Servidor?.Para().Wait();

        static int PortaLivre()
        {
            var escuta = new TcpListener(IPAddress.Loopback, 0);
            escuta.Start();
            int porta = ((IPEndPoint)escuta.LocalEndpoint).Port;
            escuta.Stop();
            return porta;
        }

        protected void SobeServidor(Estado estado)
        {
            Servidor = new Servidor.Servidor(Porta, estado);
            Servidor.Inicia().Wait();
        }

        protected void DerrubaServidor()
        {
            Servidor.Para().Wait();
            Servidor = null;
        }

        protected static void Inicia() => MainActivity.OnCreate();

        protected static void Cmd(params string[] comandos)
        {
            foreach (var comando in comandos)
                Host.Comando(comando);
        }

        protected static string Tela => Host.Tela();

        /// <summary>Waits for the screen to show a text, as a driver waits for it.</summary>
        protected static string Ate(string texto, double segundos = 20)
        {
            var relogio = Stopwatch.StartNew();
            string tela;
            while (!(tela = Tela).Contains(texto))
            {
                if (relogio.Elapsed.TotalSeconds > segundos)
                    Assert.Fail("A tela não mostrou \"" + texto + "\":\n" + tela);
                Thread.Sleep(100);
            }
            return tela;
        }

        protected static void Entra(string usuario = "joao", string senha = "1234")
        {
            Cmd("type txtUsuario " + usuario, "type txtSenha " + senha, "tap Acessar");
        }

        /// <summary>Start, login and today's trip downloaded from the menu.</summary>
        protected static void ComViagem()
        {
            Inicia();
            Entra();
            Ate("[frmListadeVolumes]");
            Abre(1);
            Cmd("tap Carregar viagem");
            Ate("Total: 008");
        }

        /// <summary>A failed attempt on a row of the trip list, back on the list.</summary>
        protected static void Insucesso(int linha, int codigo = 0, string foto = null)
        {
            Cmd("row lstView " + linha);
            Ate("[frmOpcoesdeBaixa]");
            Cmd("tap Insucesso (ocorrência)");
            Ate("[frmLancarOcorrencia]");
            if (foto != null)
                Cmd("camera " + foto, "tap Tirar Foto");
            Cmd("pick cboOcorrencia " + codigo, "type txtObservacao portão fechado", "tap Salvar");
            Ate("[frmListadeVolumes]");
        }

        /// <summary>A delivery recorded on a row of the trip list, back on the list.</summary>
        protected static void Entrega(int linha, params string[] comandos)
        {
            Cmd("row lstView " + linha);
            Ate("[frmOpcoesdeBaixa]");
            Cmd("tap Registrar o protocolo");
            Cmd(comandos);
            Cmd("tap Salvar");
            Ate("[frmListadeVolumes]");
        }

        /// <summary>The pending events sent from the transfer monitor.</summary>
        protected static void Transfere()
        {
            Cmd("wait 1");
            Abre(4);
            Cmd("tap Transferir");
            Ate("Não existe nada pendente de transmissão!");
        }

        protected static TabelaEncomendaDTO Encomenda(int id) => new SuporteBLL().Encomenda_Consulta(id.ToString());

        /// <summary>The sync interval passes, as "Zerar ciclo" makes it pass.</summary>
        protected static void PassaOIntervalo() => clsVG.IniciaTemporizadorPrincipal(true);

        protected static void Abre(int itemDoMenu)
        {
            Cmd("menu", "row lstMenu " + itemDoMenu);
        }

        /// <summary>A barcode image for the camera stand-in, as a label on a parcel.</summary>
        protected string CodigoDeBarras(string codigo)
        {
            var pixels = new BarcodeWriterPixelData { Format = BarcodeFormat.CODE_128, Options = { Width = 400, Height = 120, Margin = 20 } }.Write(codigo);
            string arquivo = Path.Combine(Pasta, codigo + ".png");
            Directory.CreateDirectory(Pasta);
            using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888)))
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                File.WriteAllBytes(arquivo, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            return arquivo;
        }
    }
}
