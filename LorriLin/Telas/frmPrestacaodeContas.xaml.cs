/*
 * Shows the parcels to be accounted for on a chosen dispatch date, grouped by their status for the
 * driver, with filters by trip and by free text. Appearing marks the screen active in clsVG, reads
 * a stored date from SuporteBLL into the date picker and loads that day, and picking a new date
 * reloads. A load fetches the day's full list into prestacaodecontas and rebuilds the trip picker
 * and the status summary. Each later filter works only on that in-memory list, and both paths
 * build the same status groups, summary entries and total label.
 */
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DAL;
using LorriLin.Code.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmPrestacaodeContas : ContentPage
    {
        /// <summary>
        /// Full list for the loaded date; filters read from it without fetching again, and it stays
        /// null until the first load.
        /// </summary>
        List<ViewPrestacaodeContasDTO> prestacaodecontas;
        public List<ObservableGroupCollection<string, ViewPrestacaodeContasDTO>> DadosAgrupados { get; set; }
        /// <summary>
        /// One entry per status group for the summary picker, emptied and refilled on every load
        /// and filter.
        /// </summary>
        List<ViewPrestacaodeContasResumoDTO> resumoDTOs = new List<ViewPrestacaodeContasResumoDTO>();
        /// <summary>
        /// Trip choices; a load always puts the 'all trips' entry first, before the real trip
        /// codes.
        /// </summary>
        List<ViewRemessaDTO> Remessas = new List<ViewRemessaDTO>();
        SuporteBLL suporte = new SuporteBLL();

        public frmPrestacaodeContas()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Records this page as the active screen in the shared clsVG state before loading its
            // data.
            clsVG.Tela_Ativa = clsVG.Tela_PrestacaodeContas;
            CarregaPrestacaodeContas();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void sePesquisa_TextChanged(object sender, TextChangedEventArgs e)
        {
            string pesquisa = e.NewTextValue.Trim().ToLowerInvariant();
            ExecutaPesquisaTexto(pesquisa);
        }

        private void ExecutaPesquisaTexto(string pesquisa)
        {
            string scdremessa;
            try
            {
                scdremessa = "";
                resumoDTOs.Clear();
                cboResumo.ItemsSource = null;
                if (cboRemessa.SelectedItem != null)
                {
                    scdremessa = ((ViewRemessaDTO)cboRemessa.SelectedItem).scdremessa;
                }
                // The 'all trips' entry lowers to a string holding 'todas', so it becomes an empty
                // code, which the filter below treats as no trip restriction.
                scdremessa = scdremessa.ToLower().Contains("todas") ? "" : scdremessa;
                // The search text arrives already trimmed and lower-cased, so an empty search
                // matches every parcel through Contains(""). A null consumer, street or parcel
                // code throws here and is shown to the driver.
                var query = prestacaodecontas.Where(encomenda => (encomenda.sdscconsumidor.Trim().ToLowerInvariant().Contains(pesquisa) || encomenda.slogradouro.Trim().ToLowerInvariant().Contains(pesquisa) || encomenda.scdencomenda.Trim().ToLowerInvariant().Contains(pesquisa))&& (scdremessa=="" || encomenda.scdremessa == scdremessa));
                // Sorting before grouping makes the groups come out in status order, since GroupBy
                // keeps the order in which keys first appear.
                DadosAgrupados = query
                         .OrderBy(p => p.situacaoParaentregador)
                         .GroupBy(p => p.situacaoParaentregador)
                         .Select(p => new ObservableGroupCollection<string, ViewPrestacaodeContasDTO>(p))
                         .ToList();
                lstView.ItemsSource = DadosAgrupados;
                int total = 0;
                foreach (ObservableGroupCollection<string, ViewPrestacaodeContasDTO> group in DadosAgrupados)
                {
                    // Each group has at least one item, so group[0] gives its status; 7 parcels
                    // with status 'Entregue' give the label 'Entregue (007)'.
                    resumoDTOs.Add(new ViewPrestacaodeContasResumoDTO { nqtdvolumes = group.Count, status = group[0].situacaoParaentregador, resumo = group[0].situacaoParaentregador.Trim() + " (" + group.Count.ToString().PadLeft(3, '0') + ")" });
                    total += group.Count;
                }
                // PadLeft only widens short numbers: 12 shows as '012', while 1234 stays '1234'.
                lbltotal.Text = "Total: " + total.ToString().PadLeft(3, '0');
                cboResumo.ItemsSource = resumoDTOs;
                cboResumo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro:" + ex.Message);
                DisplayAlert("Ops", ex.Message, "OK");
            }
        }

        private void CarregaPrestacaodeContas()
        {
            try
            {
                string sdtexpedicao = suporte.Atribuicao_Consulta_Data();
                // An empty answer means no stored date, so the picker keeps the date it already
                // has.
                if (sdtexpedicao != "")
                {
                    dtExpedicao.Date = clsFuncoes.Retorna_Formato_Data(sdtexpedicao, "dd/mm/yyyy hh:mm:ss");
                }
                CarregaPrestacaodeContasData(dtExpedicao.Date);
            }
            catch (Exception ex)
            {
                DisplayAlert("Ops", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Resets the lists, pickers and labels before fetching, so a failed fetch leaves an empty
        /// screen and not the previous day's data.
        /// </summary>
        private void CarregaPrestacaodeContasData(DateTime date)
        {
            lbltotal.Text = "";
            lstView.ItemsSource = null;
            Remessas.Clear();
            Remessas.Add(new ViewRemessaDTO() { scdremessa = "Todas as viagens", nqtdvolumes = 0 });
            resumoDTOs.Clear();
            cboRemessa.ItemsSource = null;
            cboResumo.ItemsSource = null;
            DadosAgrupados = null;
            try
            {
                // The service is queried with the date as two-digit day, two-digit month and
                // four-digit year separated by slashes.
                prestacaodecontas = suporte.Prestacao_de_Contas_Consulta_View(date.ToString("dd/MM/yyyy"));
                // Trips are listed in ascending code order, each with its parcel count, after the
                // 'all trips' entry.
                var AgrupamentoRemessa = prestacaodecontas.GroupBy(remessa => remessa.scdremessa)
                                        .OrderBy(AgrupamentoRemessa => AgrupamentoRemessa.Key);
                foreach (var grupo in AgrupamentoRemessa)
                {
                    Remessas.Add(new ViewRemessaDTO() { scdremessa = grupo.Key, nqtdvolumes = grupo.Count() });
                }
                cboRemessa.ItemsSource = Remessas;
                cboRemessa.SelectedIndex = 0;
                sePesquisa.Text = "";
                // The unfiltered view is rebuilt from the whole list, which matches what the
                // filter yields for all trips and empty search text.
                DadosAgrupados = prestacaodecontas
                         .OrderBy(p => p.situacaoParaentregador)
                         .GroupBy(p => p.situacaoParaentregador)
                         .Select(p => new ObservableGroupCollection<string, ViewPrestacaodeContasDTO>(p))
                         .ToList();
                lstView.ItemsSource = DadosAgrupados;
                int total = 0;
                // The filter raised above already filled the summary, so it starts again here.
                resumoDTOs.Clear();
                foreach (ObservableGroupCollection<string, ViewPrestacaodeContasDTO> group in DadosAgrupados)
                {
                    resumoDTOs.Add(new ViewPrestacaodeContasResumoDTO { nqtdvolumes = group.Count, status = group[0].situacaoParaentregador, resumo = group[0].situacaoParaentregador.Trim() + " (" + group.Count.ToString().PadLeft(3, '0') + ")" });
                    total += group.Count;
                }
                lbltotal.Text = "Total: " + total.ToString().PadLeft(3, '0');
                cboResumo.ItemsSource = resumoDTOs;
                cboResumo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // On failure the list and total are blanked, so no partial result from this load
                // stays on screen.
                lstView.ItemsSource = null;
                lbltotal.Text = "";
                DisplayAlert("Ops", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Changing the trip clears the search, so the list shows every parcel of the chosen trip,
        /// or of all trips for the first entry.
        /// </summary>
        private void cboRemessa_Selecionado(object sender, EventArgs e)
        {
            sePesquisa.Text = "";
            ExecutaPesquisaTexto(sePesquisa.Text);
        }

        private void dtExpedicao_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Reloads only when the day actually changes, so reselecting the same date does not
            // fetch it again.
            if (e.NewDate != e.OldDate)
            {
                CarregaPrestacaodeContasData(e.NewDate);
            }
        }
    }
}
