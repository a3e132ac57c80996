/*
 * Records a delivery as done for the parcel whose id is in clsVG.id, with an optional signature or
 * photo. The image path is shared through clsVG.Arquivo, and Acao remembers which of the three
 * image actions ran last. That choice decides whether OnAppearing reloads the preview, whether
 * rotation is allowed and whether the save demands receiver details. SalvarOcorrencia checks the
 * inputs, writes the parcel and every parcel returned for its group through banco.Executa.Update,
 * then pops the page. Picking a relationship degree can fill or clear the receiver name from
 * clsVG.Destinatario.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DAL;
using LorriLin.Code.DTO;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmProtocolar : ContentPage
    {
        /// <summary>
        /// suporte does the lookups (relationship degrees, the parcel and its group), while banco
        /// only writes the updated records.
        /// </summary>
        SuporteBLL suporte = new SuporteBLL();
        BancoDAL banco = new BancoDAL();

        /// <summary>
        /// Holds "ASSINAR", "TIRAR FOTO" or "ESCOLHER FOTO" after an image action, and "" before
        /// any.
        /// </summary>
        private string Acao = "";

        public frmProtocolar()
        {
            InitializeComponent();

            // Clears the shared path when the page is built, so the save check and imagemAtribuida
            // start with no image on this page.
            clsVG.Arquivo = "";

            // The picker holds the returned DTOs, which is why the handlers cast SelectedItem back
            // to TabelaGrauRelacionamentoDTO.
            cboGrauRelacionamento.ItemsSource = suporte.GrauRelacionamento_Consulta("");

            lblConsumidor.Text = clsVG.Descricao;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            clsVG.Tela_Ativa = clsVG.Tela_Motorista_Protocolar;

            // Only in signing mode is the preview reloaded, when the page reappears after
            // AssinaTela pushed the signature page; the null, empty and Exists checks leave the
            // preview cleared if no usable file is named.
            if (Acao == "ASSINAR")
            {
                if (clsVG.Arquivo != null)
                {
                    if (clsVG.Arquivo != "")
                    {
                        if (System.IO.File.Exists(clsVG.Arquivo))
                        {
                            MinhaImagem.Source = ImageSource.FromFile(clsVG.Arquivo);
                        }
                    }
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Clears the preview and pushes the signature page without awaiting it; the preview is
        /// restored later by OnAppearing, not here.
        /// </summary>
        private void AssinaTela(object sender, EventArgs e)
        {
            lblmensagem.Text = "";

            Acao = "ASSINAR";
            MinhaImagem.Source = null;
            Navigation.PushAsync(new frmColetaAssinatura());
        }

        private async void TirarFoto(object sender, EventArgs e)
        {
            lblmensagem.Text = "";

            try
            {
                MinhaImagem.Source = null;
                // The file goes with the preview, so a signature or photo that is no longer shown
                // is never saved with the delivery.
                clsVG.Arquivo = "";
                Acao = "TIRAR FOTO";

                // The plugin must be initialized before its support and availability flags are
                // read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsTakePhotoSupported || !CrossMedia.Current.IsCameraAvailable)
                {
                    await DisplayAlert("Ops", "Nenhuma câmera detectada.", "OK");
                    return;
                }

                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    SaveToAlbum = true,
                    Directory = "Protocolos",
                    PhotoSize = PhotoSize.Small
                });

                // A null file means the capture was cancelled; the preview and path were already
                // cleared, so nothing is attached.
                if (file == null)
                {
                    return;
                }

                string NomeArquivo = file.Path;
                FileInfo info = new FileInfo(NomeArquivo);

                // Compaction is skipped when the quality setting is exactly 100 or the file is
                // empty; otherwise NomeArquivo takes whatever path Image_Compact returns.
                if (clsVG.API_Qualidade_Imagem != 100)
                {
                    if (info.Length > 0)
                    {
                        NomeArquivo = clsFuncoes.Image_Compact(file.Path, true);
                    }
                }

                // A new FileInfo is needed because the path may have changed, and the old object
                // had already read and kept the length before compaction.
                info = new FileInfo(NomeArquivo);

                // For example, with a limit of 2,000,000 bytes, a compacted file of 2,500,000
                // bytes is refused and the preview stays empty.
                if (info.Length > clsVG.TamanhoMaximoArquivoUpLoad)
                {
                    await DisplayAlert("Ops", "O tamanho da imagem está maior que o suportado, reduza a qualidade da imagem na câmera!", "OK");
                    return;
                }

                // clsVG.Arquivo is set only after the size check passes, so a refused photo
                // leaves no file, as the cleared preview shows.
                clsVG.Arquivo = NomeArquivo;
                MinhaImagem.Source = ImageSource.FromFile(NomeArquivo);
            }
            catch (Exception ex)
            {
                // Any camera, plugin or file error lands here, with Acao already "TIRAR FOTO" and
                // the preview cleared.
                await DisplayAlert("Ops", "Aconteceu um erro ao chamar a câmera: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Follows the same steps as TirarFoto, but from the gallery: only gallery support is
        /// checked, not camera availability.
        /// </summary>
        private async void EscolherFoto(object sender, EventArgs e)
        {
            lblmensagem.Text = "";

            try
            {
                Acao = "ESCOLHER FOTO";
                MinhaImagem.Source = null;
                clsVG.Arquivo = "";

                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Ops", "Galeria de fotos não suportada.", "OK");
                    return;
                }

                // Null when the user leaves the gallery without choosing.
                var file = await CrossMedia.Current.PickPhotoAsync();
                if (file == null)
                {
                    return;
                }

                string NomeArquivo = file.Path;
                FileInfo info = new FileInfo(NomeArquivo);

                if (clsVG.API_Qualidade_Imagem != 100)
                {
                    if (info.Length > 0)
                    {
                        NomeArquivo = clsFuncoes.Image_Compact(NomeArquivo, false);
                    }
                }

                info = new FileInfo(NomeArquivo);

                if (info.Length > clsVG.TamanhoMaximoArquivoUpLoad)
                {
                    await DisplayAlert("Ops", "O tamanho da imagem está maior que o suportado. Utilize algum programa para reduzir a qualidade da imagem e tente novamente!", "OK");
                    return;
                }

                clsVG.Arquivo = NomeArquivo;
                MinhaImagem.Source = ImageSource.FromFile(clsVG.Arquivo);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ops", "Aconteceu um erro ao selecionar a imagem: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Turns the current photo file on disk by -90 and reloads the preview from the same path;
        /// with no file it does nothing.
        /// </summary>
        private void Rotacionar(object sender, EventArgs e)
        {
            try
            {
                if (Acao != "ASSINAR")
                {
                    if (clsVG.Arquivo != "")
                    {
                        clsFuncoes.Image_Rotate(clsVG.Arquivo, -90);
                        MinhaImagem.Source = ImageSource.FromFile(clsVG.Arquivo);
                    }
                }
                else
                {
                    // Signatures are refused by throwing, so the message reaches the user through
                    // the same alert as real rotation errors.
                    throw new Exception("A assinatura não pode ser rotacionada!");
                }

            }
            catch (Exception ex)
            {
                DisplayAlert("Ops", "Aconteceu um erro ao rotacionar a imagem: " + ex.Message, "OK");
            }
        }

        private async void SalvarOcorrencia(object sender, EventArgs e)
        {
            #region Validações de entrada

            // Each later check runs only while Erro is still "", so the message shown is the first
            // rule that failed.
            string Erro = "";

            lblmensagem.Text = "";

            string GrauRelacionamento = "";
            string Observacao = "";
            string Recebedor_Nome = "";
            string Recebedor_Doc = "";
            string idAgrupamento = "";
            // Taken before the lookup and later passed with the group id to the group query.
            string idEncomenda = clsVG.id;


            // The button text serves as progress; it is reset to "Salvar" at the end on every
            // path, errors included.
            BtnSalvar.Text = "Salvando ...";

            try
            {
                TabelaEncomendaDTO encomenda = new TabelaEncomendaDTO();

                // A null result means the parcel was not found, which ends in the error set in the
                // else branch below.
                encomenda = suporte.Encomenda_Consulta(clsVG.id);

                if (encomenda != null)
                {
                    idAgrupamento = encomenda.idAgrupamento.ToString();

                    BtnSalvar.Text = "Salvando (1 de 3)...";

                    // The photo requirement checks clsVG.Arquivo, which holds the signature or
                    // photo file shown on this page.
                    if (encomenda.sexigefotobaixaentrega == "S" && clsVG.Arquivo.Trim() == "")
                    {
                        Erro = "A configuração para essa entrega exige que exista uma imagem para efetuar a baixa como entregue";
                    }

                    Recebedor_Nome = clsFuncoes.Formata_Texto(txtRecebedor.Text).Trim();
                    Recebedor_Doc = clsFuncoes.Formata_Texto(txtDocumento.Text).Trim();

                    // With no selection the id is stored as "0", which the signature rule and the
                    // observation builder read as no degree.
                    if (cboGrauRelacionamento.SelectedItem != null)
                    {
                        encomenda.idGrauRelacionamento = ((TabelaGrauRelacionamentoDTO)cboGrauRelacionamento.SelectedItem).idGrauRelacionamento.ToString();
                        GrauRelacionamento = ((TabelaGrauRelacionamentoDTO)cboGrauRelacionamento.SelectedItem).sdscGrauRelacionamento;
                    }
                    else
                    {
                        encomenda.idGrauRelacionamento = "0";
                    }

                    // Signing needs all three: a degree, a receiver name and a document.
                    if (Erro == "" && Acao == "ASSINAR")
                    {
                        if (encomenda.idGrauRelacionamento == "0" || Recebedor_Nome == "" || Recebedor_Doc == "")
                        {
                            Erro = "Para o recurso de assinatura é necessário informar quem recebeu, documento e grau de relacionamento";
                        }
                    }

                    // A document without a name is refused, but a name without a document is
                    // allowed.
                    if (Erro == "" && Recebedor_Doc != "" && Recebedor_Nome == "")
                    {
                        Erro = "Se informar o documento do recebedor, favor informar quem recebeu!";
                    }
                #endregion

                    if (Erro == "")
                    {
                        BtnSalvar.Text = "Salvando (2 de 3)...";

                        // Coordinates come from shared GPS state and are stored as the strings "0"
                        // when the error flag is set.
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

                        encomenda.idocorrenciacodigo = clsVG.Ocorrencia_Entrega_Realizada;
                        encomenda.dtocorrencia = clsFuncoes.Agora();

                        // Stores the image path and blanks the upload error, upload date and
                        // novafoto fields on this record.
                        encomenda.imagemAtribuida = clsVG.Arquivo;
                        encomenda.errouploadimagem = "";
                        encomenda.errouploadocorrencia = "";
                        encomenda.dtuploadocorrencia = "";
                        encomenda.dtuploadimagem = "";
                        encomenda.novafoto = "";

                        encomenda.observacaoocorrencia = clsFuncoes.Formata_Texto((txtObservacao.Text ?? "").Trim());

                        // The prefix is built only when a degree was chosen. With degree G, name
                        // N, document D and text "obs", the result is "[ G | N | D ] obs"; with no
                        // document it is "[ G | N ] obs". With no name the typed text is kept
                        // unchanged.
                        if (encomenda.idGrauRelacionamento != "0")
                        {
                            if (Recebedor_Nome != "" && Recebedor_Doc != "")
                            {
                                Observacao = ("[ " + GrauRelacionamento + " | " + Recebedor_Nome + " | " + Recebedor_Doc + " ] " + encomenda.observacaoocorrencia).Trim();
                            }
                            else if (Recebedor_Nome != "" && Recebedor_Doc == "")
                            {
                                Observacao = ("[ " + GrauRelacionamento + " | " + Recebedor_Nome + " ] " + encomenda.observacaoocorrencia).Trim();
                            }

                            if (Observacao != "")
                            {
                                encomenda.observacaoocorrencia = Observacao;
                            }
                        }

                        BtnSalvar.Text = "Salvando (3 de 3)...";

                        // The opened parcel is written first; grouped parcels are written only
                        // after it succeeds.
                        banco.Executa.Update(encomenda);

                        // Only a group id whose numeric value is above zero triggers the group
                        // update.
                        if (clsFuncoes.Val(idAgrupamento) > 0)
                        {
                            //Existem encomendas, envia para todas as demais
                            var ListaRem = suporte.Agrupamento_Consulta_Encomendas_View(idAgrupamento, idEncomenda);
                            if (ListaRem != null)
                            {
                                if (ListaRem.Count > 0)
                                {
                                    foreach (TabelaEncomendaDTO itemRem in ListaRem)
                                    {
                                        // Every field the delivery set on encomenda is copied here,
                                        // including the edited observation and the coordinates. A
                                        // new field added to the save above also has to be added
                                        // here, or grouped parcels will differ.
                                        itemRem.idGrauRelacionamento = encomenda.idGrauRelacionamento;
                                        itemRem.idocorrenciacodigo = encomenda.idocorrenciacodigo;
                                        itemRem.dtocorrencia = encomenda.dtocorrencia;
                                        itemRem.imagemAtribuida = encomenda.imagemAtribuida;
                                        itemRem.errouploadimagem = encomenda.errouploadimagem;
                                        itemRem.errouploadocorrencia = encomenda.errouploadocorrencia;
                                        itemRem.dtuploadocorrencia = encomenda.dtuploadocorrencia;
                                        itemRem.dtuploadimagem = encomenda.dtuploadimagem;
                                        itemRem.novafoto = encomenda.novafoto;
                                        itemRem.observacaoocorrencia = encomenda.observacaoocorrencia;
                                        itemRem.latitude = encomenda.latitude;
                                        itemRem.longitude = encomenda.longitude;

                                        banco.Executa.Update(itemRem);
                                    }
                                }
                            }
                        }

                        // Shared timestamp and flag are set after all writes and before leaving
                        // the page.
                        clsVG.API_Registro_Gravacao_Local = DateTime.Now;
                        clsVG.Atualizado = true;

                        // The page closes only on success; Erro is still "", so the label is
                        // cleared and no alert is shown.
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    Erro = "Encomenda não encontrada para atualizar!";
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from Update, becomes the shown message, and the
                // page stays open.
                Erro = ex.Message;
            }

            lblmensagem.Text = Erro;

            if (Erro != "")
            {
                await DisplayAlert("Ops", Erro, "OK");
            }

            BtnSalvar.Text = "Salvar";
        }

        /// <summary>
        /// Does nothing unless a degree is selected and clsVG.Destinatario is not empty.
        /// </summary>
        private void cboGrauRelacionamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboGrauRelacionamento.SelectedItem != null)
            {
                if (clsVG.Destinatario != "")
                {
                    string Recebedor_Nome = (txtRecebedor.Text ?? "").Trim();
                    string idGrauRelacionamento = ((TabelaGrauRelacionamentoDTO)cboGrauRelacionamento.SelectedItem).idGrauRelacionamento.ToString();

                    // The degree id is compared as a string. Choosing the recipient's own degree
                    // with an empty name fills in the recipient and moves on to the document
                    // field. Choosing any other degree while the name still equals the recipient
                    // clears it and moves focus to the name; names typed by hand are left alone.
                    if (idGrauRelacionamento == clsVG.GrauRelacionamento_Destinatario && Recebedor_Nome == "")
                    {
                        txtRecebedor.Text = clsVG.Destinatario;
                        txtDocumento.Focus();
                    }
                    else if (idGrauRelacionamento != clsVG.GrauRelacionamento_Destinatario && Recebedor_Nome == clsVG.Destinatario)
                    {
                        txtRecebedor.Text = "";
                        txtRecebedor.Focus();
                    }
                }
            }
        }
    }
}
