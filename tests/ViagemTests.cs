using System.Linq;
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
            Assert.Equal(3, tela.Split("GRP 001").Length - 1);
            var suporte = new SuporteBLL();
            Assert.Equal(new[] { 9, 10, 12, 15 }, suporte.CodigoOcorrencia_Consulta("insucesso").Select(c => c.idocorrenciacodigo));
            Assert.Equal(4, suporte.GrauRelacionamento_Consulta("").Count);

            Abre(1);
            Cmd("date dtExpedicao " + System.DateTime.Today.AddDays(1).ToString("dd/MM/yyyy"), "tap Carregar viagem");
            Ate("Nenhuma encomenda encontrada nessa data!");
            Cmd("date dtExpedicao " + System.DateTime.Today.ToString("dd/MM/yyyy"), "tap Carregar viagem");
            Ate("A relação de entrega já está atualizada!");
        }

        [Fact]
        public void InsucessoSaiDaListaEBloqueiaODownload()
        {
            ComViagem();
            Cmd("row lstView 2");
            Ate("[frmOpcoesdeBaixa]");
            Cmd("tap Insucesso (ocorrência)");
            Ate("[frmLancarOcorrencia]");
            Cmd("tap Salvar");
            Ate("Selecione uma ocorrência para gravar!");
            Cmd("ok", "pick cboOcorrencia 0", "type txtObservacao portão fechado", "tap Salvar");
            Ate("Total: 007");
            Cmd("wait 1");
            Abre(1);
            Cmd("tap Carregar viagem");
            Ate("Existem 1 pendência(s) de transferência");
        }
    }
}
