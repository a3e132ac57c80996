/*
 * Holds app-wide constants and mutable static state shared by every screen and background task:
 * fixed identifiers and codes, polling intervals, screen names, and per-session values such as the
 * current location, device data and route figures. Nothing here is per instance, so every read and
 * write reaches the same static storage, with no locking. IniciaTemporizadorPrincipal puts the
 * sync bookkeeping back at a known start, and LimpaVariaveisRota blanks the route figures; both
 * only assign properties, so they can run in any order.
 */
using LorriLin.Code.DTO;
using LorriLin.Telas;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LorriLin.Code
{
    public static class clsVG
    {
        public static string Versao
        {
            get
            {
                return "M19";
            }
        }

        public static string Producao { get { return "S"; } }

        public static string Sistema { get { return "LorriLin"; } }
        public static string NomedoBanco
        {
            get
            {
                return "DORVALOR12.DB";
            }
        }
        public static string Aplicativo { get { return "br.com.dorvalor.mobile"; } }
        public static string Offline { get { return "<Offline>"; } }
        /// <summary>
        /// Evaluates to 1,048,576, which is 1024 * 1024, and is recomputed on each read.
        /// </summary>
        public static int TamanhoMaximoArquivoUpLoad { get { return 1024 * 1024; } }
        /// <summary>
        /// These codes are returned as strings, not ints, so comparisons against them are string
        /// comparisons, and "96" does not equal "096".
        /// </summary>
        public static string Sistema_Mobile { get { return "3"; } }
        public static string Ocorrencia_Arquivada { get { return "96"; } }
        public static string Ocorrencia_Refazer_Protocolo { get { return "97"; } }
        public static string Ocorrencia_Entrega_Realizada { get { return "99"; } }
        public static string Status_Ocorrencia_Respondido { get { return "2"; } }
        public static string Status_Ocorrencia_Devolver { get { return "3"; } }
        public static string validacaoHash { get { return "<VALIDATION_HASH>"; } }
        public static bool PrimeiraExecucao
        {
            get; set;
        }
        /// <summary>
        /// These DateTime properties stay at DateTime.MinValue until assigned;
        /// IniciaTemporizadorPrincipal sets API_Ultimo_Sincronismo on every call and the other five
        /// only on a reset.
        /// </summary>
        public static DateTime API_Ultimo_Sincronismo { get; set; }
        public static DateTime API_Ultimo_Ping { get; set; }
        public static DateTime API_Ultima_Transferencia { get; set; }
        public static DateTime API_Ultima_Mensagem { get; set; }
        public static DateTime API_Ultimo_Download { get; set; }
        public static DateTime API_Registro_Gravacao_Local { get; set; }
        /// <summary>
        /// The settable quality starts at 0 until assigned, below the fixed minimum of 30 on the
        /// next line.
        /// </summary>
        public static int API_Qualidade_Imagem { get; set; }
        public static int API_Qualidade_Imagem_Minima { get { return 30; } }
        /// <summary>
        /// Read-only intervals: download is 10, sync 300 and the others 60; each getter returns its
        /// own literal, so changing one affects no other.
        /// </summary>
        public static int API_Tempo_Checagem_Automatica_Viagem { get { return 60; } }
        public static int API_Tempo_Transferencia_Em_Segundos { get { return 60; } }
        public static int API_Tempo_Mensagem_Em_Segundos { get { return 60; } }
        public static int API_Tempo_Download_Em_Segundos { get { return 10; } }
        public static int API_Tempo_Sincronismo_Em_Segundos { get { return 300; } }
        /// <summary>
        /// The limit of 3 pairs with the settable counter API_Erro_Execucao_Sincronismo, which
        /// IniciaTemporizadorPrincipal sets to 0 only when resetContador is true.
        /// </summary>
        public static int API_Erro_Execucao_Sincronismo_Limite { get { return 3; } }
        public static int API_Temporizador_Em_Segundos { get { return 60; } }
        /// <summary>
        /// In-progress flags start false and are shared by every caller;
        /// IniciaTemporizadorPrincipal(true) sets the sync, download and transfer flags back to
        /// false whatever their current value.
        /// </summary>
        public static bool API_Sincronismo_Em_Execucao { get; set; }
        public static bool API_Download_Em_Execucao { get; set; }
        public static int API_Erro_Execucao_Sincronismo { get; set; }
        public static bool API_Transferencia_Execucao { get; set; }
        /// <summary>
        /// Screen identifiers are matched as exact strings. Tela_Motorista_Leitor_Codigo_Barras and
        /// Tela_Operacao_Leitor_Codigo_Barras differ only by a trailing word, so a prefix match
        /// would confuse them.
        /// </summary>
        public static string Tela_Sistema_Inicio { get { return "Inicio"; } }
        public static string Tela_Sistema_Principal { get { return "Principal"; } }
        public static string Tela_Motorista_Baixar_Encomendas { get { return "Baixar Encomendas"; } }
        public static string Tela_Motorista_Baixar_Coletar_Assinatura { get { return "Coletar_Assinatura"; } }
        public static string Tela_Motorista_Lancar_Ocorrencia { get { return "Lancar Ocorrencia"; } }
        public static string Tela_Motorista_Consultar_Mensagem { get { return "Consultar Mensagem"; } }
        public static string Tela_Motorista_Monitor_de_Transferencia { get { return "Monitor de Transferencia"; } }
        public static string Tela_Motorista_Leitor_Codigo_Barras { get { return "Tela do leitor de código de barras"; } }
        public static string Tela_Motorista_Opcoes_de_Baixa { get { return "Opcoes de Baixa"; } }
        public static string Tela_Motorista_Prestacao_de_Contas { get { return "Prestacao de Contas"; } }
        public static string Tela_Motorista_Trocar_Imagem { get { return "Trocar Imagem"; } }
        public static string Tela_Motorista_Protocolar { get { return "Protocolar"; } }
        public static string Tela_Sistema_Login { get { return "Login"; } }
        public static string Tela_Sistema_Logout { get { return "Logout"; } }
        public static string Tela_Motorista_Lista_de_Entregas { get { return "Lista de Entregas"; } }
        public static string Tela_Motorista_Mapa { get { return "Mapa"; } }
        public static string Tela_Motorista_Ajuda_Rota { get { return "Rota"; } }
        public static string Tela_Sistema_Alteracao_de_Senha { get { return "Alteracao de Senha"; } }
        public static string Tela_Sistema_Teste_GPS { get { return "Testar GPS"; } }
        public static string Tela_Sistema_Informacoes_Sobre_Horario { get { return "Horario"; } }
        public static string Tela_Sistema_Informacoes { get { return "Tela Informacoes"; } }
        public static string Tela_Sistema_Resolucao_Problema { get { return "Tela Resolucao de problemas"; } }
        public static string Tela_Motorista_Limpa_Banco { get { return "Limpa_Banco"; } }
        public static string Tela_Motorista_Pagamento_Motorista { get { return "Tela do pagamento do motorista"; } }
        public static string Tela_PrestacaodeContas { get { return "Tela de prestação de contas"; } }
        public static string Tela_Operacao_RecebimentoAvulso { get { return "Recebimento avulso"; } }
        public static string Tela_Operacao_ViagensdeEntrega { get { return "Viagens de entrega"; } }
        public static string Tela_Operacao_DashBoard { get { return "DashBoard"; } }
        public static string Tela_Operacao_ConferirViagem { get { return "Conferir Viagem"; } }
        public static string Tela_Operacao_Leitor_Codigo_Barras { get { return "Tela do leitor de código de barras operação"; } }
        /// <summary>
        /// In the C# literal, \n starts a new line and \\ puts one backslash between the menu
        /// section and the item name.
        /// </summary>
        public static string Notificacao_GPS { get { return "Sem acesso a localização do GPS,isso compromete a informação do cliente e a baixa pode ser revertida pela base!\n" + "Consulte no menu a opção de solução de problemas\\Problemas com a localização."; } }
        public static string Notificacao_Horario { get { return "O horário do celular está divergente em relação ao servidor, isso pode comprometer a informação do cliente e a baixa pode ser revertida pela base!\n" + "Consulte no menu a opção de solução de problemas\\Problemas com o horário do celular."; } }
        /// <summary>
        /// Settable tolerance that stays 0 until some caller assigns it.
        /// </summary>
        public static int ToleranciaEmHorasdoCelularEmRelacaoAoServidor { get; set; }

        public static string GrauRelacionamento_Destinatario { get { return "1"; } }
        /// <summary>
        /// Shared counters start at 0, and nothing in this class increments or clears them.
        /// </summary>
        public static int Quantidade_Mensagens_NaoLidas { get; set; }

        public static int Quantidade_Transferencia_Pendentes { get; set; }





        #region Criação de variáveis estaticas

        /// <summary>
        /// Shared session values: string ones are null until assigned and Boolean ones false, and
        /// in this class only LimpaVariaveisRota clears any of them, namely the Rota_ group.
        /// </summary>
        public static string CodigoBarras { get; set; }

        public static string Tela_Ativa { get; set; }

        public static string id { get; set; }

        public static string id2 { get; set; }

        public static string Destinatario { get; set; }

        public static string Descricao { get; set; }

        public static string Descricao2 { get; set; }

        public static string Arquivo { get; set; }

        public static Boolean Atualizado { get; set; }

        public static Boolean ErroGPS { get; set; }

        /// <summary>
        /// Current coordinates are kept as strings, matching the string coordinate columns of the
        /// local tables.
        /// </summary>
        public static string LatitudeAtual { get; set; }

        public static string LongitudeAtual { get; set; }

        /// <summary>
        /// Device description strings, each null until a caller fills it.
        /// </summary>
        public static string Dipositivo_Nome { get; set; }

        public static string Dipositivo_Id { get; set; }

        public static string Dipositivo_Fabricante { get; set; }

        public static string Dipositivo_Modelo { get; set; }

        public static string Dipositivo_Versao { get; set; }

        public static string Dipositivo_Plataforma { get; set; }


        /// <summary>
        /// Route figures are kept as text and are reset together by LimpaVariaveisRota.
        /// </summary>
        public static string Rota_Volumes_coordenadas { get; set; }
        public static string Rota_Km_Estimado { get; set; }
        public static string Rota_PontosdeEntrega { get; set; }
        public static string Rota_Volumes_Baixados_Insucesso { get; set; }
        public static string Rota_Volumes_Baixados_Sucesso { get; set; }
        public static string Rota_Volumes_Pendentes { get; set; }
        public static string Rota_Latitude_Otimizacao { get; set; }
        public static string Rota_LongitudeAtual_Otimizacao { get; set; }


        public static string MododeUtilizacao { get; set; }


        /// <summary>
        /// Sets all eight Rota_ strings to empty rather than null, so after a call they can be
        /// concatenated or measured without a null check; before the first call they are still
        /// null.
        /// </summary>
        public static void LimpaVariaveisRota()
        {
            Rota_Volumes_coordenadas = "";
            Rota_Km_Estimado = "";
            Rota_PontosdeEntrega = "";
            Rota_Volumes_Baixados_Insucesso = "";
            Rota_Volumes_Baixados_Sucesso = "";
            Rota_Volumes_Pendentes = "";
            Rota_Latitude_Otimizacao = "";
            Rota_LongitudeAtual_Otimizacao = "";
        }


        /// <summary>
        /// Configura aqui os temporizadores
        /// </summary>
        public static void IniciaTemporizadorPrincipal(bool resetContador)
        {

            // With resetContador true, this clears the error counter and the three in-progress
            // flags and moves five timestamps to midnight; with false, only API_Ultimo_Sincronismo
            // is moved.
            if (resetContador == true)
            {
                LorriLin.Code.clsVG.API_Erro_Execucao_Sincronismo = 0;
                LorriLin.Code.clsVG.API_Sincronismo_Em_Execucao = false;
                LorriLin.Code.clsVG.API_Transferencia_Execucao = false;
                LorriLin.Code.clsVG.API_Download_Em_Execucao = false;
                // Midnight of today in local time, built from the date parts of DateTime.Now; on a
                // call at 14:35 the stamp becomes 00:00 that day, so 14 h 35 min have already
                // passed, far more than the largest interval constant, 300 s.
                LorriLin.Code.clsVG.API_Ultima_Mensagem = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                LorriLin.Code.clsVG.API_Ultima_Transferencia = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                LorriLin.Code.clsVG.API_Ultimo_Download = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                LorriLin.Code.clsVG.API_Registro_Gravacao_Local = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                LorriLin.Code.clsVG.API_Ultimo_Ping = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

            }
            // Runs on both paths, so every call sets the sync stamp to today's midnight even when
            // resetContador is false.
            LorriLin.Code.clsVG.API_Ultimo_Sincronismo = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
        }
        #endregion
    }
}
