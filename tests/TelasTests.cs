/*
 * Drives the screens outside the login flow through the host's commands against the reseeded local
 * server, and checks the text the host prints. Some tests change the server's state in place, such
 * as its clock offset or its map keys, or change the GPS and camera settings mid-test, and the
 * screen shows the new case on its next use. One test calls clsMapAPI directly, with no screen.
 */
using System;
using System.Linq;
using LorriLin.Code;
using LorriLin.Code.DAL;
using LorriLin.Plataforma;
using Xunit;

namespace LorriLin.Tests
{
    /// <summary>Menu, list notices, map, route, accounts, payment, troubleshooting, operation screens.</summary>
    public class TelasTests : Ambiente
    {
        [Fact]
        public void MenuAbreCadaTelaEContaAsPendencias()
        {
            ComViagem();
            Insucesso(0);
            Cmd("wait 1");
            Abre(0);
            Cmd("menu");
            Ate("Transferências pendentes (1)");
            // Menu item n opens the screen at index n here, from 0 to 16; the count of 1 in the
            // menu comes from the one failed attempt not yet transferred.
            var telas = new[] { "frmListadeVolumes", "frmBaixarEncomendas", "frmLeitorCodigodeBarras", "frmConsultarMensagem", "frmMonitordeTransferencia", "frmMapa", "frmRotaOtimizacao", "frmPrestacaodeContas", "frmPagamentoEntregador", "frmSistemaAlterarSenha", "frmSistemaLimpaBanco", "frmSolucaodeProblemas", "frmLeitorOperacao", "frmRecebimentoAvulso", "frmViagensdeEntrega", "frmDashboard", "frmConferirViagem" };
            for (int item = 0; item < telas.Length; item++)
            {
                Abre(item);
                Ate("[" + telas[item] + "]");
                // The troubleshooting screen is left through its own return button before the next
                // item is opened.
                if (telas[item] == "frmSolucaodeProblemas")
                    Cmd("tap Retornar para o sistema");
            }
        }

        [Fact]
        public void ListaAvisaFaltaDeGpsEHorarioDivergente()
        {
            // With GPS unset before the start, the list warns about location but not yet about the
            // clock.
            Environment.SetEnvironmentVariable("LORRILIN_GPS", null);
            ComViagem();
            Ate("Sem acesso a localização do GPS");
            Assert.DoesNotContain("O horário do celular está divergente", Tela);
            // Servidor_Reconsulta_Horario is called after the server's clock is moved six hours,
            // and the reopened list then shows the clock warning.
            Servidor.Estado.DeslocamentoHoras = 6;
            DorvaLorDAL.Servidor_Reconsulta_Horario();
            Abre(0);
            Ate("O horário do celular está divergente");
        }

        [Fact]
        public void MapaCentraNosEnderecosOuNoGps()
        {
            Environment.SetEnvironmentVariable("LORRILIN_GPS", null);
            Inicia();
            Entra();
            Ate("[frmListadeVolumes]");
            Abre(5);
            // With no GPS and no trip the map uses a fixed center with a 1000 m radius; with GPS
            // set it centers on the Gps position at 500 m.
            Ate("Mapa: centro -23.55031, -46.63639 raio 1000 m");
            Environment.SetEnvironmentVariable("LORRILIN_GPS", Gps);
            Abre(5);
            Ate("Mapa: centro -23.5505, -46.6333 raio 500 m");
            Abre(1);
            Cmd("tap Carregar viagem");
            Ate("Total: 008");
            Abre(5);
            // With the trip loaded the center moves to the addresses, and the eight parcels give
            // five pins, counted as the pieces between "  pino " markers; parcels at one address
            // share a pin, as the 3 volume(s) pin shows.
            var tela = Ate("Mapa: centro -23.55445, -46.65405");
            Assert.Equal(5, tela.Split("  pino ").Length - 1);
            Assert.Contains("pino 3 volume(s) - RUA DAS FLORES (-23.5489, -46.6388)", tela);
            Assert.Contains("pino DIEGO SANTOS - AVENIDA PAULISTA C: APTO 12", tela);
        }

        [Fact]
        public void OtimizacaoOrdenaAsParadasEPodeSerCancelada()
        {
            ComViagem();
            Insucesso(2);
            Abre(6);
            // Insucesso(2) leaves one failed and seven pending, read before any optimization.
            var tela = Ate("[frmRotaOtimizacao]");
            Assert.Contains("Insucesso: 1", tela);
            Assert.Contains("Pendentes: 7", tela);
            // Emptying the server's map keys makes optimization fail; putting the same keys back
            // lets it run.
            var chaves = Servidor.Estado.chavesMapa.ToList();
            Servidor.Estado.chavesMapa.Clear();
            Cmd("tap Otimizar!");
            Ate("Não foi possível otimizar a viagem!");
            Servidor.Estado.chavesMapa.AddRange(chaves);
            Cmd("tap Otimizar!");
            Assert.Contains("Fim do processamento", Ate("Pontos de parada: 5"));
            // Order numbers per parcel: 1001 to 1003 share stop 1, which is how seven pending
            // parcels make five stops.
            Assert.Equal(new[] { 1, 1, 1, 2, 3, 4, 5 }, new[] { 1001, 1002, 1003, 1007, 1008, 1004, 1006 }.Select(id => Encomenda(id).idOrdemEntregaMotorista));
            Assert.Contains(Servidor.Estado.Registros, r => r.StartsWith("ROTA"));
            // A second run is refused as already optimized, and the list then shows each entry's
            // order in front of it.
            Cmd("tap Otimizar!");
            Ate("A viagem já está otimizada.");
            Abre(0);
            Assert.Contains("(1) NN: 101", Ate("[frmListadeVolumes]"));
            Abre(6);
            // Cancelling, confirmed with yes, sets the order back to 0.
            Cmd("tap Cancelar otimização", "yes");
            Ate("[frmRotaOtimizacao]");
            Assert.Equal(0, Encomenda(1004).idOrdemEntregaMotorista);

            // With the session cleared, the optimize button is disabled.
            new Autenticacao().Logout();
            Abre(6);
            Ate("[Otimizar!] (desativado)");
        }

        [Fact]
        public void OtimizacaoEmJanelasSegueOMaisProximoEChaveRecusadaNaoOtimiza()
        {
            // With limitedePontosMatrix at 3 and six points, the order is still nearest first from
            // the first point: from -23.50 comes -23.51, then -23.52, and so on to -23.55, so the
            // titles come out 0 to 5 whatever the input order.
            var mapa = new clsMapAPI { APIMapChave = "chave-mapa-lorrilin", limitedePontosMatrix = 3 };
            mapa.AdicionaPonto("-23.50", "-46.60", "0", "", "");
            foreach (var (latitude, titulo) in new[] { ("-23.55", "5"), ("-23.51", "1"), ("-23.54", "4"), ("-23.52", "2"), ("-23.53", "3") })
                mapa.AdicionaPonto(latitude, "-46.60", titulo, "", "");
            Assert.Equal(new[] { "0", "1", "2", "3", "4", "5" }, mapa.Retorna_Pontos_Otimizados().Select(p => p.Titulo));

            // Two points about 0.000001 degrees apart are both kept, the nearer one first.
            var vizinhos = new clsMapAPI { APIMapChave = "chave-mapa-lorrilin" };
            foreach (var (latitude, titulo) in new[] { ("-23.50", "0"), ("-23.51", "1"), ("-23.510001", "2") })
                vizinhos.AdicionaPonto(latitude, "-46.60", titulo, "", "");
            Assert.Equal(new[] { "0", "1", "2" }, vizinhos.Retorna_Pontos_Otimizados().Select(p => p.Titulo));

            // A key the map service does not accept gives an empty list, not the points in their
            // input order.
            var recusado = new clsMapAPI { APIMapChave = "chave-desconhecida" };
            recusado.AdicionaPonto("-23.50", "-46.60", "0", "", "");
            recusado.AdicionaPonto("-23.51", "-46.60", "1", "", "");
            Assert.Empty(recusado.Retorna_Pontos_Otimizados());
        }

        [Fact]
        public void PrestacaoDeContasAgrupaPelaSituacaoNoServidor()
        {
            ComViagem();
            // One delivery and one failed attempt, both transferred, before the accounts screen
            // lists nine entries grouped by the server's status.
            Entrega(1);
            Ate("Total: 007");
            Insucesso(6);
            Transfere();
            Abre(7);
            var tela = Ate("Total: 009");
            Assert.Contains("== Pendente de entrega", tela);
            Assert.Contains("== Entregar o protocolo ou conferir baixa de entrega", tela);
            Assert.Contains("== Devolver a encomenda", tela);
            Assert.Contains("== Não está mais na minha lista", tela);
            Assert.Contains("Devolver a encomenda (001)", tela);
            // Option 2 of cboRemessa narrows the list to four, and the lowercase search then to
            // the one matching name.
            Cmd("pick cboRemessa 2");
            Ate("Total: 004");
            Cmd("type sePesquisa fabio");
            Assert.Contains("FABIO COSTA", Ate("Total: 001"));
        }

        [Fact]
        public void ExtratoSomaAsEntregasDoDiaEDetalhaUmTipo()
        {
            ComViagem();
            // Row 5 takes the list from 8 to 5, so it carried three parcels, and the extract
            // counts 3 deliveries: 2 standard at 4.50 make 9.00, plus one bulky at 8.00, for
            // 17.00.
            Entrega(5);
            Ate("Total: 005");
            Transfere();
            Abre(8);
            Cmd("tap Consultar");
            var tela = Ate("Entregas: 3 valor: 17.00");
            Assert.Contains("ENTREGA PADRAO 2 4.50 9.00", tela);
            // Row 1 of the summary opens the detail of that delivery type.
            Cmd("row ExtratoSintetico 1");
            Ate("ENTREGA VOLUMOSA NN 000103 BRUNO LIMA 8.00");
            // Tomorrow's date has no deliveries yet.
            Cmd("date dtPagamento " + DateTime.Today.AddDays(1).ToString("dd/MM/yyyy"), "tap Consultar");
            Ate("Nenhuma informação encontrada nessa data!");
        }

        [Fact]
        public void SolucaoDeProblemasTestaGpsHorarioEDispositivo()
        {
            Inicia();
            Entra();
            Ate("[frmListadeVolumes]");
            Abre(11);
            Cmd("tap Problemas com a localização");
            Ate("[frmExplicacaoGPS]");
            // The GPS test passes with LORRILIN_GPS set, and once it is unset it shows the stub's
            // error message in upper case.
            Cmd("tap Testar acesso a localizacao!");
            Ate("O APP conseguiu acessar a localização!");
            Environment.SetEnvironmentVariable("LORRILIN_GPS", null);
            Cmd("tap Testar acesso a localizacao!");
            Ate("Erro gps: LOCATION SERVICES ARE NOT ENABLED ON DEVICE.");
            Cmd("tap Retornar para o sistema");
            Ate("[frmListadeVolumes]");

            Abre(11);
            Cmd("tap Problemas com o horário do celular");
            Ate("O horário do celular está OK ou dentro da tolerância");
            // The six-hour offset shows up on the next check, and confirming it leads to the clock
            // explanation.
            Servidor.Estado.DeslocamentoHoras = 6;
            Cmd("ok", "tap Problemas com o horário do celular");
            Ate("diferença de 6 hora(s)");
            Cmd("ok");
            Ate("[frmExplicacaoHorario]");
            Cmd("tap Retornar para o sistema");
            Ate("[frmListadeVolumes]");
            Abre(11);
            // With the server down, the clock check reports that it cannot connect; the update
            // button opens the store link, which is seen in Host.Avisos.
            DerrubaServidor();
            Cmd("tap Problemas com o horário do celular");
            Ate("Não foi possível conectar o servidor para verificar o horário");
            Cmd("ok", "tap Atualizar o aplicativo");
            Assert.Contains("Abrindo market://details?id=br.com.dorvalor.mobile", Host.Avisos);

            // Two swipes reach the device information page, whose shared text starts with the app
            // version and the user.
            Cmd("swipe", "swipe");
            Ate("[frmInformacoesDispositivo]");
            Cmd("tap Compartilhar Dados");
            Assert.Contains(Host.Avisos, a => a.StartsWith("Compartilhar \"Informações do sistema\": LorriLin M19|joao|"));
            // The sync-running flag and an error count of 2 are set by hand; after the cycle is
            // reset, the refreshed page shows both cleared.
            clsVG.API_Sincronismo_Em_Execucao = true;
            clsVG.API_Erro_Execucao_Sincronismo = 2;
            Cmd("tap Atualizar informações", "tap Zerar ciclo de execução");
            Ate("Sinc?: NÃO Ciclo: 00");
        }

        [Fact]
        public void LeitorDeOperacaoLeAoAbrirEPeloBotao()
        {
            Inicia();
            Entra();
            Ate("[frmListadeVolumes]");
            // The camera image is set before the screen opens, so the code is read on opening;
            // with the setting cleared, the button's scan finds nothing.
            Cmd("camera " + CodigoDeBarras("OP123"));
            Abre(12);
            Ate("Código de barras lido:OP123");
            Environment.SetEnvironmentVariable("LORRILIN_CAMERA", null);
            Cmd("tap Iniciar Leitura!");
            Ate("Nenhum código foi encontrado!");
        }

        [Fact]
        public void AndroidAntigoMostraOAviso()
        {
            // An Android version below 6.0, here 5.1, gets a warning at start.
            Environment.SetEnvironmentVariable("LORRILIN_ANDROID", "5.1");
            Inicia();
            Ate("versão anterior a 6.0");
        }
    }
}
