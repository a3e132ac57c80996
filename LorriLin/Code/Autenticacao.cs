using LorriLin.Code.DAL;
using LorriLin.Code.DTO;
using Newtonsoft.Json;

namespace LorriLin.Code
{
    /// <summary>
    /// Opens and ends the driver's session on the back end; the session lives in Acesso.
    /// </summary>
    public class Autenticacao
    {
        /// <summary>
        /// Returns "" when the server accepts the login, clsVG.Offline when there is no reply, and
        /// otherwise the server's message. A hash as usuario with clsVG.validacaoHash as senha
        /// validates that session again.
        /// </summary>
        public string Login(string usuario, string senha)
        {
            string JsonRetorno = DorvaLorDAL.Request_Login(new LoginPostDTO
            {
                usuario = usuario,
                senha = senha,
                sistema = clsVG.Sistema_Mobile,
                serial = clsVG.Dipositivo_Id
            });
            if (JsonRetorno == "")
            {
                return clsVG.Offline;
            }

            ApiRetornoDTO Retorno = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonRetorno);
            if (Retorno.Erro_execucao != "")
            {
                return Retorno.Erro_execucao;
            }

            LoginTableDTO Dados = JsonConvert.DeserializeObject<LoginTableDTO[]>(Retorno.table.ToString())[0];
            Acesso.Hash = Dados.hash;
            Acesso.Nome = Dados.nome;
            Acesso.Conta = Dados.conta;
            Acesso.tipo = Dados.tipo;
            Acesso.CodigoConta = Dados.scdconta;
            Acesso.MiddleAPI = Dados.smiddleapi;
            Acesso.ModeloTrabalho = Dados.smodelotrabalho;
            Acesso.TrocarSenha = Dados.strocasenha;
            Acesso.Usuario = Dados.usuario;
            Acesso.Senha = senha;
            Acesso.APIMapProvedor = Dados.APIMapProvedor;
            Acesso.APIMapChave = Dados.APIMapChave;
            return "";
        }

        /// <summary>
        /// Ends the session held in Acesso; an empty Hash is what every screen reads as signed out.
        /// </summary>
        public void Logout()
        {
            Acesso.Hash = "";
            Acesso.Nome = "";
            Acesso.Conta = "";
            Acesso.tipo = "";
            Acesso.CodigoConta = "";
            Acesso.MiddleAPI = "";
            Acesso.ModeloTrabalho = "";
            Acesso.TrocarSenha = "";
            Acesso.Usuario = "";
            Acesso.Senha = "";
            Acesso.APIMapProvedor = "";
            Acesso.APIMapChave = "";
        }
    }
}
