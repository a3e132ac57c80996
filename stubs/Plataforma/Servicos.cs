// Stand-in for the Android Xamarin.Forms platform services (no Android here): Xamarin.Forms core
// runs once Device.PlatformServices and an ISystemResourcesProvider are given. Timers and
// BeginInvokeOnMainThread run on the host's one main-thread queue.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LorriLin.Plataforma
{
    class Servicos : IPlatformServices
    {
        public bool IsInvokeRequired => !Host.NaPrincipal;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action acao) => Host.Enfileira(acao);

        public void StartTimer(TimeSpan intervalo, Func<bool> acao) => Host.Temporizador(intervalo, acao);

        /// <summary>
        /// Only logs the address, while Android opens it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Host.Aviso("Abrindo " + uri.OriginalString);

        public Ticker CreateTicker() => new Relogio();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string texto) => GetMD5Hash(texto);

        public string GetMD5Hash(string texto) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(texto)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize tamanho, Type tipo, bool absoluto) => tamanho switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Medium => 16,
            NamedSize.Large => 20,
            _ => 14
        };

        public Color GetNamedColor(string nome) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancelamento) => new HttpClient().GetStreamAsync(uri, cancelamento);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Every view measures 0 by 0 here, unlike Android's real measuring.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement elemento, double largura, double altura) => new SizeRequest(new Size(0, 0));

        public void QuitApplication() => Environment.Exit(0);

        class Relogio : Ticker
        {
            /// <summary>
            /// Empty, so this ticker never ticks and animations driven by it stay still, while
            /// Android's ticks every frame.
            /// </summary>
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }
    }

    class Recursos : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
