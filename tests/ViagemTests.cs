/*
 * UI tests that download a trip and work through its parcels. They cover download and re-download
 * rules, entering a failed attempt, barcode lookup, and the options screen for a group of parcels
 * at one address. They also cover the signature protocol and the photo protocol. Each test starts
 * from ComViagem and drives screens with text commands. It then checks screen text, fields stored
 * on local parcels, and the server's state. Several cases check that a save on one parcel is also
 * applied to the other parcels of its group.
 */
using System.IO;
using System.Linq;
using LorriLin.Plataforma;
using SkiaSharp;
using LorriLin.Code.BLL;
using Xunit;

namespace LorriLin.Tests
{
    /// <summary>Download, list, barcode, delivery, failed attempt.</summary>
    public class ViagemTests : Ambiente
    {
        [Fact]
        public void BaixarViagemGuardaEncomendasCodigosGrausEGrupos()
        {
            ComViagem();
            var tela = Tela;
            // Splitting on the marker and subtracting one counts how often it occurs: three "GRP
            // 001" entries give four pieces.
            Assert.Equal(3, tela.Split("GRP 001").Length - 1);
            var suporte = new SuporteBLL();
            // The "insucesso" filter is expected to return exactly codes 9, 10, 12 and 15, in that
            // order.
            Assert.Equal(new[] { 9, 10, 12, 15 }, suporte.CodigoOcorrencia_Consulta("insucesso").Select(c => c.idocorrenciacodigo));
            Assert.Equal(4, suporte.GrauRelacionamento_Consulta("").Count);

            Abre(1);
            // Tomorrow has no parcels. Back on today, the trip is reported as already up to date.
            Cmd("date dtExpedicao " + System.DateTime.Today.AddDays(1).ToString("dd/MM/yyyy"), "tap Carregar viagem");
            Ate("Nenhuma encomenda encontrada nessa data!");
            Cmd("date dtExpedicao " + System.DateTime.Today.ToString("dd/MM/yyyy"), "tap Carregar viagem");
            Ate("A relação de entrega já está atualizada!");

            // The server is emptied of occurrence codes and loses 1008. The re-download then
            // reports that no codes were found, yet the four locally stored codes stay in place.
            Servidor.Estado.ocorrencias.Clear();
            Servidor.Estado.Retira(1008);
            Cmd("date dtExpedicao " + System.DateTime.Today.AddDays(1).ToString("dd/MM/yyyy"), "date dtExpedicao " + System.DateTime.Today.ToString("dd/MM/yyyy"), "tap Carregar viagem");
            Ate("Nenhum código de ocorrência encontrado!");
            Assert.Equal(4, suporte.CodigoOcorrencia_Consulta("insucesso").Count);
        }

        [Fact]
        public void InsucessoSaiDaListaEBloqueiaODownload()
        {
            ComViagem();
            Cmd("row lstView 2");
            Ate("[frmOpcoesdeBaixa]");
            Cmd("tap Insucesso (ocorrência)");
            Ate("[frmLancarOcorrencia]");
            // Saving with no occurrence picked is refused. After a valid save the list drops to 7
            // parcels and downloading is blocked by the pending transfer.
            Cmd("tap Salvar");
            Ate("Selecione uma ocorrência para gravar!");
            Cmd("ok", "pick cboOcorrencia 0", "type txtObservacao portão fechado", "tap Salvar");
            Ate("Total: 007");
            Cmd("wait 1");
            Abre(1);
            Cmd("tap Carregar viagem");
            Ate("Existem 1 pendência(s) de transferência");
        }
    
        [Fact]
        public void LeitorDeCodigoDeBarrasAbreAsOpcoesDaEncomendaLida()
        {
            ComViagem();
            Cmd("row lstView 3");
            Assert.Contains("BRUNO LIMA Volume(s): 2", Ate("[frmOpcoesdeBaixa]"));
            Cmd("back");
            Abre(2);
            Ate("[frmLeitorCodigodeBarras]");
            // Three cases run in turn. With no camera image, no code is read. An unknown code is
            // reported as not found. A known code shows its consumer, and that consumer's options
            // lack the group note, so the parcel stands alone.
            Cmd("tap Iniciar Leitura!");
            Ate("Nenhum código foi encontrado!");
            Cmd("camera " + CodigoDeBarras("7890000000001"), "tap Iniciar Leitura!");
            Ate("Codigo de barras não encontrado!");
            Cmd("camera " + CodigoDeBarras("7891000100042"), "tap Iniciar Leitura!");
            Ate("DIEGO SANTOS");
            Cmd("tap Opções de baixa");
            var tela = Ate("[frmOpcoesdeBaixa]");
            Assert.Contains("Consumidor: DIEGO SANTOS", tela);
            Assert.DoesNotContain("A baixa acontecerá também", tela);
        }

        [Fact]
        public void OpcoesMostramOGrupoRemovemUmConsumidorEChamamOMapa()
        {
            ComViagem();
            Cmd("row lstView 3");
            var tela = Ate("[frmOpcoesdeBaixa]");
            // Row 3 is a group at one address: three volumes will be settled together.
            Assert.Contains("Consumidor: ANA PEREIRA", tela);
            Assert.Contains("Endereço: RUA DAS FLORES 100", tela);
            Assert.Contains("Total de volumes que serão baixados: 003", tela);
            Cmd("tap Procurar no mapa");
            // The map request is checked through the host's notices, which must contain name,
            // street, city/state and postal code.
            Assert.Contains(Host.Avisos, a => a.Contains("ANA PEREIRA - RUA DAS FLORES 100, SAO PAULO/SP 01310100"));
            // Removing BRUNO LIMA from the group needs confirmation. Afterwards the group note is
            // gone and the list is expected to show "GRP 003" twice.
            Cmd("row lstViewAgrupamento 0");
            Ate("Confirma a exclusão do consumidor BRUNO LIMA");
            Cmd("yes");
            Ate("[Insucesso (ocorrência)]");
            Assert.DoesNotContain("A baixa acontecerá também", Tela);
            Cmd("back");
            Assert.Equal(2, Ate("[frmListadeVolumes]").Split("GRP 003").Length - 1);
        }

        [Fact]
        public void ProtocoloComAssinaturaValeParaOGrupo()
        {
            ComViagem();
            Cmd("row lstView 3");
            Ate("[frmOpcoesdeBaixa]");
            Cmd("tap Registrar o protocolo");
            Ate("[frmProtocolar]");
            Cmd("tap Assinar na tela");
            Ate("[frmColetaAssinatura]");
            Cmd("tap Salvar comprovante");
            // A blank signature is refused. The signed one is saved as a JPEG named after parcel
            // 1001 padded to 12 digits. It is then decoded to prove it is a valid image.
            Ate("Faça uma assinatura no quadro preto");
            Cmd("sign", "tap Salvar comprovante");
            string assinatura = Path.Combine(Pasta, "Documents", "assinatura", "000000001001.jpg");
            Ate("[imagem " + assinatura + "]");
            using (var imagem = SKBitmap.Decode(assinatura))
                Assert.True(imagem.Width > 0);
            // The signature protocol needs receiver, document and relationship. Relationship 1
            // fills the receiver with the consumer's name.
            Cmd("tap Salvar");
            Ate("Para o recurso de assinatura é necessário informar quem recebeu, documento e grau de relacionamento");
            Cmd("ok", "pick cboGrauRelacionamento 1");
            Ate("txtRecebedor (Quem recebeu): ANA PEREIRA");
            Cmd("type txtDocumento 12345", "tap Salvar");
            Ate("Total: 005");
            // Parcel 1003, in the same group, gets code 99 and the same signature path. Its
            // observation takes the form "[ relationship | receiver | document ]", and it also
            // stores the latitude.
            var irmao = Encomenda(1003);
            Assert.Equal("99", irmao.idocorrenciacodigo);
            Assert.Equal(assinatura, irmao.imagemAtribuida);
            Assert.Equal("[ O PROPRIO DESTINATARIO | ANA PEREIRA | 12345 ]", irmao.observacaoocorrencia);
            Assert.Equal("-23.5505", irmao.latitude);
        }

        [Fact]
        public void ProtocoloComFotoValidaOsCampos()
        {
            ComViagem();
            Cmd("row lstView 6");
            Ate("[frmOpcoesdeBaixa]");
            Cmd("tap Registrar o protocolo");
            Ate("[frmProtocolar]");
            // Both photo buttons are tried with no camera image; only "Tirar Foto" raises an extra
            // message to dismiss. Saving then fails because an image is required.
            foreach (var semFoto in new[] { "tap Tirar Foto", "tap Escolher Foto" })
            {
                Cmd("tap Assinar na tela");
                Ate("[frmColetaAssinatura]");
                Cmd("sign", "tap Salvar comprovante");
                Ate("[imagem ");
                Cmd(semFoto);
                if (semFoto == "tap Tirar Foto")
                    Cmd("ok");
                Cmd("tap Salvar");
                Ate("exige que exista uma imagem");
                Cmd("ok");
            }
            Cmd("camera " + CodigoDeBarras("foto"), "tap Tirar Foto");
            var tela = Ate("_c.jpg]");
            // The image path is cut from the "[imagem path]" marker; 8 is the length of "[imagem
            // ".
            string foto = tela.Substring(tela.IndexOf("[imagem ") + 8).Split(']')[0];
            // After manual rotation the photo is expected to be taller than wide.
            Cmd("tap Rotacionar manualmente");
            using (var girada = SKBitmap.Decode(foto))
                Assert.True(girada.Height > girada.Width);
            // A document without a receiver is refused.
            Cmd("type txtDocumento 999", "tap Salvar");
            Ate("Se informar o documento do recebedor, favor informar quem recebeu!");
            Cmd("ok", "pick cboGrauRelacionamento 1");
            Ate("txtRecebedor (Quem recebeu): DIEGO SANTOS");
            // Relationship 2 clears the receiver that relationship 1 had filled in. The typed
            // "joana" is stored upper-cased.
            Cmd("pick cboGrauRelacionamento 2");
            Ate("txtRecebedor (Quem recebeu): \n");
            Cmd("tap Escolher Foto");
            Ate("Galeria");
            Cmd("type txtRecebedor joana", "tap Salvar");
            Ate("Total: 007");
            Assert.Equal("[ FAMILIAR | JOANA | 999 ]", Encomenda(1004).observacaoocorrencia);
            // Once settled, scanning the same parcel's code reports that it is no longer pending.
            Abre(2);
            Cmd("camera " + CodigoDeBarras("7891000100042"), "tap Iniciar Leitura!");
            Ate("A encomenda não está pendente");
        }

        [Fact]
        public void InsucessoSoAceitaFotoComAusenteOuFechadoEValeParaOGrupo()
        {
            ComViagem();
            Cmd("row lstView 3");
            Ate("[frmOpcoesdeBaixa]");
            Cmd("tap Insucesso (ocorrência)");
            Ate("[frmLancarOcorrencia]");
            // A photo with occurrence 2 is refused; occurrence 1 accepts it. The group sibling
            // 1002 is expected to get code 10, the observation upper-cased, the "_c.jpg" image and
            // the longitude.
            Cmd("camera " + CodigoDeBarras("foto"), "tap Tirar Foto", "pick cboOcorrencia 2", "tap Salvar");
            Ate("A opção da imagem só pode ser utilizada para a ocorrência de consumidor ausente e endereço fechado!");
            Cmd("ok", "pick cboOcorrencia 1", "type txtObservacao portão fechado", "tap Salvar");
            Ate("Total: 005");
            var irmao = Encomenda(1002);
            Assert.Equal("10", irmao.idocorrenciacodigo);
            Assert.Equal("PORTAO FECHADO", irmao.observacaoocorrencia);
            Assert.EndsWith("_c.jpg", irmao.imagemAtribuida);
            Assert.Equal("-46.6333", irmao.longitude);
        }
    }
}
