/*
 * Troubleshooting page whose buttons switch the app to help screens, the device-information page
 * or the main page, or open the store. The time check compares the phone's clock with the server's
 * and lets the user know whether the gap is within the allowed tolerance.
 */
using System;
using Xamarin.Forms;
using LorriLin.Code;
using LorriLin.Code.DAL;

namespace LorriLin.Telas.Orientacao
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class frmSolucaodeProblemas : ContentPage
    {
        public frmSolucaodeProblemas()
        {
            InitializeComponent();
        }

        private void BtnLocalizacao_Clicked(object sender, EventArgs e)
        {
            // Setting MainPage swaps the whole root page instead of pushing onto a navigation
            // stack, so there is no back step to this page.
            Xamarin.Forms.Application.Current.MainPage = new ErroGPS.frmExplicacaoGPS();
        }

        private void BtnInformacoes_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new Informacoes.frmInformacoesDispositivo();
        }
        [Obsolete]
        private void btnAbriLoja_Click(object sender, EventArgs e)
        {
            clsFuncoes.ChamaroGooglePlay();
        }

        private void BtnRetornar_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.Application.Current.MainPage = new Sistema.frmPrincipal();
        }

        #region Horário
        /// <summary>
        /// The body is wrapped in try/catch because an async void handler has no caller to receive
        /// exceptions.
        /// </summary>
        private async void BtnHorario_Clicked(object sender, EventArgs e)
        {
            try
            {
                DorvaLorDAL.Servidor_Reconsulta_Horario();
                var strHorariodoCelular = clsFuncoes.Formata_DataHora(clsFuncoes.Agora(), "dd/mm/yyyy hh:mm:ss");
                var strHorariodoServidor = clsFuncoes.Formata_DataHora(DorvaLorDAL.Servidor_Agora(), "dd/mm/yyyy hh:mm:ss");
                var intDiferenca = DorvaLorDAL.Servidor_Diferenca_Horas();
                // An empty server string is treated as a failed connection; the thrown message
                // reaches the user through the catch alert.
                if (strHorariodoServidor == "")
                {
                    throw new Exception("Não foi possível conectar o servidor para verificar o horário, verifique se tem acesso a internet e clique novamente no botão!");
                }
                else
                {
                    // The comparison is inclusive: with a tolerance of 1, a difference of 1 counts
                    // as OK and 2 does not.
                    if (intDiferenca <= clsVG.ToleranciaEmHorasdoCelularEmRelacaoAoServidor)
                    {
                        await DisplayAlert("O horário do celular está OK ou dentro da tolerância", "Servidor: " + strHorariodoServidor + " e o celular: " + strHorariodoCelular, "OK");
                    }
                    else
                    {
                        await DisplayAlert("O horário do celular NÃO está OK", "Servidor: " + strHorariodoServidor + " e o celular: " + strHorariodoCelular + " diferença de " + intDiferenca + " hora(s). Isso pode comprometer a informação da baixa!", "OK");
                        // Because the alert is awaited, the page switch happens only after the
                        // user dismisses it.
                        Xamarin.Forms.Application.Current.MainPage = new ErrodeHorario.frmExplicacaoHorario();
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ops", ex.Message, "OK");
            }
        }
        #endregion
    }
}
