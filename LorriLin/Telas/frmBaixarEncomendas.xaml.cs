/*
 * Lets the user pick a date and download the deliveries assigned for it, but only when no
 * transfers are pending and no unread replies remain. On appearing, it presets the date picker
 * from the stored assignment date if pending transfers exist. A tap claims the global sync flag,
 * starts the download on a background task and polls every second with a UI timer. The task and
 * the timer share the Erro and EmExecucao fields: the task writes them and the timer reads them to
 * decide when to stop. At the end, the timer either shows the error or replaces the main page.
 */
using LorriLin.Code;
using LorriLin.Code.BLL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmBaixarEncomendas : ContentPage
    {
        /// <summary>
        /// Filled on each appearance and used only to decide whether the date picker should be
        /// preset.
        /// </summary>
        List<LorriLin.Code.DTO.ViewTransferenciaPendenteDTO> Encomendaspendentes;

        /// <summary>
        /// Refreshed at the start of every download attempt and checked after the pending-transfer
        /// count.
        /// </summary>
        List<LorriLin.Code.DTO.ViewRespostasNaoLidasDTO> mensagensNaoLidas;

        readonly LorriLin.Code.BLL.SuporteBLL suporte = new LorriLin.Code.BLL.SuporteBLL();
        /// <summary>
        /// An empty value means the last download succeeded; the background task writes it and the
        /// timer reads it.
        /// </summary>
        string Erro = "";
        /// <summary>
        /// True while the background download runs; the timer returns it, so the timer stops on the
        /// first tick that sees it false.
        /// </summary>
        bool EmExecucao = false;

        public frmBaixarEncomendas()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LorriLin.Code.clsVG.Tela_Ativa = LorriLin.Code.clsVG.Tela_Motorista_Baixar_Encomendas;

            try
            {
                // If this query throws, the exception is only logged to the console and the picker
                // keeps its current date.
                Encomendaspendentes = suporte.Transferencia_Pendente_View("");

                if (Encomendaspendentes.Count > 0)
                {
                    string dtatribuicao = suporte.Atribuicao_Consulta_Data();
                    // An empty string means no stored date, so the picker is left unchanged.
                    if (dtatribuicao != "")
                        dtExpedicao.Date = clsFuncoes.Retorna_Formato_Data(dtatribuicao, "dd/mm/yyyy hh:mm:ss");
                }
            }

            catch (Exception ex)
            {
                System.Console.WriteLine("Erro na consulta de pendência de transferência, erro:" + ex.Message);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void BtnBaixar_Click(object sender, EventArgs e)
        {
            // The MM pattern gives the month, so a picked date of 5 March 2024 is passed on as
            // "05/03/2024".
            BaixarEncomendas(dtExpedicao.Date.ToString("dd/MM/yyyy"));
        }

        private void BaixarEncomendas(string dtExpedicao)
        {
            bool IniciouSincronismo = false;
            try
            {
                Erro = "";
                // The server call runs first, and the local view is read after it, so the count
                // checked below reflects that call.
                suporte.Respostas_Nao_Lidas_Consulta_Servidor_e_Envia_Leitura("");
                mensagensNaoLidas = suporte.Respostas_Nao_Lidas_Consulta_View();

                // Pending transfers are checked before unread messages; a count of 3 shows
                // "Existem 3 pendência(s)..." and returns without touching the spinner or the
                // button.
                int qtde = suporte.Transferencia_Pendente_Quantidade(true);
                if (qtde > 0)
                {
                    lblMensagem.Text = "Existem " + qtde.ToString() + " pendência(s) de transferência. Para baixar as encomendas, faça a transferência das pendências ou apague a fila";
                    DisplayAlert("Ops", lblMensagem.Text, "OK");
                    return;
                }

                if (mensagensNaoLidas.Count > 0)
                {
                    lblMensagem.Text = "Existem " + mensagensNaoLidas.Count.ToString() + " mensagen(s) não lidas. Para baixar as encomendas, faça primeiro a leitura dessa(s) mensagen(s) ou apague a fila";
                    DisplayAlert("Ops", lblMensagem.Text, "OK");
                    return;
                }

                // The flag is global, so a sync already running elsewhere only produces the alert
                // in the else branch.
                if (clsVG.API_Sincronismo_Em_Execucao == false)
                {
                    acRun.IsRunning = true;

                    BtnBaixar.IsEnabled = false;

                    clsVG.API_Sincronismo_Em_Execucao = true;
                    IniciouSincronismo = true;
                    // Set here too, so the timer's first tick cannot find the download finished
                    // before the background task has started.
                    EmExecucao = true;
                    // Not awaited; BaixarViagem catches its own exceptions into Erro, and the
                    // timer reports them.
                    Task.Run(() => BaixarViagem(dtExpedicao));

                    // The callback runs on the UI thread, so it can update the controls that the
                    // background task must not touch.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (EmExecucao == false)
                        {
                            acRun.IsRunning = false;
                            clsVG.API_Sincronismo_Em_Execucao = false;
                            // On failure the button is re-enabled for a retry; on success the
                            // whole main page is replaced, leaving this screen.
                            if (Erro != "")
                            {
                                lblMensagem.Text = Erro;
                                BtnBaixar.IsEnabled = true;
                            }
                            else
                                Application.Current.MainPage = new Sistema.frmPrincipal();
                        }

                        return EmExecucao;
                    });
                }

                else
                {
                    DisplayAlert("Ops", "O sistema está se comunicando com a base, aguarde a atualização!", "OK");
                }
            }
            catch (Exception ex)
            {
                // Clears the spinner, and the shared flag when this screen set it, so a failed
                // check does not block later downloads nor free a sync started elsewhere.
                acRun.IsRunning = false;
                if (IniciouSincronismo)
                    clsVG.API_Sincronismo_Em_Execucao = false;
                DisplayAlert("Ops", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. EmExecucao is cleared after the try/catch on both paths,
        /// so the timer always stops.
        /// </summary>
        private void BaixarViagem(string dtExpedicao)
        {
            try
            {
                EmExecucao = true;
                suporte.Atribuicao_Baixa_Encomendas(dtExpedicao);
            }

            catch (Exception er)
            {
                Erro = er.Message;
            }

            EmExecucao = false;
        }

        /// <summary>
        /// Any date selection resets the last-download timestamp to midnight of the current day,
        /// whatever date was chosen.
        /// </summary>
        private void dtExpedicao_DateSelected(object sender, DateChangedEventArgs e)
        {
            clsVG.API_Ultimo_Download = new System.DateTime(System.DateTime.Now.Year,
                                                              System.DateTime.Now.Month,
                                                              System.DateTime.Now.Day,
                                                              0,
                                                              0,
                                                              0);
        }
    }
}
