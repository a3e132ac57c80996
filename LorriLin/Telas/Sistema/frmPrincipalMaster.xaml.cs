/*
 * Builds the side menu of the main master-detail screen, where each item pairs a title, the page
 * type to open and the screen code that clsVG uses to mark the active screen. AtualizaNotificacoes
 * reads two counts through SuporteBLL, unread base replies and pending transfers, and rebuilds the
 * whole list with them in the titles. The titles therefore change only when it is called again.
 * The menu's ListView is handed out through the ListView property.
 */
using System.Collections.Generic;
using LorriLin.Code;
using LorriLin.Code.BLL;
using LorriLin.Code.DTO;
using LorriLin.Telas.Orientacao;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorriLin.Telas.Sistema
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmPrincipalMaster : ContentPage
    {
        SuporteBLL suporte = new SuporteBLL();
        /// <summary>
        /// Replaced as a whole on each refresh rather than edited, and null until the first
        /// refresh.
        /// </summary>
        List<ItensMenuDTO> Itens;

        public ListView ListView { get { return lstMenu; } }

        public frmPrincipalMaster()
        {
            // The menu is empty after construction and is filled only when AtualizaNotificacoes
            // runs.
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the menu, with the unread messages and the pending transfers counted in those
        /// two items' titles.
        /// </summary>
        public void AtualizaNotificacoes()
        {
            int Mensagens = suporte.Respostas_Nao_Lidas_Quantidade();
            int Transferencias = suporte.Transferencia_Pendente_Quantidade(true);

            // Ids run from 0 to 17 in list order. A count of zero leaves a title plain, while 3
            // unread replies give "Mensagens da base (3)". Every item goes into the list whatever
            // the user's profile, because nothing in this method filters them.
            Itens = new List<ItensMenuDTO>
            {
                new ItensMenuDTO { Id = 0, Title = "Consultar viagem", TargetType = typeof(frmListadeVolumes), Tela = clsVG.Tela_Motorista_Lista_de_Entregas },
                new ItensMenuDTO { Id = 1, Title = "Baixar encomendas", TargetType = typeof(frmBaixarEncomendas), Tela = clsVG.Tela_Motorista_Baixar_Encomendas },
                new ItensMenuDTO { Id = 2, Title = "Leitor de código de barras", TargetType = typeof(frmLeitorCodigodeBarras), Tela = clsVG.Tela_Motorista_Leitor_Codigo_Barras },
                new ItensMenuDTO { Id = 3, Title = "Mensagens da base" + (Mensagens > 0 ? " (" + Mensagens + ")" : ""), TargetType = typeof(frmConsultarMensagem), Tela = clsVG.Tela_Motorista_Consultar_Mensagem },
                new ItensMenuDTO { Id = 4, Title = "Transferências pendentes" + (Transferencias > 0 ? " (" + Transferencias + ")" : ""), TargetType = typeof(frmMonitordeTransferencia), Tela = clsVG.Tela_Motorista_Monitor_de_Transferencia },
                new ItensMenuDTO { Id = 5, Title = "Mapa", TargetType = typeof(frmMapa), Tela = clsVG.Tela_Motorista_Mapa },
                new ItensMenuDTO { Id = 6, Title = "Otimizar a viagem", TargetType = typeof(frmRotaOtimizacao), Tela = clsVG.Tela_Motorista_Ajuda_Rota },
                new ItensMenuDTO { Id = 7, Title = "Prestação de contas", TargetType = typeof(frmPrestacaodeContas), Tela = clsVG.Tela_PrestacaodeContas },
                new ItensMenuDTO { Id = 8, Title = "Extrato financeiro", TargetType = typeof(frmPagamentoEntregador), Tela = clsVG.Tela_Motorista_Pagamento_Motorista },
                new ItensMenuDTO { Id = 9, Title = "Alterar a senha", TargetType = typeof(frmSistemaAlterarSenha), Tela = clsVG.Tela_Sistema_Alteracao_de_Senha },
                new ItensMenuDTO { Id = 10, Title = "Limpar o banco de dados", TargetType = typeof(frmSistemaLimpaBanco), Tela = clsVG.Tela_Motorista_Limpa_Banco },
                new ItensMenuDTO { Id = 11, Title = "Solução de problemas", TargetType = typeof(frmCarousel), Tela = clsVG.Tela_Sistema_Resolucao_Problema },
                new ItensMenuDTO { Id = 12, Title = "Leitor de operação", TargetType = typeof(frmLeitorOperacao), Tela = clsVG.Tela_Operacao_Leitor_Codigo_Barras },
                new ItensMenuDTO { Id = 13, Title = "Recebimento avulso", TargetType = typeof(frmRecebimentoAvulso), Tela = clsVG.Tela_Operacao_RecebimentoAvulso },
                new ItensMenuDTO { Id = 14, Title = "Viagens de entrega", TargetType = typeof(frmViagensdeEntrega), Tela = clsVG.Tela_Operacao_ViagensdeEntrega },
                new ItensMenuDTO { Id = 15, Title = "Dashboard", TargetType = typeof(frmDashboard), Tela = clsVG.Tela_Operacao_DashBoard },
                new ItensMenuDTO { Id = 16, Title = "Conferir viagem", TargetType = typeof(frmConferirViagem), Tela = clsVG.Tela_Operacao_ConferirViagem },
                new ItensMenuDTO { Id = 17, Title = "Sair", TargetType = typeof(frmLogout), Tela = clsVG.Tela_Sistema_Logout },
            };
            // A new list object is set on each refresh, so the ListView binds again and shows the
            // new counts.
            lstMenu.ItemsSource = Itens;
        }
    }
}
