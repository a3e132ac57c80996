/*
 * UI-driven tests for the transfer monitor, the base's replies and the background cycle. Each test
 * loads a trip with ComViagem and records failed deliveries or deliveries. It then drives screens
 * through text commands and reads the screen text back. The checks cover three places: what the
 * screen shows, the local parcel records, and the server's state (events, read flags, GPS
 * positions and log lines). The server can be stopped and restarted with its state kept.
 */
using System.IO;
using System.Linq;
using System.Threading;
using LorriLin.Code;
using Xamarin.Forms;
using Xunit;

namespace LorriLin.Tests
{
    /// <summary>Transfers, the base's replies and the background cycle.</summary>
    public class TransferenciaTests : Ambiente
    {
        [Fact]
        public void TransferenciaForaDoArMarcaOErroEARecusadaComDoisEArquivada()
        {
            ComViagem();
            Insucesso(2, 0, CodigoDeBarras("foto"));
            Insucesso(0);
            Cmd("wait 1");
            Abre(4);
            Ate("Total: 002 pendência(s)");
            Cmd("type sePesquisa elisa");
            Assert.DoesNotContain("GABRIELA", Ate("ELISA ROCHA"));
            Cmd("type sePesquisa ");
            // The state is kept so the restarted server comes back with the same parcels and
            // events.
            var estado = Servidor.Estado;
            DerrubaServidor();
            Cmd("tap Transferir");
            Ate("O sistema está off-line no momento da transmissão!");
            Ate("Sem retorno do servidor!");

            SobeServidor(estado);
            // Removing 1007 from the server before retrying makes the server refuse that item. The
            // item with the image (1005) is still expected to arrive with its image file name.
            estado.Retira(1007);
            Cmd("tap Transferir");
            var tela = Ate("(2) A encomenda não está mais atribuída");
            Assert.DoesNotContain("ELISA", tela);
            Assert.Contains(estado.Eventos, e => e.idencomenda == 1005 && e.imagem == "000000001005.jpg");
            // Deleting the refused entry is expected to do two things: archive 1007 locally with
            // Ocorrencia_Arquivada and leave an ARQOCOR line in the server's log.
            Cmd("tap Apagar! 0");
            Cmd("yes");
            Ate("Não existe nada pendente de transmissão!");
            Assert.Equal(clsVG.Ocorrencia_Arquivada, Encomenda(1007).idocorrenciacodigo);
            Assert.Contains(estado.Registros, r => r.StartsWith("ARQOCOR 1007"));
        }

        [Fact]
        public void ApagarAntesDeEnviarETrocarAImagemQueFalhou()
        {
            ComViagem();
            Insucesso(2, 0, CodigoDeBarras("foto"));
            Insucesso(0);
            Cmd("wait 1");
            Abre(4);
            Ate("Total: 002 pendência(s)");
            // Deleting a pending item before it is sent resets its occurrence code to "0", so the
            // parcel is pending again.
            Cmd("tap Apagar! 1", "yes");
            Ate("Total: 001 pendência(s)");
            Assert.Equal("0", Encomenda(1007).idocorrenciacodigo);

            // Without the image file the upload reports one failed image. Replacing it through
            // frmTrocarImagem lets the next transfer finish.
            File.Delete(Encomenda(1005).imagemAtribuida);
            Cmd("tap Transferir");
            Ate("Não foi possível subir 1 imagen(s)");
            Cmd("tap Trocar imagem 0");
            Ate("[frmTrocarImagem]");
            Cmd("tap Tirar Foto", "tap Salvar");
            Ate("[frmMonitordeTransferencia]");
            Cmd("tap Transferir");
            Ate("Não existe nada pendente de transmissão!");
            Assert.Contains(Servidor.Estado.Eventos, e => e.idencomenda == 1005 && e.imagem == "000000001005.jpg");
        }

        [Fact]
        public void RespostasDaBaseChegamComSuaAcaoELidasNaoVoltam()
        {
            ComViagem();
            Insucesso(7);
            Insucesso(1);
            Entrega(0, "camera " + CodigoDeBarras("foto"), "tap Tirar Foto");
            Ate("Total: 005");
            Transfere();

            // After the interval passes, three replies from the base are expected, each with its
            // action text. The asserts below check the parcel fields they are expected to change.
            PassaOIntervalo();
            Abre(3);
            var tela = Ate("Total: 003 mensagem(ns)");
            Assert.Contains("DEVOLVER P/BASE", tela);
            Assert.Contains("REFAZER O PROTOCOLO", tela);
            Assert.Contains("COLOCAR EM ROTA", tela);
            Assert.Equal("S", Encomenda(1007).novafoto);
            Assert.Equal("0", Encomenda(1008).idocorrenciacodigo);
            Abre(1);
            Cmd("tap Carregar viagem");
            Ate("Existem 3 mensagen(s) não lidas");
            Cmd("ok", "menu");
            Ate("Mensagens da base (3)");

            // Opening a message marks it read, so the count drops from 3 to 2.
            Cmd("row lstMenu 3", "row lstView 0");
            Ate("Total: 002 mensagem(ns)");
            Abre(0);
            tela = Ate("Total: 007");
            Assert.Contains("FOTO ILEGIVEL, REFACA O PROTOCOLO", tela);
            Cmd("row lstView 0");
            Ate("FOTO ILEGIVEL");
            Cmd("back");
            // After another interval only the unread message is returned, and the server holds two
            // read events.
            PassaOIntervalo();
            Abre(3);
            Ate("Total: 001 mensagem(ns)");
            Assert.Equal(2, Servidor.Estado.Eventos.Count(e => e.lida));
        }

        [Fact]
        public void CicloEnviaRespostasEventosForaDaJanelaEPosicoes()
        {
            ComViagem();
            Insucesso(7);
            var antigo = Encomenda(1006);
            // The occurrence is backdated ten minutes so that it lies outside the time window.
            // Only this older event (1006) is expected in the cycle's upload.
            antigo.dtocorrencia = System.DateTime.Now.AddMinutes(-10).ToString("yyyyMMddHHmmss");
            new Code.BLL.SuporteBLL().Encomenda_Atualiza(antigo);
            Insucesso(1);

            PassaOIntervalo();
            ((App)Application.Current).CicloPrincipal();
            // The cycle's effects are polled for up to 100 × 100 ms, about 10 s, before asserting.
            for (int i = 0; i < 100 && Servidor.Estado.PosicoesGps.Count == 0; i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { 1006 }, Servidor.Estado.Eventos.Select(e => e.idencomenda));
            Assert.Equal("-23.5505", (string)Servidor.Estado.PosicoesGps.Single()["latitude"]);

            // A second cycle is expected to bring the base's reply text into respostaocorrencia
            // for 1006.
            PassaOIntervalo();
            ((App)Application.Current).CicloPrincipal();
            for (int i = 0; i < 100 && Encomenda(1006).respostaocorrencia == ""; i++)
                Thread.Sleep(100);
            Assert.Equal("CLIENTE CANCELOU A COMPRA, DEVOLVA NA BASE", Encomenda(1006).respostaocorrencia);
        }
    }
}
