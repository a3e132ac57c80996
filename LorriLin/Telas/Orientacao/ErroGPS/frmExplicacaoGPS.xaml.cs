/*
 * Xamarin.Forms page that lets the user test whether the app can read the device location. On
 * construction it marks itself as the active screen in the shared clsVG state and, if
 * clsVG.ErroGPS is set, shows a recent-failure notice. The test button calls
 * DorvaLorDAL.PegaLocalizacao(true) and shows any error in red or success in dark green. The
 * return button replaces the main page with frmPrincipal.
 */
using LorriLin.Code;
using LorriLin.Code.DAL;
using LorriLin.Code.DTO;
using LorriLin.Telas.Sistema;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace LorriLin.Telas.Orientacao.ErroGPS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class frmExplicacaoGPS : ContentPage
    {
        public frmExplicacaoGPS()
        {
            InitializeComponent();

            LorriLin.Code.clsVG.Tela_Ativa = clsVG.Tela_Sistema_Teste_GPS;

            if(LorriLin.Code.clsVG.ErroGPS == true)
            {
                lblHistorico.Text = "Ocorreu uma falha recente de acesso a localização do dispositivo!";
            }
 
        }

        public async void btnTestar_Click(System.Object sender, System.EventArgs e)
        {

            string erro = "";
            try
            {
                lblmensagem.Text = "Testando acesso a localização ...";
                lblmensagem.TextColor = Color.Black;

                TabelaLocalizacaoDTO pLocalizacao = await DorvaLorDAL.PegaLocalizacao(true);
                if (pLocalizacao.Erro != "")
                {
                    erro = pLocalizacao.Erro;
                }
                else
                {
                    // A non-empty Erro takes precedence; otherwise, both coordinates being exactly
                    // the string "0" counts as failure, so "0.0" would not match.
                    if (pLocalizacao.Latitude == "0" && pLocalizacao.Longitude == "0")
                    {
                        erro = "Não foi possível recuperar o Lat/Lon";
                    }
                }
            }
            catch (Exception ex)
            {
                erro = "Aconteceu um erro: " + ex.Message;
            }
          
            if (erro != "")
            {
                lblmensagem.Text = erro;
                lblmensagem.TextColor = Color.Red;
            }
            else
            {
                lblmensagem.Text = "O APP conseguiu acessar a localização!";
                lblmensagem.TextColor = Color.DarkGreen;
                // Clears the past-failure notice only on success, while clsVG.ErroGPS itself is
                // left unchanged.
                lblHistorico.Text = "";
            }
        }

        private void BtnRetorna_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new frmPrincipal();
        }
    }
}
