// Stand-in for the Android Xamarin.Forms platform (no Android here): one main-thread queue for
// timers, BeginInvokeOnMainThread and commands; the visible page shown as text (Tela.cs); typed
// commands from a terminal or from tests; alerts that wait for an answer; appearing and
// disappearing sent as a platform sends them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LorriLin.Plataforma
{
    public static partial class Host
    {
        static readonly BlockingCollection<Action> fila = new BlockingCollection<Action>();
        static readonly HashSet<Timer> relogios = new HashSet<Timer>();
        static readonly Queue<AlertArguments> alertas = new Queue<AlertArguments>();
        static Thread principal;
        static Page visivel;
        static string ultimaTela = "";

        public static bool Imprime { get; set; }

        public static List<string> Avisos { get; } = new List<string>();

        internal static bool NaPrincipal => Thread.CurrentThread == principal;

        /// <summary>
        /// Starts the host once; a later call is a new start of the app, which ends the old one's
        /// timers, alerts and screen, as a restarted phone app would.
        /// </summary>
        public static void Inicia()
        {
            // A phone's Personal folder always exists; here it is $HOME/Documents.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            if (principal != null)
            {
                Roda(() =>
                {
                    lock (relogios)
                    {
                        foreach (var relogio in relogios)
                            relogio.Dispose();
                        relogios.Clear();
                    }
                    alertas.Clear();
                    visivel = null;
                });
                return;
            }
            Device.PlatformServices = new Servicos();
            DependencyService.Register<ISystemResourcesProvider, Recursos>();
            MessagingCenter.Subscribe<Page, AlertArguments>(fila, Page.AlertSignalName, (pagina, alerta) => Roda(() => alertas.Enqueue(alerta)));
            principal = new Thread(Laco) { IsBackground = true, Name = "principal" };
            principal.Start();
        }

        static void Laco()
        {
            SynchronizationContext.SetSynchronizationContext(new Contexto());
            foreach (Action acao in fila.GetConsumingEnumerable())
            {
                try
                {
                    acao();
                    AtualizaVisivel();
                }
                catch (Exception erro)
                {
                    // A throwing action is only logged as a warning and the queue goes on, whereas
                    // an unhandled exception on Android's main thread ends the app.
                    Aviso("Erro: " + erro);
                }
            }
        }

        internal static void Enfileira(Action acao) => fila.Add(acao);

        /// <summary>Runs an action on the main thread and waits for it.</summary>
        public static void Roda(Action acao)
        {
            if (NaPrincipal)
            {
                acao();
                return;
            }
            Exception falha = null;
            using (var feito = new ManualResetEventSlim())
            {
                fila.Add(() =>
                {
                    try { acao(); }
                    catch (Exception erro) { falha = erro; }
                    finally { feito.Set(); }
                });
                feito.Wait();
            }
            if (falha != null)
                ExceptionDispatchInfo.Capture(falha).Throw();
        }

        internal static void Temporizador(TimeSpan intervalo, Func<bool> acao)
        {
            Timer relogio = null;
            relogio = new Timer(_ => Enfileira(() =>
            {
                lock (relogios)
                    if (!relogios.Contains(relogio))
                        return;
                if (acao())
                    relogio.Change(intervalo, Timeout.InfiniteTimeSpan);
                else
                    lock (relogios) { relogios.Remove(relogio); relogio.Dispose(); }
            }));
            lock (relogios) relogios.Add(relogio);
            relogio.Change(intervalo, Timeout.InfiniteTimeSpan);
        }

        public static void Aviso(string texto)
        {
            lock (Avisos) Avisos.Add(texto);
            if (Imprime)
                Console.WriteLine(">> " + texto);
        }

        /// <summary>Lets the main-thread queue run for a while.</summary>
        public static void Espera(double segundos) => Thread.Sleep(TimeSpan.FromSeconds(segundos));

        /// <summary>Runs one typed command, as the terminal does.</summary>
        public static void Comando(string linha)
        {
            string[] partes = linha.Trim().Split(' ', 2);
            if (partes[0] == "wait")
                Espera(double.Parse(partes[1], CultureInfo.InvariantCulture));
            else
                Roda(() => Executa(partes[0], partes.Length > 1 ? partes[1].Trim() : ""));
        }

        /// <summary>Reads commands from standard input until quit or its end.</summary>
        public static void Terminal()
        {
            Imprime = true;
            Console.Write(ultimaTela = Tela());
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(500);
                    MostraSeMudou();
                }
            }) { IsBackground = true }.Start();
            string linha;
            while ((linha = Console.ReadLine()) != null && linha.Trim() != "quit")
            {
                try
                {
                    if (linha.Trim() == "show")
                        Console.Write(ultimaTela = Tela());
                    else if (linha.Trim() != "")
                        Comando(linha);
                }
                catch (Exception erro)
                {
                    Console.WriteLine("Erro: " + erro.Message);
                }
                MostraSeMudou();
            }
        }

        static void MostraSeMudou()
        {
            string tela = Tela();
            lock (relogios)
            {
                if (tela == ultimaTela)
                    return;
                ultimaTela = tela;
            }
            Console.Write(tela);
        }

        static void Executa(string comando, string resto)
        {
            if (alertas.Count > 0 && comando != "ok" && comando != "yes" && comando != "no")
            {
                Aviso("Responda o alerta: ok, yes ou no");
                return;
            }
            string[] args = resto.Split(' ', 2);
            switch (comando)
            {
                case "tap":
                    Toca(resto);
                    break;
                case "type":
                    ((InputView)Acha(args[0])).Text = args.Length > 1 ? args[1] : "";
                    break;
                case "pick":
                    ((Picker)Acha(args[0])).SelectedIndex = int.Parse(args[1]);
                    break;
                case "date":
                    ((DatePicker)Acha(args[0])).Date = DateTime.ParseExact(args[1], "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    break;
                case "row":
                    Linha(Acha(args[0]), int.Parse(args[1]));
                    break;
                case "menu":
                    Cadeia().OfType<MasterDetailPage>().First().IsPresented = true;
                    break;
                case "swipe":
                    var carrossel = Cadeia().OfType<CarouselPage>().First();
                    // Swiping past the last page wraps around to the first, so with 3 pages index
                    // 2 goes to 0, while Android's carousel stops at the last page.
                    carrossel.CurrentPage = carrossel.Children[(carrossel.Children.IndexOf(carrossel.CurrentPage) + 1) % carrossel.Children.Count];
                    break;
                case "back":
                    // The deepest NavigationPage holding more than one page is popped directly, so
                    // no page's OnBackButtonPressed is asked. At a root nothing happens, where
                    // Android's back button would leave the app.
                    var navegacao = Cadeia().OfType<NavigationPage>().LastOrDefault(n => n.StackDepth > 1);
                    if (navegacao != null)
                        navegacao.PopAsync();
                    break;
                case "sign":
                    var pad = Todos(visivel).OfType<SignaturePadView>().First();
                    int n = pad.Tracos.Count;
                    // Draws a made-up wave of 27 points instead of a finger's path, with each new
                    // stroke 30 units below the last, so with 2 strokes already drawn it starts at
                    // y 100.
                    pad.Traca(Enumerable.Range(0, 27).Select(i => new Point(10 + i * 10, 40 + n * 30 + 15 * Math.Sin(i / 2.0))).ToArray());
                    break;
                case "camera":
                    Environment.SetEnvironmentVariable("LORRILIN_CAMERA", Path.GetFullPath(resto));
                    break;
                case "ok":
                case "yes":
                case "no":
                    if (alertas.Count > 0)
                    {
                        var alerta = alertas.Dequeue();
                        alerta.SetResult(comando == "yes" || (comando == "ok" && alerta.Accept != null));
                    }
                    break;
                default:
                    Aviso("Comando desconhecido: " + comando);
                    break;
            }
        }

        static void Toca(string alvo)
        {
            var botao = Todos(visivel).OfType<Button>().FirstOrDefault(b => b.IsVisible && (Nome(b) == alvo || b.Text == alvo));
            if (botao == null)
            {
                int corte = alvo.LastIndexOf(' ');
                if (corte < 0 || !int.TryParse(alvo.Substring(corte + 1), out int linha))
                    throw new InvalidOperationException("Nenhum botão visível: " + alvo);
                alvo = alvo.Substring(0, corte);
                var linhas = Todos(visivel).Where(e => e is ListView || e is CollectionView).SelectMany(Linhas).Where(l => l.Item != null).ToList();
                botao = Todos(linhas[linha].Conteudo).OfType<Button>().First(b => b.IsVisible && (b.Text == alvo || NameScopeExtensions.FindByName<Button>(linhas[linha].Conteudo, alvo) == b));
            }
            if (botao.IsEnabled)
                botao.SendClicked();
        }

        static void Linha(Element lista, int indice)
        {
            var linha = Linhas(lista).Where(l => l.Item != null).ElementAt(indice);
            if (lista is ListView listView)
                listView.NotifyRowTapped(linha.Grupo, linha.NoGrupo, null);
            else
                ((CollectionView)lista).SelectedItem = linha.Item;
        }

        static IEnumerable<Page> Cadeia()
        {
            Page pagina = Application.Current?.MainPage;
            while (pagina != null)
            {
                yield return pagina;
                pagina = pagina switch
                {
                    NavigationPage n => n.CurrentPage,
                    MasterDetailPage m => m.IsPresented ? m.Master : m.Detail,
                    CarouselPage c => c.CurrentPage,
                    _ => null
                };
            }
        }

        static void AtualizaVisivel()
        {
            for (int vez = 0; vez < 10; vez++)
            {
                Page nova = Cadeia().LastOrDefault();
                if (nova == visivel)
                    return;
                Page antiga = visivel;
                visivel = nova;
                antiga?.SendDisappearing();
                if (nova != null)
                {
                    nova.IsPlatformEnabled = true;
                    nova.SendAppearing();
                }
            }
        }

        class Contexto : SynchronizationContext
        {
            public override void Post(SendOrPostCallback acao, object estado) => Enfileira(() => acao(estado));

            public override void Send(SendOrPostCallback acao, object estado) => Roda(() => acao(estado));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
