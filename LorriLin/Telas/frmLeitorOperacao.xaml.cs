/*
 * Runs a barcode scan through a platform service obtained from DependencyService, stores any code
 * read in the shared static clsVG.CodigoBarras, and reports progress and errors in two labels. The
 * constructor clears the shared code and the Atualizado flag, OnAppearing marks this page as the
 * active screen and queues a scan, and the button reruns the same scan.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorriLin.Code;
using LorriLin.Code.Interfaces;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmLeitorOperacao : ContentPage
    {
        public frmLeitorOperacao()
        {
            InitializeComponent();

            lblMensagem.Text = "Clique no botão iniciar leitura!";
            lblErro.Text = "";

            clsVG.CodigoBarras = "";
            clsVG.Atualizado = false;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            clsVG.Tela_Ativa = clsVG.Tela_Operacao_Leitor_Codigo_Barras;

            // The scan is queued on the main thread, so OnAppearing returns without waiting and
            // OpenScan sets the labels from the thread that owns them.
            Device.BeginInvokeOnMainThread(async () => await OpenScan());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async Task OpenScan()
        {
            // Errors are gathered here and written to lblErro once at the end, so each run
            // replaces the error text left by the previous run.
            var strMensagemErro = "";
            lblErro.Text = "";

            try
            {
                lblMensagem.Text = "Chamando o leitor";
                var resultado = await DependencyService.Get<IQrCodeScanningService>().ScanAsync();

                // A null or empty result means nothing was read, and clsVG.CodigoBarras then keeps
                // its earlier value.
                if (!string.IsNullOrEmpty(resultado))
                {
                    clsVG.CodigoBarras = resultado;
                    lblMensagem.Text = "Código de barras lido:" + clsVG.CodigoBarras;
                }
                else
                {
                    strMensagemErro = "Nenhum código foi encontrado!";
                    lblMensagem.Text = "Clique novamente no botão iniciar leitura!";
                }
            }
            catch (Exception ex)
            {
                // In this case lblMensagem keeps showing "Chamando o leitor".
                strMensagemErro = "Aconteceu um erro na leitura: " + ex.Message;
            }

            lblErro.Text = strMensagemErro;
        }

        private async void btnLerNovamente_Cliked(object sender, EventArgs e)
        {
            await OpenScan();
        }

    }
}
