/*
 * Shows one delivery order chosen on an earlier screen and lets the driver open map navigation,
 * register a protocol or record an occurrence for it. The constructor runs the load once: it
 * clears the screen, looks up the order whose id is in clsVG.id through SuporteBLL, fills the
 * fields, and then loads the consumers grouped under clsVG.id2. OnAppearing runs on every
 * appearance, including after a pushed page is closed: it closes this page when clsVG.Atualizado
 * is set, and otherwise refreshes the GPS location and its warning. Removing a grouped consumer
 * sets that flag, and so do the pages this screen opens, which rely on the shared clsVG fields set
 * just before each push.
 */
using System;
using System.Collections.Generic;
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DAL;
using LorriLin.Code.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmOpcoesdeBaixa : ContentPage
    {
        /// <summary>
        /// All lookups and writes for the order and its group go through this instance.
        /// </summary>
        private SuporteBLL suporte = new SuporteBLL();

        /// <summary>
        /// Stays null when clsVG.id is empty or the lookup finds nothing, and the button handlers
        /// check for that.
        /// </summary>
        private TabelaEncomendaDTO encomendasatribuida;
        private List<ViewAgrupamentoConsumidor> agrupamentoConsumidores;

        /// <summary>
        /// Filled from clsVG.id2 and reused when a consumer is removed from the group.
        /// </summary>
        private string idAgrupamento = "";
        private string idEncomenda = "";

        public frmOpcoesdeBaixa()
        {
            InitializeComponent();
            // Data is loaded only here, so coming back from a pushed page does not reload it;
            // OnAppearing closes the page instead when clsVG.Atualizado is set.
            CarregaInformacoesVolume();
        }


        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Records in shared state which screen is active.
            clsVG.Tela_Ativa = clsVG.Tela_Motorista_Opcoes_de_Baixa;

            // When an action has set the flag, this page closes rather than showing stale data.
            if (clsVG.Atualizado)
            { RetornaAnterior(); }
            else
            {
                // Awaited so that clsVG.ErroGPS is up to date before NotificacaoGPS reads it.
                await DorvaLorDAL.PegaLocalizacao(true);
                NotificacaoGPS();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void RetornaAnterior()
        {
            await this.Navigation.PopAsync();
            return;
        }


        private void NotificacaoGPS()
        {
            // On a GPS error, the shared notification text is shown in red on black; otherwise the
            // label is hidden and emptied.
            if (clsVG.ErroGPS == true)
            {
                lblMesagemGPS.IsVisible = true;
                lblMesagemGPS.BackgroundColor = Color.Black;
                lblMesagemGPS.TextColor = Color.Red;
                lblMesagemGPS.Text = clsVG.Notificacao_GPS;
            }
            else
            {
                lblMesagemGPS.IsVisible = false;
                lblMesagemGPS.Text = "";
            }
        }

        private void CarregaInformacoesVolume()
        {

            // Clearing first leaves the screen empty and the buttons disabled when the id is empty
            // or the lookup returns null.
            LimpaTela();

            if (clsVG.id != "")
            {
                idEncomenda = clsVG.id;

                encomendasatribuida = suporte.Encomenda_Consulta(idEncomenda);
                if (encomendasatribuida != null)
                {
                    txtNN.Text = encomendasatribuida.scdencomenda;
                    txtPedido.Text = encomendasatribuida.idPedido;
                    txtPedidoCliente.Text = encomendasatribuida.scdpedidotomador;
                    txtVolume.Text = encomendasatribuida.nqtdvolumes;
                    txtConsumidor.Text = encomendasatribuida.sdscconsumidor;

                    txtCep.Text = encomendasatribuida.scep;
                    txtLogradouro.Text = encomendasatribuida.slogradouro;
                    txtnumlogr.Text = encomendasatribuida.snumlogr;
                    txtcomplogradouro.Text = encomendasatribuida.scomplogradouro;
                    txtbairro.Text = encomendasatribuida.sbairro;

                    txtcidade.Text = encomendasatribuida.scidade;
                    txtestado.Text = encomendasatribuida.sestado;

                    // Shares the consumer name through clsVG for other screens.
                    clsVG.Destinatario = txtConsumidor.Text;

                    // The message shows only when a response date exists, as the formatted date
                    // followed by the response text.
                    if (encomendasatribuida.dtrespostaocorrencia != "")
                    {
                        txtMensagem.Text = encomendasatribuida.dtrespostaocorrenciaFormatada + " - " + encomendasatribuida.respostaocorrencia;

                        // The first view stamps the read time and saves it, so later loads do not
                        // overwrite that first reading.
                        if (encomendasatribuida.dtleiturarespostaocorrencia == "")
                        {
                            encomendasatribuida.dtleiturarespostaocorrencia = clsFuncoes.Agora();
                            suporte.Encomenda_Atualiza(encomendasatribuida);
                        }
                    }

                    btnChamaMapa.IsEnabled = true;
                    btnProtocolo.IsEnabled = true;
                    btnOcorrencia.IsEnabled = true;
                    txtMensagem.IsVisible = (txtMensagem.Text != "") ? true : false;

                    CarregaListadeVolumesRelacionados();
                }
            }
        }

        private void CarregaListadeVolumesRelacionados()
        {
            try
            {
                // Everything is hidden first, so the list stays hidden when clsVG.id2 is empty, or
                // when the lookup returns null or no rows.
                lstViewAgrupamento.IsVisible = false;
                txtAvisoVolumes1.IsVisible = false;
                txtAvisoVolumes2.IsVisible = false;
                txtTotalVolumes.IsVisible = false;

                if (clsVG.id2 != "")
                {
                    idAgrupamento = clsVG.id2;

                    agrupamentoConsumidores = suporte.Agrupamento_Consulta_Consumidor_View(idAgrupamento, idEncomenda);
                    if (agrupamentoConsumidores != null)
                    {
                        if (agrupamentoConsumidores.Count > 0)
                        {
                            lstViewAgrupamento.ItemsSource = agrupamentoConsumidores;

                            lstViewAgrupamento.IsVisible = true;
                            txtAvisoVolumes1.IsVisible = true;

                            // The total counts all orders in the group, with an empty second
                            // filter, and pads the count to three digits; for example, 7 becomes
                            // "007".
                            List<TabelaEncomendaDTO> encomendasdoGrupo = suporte.Agrupamento_Consulta_Encomendas_View(idAgrupamento, "");
                            txtTotalVolumes.Text = "Total de volumes que serão baixados: " + encomendasdoGrupo.Count.ToString().PadLeft(3, '0');

                            txtAvisoVolumes2.IsVisible = true;
                            txtTotalVolumes.IsVisible = true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // The alert is not awaited, so the method returns while the alert is still shown.
                DisplayAlert("Ops", "Ocorreu um erro no carregamento da lista:" + err.Message, "OK");
            }
        }

        private async void lstView_ItemTappedAsync(object sender, ItemTappedEventArgs e)
        {
            // Reads the item from the ListView's SelectedItem, not from the event arguments.
            var selecionado = (ViewAgrupamentoConsumidor)((ListView)sender).SelectedItem;
            if (selecionado != null)
            {
                bool answer = await DisplayAlert("Atenção", "Confirma a exclusão do consumidor " + selecionado.sdscconsumidor.Trim() + " do processo de baixa ?", "Sim", "Não");
                if (answer)
                {
                    // An empty string means success, and any other text is shown as the error
                    // message.
                    string result = suporte.Agrupamento_Remove_Consumidor(selecionado.sdscconsumidor, selecionado.QtdVolumes, idAgrupamento);

                    if (result == "")
                    {
                        CarregaListadeVolumesRelacionados();
                        // Makes OnAppearing close this page the next time it appears.
                        clsVG.Atualizado = true;
                    }
                    else
                    {
                        await DisplayAlert("Ops", result, "OK");
                    }
                }
            }
        }

        private void LimpaTela()
        {
            btnChamaMapa.IsEnabled = false;
            btnProtocolo.IsEnabled = false;
            btnOcorrencia.IsEnabled = false;

            txtNN.Text = "";
            txtPedido.Text = "";
            txtPedidoCliente.Text = "";
            txtVolume.Text = "";
            txtConsumidor.Text = "";
            txtCep.Text = "";
            txtLogradouro.Text = "";
            txtnumlogr.Text = "";
            txtcomplogradouro.Text = "";
            txtbairro.Text = "";
            txtcidade.Text = "";
            txtestado.Text = "";
            txtMensagem.Text = "";
            txtMensagem.IsVisible = false;

            // The list is shown here with no items, and CarregaListadeVolumesRelacionados then
            // hides it again unless group rows are found.
            lstViewAgrupamento.IsVisible = true;
            lstViewAgrupamento.ItemsSource = null;
            txtAvisoVolumes1.IsVisible = false;
            txtAvisoVolumes2.IsVisible = false;
            txtTotalVolumes.IsVisible = false;

            clsVG.Destinatario = "";
        }

        private void btnChamaMapa_Clicked(object sender, EventArgs e)
        {
            if (encomendasatribuida != null)
            {
                // Trimming each part avoids stray spaces when parts are empty: "Rua A", "10" and
                // "" become "Rua A 10".
                string logr = (txtLogradouro.Text.Trim() + " " + txtnumlogr.Text.Trim()).Trim() + " " + txtcomplogradouro.Text.Trim();
                logr = logr.Trim();
                string cep = txtCep.Text.Trim();

                // Opens the device's external maps app with driving directions to the consumer's
                // address in Brazil.
                Plugin.ExternalMaps.CrossExternalMaps.Current.NavigateTo(txtConsumidor.Text, logr, txtcidade.Text, txtestado.Text, cep, "Brasil", "BR", Plugin.ExternalMaps.Abstractions.NavigationType.Driving);
            }
            else
            {
                DisplayAlert("Ops", "Nenhuma encomenda encontrada para exibir o mapa.", "OK");
            }
        }

        private void btnChamaProtocolo_Cliked(object sender, EventArgs e)
        {
            if (encomendasatribuida != null)
            {
                // Overwrites the shared id with this order's id so that frmProtocolar can read it.
                clsVG.id = encomendasatribuida.idencomenda.ToString();

                clsVG.Descricao = "";

                if (encomendasatribuida.idPedido != "")
                {
                    clsVG.Descricao = clsVG.Descricao + " Pedido:" + encomendasatribuida.idPedido;
                }
                if (encomendasatribuida.scdpedidotomador != "")
                {
                    clsVG.Descricao = clsVG.Descricao + " Pedido Cliente:" + encomendasatribuida.scdpedidotomador;
                }

                // Leading zeros are stripped from the NN, so "000123" becomes "123", and the text
                // ends with today's date as dd/MM/yyyy. The optional parts start with a space,
                // which the Trim on the next line removes.
                clsVG.Descricao = clsVG.Descricao + " NN: " + encomendasatribuida.scdencomenda.Trim().TrimStart('0') + " de " + encomendasatribuida.sdscconsumidor + " em " + DateTime.Today.ToString("dd/MM/yyyy");
                clsVG.Descricao = clsVG.Descricao.Trim();

                // The push is not awaited, and the handler returns at once.
                this.Navigation.PushAsync(new LorriLin.Telas.frmProtocolar());
            }
            else
            {
                DisplayAlert("Ops", "Nenhuma encomenda encontrada registrar o protocolo.", "OK");
            }
        }

        private void btnChamaOcorrencia_Cliked(object sender, EventArgs e)
        {
            if (encomendasatribuida != null)
            {
                clsVG.id = encomendasatribuida.idencomenda.ToString();
                // The description uses the NN without leading zeros, labelled "Pedido", followed
                // by the consumer name.
                clsVG.Descricao = "Pedido: " + encomendasatribuida.scdencomenda.Trim().TrimStart('0') + " de " + encomendasatribuida.sdscconsumidor;
                this.Navigation.PushAsync(new LorriLin.Telas.frmLancarOcorrencia());
            }
            else
            {
                DisplayAlert("Ops", "Nenhuma encomenda encontrada registrar a ocorrência.", "OK");
            }
        }
    }
}
