/*
 * Collects a signature on a pad captioned with the shared description and saves it as a JPEG at a
 * platform-supplied path named after the shared id. The shared Arquivo value is cleared at the
 * start of each save and set only after the file is written, then the page pops itself. An empty
 * pad or any failure leaves Arquivo empty and shows a message on this page.
 */
using SignaturePad.Forms;
using LorriLin.Code;
using LorriLin.Code.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmColetaAssinatura : ContentPage
    {
        public frmColetaAssinatura()
        {
            InitializeComponent();

            Pad.CaptionText = LorriLin.Code.clsVG.Descricao;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LorriLin.Code.clsVG.Tela_Ativa = LorriLin.Code.clsVG.Tela_Motorista_Baixar_Coletar_Assinatura;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// This is an async void event handler, so every exception is caught inside it rather than
        /// escaping to the caller.
        /// </summary>
        public async void Save(object sender, EventArgs eventArgs)
        {
            LorriLin.Code.clsVG.Arquivo = "";
            lblmensagem.Text = "";
            lblmensagem.IsVisible = false;

            try
            {
                // The id is trimmed and left-padded with zeros to 12 characters, so "345" becomes
                // "000000000345.jpg".
                string Arquivo = clsVG.id.Trim().PadLeft(12, '0') + ".jpg";
                ICaminho caminho = DependencyService.Get<ICaminho>();
                string ArquivoAssinatura = caminho.ObterCaminhoAssinatura(Arquivo);

                // The folder is taken by removing the file name from the full path and is created
                // on the first save.
                string Pasta = ArquivoAssinatura.Replace(Arquivo, "");
                if (!Directory.Exists(Pasta))
                    Directory.CreateDirectory(Pasta);

                SignatureImageFormat format = SignatureImageFormat.Jpeg;
                // A null stream means the pad holds no signature, which leads to the prompt below;
                // any other is released when this block ends.
                using Stream stream = await Pad.GetImageStreamAsync(format, true, true);

                if (stream != null)
                {
                    // File.Create overwrites an existing file, so signing again for the same id
                    // replaces the earlier image.
                    using (FileStream fileStream = System.IO.File.Create(ArquivoAssinatura))
                    {
                        stream.CopyTo(fileStream);
                        fileStream.Close();
                    }

                    clsVG.Arquivo = ArquivoAssinatura;

                    // The page pops only after Arquivo holds the saved path.
                    await Navigation.PopAsync();
                }

                else
                {
                    lblmensagem.Text = "Faça uma assinatura no quadro preto, por favor.";
                    lblmensagem.IsVisible = true;
                }
            }

            catch (Exception er)
            {
                // Cleared again so a failure never leaves a path behind, even one set just before
                // the error.
                clsVG.Arquivo = "";
                lblmensagem.Text = "Ops, algo deu errado: " + er.Message;
                lblmensagem.IsVisible = true;
            }
        }
    }
}
