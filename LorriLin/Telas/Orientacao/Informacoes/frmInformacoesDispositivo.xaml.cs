/*
 * Shows system, session, device, synchronisation and queue status on a page and keeps it current
 * by refreshing on appear, once per second via a timer, and on demand. OnAppearing fills the
 * labels, marks this screen as the active one in clsVG, and starts the timer; OnDisappearing
 * clears the flag so the timer stops on its next tick. The Temporizador counter lets only the most
 * recently started timer keep running. The buttons go back to the main page, share a pipe-joined
 * summary, refresh the labels, or restart the main timer and refresh.
 */
using System;
using LorriLin.Code;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorriLin.Code.BLL;
using LorriLin.Code.DAL;

namespace LorriLin.Telas.Orientacao.Informacoes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmInformacoesDispositivo : ContentPage
    {
		//Variavel que armazena se o temporizador de atualizar os labels deve estar habilitado ou não
		private bool AtualizaDadosdoTimer;
		/// <summary>
		/// Incremented on each timer start; a callback that sees a newer value stops, so repeated
		/// appearances never stack timers.
		/// </summary>
		private int Temporizador = 0;
		private SuporteBLL suporte = new SuporteBLL();
		public frmInformacoesDispositivo()
        {
            InitializeComponent();
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			AtualizaInformacoesdoPainel();

			clsVG.Tela_Ativa = clsVG.Tela_Sistema_Informacoes;
			InicializaTemporizador();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			AtualizaDadosdoTimer = false;
			
		}

		private void InicializaTemporizador()
		{
			AtualizaDadosdoTimer = true;
			// The callback runs every second while it returns true; clearing the flag in
			// OnDisappearing, or a newer start, ends the timer on its next tick.
			int numero = ++Temporizador;
			Device.StartTimer(TimeSpan.FromSeconds(1), () =>
			 {
				 // E.g. the first appearance captures 1 and the second captures 2, so the older
				 // callback sees 1 != 2 and returns false.
				 if (numero != Temporizador)
					 return false;
				 AtualizaInformacoesdoPainel();
				 Console.WriteLine("Timer da atualização das informações do sistema");
				 return AtualizaDadosdoTimer;
			 });
		}
		private void AtualizaInformacoesdoPainel()
		{
			int FilaImediata = this.suporte.Transferencia_Pendente_Quantidade(false);
			// The latent count is the total from the call with true minus the call with false;
			// e.g. 5 and 2 give 3, while 1 and 2 would give -1, clamped to 0 below.
			int FilaLatente =  this.suporte.Transferencia_Pendente_Quantidade(true) - FilaImediata;
			FilaLatente = FilaLatente < 0 ? 0 : FilaLatente;
			lblSistema.Text = clsVG.Sistema + " " + clsVG.Versao;
			lblUsuario.Text = Acesso.Usuario;
			lblSessao.Text = Acesso.Hash;
			lblDispositivoNome.Text = clsVG.Dipositivo_Nome;
			lblDispositivoID.Text = clsVG.Dipositivo_Id;
			lblDispositivoFabricante.Text = clsVG.Dipositivo_Fabricante;
			lblDispositivoModelo.Text = clsVG.Dipositivo_Modelo;
			lblDispositivoVersao.Text = clsVG.Dipositivo_Versao;
			lblDispositivoPlataforma.Text = clsVG.Dipositivo_Plataforma;
			lblDtSincronismo.Text = clsVG.API_Ultimo_Sincronismo.ToString("dd/MM/yyyy HH:mm:ss");
			lblPing.Text = clsVG.API_Ultimo_Ping.ToString("dd/MM/yyyy HH:mm:ss");
			lblTransferencia.Text = clsVG.API_Ultima_Transferencia.ToString("dd/MM/yyyy HH:mm:ss");
			lblEmSincronizacao.Text = clsVG.API_Sincronismo_Em_Execucao ? "SIM" : "NÃO";
			// Padded to two digits, so 3 shows as "03".
			lblNumCiclo.Text = clsVG.API_Erro_Execucao_Sincronismo.ToString().PadLeft(2,'0');
			lblNumCicloSegundos.Text = clsVG.API_Tempo_Sincronismo_Em_Segundos.ToString();
			lblfilaImediata.Text = FilaImediata.ToString();
			lblfilalatente.Text = FilaLatente.ToString();
			lblHorarioLocal.Text = clsFuncoes.Formata_DataHora(clsFuncoes.Agora(),"dd/mm/yyyy hh:mm:ss");
			lblHorarioServidor.Text = clsFuncoes.Formata_DataHora(DorvaLorDAL.Servidor_Agora(), "dd/mm/yyyy hh:mm:ss");
			lblcompactacaoImagem.Text = clsVG.API_Qualidade_Imagem.ToString().Trim() + "%" ;
			// The reset button is visible only while a sync is running and enabled only when the
			// error counter is above zero.
			BtnAZerarCiclo.IsVisible = clsVG.API_Sincronismo_Em_Execucao;
			BtnAZerarCiclo.IsEnabled = clsVG.API_Erro_Execucao_Sincronismo > 0;

			int DiferencaEmHorasEmRelacaoAoServidor = DorvaLorDAL.Servidor_Diferenca_Horas();
			// When the phone clock is beyond the tolerance from the server, both times turn
			// red and the phone time gets the hour gap appended, e.g. " (3h)".
			if (DiferencaEmHorasEmRelacaoAoServidor > clsVG.ToleranciaEmHorasdoCelularEmRelacaoAoServidor)
			{
				lblHorarioLocal.TextColor = Color.Red;
				lblHorarioServidor.TextColor = Color.Red;
				lblHorarioLocal.Text = lblHorarioLocal.Text + " (" + DiferencaEmHorasEmRelacaoAoServidor.ToString() + "h)";
			}
			else
			{
				lblHorarioLocal.TextColor = Color.Black;
				lblHorarioServidor.TextColor = Color.Black;
			}

            // Runs after the tolerance check, so a server time text under 10 characters shows
            // "N/D" in red, overriding the colour set above.
            if(lblHorarioServidor.Text.Length < 10)
            {
				lblHorarioServidor.Text = "N/D";
				lblHorarioServidor.TextColor = Color.Red;
			}
		}
		private void BtnRetorna_Clicked(object sender, EventArgs e)
		{
			// Replaces the whole MainPage with a new main page rather than popping a navigation
			// stack.
			Application.Current.MainPage = new Sistema.frmPrincipal();
		}

		private async void BtnCompartilhar_ClickedAsync(object sender, EventArgs e)
		{
		// Fields are joined with '|' in fixed order; the GPS field is empty unless ErroGPS is set,
		// and the last fields are read from the labels, so they reflect the last refresh.
		await	LorriLin.Code.clsFuncoes.ShareText(
				clsVG.Sistema + " " + clsVG.Versao + "|" +
				Acesso.Usuario + "|" +
				Acesso.Hash + "|" +
				clsVG.Dipositivo_Nome + "|" +
				clsVG.Dipositivo_Id + "|" +
				clsVG.Dipositivo_Fabricante + "|" +
				clsVG.Dipositivo_Modelo + "|" +
				clsVG.Dipositivo_Versao + "|" +
				clsVG.Dipositivo_Plataforma + "|" +
				clsVG.API_Qualidade_Imagem.ToString() + "|" +
				(clsVG.ErroGPS ? "GPSERRO" : "")+ "|" +
				lblDtSincronismo.Text + "|" +
				lblEmSincronizacao.Text + "|" +
				lblTransferencia.Text + "|" +
				lblNumCiclo.Text + "|" +
				lblfilaImediata.Text + "|" +
				lblfilalatente.Text, "Informações do sistema");
		}

		private void BtnAtualizar_Clicked(object sender, EventArgs e)
		{
			AtualizaInformacoesdoPainel();
		}

		private void BtnAZerarCiclo_Clicked(object sender, EventArgs e)
		{
			// Refreshing right after the restart updates the labels and the reset button's state.
			clsVG.IniciaTemporizadorPrincipal(true);
			AtualizaInformacoesdoPainel();
		}
	}
}
