/*
 * Runs login and session cases through the host on a fresh phone and a reseeded server, and checks
 * both the screens and the stored session in Acesso.Hash. Offline starts and session loss on the
 * server are made by stopping the server with DerrubaServidor and starting a new one with
 * SobeServidor, either from the seed or from a kept Estado. In these tests each entry made while
 * the server is down leaves Acesso.Hash empty.
 */
using LorriLin.Code;
using LorriLin.Servidor;
using System.IO;
using System;
using System.Linq;
using LorriLin.Code.BLL;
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
            Ate("[frmListadeVolumes]");
        }

        [Fact]
        public void ForaDoArSoEntraOUsuarioESenhaGravados()
        {
            Inicia();
            Entra();
            Ate("[frmListadeVolumes]");
            // Item 17, one past the last screen of the menu, leads back to the login.
            Abre(17);
            Ate("[frmLogin]");
            // With the server down, only the user and password saved by the earlier login are
            // accepted, and that entry gets no session hash.
            DerrubaServidor();
            Entra("joao", "outra");
            Ate("Sistema Off-line impossível validar usuário e senha!");
            Entra();
            Ate("[frmListadeVolumes]");
            Assert.Equal("", Acesso.Hash);
        }

        [Fact]
        public void InicioComUsuarioGravadoValidaASessaoOuEntraDeNovo()
        {
            Inicia();
            Entra();
            Ate("[frmListadeVolumes]");
            string sessao = Acesso.Hash;

            // A second start against the same server keeps the saved session instead of logging in
            // again.
            Inicia();
            Ate("[frmListadeVolumes]");
            Assert.Equal(sessao, Acesso.Hash);

            DerrubaServidor();
            // A server reseeded from dados.json no longer knows the old session, so the start gets
            // a new hash with no typing.
            SobeServidor(Estado.Carrega(Path.Combine(AppContext.BaseDirectory, "dados.json")));
            Inicia();
            Ate("[frmListadeVolumes]");
            Assert.NotEqual(sessao, Acesso.Hash);
            Assert.NotEqual("", Acesso.Hash);

            // With no server the start still reaches the list, but the hash is empty.
            DerrubaServidor();
            Inicia();
            Ate("[frmListadeVolumes]");
            Assert.Equal("", Acesso.Hash);

            SobeServidor(Estado.Carrega(Path.Combine(AppContext.BaseDirectory, "dados.json")));
            // The saved user record is written again with the flag S before the next start, and
            // that start gets a session from the server again.
            new SuporteBLL().Usuario_Grava("joao", "1234", "S", "", "", "");
            Inicia();
            Ate("[frmListadeVolumes]");
            Assert.NotEqual("", Acesso.Hash);
        }

        [Fact]
        public void UsuarioQueSaiuVoltaAoLogin()
        {
            Inicia();
            Entra();
            Ate("[frmListadeVolumes]");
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
    
        [Fact]
        public void OutroMotoristaNaoEntraComTransferenciasPendentes()
        {
            ComViagem();
            Insucesso(0);
            Cmd("wait 1");
            // The same Estado is handed to the new server, and maria is refused while one transfer
            // recorded under joao is still pending on the phone.
            var estado = Servidor.Estado;
            DerrubaServidor();
            Abre(17);
            Ate("[frmLogin]");
            SobeServidor(estado);
            Entra("maria", "abcd");
            Ate("Existe(m) 1 transferência(s) pendente(s) para o usuário joao");
        }

        [Fact]
        public void AlteracaoDeSenhaValidaETrocaNoServidor()
        {
            Inicia();
            Entra();
            Ate("[frmListadeVolumes]");
            Abre(9);
            Ate("[frmSistemaAlterarSenha]");
            // The checks fire in this order: user and current password, new password and
            // confirmation, length from 4 to 20 (123 fails), equality (98765 against the 123 still
            // typed), and last the current password (0000 fails).
            Cmd("tap Alterar a senha");
            Ate("Informe o usuário e a senha atual");
            Cmd("type txtSenhaAtual 1234", "tap Alterar a senha");
            Ate("Informe a senha nova e a confirmação");
            Cmd("type txtSenhaNova 123", "type txtSenhaNova2 123", "tap Alterar a senha");
            Ate("Informe entre 4 e 20 caracteres");
            Cmd("type txtSenhaNova 98765", "tap Alterar a senha");
            Ate("A senha nova e confirmação estão diferentes");
            Cmd("type txtSenhaAtual 0000", "type txtSenhaNova2 98765", "tap Alterar a senha");
            Ate("A senha atual não confere!");
            Cmd("type txtSenhaAtual 1234", "tap Alterar a senha");
            // A good change returns to the login, after which the old password is refused and the
            // new one accepted.
            Ate("[frmLogin]");
            Entra("joao", "1234");
            Ate("Usuário ou senha inválidos!");
            Entra("joao", "98765");
            Ate("[frmListadeVolumes]");
        }

        [Fact]
        public void LimpezaDoBancoPedeSenhaConexaoENenhumaPendencia()
        {
            ComViagem();
            Insucesso(0);
            Abre(10);
            Ate("[frmSistemaLimpaBanco]");
            // Refusals come in this order: a wrong password first, then any pending transfer; the
            // pending one is deleted from the transfer monitor before the wipe goes through.
            Cmd("type txtSenha errada", "tap Limpar");
            Ate("A senha informada está incorreta");
            Cmd("wait 1", "type txtSenha 1234", "tap Limpar");
            Ate("Existe(m) 1 transferência(s) pendentes");
            Abre(4);
            Cmd("tap Apagar! 0", "yes");
            Ate("Não existe nada pendente de transmissão!");
            Abre(10);
            Cmd("type txtSenha 1234", "tap Limpar");
            // After the wipe the login keeps the user name, while the downloaded parcel 1001 is
            // gone.
            Assert.Contains("txtUsuario (Usuário): joao", Ate("[frmLogin]"));
            Assert.Null(Encomenda(1001));
            Entra();
            Ate("[frmListadeVolumes]");
            // With the session cleared, the wipe is refused as needing a connection, even though
            // the server is still up.
            new Autenticacao().Logout();
            Abre(10);
            Cmd("type txtSenha 1234", "tap Limpar");
            Ate("Este procedimento só pode ser feito on-line!");
        }

        [Fact]
        public void SairEnviaLeiturasEPendenciasEGravaOUsuarioDeslogado()
        {
            ComViagem();
            Insucesso(7);
            Transfere();
            // After the manual transfer and one sync interval, item 3 shows the messages, and
            // tapping the first leaves none listed.
            PassaOIntervalo();
            Abre(3);
            Cmd("row lstView 0");
            Ate("Total: 000 mensagem(ns)");
            Abre(0);
            Ate("Total: 007");
            Insucesso(0);
            Cmd("wait 1");
            PassaOIntervalo();
            Abre(17);
            Ate("[frmLogin]");
            // By the time the login is back, the server holds an event for parcel 1007 and has the
            // 1006 event marked read, and the user record is stored with Logado N.
            Assert.Contains(Servidor.Estado.Eventos, e => e.idencomenda == 1007);
            Assert.True(Servidor.Estado.Eventos.Single(e => e.idencomenda == 1006).lida);
            Assert.Equal("N", new SuporteBLL().Usuario_Consulta("joao").Logado);
        }
    }
}
