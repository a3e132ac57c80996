/*
 * Shows the orders still waiting to be transmitted and lets the user delete one, change its photo,
 * filter the list or start an upload. CarregaPendencias reloads the list from SuporteBLL and runs
 * on appearing, after a delete, on the refresh button, on each tick of a repeating page timer and
 * every two seconds while an upload runs. The upload runs on a background task. EmExecucao and
 * retornoTransferencia are the only link back to the UI: the flag ends the two-second poll and the
 * string carries the result. OnDisappearing stops the page timer through AtualizaDadosdoTimer, and
 * a newer start supersedes it through Temporizador.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorriLin.Code.BLL;
using LorriLin.Code.DTO;

namespace LorriLin.Telas
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class frmMonitordeTransferencia : ContentPage
	{
        /// <summary>
        /// Last list loaded from SuporteBLL; the search filters this copy in memory, so it only
        /// changes on a reload.
        /// </summary>
        List<ViewTransferenciaPendenteDTO> encomendaspendentes;
        TabelaEncomendaDTO encomendasatribuida;
        SuporteBLL suporte = new SuporteBLL();
        /// <summary>
        /// Returned by the page timer's callback, so setting it false ends that timer at its next
        /// tick.
        /// </summary>
        bool AtualizaDadosdoTimer = false;
        /// <summary>
        /// Set during a tick so a tick that starts while another is still reloading does nothing.
        /// </summary>
        bool TimerEmExecucao = false;
        /// <summary>
        /// True from the upload click until ExecutarTransferencia's finally; the two-second poll
        /// runs while it holds.
        /// </summary>
        bool EmExecucao = false;
        /// <summary>
        /// Result text of the last upload or its error; empty means there is nothing to show.
        /// </summary>
        string retornoTransferencia = "";
        /// <summary>
        /// Start counter compared by each page timer to tell whether it is still the current one.
        /// </summary>
        int Temporizador = 0;
        public frmMonitordeTransferencia()
		{
			InitializeComponent();
		}
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LorriLin.Code.clsVG.Tela_Ativa = LorriLin.Code.clsVG.Tela_Motorista_Monitor_de_Transferencia;
            // When clsVG.Atualizado is set, the flag is consumed and the reload is silent;
            // otherwise a failed reload also raises an alert.
            if (LorriLin.Code.clsVG.Atualizado == true)
            {
                LorriLin.Code.clsVG.Atualizado = false;
                CarregaPendencias(false);
            }
            else
            {
                CarregaPendencias(true);
            }
            InicializaTemporizador();

            lblmensagem.IsVisible = lblmensagem.Text != "";

            // Uploads stay blocked while clsVG.API_Transferencia_Execucao reports one already
            // running.
            btnUpload.IsEnabled = !LorriLin.Code.clsVG.API_Transferencia_Execucao;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            AtualizaDadosdoTimer = false;
        }
        private async void btnApagar_Clicked(object sender, EventArgs e)
        {
            lblmensagem.Text = "";
            Button btncmd = (Button)sender;
            String idEncomenda = btncmd.CommandParameter.ToString();
            if (idEncomenda != null && idEncomenda != "")
            {
                if (await this.DisplayAlert("Atenção", "Confirma a exclusão da ocorrência ?", "Sim", "Não"))
                {
                    // An empty return means the delete worked and the list is reloaded; any other
                    // text is shown as the error.
                    String retorno = suporte.Transferencia_Apaga(idEncomenda);
                    if (retorno == "")
                    {
                        CarregaPendencias(true);
                    }
                    else
                    {
                        lblmensagem.Text = retorno;
                    }
                }
            }
            lblmensagem.IsVisible = lblmensagem.Text != "";
        }
        private async void btnTrocarFoto_Clicked(object sender, EventArgs e)
        {
            lblmensagem.Text = "";
            Button btncmd = (Button)sender;
            String idEncomenda = btncmd.CommandParameter.ToString();
            if (idEncomenda != null && idEncomenda != "")
            {
                encomendasatribuida = suporte.Encomenda_Consulta(idEncomenda);
                if (encomendasatribuida != null)
                {
                    // The order id and description go through clsVG because frmTrocarImagem is
                    // created without arguments.
                    LorriLin.Code.clsVG.id = idEncomenda;
                    // Leading zeros are cut after trimming, e.g. "000123 " becomes "123", giving
                    // "Pedido: 123 de <consumer> em <today>".
                    LorriLin.Code.clsVG.Descricao = "Pedido: " + encomendasatribuida.scdencomenda.Trim().TrimStart('0') + " de " + encomendasatribuida.sdscconsumidor + " em " + DateTime.Today.ToString("dd/MM/yyyy");
                    await Navigation.PushAsync(new frmTrocarImagem());
                }
                else
                {
                    lblmensagem.Text = "Encomenda não encontrada";
                }
            }
            lblmensagem.IsVisible = lblmensagem.Text != "";
        }
        private void btnUpload_Clicked(object sender, EventArgs e)
        {
            // Disabled before anything else so a second tap cannot start a parallel upload; the
            // poll's final tick enables it again, or this method when no upload starts.
            btnUpload.IsEnabled = false;
            try
            {
                lblmensagem.Text = "";
                lblmensagem.IsVisible = false;
                // An empty Hash means there is no online login, so no upload is tried.
                if (LorriLin.Code.Acesso.Hash != "")
                {
                    // Set before the timer and the task start, so the first poll tick cannot see a
                    // finished run that never began.
                    EmExecucao = true;
                    // Every two seconds the list is reloaded to show progress; returning
                    // EmExecucao stops the poll once the upload clears it.
                    Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                    {
                        if (EmExecucao == false)
                        {
                            // The list is reloaded first, since reloading clears the label that
                            // then shows the transfer's result.
                            btnUpload.IsEnabled = true;
                            CarregaPendencias(true);
                            if (retornoTransferencia != "")
                                lblmensagem.Text = retornoTransferencia;
                            lblmensagem.IsVisible = lblmensagem.Text != "";
                        }
                        else
                        {
                            CarregaPendencias(true);
                        }
                        return EmExecucao;
                    });
                    // ExecutarTransferencia is async void, so this task ends at its first await;
                    // completion is seen only through EmExecucao.
                    Task.Run(() =>
                    {
                        ExecutarTransferencia();
                    });
                }
                else
                {
                    retornoTransferencia = "A transferência só pode ser feita on-line, tente logar novamente.";
                    btnUpload.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                retornoTransferencia = "Erro: " + ex.Message;
                btnUpload.IsEnabled = true;
            }
            lblmensagem.Text = retornoTransferencia;
            lblmensagem.IsVisible = lblmensagem.Text != "";
        }
        private async void ExecutarTransferencia()
        {
            try
            {
                // The returned string becomes the message the poll shows when the run ends.
                retornoTransferencia = await suporte.Transferencia_Executa("",true);
            }
            catch (Exception ex)
            {
                retornoTransferencia = "Erro: " + ex.Message;
            }
            finally
            {
                // Cleared in finally so the poll also ends, and the button comes back, when the
                // transfer throws.
                EmExecucao = false;
            }
        }

        private void btnAtualiza_Clicked(object sender, EventArgs e)
        {
            CarregaPendencias(true);
        }
        private void ExecutaPesquisa(object sender, TextChangedEventArgs e)
        {
            // Both sides are trimmed and lowercased, so "ana" matches a consumer named "Ana Souza"
            // or an order code containing it.
            string pesquisa = e.NewTextValue.Trim().ToLowerInvariant();
            // Where is deferred, so the filter is evaluated by the list view against the currently
            // loaded list.
            lstView.ItemsSource = encomendaspendentes.Where(encomenda => encomenda.sdscconsumidor.Trim().ToLowerInvariant().Contains(pesquisa) || encomenda.scdencomenda.Trim().ToLowerInvariant().Contains(pesquisa));
        }
        private void CarregaPendencias(bool exibeMensagemErro)
        {
            try
            {
                lblmensagem.Text = "";
                lstView.ItemsSource = null;
                encomendaspendentes = suporte.Transferencia_Pendente_View("");
                // After a reload the search box is emptied; an empty filter would match every row
                // anyway, since Contains("") is true.
                sePesquisa.Text = "";
                lstView.ItemsSource = encomendaspendentes;
                // The count is padded to three digits, e.g. 7 pending items shows "Total: 007
                // pendência(s) de transmissão".
                lbltotal.Text = "Total: " + encomendaspendentes.Count.ToString().PadLeft(3, '0') + " pendência(s) de transmissão";
                if (encomendaspendentes.Count == 0)
                {
                    lblmensagem.Text = "Não existe nada pendente de transmissão!";
                }
                lblmensagem.IsVisible = lblmensagem.Text != "";
            }
            catch (Exception ex)
            {
                // The label tells of the failure even when no alert is wanted, since the list
                // was already cleared.
                lblmensagem.Text = ex.Message;
                lblmensagem.IsVisible = true;
                if (exibeMensagemErro)
                {
                    DisplayAlert("Ops", ex.Message, "OK");
                }
            }
        }

        #region "Temporizador"
        private void AtualizarInformacoesdaTela()
        {
            try
            {
                // A tick does nothing if the previous one is still running or there is no online
                // login.
                if (TimerEmExecucao == false && LorriLin.Code.Acesso.Hash != "")
                {
                    TimerEmExecucao = true;
                    Console.WriteLine("Timer da tela " + LorriLin.Code.clsVG.Tela_Motorista_Monitor_de_Transferencia);
                    // No reload happens while the API sync runs, so this page does not read data
                    // that is being rewritten.
                    if (LorriLin.Code.clsVG.API_Sincronismo_Em_Execucao == false)
                    {
                        if (LorriLin.Code.Acesso.Hash != "")
                        {
                            CarregaPendencias(false);
                        }
                    }
                    TimerEmExecucao = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(DateTime.Now.ToString("hh:mm:ss") + " ocorreu um erro no temporizador da tela:" + LorriLin.Code.clsVG.Tela_Motorista_Monitor_de_Transferencia + ":" + ex.Message);
                // Reset here so one failed tick does not block every later tick.
                TimerEmExecucao = false;
            }
        }
        public void InicializaTemporizador()
        {
            AtualizaDadosdoTimer = true;
            // Each start takes a new number, so a timer left from an earlier visit ends at its
            // next tick instead of running beside this one.
            int numero = ++Temporizador;
            // The interval comes from clsVG.API_Temporizador_Em_Segundos and is fixed when this
            // timer starts.
            Device.StartTimer(TimeSpan.FromSeconds(LorriLin.Code.clsVG.API_Temporizador_Em_Segundos), () =>
            {
                if (numero != Temporizador)
                    return false;
                AtualizarInformacoesdaTela();
                // Keeps repeating until OnDisappearing sets the flag false.
                return AtualizaDadosdoTimer;
            });
        }
        #endregion
    }
}
