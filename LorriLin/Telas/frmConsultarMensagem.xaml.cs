/*
 * On each appearing it asks SuporteBLL to exchange replies and read receipts with the server and
 * then lists the unread replies held locally. A tap stamps the reply's parcel with the current
 * time through Encomenda_Atualiza and reloads the list.
 */
using System;
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas
{
    /// <summary>
    /// The base's unread replies to the driver's occurrences. A reply tapped here is stamped as
    /// read, and the receipt goes to the server on the next message cycle.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmConsultarMensagem : ContentPage
    {
        SuporteBLL suporte = new SuporteBLL();

        public frmConsultarMensagem()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            clsVG.Tela_Ativa = clsVG.Tela_Motorista_Consultar_Mensagem;

            // A failed server exchange is only written to the console, and the list still loads
            // from what is stored locally.
            string Retorno = suporte.Respostas_Nao_Lidas_Consulta_Servidor_e_Envia_Leitura("");
            if (Retorno != "")
            {
                Console.WriteLine("Erro na consulta das mensagens: " + Retorno);
            }
            CarregaMensagens();
        }

        private void CarregaMensagens()
        {
            var mensagens = suporte.Respostas_Nao_Lidas_Consulta_View();
            lstView.ItemsSource = mensagens;
            lbltotal.Text = "Total: " + mensagens.Count.ToString().PadLeft(3, '0') + " mensagem(ns) não lida(s)";
        }

        private void lstView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var mensagem = (ViewRespostasNaoLidasDTO)e.Item;
            TabelaEncomendaDTO encomenda = suporte.Encomenda_Consulta(mensagem.idencomenda);
            // When no stored parcel matches the reply, nothing is stamped, and the list is
            // reloaded either way.
            if (encomenda != null)
            {
                encomenda.dtleiturarespostaocorrencia = clsFuncoes.Agora();
                suporte.Encomenda_Atualiza(encomenda);
            }
            CarregaMensagens();
        }
    }
}
