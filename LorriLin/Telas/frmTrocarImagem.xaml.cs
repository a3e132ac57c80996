/*
 * Lets the driver take or pick a photo, rotate it and save it onto the parcel whose id is in
 * clsVG.id, with the consumer's name taken from clsVG.Descricao. clsVG.Arquivo carries the chosen
 * file between the steps. Capture sets it only after the file passes the size check, rotation
 * turns that file and shows it again, and saving refuses while it is empty. Saving also sets
 * clsVG.Atualizado before going back.
 */
using System;
using System.IO;
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DTO;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    /// <summary>
    /// Replaces the image of an event whose upload failed, so the next transfer sends the new one.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmTrocarImagem : ContentPage
    {
        SuporteBLL suporte = new SuporteBLL();

        public frmTrocarImagem()
        {
            InitializeComponent();
            // Cleared at construction, so a file chosen on an earlier visit can't be saved onto
            // this parcel.
            clsVG.Arquivo = "";
            lblConsumidor.Text = clsVG.Descricao;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            clsVG.Tela_Ativa = clsVG.Tela_Motorista_Trocar_Imagem;
        }

        private void TirarFoto(object sender, EventArgs e)
        {
            CapturaImagem(true);
        }

        private void EscolherFoto(object sender, EventArgs e)
        {
            CapturaImagem(false);
        }

        /// <summary>
        /// As on the delivery screen: the camera's file is compressed unless the quality is 100,
        /// and a file over the upload limit is refused.
        /// </summary>
        private async void CapturaImagem(bool camera)
        {
            lblmensagem.Text = "";
            // The preview is cleared first, so a cancelled or refused capture shows no image,
            // although clsVG.Arquivo still holds the last accepted file.
            MinhaImagem.Source = null;
            try
            {
                await CrossMedia.Current.Initialize();
                if (camera && !CrossMedia.Current.IsCameraAvailable)
                {
                    await DisplayAlert("Ops", "Nenhuma câmera detectada.", "OK");
                    return;
                }

                MediaFile file = camera ? await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "Protocolos", PhotoSize = PhotoSize.Small }) : await CrossMedia.Current.PickPhotoAsync();
                // Cancelling the camera or the picker gives null, which ends the capture with
                // nothing new chosen.
                if (file == null)
                {
                    return;
                }

                string NomeArquivo = file.Path;
                // With a quality of 80, for example, a non-empty photo is compressed first, and
                // only the compressed file is measured against TamanhoMaximoArquivoUpLoad; an
                // empty file skips compression.
                if (clsVG.API_Qualidade_Imagem != 100 && new FileInfo(NomeArquivo).Length > 0)
                {
                    NomeArquivo = clsFuncoes.Image_Compact(NomeArquivo, camera);
                }
                if (new FileInfo(NomeArquivo).Length > clsVG.TamanhoMaximoArquivoUpLoad)
                {
                    await DisplayAlert("Ops", "O tamanho da imagem está maior que o suportado, reduza a qualidade da imagem!", "OK");
                    return;
                }

                // Set only after the checks, so a refused file never reaches SalvarImagem.
                clsVG.Arquivo = NomeArquivo;
                MinhaImagem.Source = ImageSource.FromFile(NomeArquivo);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ops", "Aconteceu um erro ao obter a imagem: " + ex.Message, "OK");
            }
        }

        private void Rotacionar(object sender, EventArgs e)
        {
            try
            {
                // Before any photo is chosen, the tap does nothing.
                if (clsVG.Arquivo != "")
                {
                    // Each tap turns the image a quarter turn the same way, so four taps bring it
                    // back to how it started.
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
        /// The new file takes the old one's place with its upload date and error cleared, so the
        /// parcel is pending for the image again.
        /// </summary>
        private async void SalvarImagem(object sender, EventArgs e)
        {
            // The parcel is looked up before the file is checked, and when both checks fail, the
            // missing-photo message is the one shown.
            TabelaEncomendaDTO encomenda = suporte.Encomenda_Consulta(clsVG.id);
            if (clsVG.Arquivo == "")
            {
                lblmensagem.Text = "Tire ou escolha uma foto antes de salvar!";
            }
            else if (encomenda == null)
            {
                lblmensagem.Text = "Encomenda não encontrada para atualizar!";
            }
            else
            {
                encomenda.imagemAtribuida = clsVG.Arquivo;
                encomenda.dtuploadimagem = "";
                encomenda.errouploadimagem = "";
                suporte.Encomenda_Atualiza(encomenda);
                clsVG.Atualizado = true;
                await Navigation.PopAsync();
            }
        }
    }
}
