/*
 * Lets a driver order the pending parcels of a trip by an optimised map route, show counts of
 * delivered, failed and pending parcels, and undo that order. When the page appears it reads the
 * device position and fills the totals. The optimise button starts CalcularRota on a worker
 * thread, and a one-second UI timer shows its progress. The worker and the timer share only the
 * Mensagem, Erro and EmExecucao fields and the route values kept in clsVG. The result is written
 * back to each parcel as idOrdemEntregaMotorista, 1, 2, 3 and so on, and the cancel button sets
 * every one of those back to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DAL;
using DTO = LorriLin.Code.DTO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Plugin.DeviceInfo.Abstractions;
using SQLite;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmRotaOtimizacao : ContentPage
    {
        /// <summary>
        /// Device position filled in by ChamaoGPS; 0 means it has not been read yet or could not be
        /// read.
        /// </summary>
        double Latitude;
        double Longitude;
        /// <summary>
        /// Map helper that collects the points, returns them optimised and builds the path with its
        /// distance; its key and provider come from Acesso in OnAppearing.
        /// </summary>
        clsMapAPI apiMapa = new clsMapAPI();
        /// <summary>
        /// Optimised points of the last run, the driver's own point included; their coordinates are
        /// used to find the parcels to number.
        /// </summary>
        List<DTO.PontoMapa> pontosdaRota = new List<DTO.PontoMapa>();

        SuporteBLL suporte = new SuporteBLL();
        BancoDAL banco = new BancoDAL();

        /// <summary>
        /// Last status text and whether it is an error, written by CalcularRota through
        /// AtualizaMensagem and read by the timer in btnOtimizar_Rota_Click.
        /// </summary>
        string Mensagem = "";
        bool Erro;

        /// <summary>
        /// True while a calculation runs; it blocks a second start and keeps the timer ticking.
        /// </summary>
        bool EmExecucao;


        public frmRotaOtimizacao()
        {
            InitializeComponent();

        }

        protected override void OnAppearing()
        {
            // ChamaoGPS is async void and is not awaited, so Latitude and Longitude can still be 0
            // when the button is pressed; CalcularRota treats 0,0 as no position.
            ChamaoGPS();
            // Counts are computed from the local parcel list, so they show even when optimisation
            // is not allowed below.
            AtualizarInformacoesdaBaixa();

            clsVG.Tela_Ativa = clsVG.Tela_Sistema_Teste_GPS;

            // The map key and provider are copied only when a key exists, so an empty key does not
            // overwrite what apiMapa already holds.
            if (Acesso.APIMapChave != "")
            {
                apiMapa.APIMapChave = Acesso.APIMapChave;
                apiMapa.APIMapProvedor = Acesso.APIMapProvedor;
            }

            // With a GPS error or an empty Hash the button is disabled and the message is shown at
            // once, since no timer is running yet.
            if (clsVG.ErroGPS || Acesso.Hash == "")
            {
                AtualizaMensagem(true, "Para utilizar a otimização é necessário que GPS esteja ativo e com acesso a internet!", true);
                this.btnOtimizar_Rota.IsEnabled = false;
            }
            else
            {
                this.btnOtimizar_Rota.IsEnabled = true;
            }

            // The cancel button is offered only while the parcels are marked as ordered by the map
            // API.
            btnCancelarOtimizacao.IsVisible = suporte.Mapa_Encomendas_Ordenadas_pela_API();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Counts the parcels by state into clsVG and the labels. An occurrence code of "0" means
        /// pending. A code equal to Ocorrencia_Entrega_Realizada counts as success, and any other
        /// code counts as failure.
        /// </summary>
        private void AtualizarInformacoesdaBaixa()
        {
            clsVG.Rota_Volumes_Baixados_Insucesso = "";
            clsVG.Rota_Volumes_Baixados_Sucesso = "";
            clsVG.Rota_Volumes_Pendentes = "";

            int cInsucesso = 0;
            int cSucesso = 0;
            int cPendente = 0;
            int cEntregas = 0;
            // Keeps each distinct order number as a token such as "|007|". Three pending parcels
            // with orders 7, 7 and 12 give "|007||012|" and a stop count of 2.
            string idEntregaMotorista = "";

            try
            {
                foreach (DTO.TabelaEncomendaDTO item in suporte.Encomenda_Consulta_Lista(""))
                {
                    if (item.idocorrenciacodigo == "0")
                    {
                        cPendente = cPendente + 1;

                        // Parcels with order 0 have not been placed in a route, so they add to
                        // pending but not to stops.
                        if(item.idOrdemEntregaMotorista != 0)
                        {
                            string idOrdem = "|" + item.idOrdemEntregaMotorista.ToString().PadLeft(3, '0') + "|";

                            if (!idEntregaMotorista.Contains(idOrdem))
                            {
                                idEntregaMotorista = idEntregaMotorista + idOrdem;
                                cEntregas = cEntregas + 1;
                            }
                        }
                    }
                    else
                    {
                        if (item.idocorrenciacodigo == clsVG.Ocorrencia_Entrega_Realizada)
                        {
                            cSucesso = cSucesso + 1;
                        }
                        else
                        {
                            cInsucesso = cInsucesso + 1;
                        }
                    }
                }

                clsVG.Rota_Volumes_Baixados_Insucesso = cInsucesso.ToString();
                clsVG.Rota_Volumes_Baixados_Sucesso = cSucesso.ToString();
                clsVG.Rota_Volumes_Pendentes = cPendente.ToString();

                // Before any route has been computed, the stop count is taken from the distinct
                // order numbers, and the label stays blank when there are none. After a route
                // exists, its stored stop count and distance are shown instead.
                if (clsVG.Rota_PontosdeEntrega == "")
                {
                    lblTotaldeParadas.Text = (cEntregas != 0 ? cEntregas.ToString() : "");
                    lblTotalKmAproximado.Text = "Informação não disponível";
                }
                else
                {
                    lblTotaldeParadas.Text = clsVG.Rota_PontosdeEntrega;
                    lblTotalKmAproximado.Text = clsVG.Rota_Km_Estimado;
                }

                lblInsucesso.Text = clsVG.Rota_Volumes_Baixados_Insucesso;
                lblSucesso.Text = clsVG.Rota_Volumes_Baixados_Sucesso;
                lblPendentes.Text = clsVG.Rota_Volumes_Pendentes;

            }
            catch (Exception ex)
            {
                // Any failure in reading or counting is shown in an alert, and the labels keep
                // whatever they held before.
                this.DisplayAlert("Ops", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Runs on a worker thread, so it never touches a control. It reports only through
        /// AtualizaMensagem with Direto false, which sets Mensagem and Erro for the timer to show.
        /// It clears EmExecucao at the end, and that stops the timer.
        /// </summary>
        private void CalcularRota()
        {
            //Somente se o GPS estiver ativo

            string coordenadas = "";
            string mensOtmiza = "";

            DateTime DtProcesso = DateTime.Now;
            int idOrdem = 0;

            // The first status also sets Erro to false, so an error flag left from the previous
            // run does not clear the new coordinate key at the end.
            AtualizaMensagem(false, "Processando ...", false);

            try
            {

                if (Latitude != 0 && Longitude != 0)
                {
                    bool rotaOtimizada = false;
                    // A non-empty mensOtmiza means the addresses could not be obtained, and that
                    // text is shown as an error.
                    List<DTO.ViewEnderecosMapaDTO> enderMapas = suporte.Mapa_Retorna_Enderecos(out mensOtmiza, out rotaOtimizada);

                    if (mensOtmiza == "")
                    {
                        foreach (DTO.ViewEnderecosMapaDTO item in enderMapas)
                        {
                            coordenadas = coordenadas + "|" + item.latitudeEndereco + "," + item.longitudeEndereco;
                        }

                        // The joined coordinate string acts as a key for the pending set: if it
                        // equals the one kept from the last run without error, the route is
                        // treated as already optimised and nothing is recomputed. Example: two
                        // stops give "|lat1,lon1|lat2,lon2".
                        if ((coordenadas != "") && (coordenadas != clsVG.Rota_Volumes_coordenadas))
                        {
                            // The new key and empty totals are stored before the map calls, so a
                            // failure part way through leaves empty totals behind.
                            clsVG.Rota_PontosdeEntrega = "";
                            clsVG.Rota_Volumes_coordenadas = coordenadas;
                            clsVG.Rota_Km_Estimado = "";

                            apiMapa.LimpaPontos();
                            pontosdaRota.Clear();

                            //Coloco o ponto do motorista, sempre com o identificador 0.
                            apiMapa.AdicionaPonto(Latitude.ToString(), Longitude.ToString(), "Onde estou", "Onde estou", "p.png");

                            banco.Cria_Tabela_Percurso(true);

                            foreach (DTO.ViewEnderecosMapaDTO item in enderMapas)
                            {
                                // Stops are labelled 1, 2, 3 in the order of the addresses, and
                                // the street complement is appended after " C: " only when it is
                                // not blank.
                                apiMapa.AdicionaPonto(item.latitudeEndereco, item.longitudeEndereco, (idOrdem + 1).ToString(), item.slogradouro + (item.scomplogradouro.Trim() != "" ? " C: " + item.scomplogradouro : ""), "p.png");
                                idOrdem = idOrdem + 1;
                            }


                            if (apiMapa.Retorna_Pontos().Count > 0)
                            {

                                // More than one point means at least one stop besides the driver's
                                // own point.
                                if (apiMapa.Retorna_Pontos().Count > 1)
                                {
                                    AtualizaMensagem(false, "Otimizando a rota ...", false);

                                    if (apiMapa.Retorna_Pontos_Otimizados().Count > 0)
                                    {
                                        pontosdaRota = apiMapa.Retorna_Pontos_Unicos(apiMapa.Retorna_Pontos_Otimizados());
                                        // The driver's point is not counted as a stop. For
                                        // example, a driver point plus 3 stops returned as 4
                                        // points shows 3 stops.
                                        clsVG.Rota_PontosdeEntrega = (pontosdaRota.Count - 1).ToString();

                                        AtualizaMensagem(false, "Montando sugestão da rota ...", false);

                                        double KmRota = apiMapa.GerarCaminho();

                                        if (KmRota > 0)
                                        {
                                            // The distance is kept to two decimals, so 12.3456
                                            // becomes 12.35, written in the device's current
                                            // culture.
                                            clsVG.Rota_Km_Estimado = Math.Round(KmRota, 2).ToString();

                                            if (apiMapa.Retorna_Caminho().Count > 1)
                                            {

                                                AtualizaMensagem(false, "Atualizando volumes com a informação da rota.", false);


                                                //Zerar o idOrdemEntregaMotorista
                                                List<DTO.TabelaEncomendaDTO> encomendasdoMotorista = suporte.Mapa_Retorna_Encomendas_Pendentes_Pela_LatLon("", "");

                                                foreach (DTO.TabelaEncomendaDTO item in encomendasdoMotorista)
                                                {
                                                    item.idOrdemEntregaMotorista = 0;
                                                    suporte.Encomenda_Atualiza(item);
                                                }

                                                // Numbers follow the optimised point order, and all
                                                // parcels at the same coordinates share one number.
                                                // A point with no pending parcels uses no number.
                                                // For example, points A with 2 parcels, B with none
                                                // and C with 1 give A the number 1 for both and C
                                                // the number 2.
                                                idOrdem = 0;
                                                foreach (DTO.PontoMapa item in pontosdaRota)
                                                {
                                                    List<DTO.TabelaEncomendaDTO> encomendas = suporte.Mapa_Retorna_Encomendas_Pendentes_Pela_LatLon(item.latitudeEndereco, item.longitudeEndereco);

                                                    if (encomendas != null)
                                                    {
                                                        if(encomendas.Count > 0)
                                                        {
                                                            idOrdem = idOrdem + 1;
                                                        }

                                                        foreach (DTO.TabelaEncomendaDTO item2 in encomendas)
                                                        {
                                                            item2.idOrdemEntregaMotorista = idOrdem;
                                                            suporte.Encomenda_Atualiza(item2);
                                                        }
                                                    }
                                                }

                                                // When any pending parcel is still without a number,
                                                // all numbers are set back to 0 and an error is
                                                // reported. A partial ordering is never kept.
                                                if (suporte.Mapa_Retorna_Encomendas_Pendentes_Sem_Ordenacao().Count == 0)
                                                {
                                                    AtualizaMensagem(false, "Fim do processamento", false);
                                                }
                                                else
                                                {
                                                    List<DTO.TabelaEncomendaDTO> encomendasdoMotorista2 = suporte.Mapa_Retorna_Encomendas_Pendentes_Pela_LatLon("", "");

                                                    foreach (DTO.TabelaEncomendaDTO item in encomendasdoMotorista2)
                                                    {
                                                        item.idOrdemEntregaMotorista = 0;
                                                        suporte.Encomenda_Atualiza(item);
                                                    }

                                                    AtualizaMensagem(false, "Não foi possível ordernar todos os pontos do mapa!", true);
                                                }

                                                //registra informação da otimização

                                                // Obtém diferença entre as datas
                                                try
                                                {
                                                    DateTime DtFinalProcesso = DateTime.Now;
                                                    TimeSpan dif = DtFinalProcesso.Subtract(DtProcesso);

                                                    // Sends the elapsed seconds, the stop count, the
                                                    // distance, the position and the last status message
                                                    // as a statistic. A failure here only replaces the
                                                    // status, and the route is kept.
                                                    DorvaLorDAL.Request_Call("Registra_Informacoes_Otimizacao_Rota", new { Tempo = dif.TotalSeconds.ToString(), Paradas = clsVG.Rota_PontosdeEntrega, Km = clsVG.Rota_Km_Estimado, Latitude = Latitude.ToString(), Longitude = Longitude.ToString(), Mensagem = Mensagem });
                                                }
                                                catch (Exception ex)
                                                {
                                                    AtualizaMensagem(false, "Erro na atualização da estatística da rota, erro:" + ex.Message, true);
                                                }

                                            }
                                        }
                                        else
                                        {
                                            AtualizaMensagem(false, "Não foi possível exibir o percurso!", true);
                                        }
                                    }
                                    else
                                    {
                                        AtualizaMensagem(false, "Não foi possível otimizar a viagem!", true);
                                    }
                                }
                                else
                                {
                                    AtualizaMensagem(false, "Só tem um endereço pendente, utilize a opção de 'Procurar no mapa' da tela de 'Consultar viagem' para otimizar a rota!", true);
                                }
                            }
                            else
                            {
                                AtualizaMensagem(false, "Não existem volumes pendentes de entrega!", true);
                            }
                        }
                        else
                        {
                            AtualizaMensagem(false, "A viagem já está otimizada.", false);
                        }
                    }
                    else
                    {
                        AtualizaMensagem(false, mensOtmiza, true);
                    }
                }
                else
                {
                    AtualizaMensagem(false, "Não foi possível recuperar a localização atual do dispositivo.", true);
                }
            }

            catch (Exception ex)
            {
                AtualizaMensagem(false, "Erro: " + ex.Message, true);
            }

            // A run that ended in error leaves no stored key, so a retry with the same pending
            // parcels computes the route again.
            if (Erro)
                clsVG.Rota_Volumes_coordenadas = "";

            EmExecucao = false;
        }

        /// <summary>
        /// Direto true writes the text to the label in red for an error and black otherwise, and it
        /// may run only on the UI thread. Direto false only stores the text and the flag for the
        /// timer to show later.
        /// </summary>
        private void AtualizaMensagem(bool Direto, string mensagem, bool erro)
        {
            if (Direto == true)
            {
                lblMensagem.Text = mensagem;

                if (erro == true)
                {
                    lblMensagem.TextColor = Color.Red;
                }
                else
                {
                    lblMensagem.TextColor = Color.Black;
                }
            }
            else
            {
                Mensagem = mensagem;
                Erro = erro;
            }
        }

        private void btnOtimizar_Rota_Click(object sender, EventArgs e)
        {
            // A run already under way is left to finish; a second one would share its map and
            // parcels.
            if (EmExecucao)
                return;

            // Clears the old totals and starts the spinner before the worker begins, so the
            // timer's last tick fills in the new totals.
            lblTotaldeParadas.Text = "";
            lblTotalKmAproximado.Text = "";
            lblMensagem.TextColor = Color.Black;
            acRun.IsRunning = true;

            EmExecucao = true;

            // The timer is the only path that copies Mensagem and Erro into the label, because
            // CalcularRota runs on a worker thread and only stores them. It ticks each second on
            // the UI thread and stops when EmExecucao turns false, so the last tick shows the
            // final message and totals.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                AtualizaMensagem(true, Mensagem, Erro);

                if (EmExecucao == false)
                {
                    lblTotaldeParadas.Text = clsVG.Rota_PontosdeEntrega;
                    lblTotalKmAproximado.Text = clsVG.Rota_Km_Estimado;
                    acRun.IsRunning = false;
                    btnCancelarOtimizacao.IsVisible = suporte.Mapa_Encomendas_Ordenadas_pela_API();
                }

                return EmExecucao;
            });




            // Runs the calculation off the UI thread, so the page and the timer keep running while
            // the map and database calls are made.
            Task.Run(() =>
            {
                CalcularRota();
            });

        }

        /// <summary>
        /// Requests a position reading and parses the values that clsVG holds into Latitude and
        /// Longitude. Any exception is only written to the console, and then the previous values
        /// stay.
        /// </summary>
        private async void ChamaoGPS()
        {
            try
            {
                await DorvaLorDAL.PegaLocalizacao(true);

                // A missing reading becomes 0, which CalcularRota rejects as no position. Parsing
                // uses the invariant culture so a decimal point is read the same on any device
                // language.
                string xLat = clsVG.LatitudeAtual == null ? "0" : clsVG.LatitudeAtual;
                string xLon = clsVG.LongitudeAtual == null ? "0" : clsVG.LongitudeAtual;

                Latitude = double.Parse(xLat, System.Globalization.CultureInfo.InvariantCulture);
                Longitude = double.Parse(xLon, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception erro)
            {
                Console.WriteLine(erro.Message);
            }
        }

        /// <summary>
        /// After the user confirms, clears the stored route values, sets the order of every parcel
        /// returned by the pending lookup back to 0, and blanks the totals. It hides its own button
        /// and records a statistic with zero time, stops and distance and a cancellation message.
        /// </summary>
        private async void btnCancelarOtimizacao_Rota_Click(object sender, EventArgs e)
        {
            var answer = await this.DisplayAlert("Atenção", "Cancela a otimização da viagem?", "Sim", "Não");
            
            if (answer)
            {
                try
                {
                    // Clearing the stored route values also clears the coordinate key, so the next
                    // optimisation computes the route again instead of reporting it as already
                    // optimised.
                    clsVG.LimpaVariaveisRota();

                    List<DTO.TabelaEncomendaDTO> encomendasdoMotorista = suporte.Mapa_Retorna_Encomendas_Pendentes_Pela_LatLon("", "");

                    foreach (DTO.TabelaEncomendaDTO item in encomendasdoMotorista)
                    {
                        item.idOrdemEntregaMotorista = 0;
                        suporte.Encomenda_Atualiza(item);
                    }

                    this.lblTotaldeParadas.Text = "";
                    this.lblTotalKmAproximado.Text = "";

                    btnCancelarOtimizacao.IsVisible = false;

                    try
                    {
                        DorvaLorDAL.Request_Call("Registra_Informacoes_Otimizacao_Rota", new { Tempo = 0, Paradas = 0, Km = 0, Latitude = Latitude.ToString(), Longitude = Longitude.ToString(), Mensagem = "Cancelamento da otimização" });
                    }
                    catch (Exception ex)
                    {
                        AtualizaMensagem(false, "Erro na atualização da estatística da rota, erro:" + ex.Message, true);
                    }

                }
                catch (Exception erro)
                {
                    // A failure while resetting parcels is only written to the console, so the
                    // labels and the button may keep their earlier state.
                    Console.WriteLine(erro.Message);
                }
            }

        }
    }
}
