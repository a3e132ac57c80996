/*
 * Lets a driver record a failed-delivery occurrence, optionally with a photo, for the parcel whose
 * id is in clsVG.id. The constructor fills the combo with the "insucesso" occurrence codes and
 * clears clsVG.Arquivo. TirarFoto captures and may compress a photo, then stores its path in
 * clsVG.Arquivo, which is shared state that Rotacionar rotates in place and SalvarOcorrencia
 * reads. SalvarOcorrencia validates the choice, stamps the parcel, updates it and every parcel
 * fetched for its grouping, and sets clsVG.Atualizado before popping the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DTO;
using LorriLin.Code.DAL;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmLancarOcorrencia : ContentPage
    {
        /// <summary>
        /// suporte serves the lookups (codes, parcel, grouping) and banco performs every write.
        /// </summary>
        SuporteBLL suporte = new SuporteBLL();
        BancoDAL banco = new BancoDAL();
        private string Acao = "";
        
        public frmLancarOcorrencia()
        {
            InitializeComponent();
            // Clearing the shared path stops a photo taken on an earlier page from being attached
            // here, since the save treats an empty path as no photo.
            clsVG.Arquivo = "";
            lblConsumidor.Text = clsVG.Descricao;

            // Items are TabelaCodigoOcorrenciaDTO objects, which is what SalvarOcorrencia casts
            // SelectedItem to.
            cboOcorrencia.ItemsSource = suporte.CodigoOcorrencia_Consulta("insucesso");


            clsVG.Arquivo = "";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Marks this page as the active screen in the shared state each time it is shown.
            clsVG.Tela_Ativa = clsVG.Tela_Motorista_Lancar_Ocorrencia;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void cboOcorrencia_SelectedIndexChanged(object sender, EventArgs e)
        {

           
        }

        async void TirarFoto(object sender, EventArgs e)
        {
            lblmensagem.Text = "";

            try
            {
                // The preview is cleared, but clsVG.Arquivo keeps any earlier path until a new
                // photo passes the size check, so a cancelled or rejected capture keeps the
                // previous attachment.
                MinhaImagem.Source = null;

                Acao = "TIRAR FOTO";

                await Plugin.Media.CrossMedia.Current.Initialize();
                if (!Plugin.Media.CrossMedia.Current.IsTakePhotoSupported || !Plugin.Media.CrossMedia.Current.IsCameraAvailable)
                {
                    // Finaliza
                    await DisplayAlert("Ops", "Nenhuma câmera detectada.", "OK");
                    return;
                }

                // Takes a small photo and also saves it to the device album under "Protocolos".
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    SaveToAlbum = true,
                    Directory = "Protocolos",
                    PhotoSize = PhotoSize.Small,
                });
                // A null result means no photo came back, for example when the user backs out of
                // the camera.
                if (file == null)
                {
                    return;
                }

                string Caminho= file.Path;
                var info = new System.IO.FileInfo(Caminho);
                // Compression is skipped when the quality setting is 100 or the file is empty;
                // Image_Compact returns the path to use from here on.
                if (clsVG.API_Qualidade_Imagem != 100 && info.Length > 0)
                {
                    Caminho = clsFuncoes.Image_Compact(file.Path, true);
                }
                
                // The size is read again because the path may now point at the compressed file.
                info = new System.IO.FileInfo(Caminho);
                // An oversized image is rejected before it is stored, so clsVG.Arquivo is not
                // changed.
                if (info.Length > clsVG.TamanhoMaximoArquivoUpLoad)
                {
                    await DisplayAlert("Ops", "O tamanho da imagem está maior que o suportado, reduza a qualidade da imagem na câmera!", "OK");
                    return;
                }

                // This shared path is the one that Rotacionar modifies and SalvarOcorrencia
                // attaches.
                clsVG.Arquivo = Caminho;
                
                // Ao Final
                MinhaImagem.Source = ImageSource.FromFile(Caminho);

            }
            catch (Exception ex)
            {
                await DisplayAlert("Ops", "Aconteceu um erro ao chamar a câmera: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Rotates the current photo file in place by -90 degrees and reloads the preview; with no
        /// photo it does nothing.
        /// </summary>
        private void Rotacionar(object sender, EventArgs e)
        {
            try
            {
                if (clsVG.Arquivo != "")
                {
                    clsFuncoes.Image_Rotate(clsVG.Arquivo, -90);
                    MinhaImagem.Source = ImageSource.FromFile(clsVG.Arquivo);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Ops", "Aconteceu um erro ao rotacionar a imagem: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Errors are collected in erro instead of returning early, so the label, the alert and the
        /// button text are handled in one place at the end.
        /// </summary>
        async void SalvarOcorrencia(object sender, EventArgs e)
        {
            string erro = "";
            lblmensagem.Text = "";
            cmdSalvarOcorrencia.Text = "Salvando...";

            string sIdAgrupamento = "";
            string sid = clsVG.id;

            try
            {

                TabelaEncomendaDTO encomenda = new TabelaEncomendaDTO();
                // A null parcel skips all writes and reports "not found".
                encomenda = suporte.Encomenda_Consulta(sid);
                if (encomenda != null)
                {

                    // The grouping id is taken before any edits and later decides whether sibling
                    // parcels are updated.
                    sIdAgrupamento = encomenda.idAgrupamento.ToString();

                    if (cboOcorrencia.SelectedItem != null)
                    {
                        encomenda.idocorrenciacodigo = ((TabelaCodigoOcorrenciaDTO)cboOcorrencia.SelectedItem).idocorrenciacodigo.ToString();
                    }
                    else
                    {
                        // This does not stop the photo check. With no selection, a photo and a
                        // stored code of "3", the photo message replaces this one.
                        erro = "Selecione uma ocorrência para gravar!";
                    }

                    // Normalises a null path so the empty-string checks below hold.
                    clsVG.Arquivo = clsVG.Arquivo ?? "";
                    if (clsVG.Arquivo != "")
                    {
                        // Only codes "9" and "10" may carry a photo; any other code with an
                        // attached image blocks the save.
                        if (encomenda.idocorrenciacodigo != "9" && encomenda.idocorrenciacodigo != "10")
                        {
                            erro = "A opção da imagem só pode ser utilizada para a ocorrência de consumidor ausente e endereço fechado!";
                        }
                    }

                    // Nothing is written unless both checks passed; on failure the page stays open
                    // showing the message.
                    if (erro == "")
                    {
                        encomenda.idGrauRelacionamento = "0";

                        cmdSalvarOcorrencia.Text = "Salvando 1 de 2...";
                        
                        // If clsVG.ErroGPS is set, coordinates are stored as "0"/"0" instead of
                        // the last known position.
                        if (clsVG.ErroGPS == false)
                        {
                            encomenda.latitude = clsVG.LatitudeAtual;
                            encomenda.longitude = clsVG.LongitudeAtual;
                        }
                        else
                        {
                            encomenda.latitude = "0";
                            encomenda.longitude = "0";
                        }

                        encomenda.dtocorrencia = clsFuncoes.Agora();
                        encomenda.imagemAtribuida = clsVG.Arquivo;

                        // The upload dates, upload errors and novafoto are reset to empty strings
                        // so that each save starts with blank upload fields.
                        encomenda.errouploadimagem = "";
                        encomenda.errouploadocorrencia = "";

                        encomenda.dtuploadocorrencia = "";
                        encomenda.dtuploadimagem = "";

                        encomenda.novafoto = "";

                        // A null observation becomes an empty string, and it is trimmed before
                        // formatting.
                        encomenda.observacaoocorrencia = clsFuncoes.Formata_Texto((txtObservacao.Text ?? "").Trim());

                        cmdSalvarOcorrencia.Text = "Salvando 2 de 2...";
                        // The main parcel is written first. If this throws, no grouping parcel is
                        // touched and the exception text is shown.
                        banco.Executa.Update(encomenda);


                        // ATENÇÃO >>
                        // A decisão de atualizar os dados de ocorrência das encomendas menores do agrupamento aqui, foi por conta da
                        // complexidade de ajustar a rotina do SkyNet para fazer isso, porem se for identificado algum problema 
                        // em relação a trafego de dados, esse bloco de código deverá ser substituido pelo processamento para 
                        // atualizar agrupamento do SkyNet.
                        if (clsFuncoes.Val(sIdAgrupamento) > 0)
                        {
                            // Fetches parcels for the grouping, passing sid as well. A null or
                            // empty list simply skips the loop.
                            List<TabelaEncomendaDTO> ListaEncomenda = suporte.Agrupamento_Consulta_Encomendas_View(sIdAgrupamento, sid);
                            if (ListaEncomenda != null)
                            {
                                if (ListaEncomenda.Count > 0)
                                {
                                    // Each sibling receives the same code, time, photo path,
                                    // observation and coordinates as the main parcel and is
                                    // updated separately. An exception partway through leaves the
                                    // earlier siblings written and the page open.
                                    foreach (TabelaEncomendaDTO encomendaSub in ListaEncomenda)
                                    {
                                        encomendaSub.idGrauRelacionamento = encomenda.idGrauRelacionamento;
                                        encomendaSub.idocorrenciacodigo = encomenda.idocorrenciacodigo;
                                        encomendaSub.dtocorrencia = encomenda.dtocorrencia;
                                        encomendaSub.imagemAtribuida = encomenda.imagemAtribuida;

                                        encomendaSub.errouploadimagem = encomenda.errouploadimagem;
                                        encomendaSub.errouploadocorrencia = encomenda.errouploadocorrencia;

                                        encomendaSub.dtuploadocorrencia = encomenda.dtuploadocorrencia;
                                        encomendaSub.dtuploadimagem = encomenda.dtuploadimagem;

                                        encomendaSub.novafoto = encomenda.novafoto;

                                        encomendaSub.observacaoocorrencia = encomenda.observacaoocorrencia;
                                        encomendaSub.latitude = encomenda.latitude;
                                        encomendaSub.longitude = encomenda.longitude;

                                        banco.Executa.Update(encomendaSub);
                                    }
                                }
                            }
                        }

                        // Indica a gravação
                        clsVG.API_Registro_Gravacao_Local = DateTime.Now;
                        // Records the local save time and sets the shared update flag before
                        // leaving the page.
                        clsVG.Atualizado = true;
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    erro = "Encomenda não encontrada para atualizar!";
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the database update, ends up as the message
                // shown to the user.
                erro = ex.Message;
            }

            // After a successful save this clears the label, because erro is still empty.
            lblmensagem.Text = erro;

            if (erro != "")
            {
                await DisplayAlert("Ops", erro, "OK");
            }

            // Restores the button caption on every path, including after the page has been popped.
            cmdSalvarOcorrencia.Text = "Salvar";
        }

        private void chkRotacaoAutomatica_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {

        }
    }
}
