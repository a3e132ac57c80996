/*
 * Sets the starting global state, opens the login or loading page depending on whether a previous
 * logon is found, and starts a repeating timer that runs a synchronization cycle in the
 * background. The cycle shares flags in Code.clsVG: a lock, a last-sync time and an error counter.
 * Ticks that arrive while a sync is running are counted instead of overlapping.
 */
using System;
using LorriLin.Telas;
using Xamarin.Forms;

namespace LorriLin
{
    public partial class App : Application
    {
        LorriLin.Code.BLL.SuporteBLL suporte = new Code.BLL.SuporteBLL();
        LorriLin.Code.DTO.TabelaUsuarioDTO Usuario = new Code.DTO.TabelaUsuarioDTO();

        public App()
        {
            InitializeComponent();
            Code.clsVG.PrimeiraExecucao = true;

            Code.clsVG.ToleranciaEmHorasdoCelularEmRelacaoAoServidor = 4;
            Code.clsVG.API_Qualidade_Imagem = 100;
            Code.clsVG.MododeUtilizacao = "Motorista";
            // Turns a null hash into an empty one, because CicloPrincipal treats an empty hash as
            // no connected user and skips syncing.
            Code.Acesso.Hash = Code.Acesso.Hash ?? "";
            Code.clsVG.API_Sincronismo_Em_Execucao = false;

            Code.clsVG.Tela_Ativa = Code.clsVG.Tela_Sistema_Inicio;
            Code.DAL.DorvaLorDAL.Carrega_Informacoes_Dispositivo();
            // The timer starts before the page is chosen, but its cycles do nothing until the hash
            // is non-empty.
            InicializaTemporizador();
            Usuario = suporte.Usuario_Consulta(""); // Logon Anterior Valido?
            // With no stored logon the login page opens; otherwise the loading page does.
            if (Usuario == null)
            {
                MainPage = new LorriLin.Telas.frmLogin();
            }
            else
            {
                MainPage = new LorriLin.Telas.frmCarregandoSistema();
            }
        }

        public async void CicloPrincipal()
        {
            try
            {
                if (Code.clsVG.API_Sincronismo_Em_Execucao == false)
                {
                    if (Code.Acesso.Hash != "") // Sincroniza somente quando Usuario está conectado.
                    {
                        Code.clsVG.API_Ultimo_Ping = DateTime.Now;
                        TimeSpan difTempo = Code.clsVG.API_Ultimo_Ping.Subtract(Code.clsVG.API_Ultimo_Sincronismo);
                        // Example: with a 60-second interval and the last sync 45 seconds ago,
                        // this tick does nothing, and a later tick past 60 seconds runs the sync.
                        if (difTempo.TotalSeconds >= Code.clsVG.API_Tempo_Sincronismo_Em_Segundos)
                        {
                            // Ativa trava do CICLO PRINCIPAL
                            Code.clsVG.API_Sincronismo_Em_Execucao = true;
                            LorriLin.Code.BLL.SuporteBLL suporte = new Code.BLL.SuporteBLL();
                            if (Code.clsVG.MododeUtilizacao == "Motorista")
                            {
                                suporte.Respostas_Nao_Lidas_Consulta_Servidor_e_Envia_Leitura("");
                                await suporte.Transferencia_Executa("", false);
                                await suporte.Registra_Posicao_CelularAsync(true);
                            }
                            // Desativa trava do CICLO PRINCIPAL
                            Code.clsVG.API_Sincronismo_Em_Execucao = false;
                            Code.clsVG.API_Erro_Execucao_Sincronismo = 0;
                            // Stores the ping time taken before the work, so time spent syncing
                            // counts toward the next interval.
                            Code.clsVG.API_Ultimo_Sincronismo = Code.clsVG.API_Ultimo_Ping;
                        }                 
                    }
                }
                else
                {
                    // Each tick that finds the lock still set adds one, and only a completed cycle
                    // resets the count.
                    Code.clsVG.API_Erro_Execucao_Sincronismo++;
                    if (Code.clsVG.API_Erro_Execucao_Sincronismo >= Code.clsVG.API_Erro_Execucao_Sincronismo_Limite)
                    {
                        Code.clsVG.IniciaTemporizadorPrincipal(true);
                    }
                }
            }
            catch
            {
                // Releasing the lock lets the next tick retry, while the error counter is left as
                // it is.
                Code.clsVG.API_Sincronismo_Em_Execucao = false; // Desativa trava do CICLO PRINCIPAL
            }
        }

        public void InicializaTemporizador()
        {
            Code.clsVG.IniciaTemporizadorPrincipal(true);
            Device.StartTimer(TimeSpan.FromSeconds(LorriLin.Code.clsVG.API_Temporizador_Em_Segundos), () =>
            {
                System.Console.WriteLine("Timer principal");
                // CicloPrincipal is async void, so this task ends at its first await, and the lock
                // flag, not the task, keeps cycles from overlapping.
                System.Threading.Tasks.Task.Run(() =>
                {
                    CicloPrincipal();
                });
                // Returning true keeps the timer repeating at the interval read once above.
                return true;
            });
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
