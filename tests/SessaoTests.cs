using LorriLin.Code;
using LorriLin.Servidor;
using System.IO;
using System;
using Xunit;

namespace LorriLin.Tests
{
    /// <summary>Login, start with a saved user, password change, wipe and logout.</summary>
    public class SessaoTests : Ambiente
    {
        [Fact]
        public void LoginCertoAbreAViagemEErradoMostraAMensagemDoServidor()
        {
            Inicia();
            Entra("joao", "errada");
            Ate("Usuário ou senha inválidos!");
            Entra();
            Ate("[fmrListadeVolumes]");
        }

        [Fact]
        public void ForaDoArSoEntraOUsuarioESenhaGravados()
        {
            Inicia();
            Entra();
            Ate("[fmrListadeVolumes]");
            Abre(17);
            Ate("[frmLogin]");
            DerrubaServidor();
            Entra("joao", "outra");
            Ate("Sistema Off-line impossível validar usuário e senha!");
            Entra();
            Ate("[fmrListadeVolumes]");
            Assert.Equal("", Acesso.Hash);
        }

        [Fact]
        public void InicioComUsuarioGravadoValidaASessaoOuEntraDeNovo()
        {
            Inicia();
            Entra();
            Ate("[fmrListadeVolumes]");
            string sessao = Acesso.Hash;

            Inicia();
            Ate("[fmrListadeVolumes]");
            Assert.Equal(sessao, Acesso.Hash);

            DerrubaServidor();
            SobeServidor(Estado.Carrega(Path.Combine(AppContext.BaseDirectory, "dados.json")));
            Inicia();
            Ate("[fmrListadeVolumes]");
            Assert.NotEqual(sessao, Acesso.Hash);
            Assert.NotEqual("", Acesso.Hash);

            DerrubaServidor();
            Inicia();
            Ate("[fmrListadeVolumes]");
            Assert.Equal("", Acesso.Hash);
        }

        [Fact]
        public void UsuarioQueSaiuVoltaAoLogin()
        {
            Inicia();
            Entra();
            Ate("[fmrListadeVolumes]");
            Abre(17);
            Ate("[frmLogin]");
            Inicia();
            Assert.Contains("txtUsuario (Usuário): joao", Ate("[frmLogin]"));
        }

        [Fact]
        public void TrocaDeSenhaObrigatoriaAbreAAlteracaoDeSenha()
        {
            Inicia();
            Entra("maria", "abcd");
            Ate("[frmSistemaAlterarSenha]");
        }
    }
}
