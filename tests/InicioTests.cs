/*
 * Checks a first start with no saved user: the login shows version M19 and refuses an empty
 * submit.
 */
using Xunit;

namespace LorriLin.Tests
{
    public class InicioTests : Ambiente
    {
        [Fact]
        public void SemUsuarioGravadoAbreOLoginQueExigeUsuarioESenha()
        {
            Inicia();
            Assert.Contains("Versão M19", Ate("[frmLogin]"));
            Cmd("tap Acessar");
            Ate("Informe o usuário e senha");
        }
    }
}
