/*
 * Shows a delivery driver's payment statement for a chosen date as a summary list and, for a
 * selected summary row, a detail list. Pressing the button formats the picker date as dd/MM/yyyy
 * and asks the shared SuporteBLL for summary rows. Selecting a row uses that row's id and the same
 * date string to load the detail rows. Appearing, changing the date and starting a query all reset
 * the labels and both lists first, so results from an earlier date never stay on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorriLin.Code.BLL;
using LorriLin.Code.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmPagamentoEntregador : ContentPage
    {
        /// <summary>
        /// A single instance serves both the summary and the detail queries for the page's
        /// lifetime.
        /// </summary>
        SuporteBLL suporte = new SuporteBLL();
        public frmPagamentoEntregador()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Records the active screen in the shared clsVG state each time the page is shown.
            Code.clsVG.Tela_Ativa = Code.clsVG.Tela_Motorista_Baixar_Encomendas;
            // Clears any results left from the last visit.
            LimpaTela();

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void BtnConsultarExtrato_Click(object sender, EventArgs e)
        {
            this.ChamaExtratoPagamento(dtPagamento.Date.ToString("dd/MM/yyyy"));

        }

        private void LimpaTela()
        {
            lbltotal.Text = $"Entregas: 0 valor: R$ 0.00";
            lblMensagem.Text = "Verifique com a base a data do fechamento";
            lblMensagem.TextColor = Color.Black;
            this.ExtratoSintetico.ItemsSource = null;
            this.ExtratoAnalitico.ItemsSource = null;

        }
        private void ChamaExtratoPagamento(string DataPagamento)
        {
            try
            {
                // Resets before querying, so a failed query leaves both lists empty and only the
                // error text.
                LimpaTela();
                List<ViewExtratoMotoristaSintetico> Registos = suporte.Extrato_Consulta_Sintetico(DataPagamento);
                if (Registos != null)
                {
                    this.ExtratoSintetico.ItemsSource = Registos;
                    // Totals come from the first row. An empty list throws here, and the catch
                    // below shows that message.
                    lbltotal.Text = $"Entregas: {Registos[0].QuantidadeTotal} valor: {Registos[0].ValorTotalExtrato}";
                }

            }
            catch (Exception ex)
            {
                // The error is shown twice: in red in the label and in an alert.
                lblMensagem.Text = ex.Message;
                lblMensagem.TextColor = Color.Red;
                this.DisplayAlert("Ops", ex.Message, "OK");
            }
        }

        private void ExtratoSintetico_SelectionChanged(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            try
            {
                this.ExtratoAnalitico.ItemsSource = null;
                // Clearing the list empties CurrentSelection; that event gives no id and leaves
                // the detail list empty.
                string id = ((ViewExtratoMotoristaSintetico)e.CurrentSelection.FirstOrDefault())?.id.ToString() ?? "";
                if (id != "")
                {
                    // Reads the picker again, not the summary's date string. A date change clears
                    // the lists, so both dates match.
                    List<ViewExtratoMotoristaAnalitico> Registros = suporte.Extrato_Consulta_Analitico(dtPagamento.Date.ToString("dd/MM/yyyy"), id);
                    if (Registros != null)
                    {
                        this.ExtratoAnalitico.ItemsSource = Registros;
                    }
                }
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Ops", ex.Message, "OK");
            }
        }

        private void dtPagamento_DateSelected(System.Object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            // A new date clears both lists until the statement is queried again.
            LimpaTela();
        }
    }
}
