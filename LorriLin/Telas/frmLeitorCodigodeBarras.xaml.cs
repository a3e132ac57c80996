/*
 * Lets the driver scan a barcode and look up the matching parcel, enabling the delivery-options
 * button only when that parcel is found and still pending. The scan result, the parcel id, its
 * group and the active-screen marker are kept in the shared clsVG fields, which the options screen
 * opened from here can read. The constructor clears the previous barcode, OpenScan disables the
 * button before each read, and only the pending-parcel branch turns it back on. Every other
 * outcome ends with a message in lblErro.
 */
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.Interfaces;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmLeitorCodigodeBarras : ContentPage
    {
        SuporteBLL suporte = new SuporteBLL();

        public frmLeitorCodigodeBarras()
        {
            InitializeComponent();
            // The constructor resets the shared barcode and the Atualizado flag, so a code from an
            // earlier visit is not taken as this screen's reading.
            lblMensagem.Text = "Clique no botão iniciar leitura!";
            lblErro.Text = "";
            clsVG.CodigoBarras = "";
            clsVG.Atualizado = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Records this screen as the active one each time it is shown.
            clsVG.Tela_Ativa = clsVG.Tela_Motorista_Leitor_Codigo_Barras;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async System.Threading.Tasks.Task OpenScan()
        {
            var erro = "";

            lblErro.Text = "";

            try
            {
                lblMensagem.Text = "Chamando o leitor";
                // Disabled before every read, so a failed, empty or non-pending result leaves it
                // off; only the pending branch below enables it again.
                btnOpcoesdeBaixa.IsEnabled = false;

                // DependencyService returns the platform's registered scanner implementation.
                var scanner = DependencyService.Get<IQrCodeScanningService>();
                var result = await scanner.ScanAsync();

                // A null or empty result, such as a scan that returned no text, falls to the "no
                // code found" message.
                if (!string.IsNullOrEmpty(result))
                {
                    clsVG.CodigoBarras = result;
                    lblMensagem.Text = "Código de barras lido:" + clsVG.CodigoBarras;

                    var objEncomenda = suporte.Encomenda_Consulta_Codigo_Barras(clsVG.CodigoBarras);

                    if (objEncomenda != null)
                    {
                        lblMensagem.Text = "Leitura realizada!";
                        lblConsumidor.Text = objEncomenda.sdscconsumidor;

                        // Only the exact string "0" counts as pending; any other value, such as
                        // "5", blocks the options and shows an error.
                        if (objEncomenda.idocorrenciacodigo != "0")
                        {
                            erro = "A encomenda não está pendente";
                            lblMensagem.Text = "Clique novamente no botão iniciar leitura!";
                        }
                        else
                        {
                            lblMensagem.Text = "Confirme o destinatário antes de prosseguir!";
                            // The options screen is reached only after this id and the
                            // parcel's group ("" for none) are set, so confirming the
                            // recipient comes before any delivery action.
                            clsVG.id = objEncomenda.idencomenda.ToString();
                            clsVG.id2 = objEncomenda.idAgrupamento == 0 ? "" : objEncomenda.idAgrupamento.ToString();
                            btnOpcoesdeBaixa.IsEnabled = true;
                        }

                    }
                    else
                    {
                        erro = "Codigo de barras não encontrado!";
                        lblMensagem.Text = "Clique novamente no botão iniciar leitura!";
                    }

                }
                else
                {
                    erro = "Nenhum código foi encontrado!";
                    lblMensagem.Text = "Clique novamente no botão iniciar leitura!";
                }

            }
            catch (Exception ex)
            {
                // The button stays disabled here because it was switched off before the scan
                // began.
                erro = "Aconteceu um erro na leitura: " + ex.Message;
            }

            // Errors are written in one place; an empty string clears the label after a successful
            // read.
            lblErro.Text = erro;
        }

        /// <summary>
        /// The async void handler awaits the scan so that its label updates happen in order.
        /// </summary>
        private async void btnLerNovamente_Cliked(object sender, EventArgs e)
        {
            await OpenScan();
        }

        private void btnOpcoesdeBaixa_Cliked(object sender, EventArgs e)
        {
            // Requires a parcel id from an earlier read; the navigation call is not awaited.
            if (clsVG.id != "")
            {
                Navigation.PushAsync(new frmOpcoesdeBaixa());
            }
            else
            {
                lblErro.Text = "Faça primeiro a leitura";
            }
        }

    }

}
