/*
 * Shows the driver's pending parcels and filters them as the search text changes. On each
 * appearing the parcels are read again through SuporteBLL, the search is cleared and the GPS and
 * clock warnings are refreshed. The whole list stays in encomendas, and every filter starts from
 * it, while ExibeLista only swaps what the ListView shows and the total below it. A tapped row
 * hands its parcel and group to the options screen through clsVG and pushes that screen, whose
 * return runs OnAppearing again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DAL;
using LorriLin.Code.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas.Sistema
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmListadeVolumes : ContentPage
    {
        SuporteBLL suporte = new SuporteBLL();
        /// <summary>
        /// Holds the unfiltered list, so deleting the search text brings every row back.
        /// </summary>
        List<ViewListadeVolumes> encomendas = new List<ViewListadeVolumes>();

        public frmListadeVolumes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reloads on every return, so a parcel handled on the options screen leaves the list.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            clsVG.Tela_Ativa = clsVG.Tela_Motorista_Lista_de_Entregas;

            // Once the route service has ordered the parcels, the list follows that order.
            encomendas = suporte.Atribuicao_Consulta_Encomendas_View(suporte.Mapa_Encomendas_Ordenadas_pela_API() ? "a.idOrdemEntregaMotorista,a.scep,a.scdencomenda" : "") ?? new List<ViewListadeVolumes>();
            // Clearing the box drops a filter left from an earlier visit, so the total covers
            // every pending parcel.
            sePesquisa.Text = "";
            ExibeLista(encomendas);

            await DorvaLorDAL.PegaLocalizacao(true);
            lblMensagemGPS.Text = clsVG.Notificacao_GPS;
            lblMensagemGPS.IsVisible = clsVG.ErroGPS;
            lblMensagemHorario.Text = clsVG.Notificacao_Horario;
            // The clock warning shows only when the phone's time is further from the server's than
            // the allowed tolerance in hours.
            lblMensagemHorario.IsVisible = DorvaLorDAL.Servidor_Diferenca_Horas() > clsVG.ToleranciaEmHorasdoCelularEmRelacaoAoServidor;
        }

        private void ExibeLista(IEnumerable<ViewListadeVolumes> lista)
        {
            var itens = lista.ToList();
            lstView.ItemsSource = itens;
            // The count is padded to three digits, so 7 gives "Total: 007 volume(s) pendente(s)",
            // while 1000 keeps all four digits.
            lbltotal.Text = "Total: " + itens.Count.ToString().PadLeft(3, '0') + " volume(s) pendente(s)";
        }

        private void ExecutaPesquisa(object sender, TextChangedEventArgs e)
        {
            // The match ignores case and accepts part of the name, the parcel code or the street;
            // an empty search matches every parcel, since every string contains "".
            string pesquisa = (e.NewTextValue ?? "").Trim().ToLowerInvariant();
            ExibeLista(encomendas.Where(encomenda => encomenda.sdscconsumidor.ToLowerInvariant().Contains(pesquisa) || encomenda.scdencomenda.ToLowerInvariant().Contains(pesquisa) || encomenda.slogradouro.ToLowerInvariant().Contains(pesquisa)));
        }

        /// <summary>
        /// The options screen reads the parcel from clsVG.id and its group from clsVG.id2.
        /// </summary>
        private void lstView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var encomenda = (ViewListadeVolumes)e.Item;
            // Clearing the selection lets the same row be tapped again after coming back.
            lstView.SelectedItem = null;
            clsVG.id = encomenda.idencomenda.ToString();
            // A parcel with no group, whose idAgrupamento is 0, passes "" rather than "0".
            clsVG.id2 = encomenda.idAgrupamento == 0 ? "" : encomenda.idAgrupamento.ToString();
            clsVG.Atualizado = false;
            Navigation.PushAsync(new frmOpcoesdeBaixa());
        }
    }
}
