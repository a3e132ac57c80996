/*
 * Shows the phone's current time on a label, refreshed once a second while the page is visible, in
 * red when DorvaLorDAL.Servidor_Diferenca_Horas() returns more than zero and dark green otherwise.
 * OnAppearing updates the label and then starts a timer, and OnDisappearing tells that timer to
 * stop.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LorriLin.Code;
using LorriLin.Code.DAL;

namespace LorriLin.Telas.Orientacao.ErrodeHorario
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmExplicacaoHorario : ContentPage
    {
        /// <summary>
        /// Read by the timer after each tick; once false, the timer stops repeating.
        /// </summary>
        bool AtualizaDadosdoTimer;
        /// <summary>
        /// Counts timer starts, and each timer keeps the count it started with.
        /// </summary>
        int Temporizador = 0;

        public frmExplicacaoHorario()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AtualizaInformacoesdoHorario();
            //Start timer        
            InicializaTemporizador();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The timer still runs one more update at its next tick before it ends.
            AtualizaDadosdoTimer = false;
        }

        void BtnRetorna_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new Telas.Sistema.frmPrincipal();
        }

        void InicializaTemporizador()
        {
            AtualizaDadosdoTimer = true;
            // A newer start ends this timer at its next tick, so only one runs at a time.
            int numero = ++Temporizador;

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // For example, a second appearance raises Temporizador to 2, so the timer holding
                // 1 returns false here and ends without updating.
                if (numero != Temporizador)
                    return false;
                AtualizaInformacoesdoHorario();

                 System.Console.WriteLine("Timer da atualização das informações do sistema");

                return AtualizaDadosdoTimer; // runs again or not
            });
        }

        void AtualizaInformacoesdoHorario()
        {
            lblHistorico.Text = "Horário do celular: " + clsFuncoes.Formata_DataHora(clsFuncoes.Agora(), "dd/mm/yyyy hh:mm:ss");

            if (DorvaLorDAL.Servidor_Diferenca_Horas() > 0)
            {
                lblHistorico.TextColor = Color.Red;
            }
            else
            {
                lblHistorico.TextColor = Color.DarkGreen;
            }
        }
    }
}
