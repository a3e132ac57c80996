/*
 * Links a delivery driver's app screens to two stores: the local database reached through
 * BancoDAL's Executa, and the remote API reached through DorvaLorDAL.Request_Call. A day's
 * assignment of parcels is downloaded into the local Encomendas table, and parcels that share an
 * address are grouped in Agrupamento for the route and the map. Occurrences recorded on the device
 * are uploaded later, with their images, and the server's answers to them are pulled back into the
 * same rows. Server calls require a non-empty Acesso.Hash. The static clsVG holds the timestamps
 * and busy flags that throttle downloads, transfers and message checks. Most API replies are read
 * the same way: an empty Erro_execucao, then a table whose first row has ret "0" on success or
 * carries msg on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using GeoCoordinatePortable;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using LorriLin.Code.DAL;
using LorriLin.Code.DTO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Globalization;
using RestSharp;
using Plugin.DeviceInfo;

namespace LorriLin.Code.BLL
{
    /// <summary>
    /// Each instance owns its own BancoDAL, so local data is shared only through the database
    /// itself. Throttling timestamps, busy flags and counters live in the static clsVG and Acesso,
    /// so they are shared by every instance.
    /// </summary>
    class SuporteBLL
    {
        /// <summary>
        /// Local handle for every read and write in this class. Most methods first call a
        /// Cria_Tabela_* method with false on the table they touch. The form with true is called
        /// right before a whole table is reloaded from the server.
        /// </summary>
        BancoDAL banco = new BancoDAL();
        

        /// <summary>
        /// Consulta o Endpoint na primeira instalação
        /// </summary>
        /// <returns></returns>
        public String Usuario_Recupera_EndPoint()
        {
            // Returns "" both on success and when nothing needed doing; any other value is a
            // message for the user. The server is queried only while ChaveAcesso or EndPoint is
            // still empty, so once both are stored, later calls return "" without any network
            // traffic.
            String Retorno = "";
            try
            {
                if (Acesso.ChaveAcesso == "" || Acesso.EndPoint == "")
                {
                    // Without a Hash there is no server session to ask, so the method returns the
                    // internet-access message instead of making the call.
                    if (Acesso.Hash != "")
                    {
                        string JsonRetorno = DorvaLorDAL.Request_Call("consulta_endpoint", new { });
                        if (JsonRetorno != "")
                        {
                            ApiRetornoDTO Json_Retorno_Primario = new ApiRetornoDTO();
                            Json_Retorno_Primario = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonRetorno);

                            if (Json_Retorno_Primario.Erro_execucao == "")
                            {
                                // The first row of the reply table decides the outcome. With ret
                                // "0" the access key and endpoint are copied into the static
                                // Acesso, where later calls read them. Otherwise the server's msg
                                // is returned.
                                ConsultaEndPoint[] Lista = JsonConvert.DeserializeObject<ConsultaEndPoint[]>(Json_Retorno_Primario.table.ToString());
                                if (Lista[0].ret == "0")
                                {
                                    Acesso.ChaveAcesso = Lista[0].uchaveAcesso;
                                    Acesso.EndPoint = Lista[0].EndPoint;
                                }
                                else
                                    Retorno = Lista[0].msg;
                            }
                            else
                                Retorno = Json_Retorno_Primario.Erro_execucao;
                        }
                        else
                            Retorno = "Sem resposta do servidor, o celular tem que ter acesso a internet!";
                    }
                    else
                        Retorno = "Para utilizar esse recurso o celular tem que ter acesso a internet!";
                }
            }
            catch (Exception Erro)
            {
                // Any exception, such as unparseable JSON or an empty reply table, becomes a
                // returned message and is not rethrown. Callers only ever see a string.
                Retorno = "Erro na validação do EndPoint: " + Erro.Message;
            }
            return Retorno;
        }


        /// <summary>
        /// Valida se existe alguma transferência pendente para outro usuário
        /// </summary>
        /// <param name="UsuarioNovo"></param>
        /// <param name="SenhaNovo"></param>
        /// <returns></returns>
        public String Usuario_Valida_Dados_Existentes(String UsuarioNovo, String SenhaNovo)
        {
            // An empty return means the new login may go ahead. A non-empty return is the blocking
            // message naming the previous user.
            String Retorno = "";

            try
            {
                banco.Cria_Tabela_Usuario(false);
                // Looks only for stored users whose Login differs from the one logging in. Logging
                // in again as the same user therefore never blocks and never clears data.
                List<TabelaUsuarioDTO> Tabela_Usuario = banco.Executa.Query<TabelaUsuarioDTO>("select * from Usuario where Login<>?", UsuarioNovo);
                if (Tabela_Usuario.Count != 0)
                {
                    banco.Cria_Tabela_Encomenda(false);
                    // Passing true skips the sync waiting window. Every recorded occurrence or
                    // image not yet uploaded is counted, however recently it was recorded.
                    int Qtd_Pendentes = this.Transferencia_Pendente_Quantidade(true);
                    // With pending uploads the switch to another user is refused so that the
                    // previous user's occurrences are not lost. With none, Limpa_Banco clears the
                    // local data before the new user's records are written.
                    if (Qtd_Pendentes > 0)
                        Retorno = "Existe(m) " + Qtd_Pendentes.ToString() + " transferência(s) pendente(s) para o usuário " + Tabela_Usuario[0].Login + ". Não será possível logar com outro usuário até realizar a(s) transferência(s).";
                    else
                        banco.Limpa_Banco();
                }
            }
            catch (Exception Erro)
            {
                // Errors are only logged. Retorno stays as it was, usually "", which reads the
                // same as "no pending work".
                Console.WriteLine("Erro na validação de dados do usuário:" + Erro.Message);
            }
             
            return Retorno;
        }


        /// <summary>
        /// Grava os dados do usuário na primeira vez e mantem o último usuário logado na segunda vez
        /// </summary>
        /// <param name="Usuario"></param>
        /// <param name="Senha"></param>
        /// <param name="Logado"></param>
        /// <param name="Hash"></param>
        public void Usuario_Grava(String Usuario, String Senha, String Logado, String Hash, String APIMapProvedor, String APIMapChave)
        {
            try
            {
                // The Usuario table is kept to a single row. A new login replaces all rows, while
                // the same login updates its own row and drops any others.
                banco.Cria_Tabela_Usuario(false);
                List<TabelaUsuarioDTO> Tabela_Usuario = banco.Executa.Query<TabelaUsuarioDTO>("select * from Usuario where Login=?", Usuario);
                // The login is not stored yet, so every existing row is deleted and a fresh one is
                // inserted. Logado is upper-cased only on this path; the update path stores Logado
                // exactly as received.
                if (Tabela_Usuario.Count <= 0)
                {
                    banco.Executa.Query<TabelaUsuarioDTO>("delete from Usuario");
                    TabelaUsuarioDTO Usuario_Dados = new TabelaUsuarioDTO();
                    Usuario_Dados.Login = Usuario;
                    Usuario_Dados.Senha = Senha;
                    Usuario_Dados.Logado = Logado.ToUpper();
                    Usuario_Dados.Hash = Hash;
                    Usuario_Dados.APIMapProvedor = APIMapProvedor;
                    Usuario_Dados.APIMapChave = APIMapChave;
                    banco.Executa.Insert(Usuario_Dados);
                }
                else
                {
                    // Updates the matched row in place, keyed by its Id, with all six values.
                    banco.Executa.Query<TabelaUsuarioDTO>("update Usuario set Login=?, Senha=?, Logado=?, Hash=?, APIMapProvedor=?, APIMapChave=? where Id=?", Usuario, Senha, Logado, Hash, APIMapProvedor, APIMapChave, Tabela_Usuario[0].Id);
                    // Then deletes every other row, which restores the single-row rule if earlier
                    // writes left extra rows.
                    banco.Executa.Query<TabelaUsuarioDTO>("delete from Usuario where Id<>?", Tabela_Usuario[0].Id);
                }
            }
            catch (Exception Erro)
            {
                // Failures are only written to the console; the caller gets no signal that the
                // save failed.
                Console.WriteLine("Erro na gravação do usuário:" + Erro.Message);
            }
            
        }


        /// <summary>
        /// Consulta os dados de usuários gravados
        /// </summary>
        /// <param name="Usuario"></param>
        /// <returns></returns>
        public TabelaUsuarioDTO Usuario_Consulta(String Usuario)
        {
            // Returns null when no row matches or when the query throws.
            TabelaUsuarioDTO RetUsuario = null;
            try
            {
                List<TabelaUsuarioDTO> DadosUsuario = null;
                banco.Cria_Tabela_Usuario(false);

                // An empty Usuario means "whoever is stored": the first row of the table is
                // returned, which works as a lookup of the last logged-in user.
                if (Usuario != "")
                {
                    DadosUsuario = banco.Executa.Query<TabelaUsuarioDTO>("select * from Usuario where Login=?", Usuario);
                }
                else
                {
                    DadosUsuario = banco.Executa.Query<TabelaUsuarioDTO>("select * from Usuario");
                }
                if (DadosUsuario.Count > 0)
                {
                    RetUsuario = DadosUsuario[0];
                }
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de usuário:" + Erro.Message);
            }
            
            return RetUsuario;
        }



        /// <summary>
        /// Faz download de tabelas de apoio fora da rota
        /// </summary>
        public void Tabelas_Complementares_Baixa()
        {
            // Downloads two reference tables one after the other, occurrence codes and then
            // degrees of relationship. Any failure in the first block throws, so the second block
            // is never reached.
            try
            {
                if (Acesso.Hash != "")
                {
                    // Requests the occurrence code table. The reply must be non-empty, have no
                    // Erro_execucao, and have a non-empty table whose first row has ret "0"; each
                    // other outcome throws its own message.
                    string JsonRetorno = DorvaLorDAL.Request_Call("consulta_encomenda_ocorrencia_cadastro", new { codigo = "codigo" });
                    if (JsonRetorno != "")
                    {
                        ApiRetornoDTO Json_Retorno_Primario = new ApiRetornoDTO();
                        Json_Retorno_Primario = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonRetorno);

                        if (Json_Retorno_Primario.Erro_execucao == "")
                        {
                            TabelaCodigoOcorrenciaDTO[] Lista = JsonConvert.DeserializeObject<TabelaCodigoOcorrenciaDTO[]>(Json_Retorno_Primario.table.ToString());
                            if (Lista.Length != 0)
                            {
                                if (Lista[0].ret != "0")
                                {
                                    throw new Exception(Lista[0].msg);
                                }
                                else
                                {
                                    // The table is rebuilt only after a non-empty, successful
                                    // reply has been received. A failed download therefore leaves
                                    // the previous codes in place. Each row of the reply is then
                                    // inserted as is.
                                    banco.Cria_Tabela_Ocorrencia(true);
                                    foreach (TabelaCodigoOcorrenciaDTO item in Lista)
                                    {
                                        banco.Executa.Insert(item);
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception("Nenhum código de ocorrência encontrado!");
                            }
                        }
                        else
                        {
                            throw new Exception("Aconteceu um erro: " + Json_Retorno_Primario.Erro_execucao);
                        }


                    }
                    else
                    {
                        throw new Exception("Retorno inválido!");
                    }
                }
                else
                {
                    throw new Exception("Será necessário logar novamente para baixar a tabela de código de ocorrências!");
                }
            }
            catch (Exception Erro)
            {
                // Callers receive a plain Exception that carries only the message; the original
                // exception type and stack are not passed on.
                throw new Exception(Erro.Message);
            }

            // Second block, built in the same way as the first, for the degree-of-relationship
            // table. Transferencia_Pendente_View and GrauRelacionamento_Consulta read this table.
            try
            {
                if (Acesso.Hash != "")
                {
                    string JsonRetorno = DorvaLorDAL.Request_Call("consulta_grau_relacionamento", new { });
                    if (JsonRetorno != "")
                    {
                        ApiRetornoDTO Json_Retorno_Primario = new ApiRetornoDTO();
                        Json_Retorno_Primario = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonRetorno);

                        if (Json_Retorno_Primario.Erro_execucao == "")
                        {
                            TabelaGrauRelacionamentoDTO[] Lista = JsonConvert.DeserializeObject<TabelaGrauRelacionamentoDTO[]>(Json_Retorno_Primario.table.ToString());
                            if (Lista.Length != 0)
                            {
                                if (Lista[0].ret != "0")
                                {
                                    throw new Exception(Lista[0].msg);
                                }
                                else
                                {
                                    // Rebuilt only after a successful, non-empty reply, in the
                                    // same way as the occurrence codes above.
                                    banco.Cria_Tabela_GrauRelacionamento(true);
                                    foreach (TabelaGrauRelacionamentoDTO item in Lista)
                                    {
                                        banco.Executa.Insert(item);
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception("Nenhum grau de relacionamento encontrado!");
                            }
                        }
                        else
                        {
                            throw new Exception("Aconteceu um erro: " + Json_Retorno_Primario.Erro_execucao);
                        }


                    }
                    else
                    {
                        throw new Exception("Retorno inválido!");
                    }
                }
                else
                {
                    throw new Exception("Será necessário logar novamente para baixar a tabela de grau de relacionamento!");
                }
            }
            catch (Exception Erro)
            {
                throw new Exception(Erro.Message);
            }

        }


        /// <summary>
        /// Returns the server's preview of the settlement of accounts for an assignment date,
        /// prepared for display. Every failure path throws with a user-readable message.
        /// </summary>
        public List<ViewPrestacaodeContasDTO> Prestacao_de_Contas_Consulta_View(String DtAtribuicao)
        {
            List<ViewPrestacaodeContasDTO> ListaBaixa = new List<ViewPrestacaodeContasDTO>();

            try
            {
                if (Acesso.Hash != "")
                {
                    // An empty date falls back to the date of the locally stored assignment, and
                    // if there is none, to today's date from clsFuncoes.Hoje_DMA.
                    if (DtAtribuicao == "")
                    {
                        DtAtribuicao = this.Atribuicao_Consulta_Data();
                        if (DtAtribuicao == "")
                            DtAtribuicao = clsFuncoes.Hoje_DMA();
                    }

                    // Reads from the server only. Nothing in the local database is written by this
                    // method.
                    string JsonRetorno = DorvaLorDAL.Request_Call("manipula_encomenda_entregador", new { manipula = "0", funcao = "PREVIA DA PRESTACAO DE CONTAS", data = DtAtribuicao });
                    if (JsonRetorno != "")
                    {
                        ApiRetornoDTO Json_Retorno_Primario = new ApiRetornoDTO();
                        Json_Retorno_Primario = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonRetorno);

                        if (Json_Retorno_Primario.Erro_execucao == "")
                        {
                            ViewPrestacaodeContasDTO[] Lista = JsonConvert.DeserializeObject<ViewPrestacaodeContasDTO[]>(Json_Retorno_Primario.table.ToString());
                            if (Lista.Length != 0)
                            {
                                if (Lista[0].ret != "0")
                                {
                                    throw new Exception(Lista[0].msg);
                                }
                                else
                                {
                                    foreach (ViewPrestacaodeContasDTO item in Lista)
                                    {
                                        // Strips leading zeros from the parcel code for display.
                                        // For example "000123" becomes "123", and a code made only
                                        // of zeros becomes "".
                                        item.scdencomenda = item.scdencomenda.TrimStart('0');
                                        String Situacao = "Indefinida";
                                        String Cor = "Blue";
                                        // Maps the server's status code to a text for the driver
                                        // and a background colour. Any code other than these four
                                        // keeps "Indefinida" on a Blue background.
                                        switch (item.ssituacaoencomenda)
                                        {
                                            case "PEND":
                                                Situacao = "Pendente de entrega";
                                                Cor = "Orange";
                                                break;
                                            case "DEV":
                                                Situacao = "Devolver a encomenda";
                                                Cor = "Brown";
                                                break;
                                            case "PROT":
                                                Situacao = "Entregar o protocolo ou conferir baixa de entrega";
                                                Cor = "Green";
                                                break;
                                            case "INAT":
                                                Cor = "Black";
                                                Situacao = "Não está mais na minha lista";
                                                break;
                                        }
                                        item.Cordefundo = Cor;
                                        // Joins the status text with the reassignment note, then
                                        // trims. For example "Pendente de entrega" plus an empty
                                        // sreatribuida gives "Pendente de entrega" with no
                                        // trailing space.
                                        item.situacaoParaentregador = (Situacao + " " + item.sreatribuida).Trim();
                                        // The house number is folded into slogradouro, so the view
                                        // shows one address line. The item is changed in place, so
                                        // snumlogr itself keeps its own value.
                                        item.slogradouro = (item.slogradouro + " " + item.snumlogr).Trim();
                                        ListaBaixa.Add(item);
                                    }
                                    // Sorts by the raw status code as text, which gives DEV, INAT,
                                    // PEND, PROT. LINQ OrderBy is stable, so the server's order is
                                    // kept within each code.
                                    ListaBaixa = ListaBaixa.OrderBy(encomenda => encomenda.ssituacaoencomenda).ToList();
                                    
                                }
                            }
                            else
                            {
                                // An empty reply table counts as an error here, not as an empty
                                // list.
                                throw new Exception("Nenhuma encomenda encontrada nessa data!");
                            }
                        }
                        else
                        {
                            throw new Exception("Aconteceu um erro: " + Json_Retorno_Primario.Erro_execucao);
                        }


                    }
                    else
                    {
                        throw new Exception("Retorno inválido!");
                    }
                }
                else
                {
                    throw new Exception("Será necessário logar novamente para consultar a prestação de contas!");
                }
            }
            catch (Exception Erro)
            {
                // Rewraps the error so callers get a plain Exception with the same message.
                throw new Exception(Erro.Message);
            }


            return ListaBaixa;
        }


        public List<TabelaEncomendaDTO> Respostas_Lidas_e_Nao_Enviadas_Consulta()
        {
            try
            {
                // Responses the driver has already read but whose reading has not yet been
                // reported to the server. An empty string means "not set" in these date columns,
                // and rows come back in the order they were read.
                string SelectBuscaLocal = "select * from Encomendas where dtleiturarespostaocorrencia<>'' and dtuploadrespostaocorrencialeitura='' order by dtleiturarespostaocorrencia";
                return banco.Executa.Query<TabelaEncomendaDTO>(SelectBuscaLocal);
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de respostas lidas e não transmitidas:" + Erro.Message);
            }
            // Returns null when the query throws, and a list otherwise, which may be empty.
            return null;
        }


        public int Respostas_Nao_Lidas_Quantidade()
        {
            int Qtd = 0;
            try
            {
                // Counts rows that have a server response date but no reading date, meaning
                // responses that have arrived and not yet been opened. On error the count stays 0.
                Qtd = banco.Executa.Query<TabelaEncomendaDTO>("select * from Encomendas where dtleiturarespostaocorrencia='' and dtrespostaocorrencia<>''").Count();
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de quantidade de mensagens não lidas:" + Erro.Message);
            }
            return Qtd;
        }


        public List<ViewRespostasNaoLidasDTO> Respostas_Nao_Lidas_Consulta_View()
        {
            List<TabelaEncomendaDTO> ListaView;
            List<ViewRespostasNaoLidasDTO> ListaRespondidas = new List<ViewRespostasNaoLidasDTO>();
            try
            {
                // Uses the same filter as Respostas_Nao_Lidas_Quantidade, ordered by when the
                // response arrived, so the list and the badge count agree.
                ListaView = banco.Executa.Query<TabelaEncomendaDTO>("select *  from Encomendas where dtleiturarespostaocorrencia='' and dtrespostaocorrencia<>'' order by dtrespostaocorrencia");
                foreach (TabelaEncomendaDTO objListaView in ListaView)
                {
                    ViewRespostasNaoLidasDTO ObjRespostasNaoLida = new ViewRespostasNaoLidasDTO();
                    ObjRespostasNaoLida.idencomenda = objListaView.idencomenda.ToString();
                    ObjRespostasNaoLida.scdencomenda = objListaView.scdencomenda;
                    ObjRespostasNaoLida.sdscconsumidor = objListaView.sdscconsumidor;
                    ObjRespostasNaoLida.slogradouro = objListaView.slogradouro;
                    // The compact stored date-time is reformatted for display with the pattern
                    // given here.
                    ObjRespostasNaoLida.dtrespostaocorrencia = clsFuncoes.Formata_DataHora(objListaView.dtrespostaocorrencia, "dd/mm/yyyy hh:mm:ss");
                    ObjRespostasNaoLida.respostaocorrencia = objListaView.respostaocorrencia;
                    // The suggested action depends first on novafoto. "S" asks for the protocol to
                    // be redone. Otherwise an occurrence that was never uploaded means the parcel
                    // goes back on the route, and an uploaded one means it is returned to base.
                    if (objListaView.novafoto == "S")
                    {
                        ObjRespostasNaoLida.acao = "REFAZER O PROTOCOLO";
                        ObjRespostasNaoLida.corAcao = "Orange";
                    }
                    else if (objListaView.dtuploadocorrencia == "")
                    {
                        ObjRespostasNaoLida.acao = "COLOCAR EM ROTA";
                        ObjRespostasNaoLida.corAcao = "Green";
                    }
                    else
                    {
                        ObjRespostasNaoLida.acao = "DEVOLVER P/BASE";
                        ObjRespostasNaoLida.corAcao = "Brown";
                    }
                    ListaRespondidas.Add(ObjRespostasNaoLida);
                }
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de mensagens não lidas:" + Erro.Message);
            }
            // Returns the list built so far, which is empty if the query itself failed.
            return ListaRespondidas;
        }


        public String Respostas_Nao_Lidas_Consulta_Servidor_e_Envia_Leitura(String dtResposta)
        {
            // Returns "" on success or when throttled. Any other value is an error message, and in
            // that case the unread counter is left at 0.
            String Retorno = "";
            String JsonEnviado = "";
            Boolean Permite = true;

            // The counter is zeroed first and recomputed only at the end of the method, so a
            // failed run leaves it at 0.
            clsVG.Quantidade_Mensagens_NaoLidas = 0; //Por enquanto é sempre zero porque atualiza a lista quando entra na janela de Mensagens

            try
            {
                if (Acesso.Hash != "")
                {
                    // With no date given, the server is asked for today's responses, in dd/mm/yyyy
                    // form.
                    if (dtResposta == "")
                        dtResposta = clsFuncoes.Formata_DataHora(clsFuncoes.Hoje(), "dd/mm/yyyy");
                    DateTime Data_Atual = DateTime.Now;
                    // Throttle. If, for example, the interval is 60 s and the last run was 45 s
                    // ago, Permite becomes false and the method makes no network calls. Retorno
                    // stays "", and the counter is then refreshed from local data only.
                    if (Data_Atual.Subtract(clsVG.API_Ultima_Mensagem).TotalSeconds >= clsVG.API_Tempo_Mensagem_Em_Segundos)
                        clsVG.API_Ultima_Mensagem = Data_Atual;
                    else
                        Permite = false;

                    if (Permite)
                    {

                        banco.Cria_Tabela_Encomenda(false);
                        // Phase one pushes the local readings to the server before new responses
                        // are pulled. Each unsent reading is sent as REGISTRA LEITURA for its
                        // idocorrencia, with the time it was read.
                        List<TabelaEncomendaDTO> ListaRelidos = this.Respostas_Lidas_e_Nao_Enviadas_Consulta();
                        if (ListaRelidos.Count > 0)
                        {
                            foreach (TabelaEncomendaDTO itemLidos in ListaRelidos)
                            {
                                String DataHoraLeitura = clsFuncoes.Formata_DataHora(itemLidos.dtleiturarespostaocorrencia, "dd/mm/yyyy hh:mm:ss");
                                JsonEnviado = DorvaLorDAL.Request_Call("manipula_parceiro_x_encomenda_x_ocorrencia_entregador", new
                                {
                                    manipula = itemLidos.idocorrencia,
                                    funcao = "REGISTRA LEITURA",
                                    data = DataHoraLeitura
                                });
                                if (JsonEnviado != "")
                                {
                                    ApiRetornoDTO Json_Retorno = new ApiRetornoDTO();
                                    Json_Retorno = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonEnviado);
                                    if (Json_Retorno.Erro_execucao != "")
                                    {
                                        // An error is recorded but the loop goes on, so later
                                        // readings are still sent. Any non-empty Retorno, however,
                                        // skips phase two.
                                        Retorno = "Aconteceu um erro no servidor no envio das mensagens lidas: " + Json_Retorno.Erro_execucao;
                                    }
                                    else
                                    {
                                        // Marks the reading as sent. Clearing
                                        // dtdownloadrespostaocorrencia also lets phase two apply a
                                        // newer server response to this parcel.
                                        itemLidos.dtdownloadrespostaocorrencia = "";
                                        itemLidos.dtuploadrespostaocorrencialeitura = clsFuncoes.Agora();
                                        this.Encomenda_Atualiza(itemLidos);
                                    }
                                }
                                else
                                {
                                    Retorno = "Aconteceu uma falha no envio das mensangens lidas!";
                                }
                            }
                        }
                        if (Retorno == "")
                        {
                            // Phase two asks the server for the responses given on dtResposta and
                            // applies each one to the matching local parcel.
                            JsonEnviado = DorvaLorDAL.Request_Call("manipula_parceiro_x_encomenda_x_ocorrencia_entregador", new
                            {
                                manipula = "0",
                                funcao = "RESPOSTAS NAO LIDAS",
                                data = dtResposta
                            });
                            if (JsonEnviado != "")
                            {
                                ApiRetornoDTO Json_Retorno_Primario = new ApiRetornoDTO();
                                Json_Retorno_Primario = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonEnviado);

                                if (Json_Retorno_Primario.Erro_execucao == "")
                                {
                                    ViewRetornoRespostasNaoLidasDTO[] Lista = JsonConvert.DeserializeObject<ViewRetornoRespostasNaoLidasDTO[]>(Json_Retorno_Primario.table.ToString());
                                    if (Lista.Length != 0)
                                    {
                                        if (Lista[0].ret == "0")
                                        {
                                            foreach (ViewRetornoRespostasNaoLidasDTO item in Lista)
                                            {
                                                // Responses for parcels that are not in the local
                                                // table are skipped without error.
                                                TabelaEncomendaDTO objEncomenda = Encomenda_Consulta(item.idencomenda);
                                                if (objEncomenda != null)
                                                {
                                                    // Only rows with no downloaded response are touched,
                                                    // so the same response is not applied twice on
                                                    // repeated runs.
                                                    if (objEncomenda.dtdownloadrespostaocorrencia == "") //Verificar se gravado
                                                    {
                                                        // A "redo protocol" code or a "responded" status
                                                        // sends the parcel back to the driver. Which fields
                                                        // are reset depends on whether an attached image is
                                                        // still waiting to upload.
                                                        if (item.idocorrenciacodigo == clsVG.Ocorrencia_Refazer_Protocolo || item.ncdstatusocorrencia == clsVG.Status_Ocorrencia_Respondido)
                                                        {
                                                            // A redo whose image was attached but not yet
                                                            // uploaded keeps the image. Both upload marks and
                                                            // both error texts are cleared, so the occurrence
                                                            // and the image are sent again, and novafoto "S"
                                                            // flags a new photo.
                                                            if ((item.idocorrenciacodigo == clsVG.Ocorrencia_Refazer_Protocolo) && (objEncomenda.imagemAtribuida != "" && objEncomenda.dtuploadimagem == ""))
                                                            {
                                                                //Ainda não terminou upload de imagem no caminho de recapturar imagem
                                                                objEncomenda.dtuploadocorrencia = "";
                                                                objEncomenda.dtuploadimagem = "";
                                                                objEncomenda.errouploadocorrencia = "";
                                                                objEncomenda.errouploadimagem = "";
                                                                objEncomenda.novafoto = "S";
                                                            }
                                                            else
                                                            {
                                                                // Otherwise every occurrence field is cleared, and
                                                                // idocorrenciacodigo "0" puts the parcel back among
                                                                // the pending deliveries. novafoto is set again only
                                                                // for the redo code.
                                                                this.Encomenda_Limpa_Dados_Transferencia(objEncomenda);
                                                                if (item.idocorrenciacodigo == clsVG.Ocorrencia_Refazer_Protocolo)
                                                                    objEncomenda.novafoto = "S";
                                                            }

                                                        }
                                                        else if (item.ncdstatusocorrencia == clsVG.Status_Ocorrencia_Devolver && objEncomenda.idocorrenciacodigo == "0")
                                                        {
                                                            objEncomenda.idocorrenciacodigo = item.idocorrenciacodigo;
                                                            objEncomenda.dtuploadocorrencia = clsFuncoes.Agora();
                                                        }
                                                        // On every applied branch the response is stamped as
                                                        // downloaded, and its closing time, text and
                                                        // idocorrencia are copied. This also restores
                                                        // response fields that the clearing step above had
                                                        // emptied.
                                                        objEncomenda.dtdownloadrespostaocorrencia = clsFuncoes.Agora();
                                                        // The server sends a formatted date. It is stored in
                                                        // the compact form for sorting and also kept as
                                                        // received for display.
                                                        objEncomenda.dtrespostaocorrencia = clsFuncoes.Formata_DataHora(item.dtfechamentoocorrenciaformatada, "compactadatahora");
                                                        objEncomenda.dtrespostaocorrenciaFormatada = item.dtfechamentoocorrenciaformatada;
                                                        objEncomenda.respostaocorrencia = item.sobservacaofechamento.ToUpper();
                                                        objEncomenda.idocorrencia = item.idocorrencia;
                                                        Encomenda_Atualiza(objEncomenda);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Retorno = Lista[0].msg;
                                        }
                                    }
                                    else
                                    {
                                        Retorno = "Nenhuma encomenda encontrada nessa data!";
                                    }
                                }
                                else
                                {
                                    Retorno = "Aconteceu um erro: " + Json_Retorno_Primario.Erro_execucao;
                                }


                            }
                            else
                            {
                                Retorno = "Retorno inválido!";
                            }
                            // Restamps after the server round trip, so the throttle window counts
                            // from the end of this run.
                            clsVG.API_Ultima_Mensagem = DateTime.Now;
                        }
                    }
                }
                else
                {
                    Retorno = "Será necessário logar novamente consultar as mensagens!";
                }
            }
            catch (Exception Erro)
            {
                // Any exception becomes a message, and the counter below is set to 0.
                Retorno = "Erro não gerenciado: " + Erro.Message;
            }

            if (Retorno == "")
            {
                // Only a fully successful run, or a throttled one, refreshes the unread count from
                // the local table.
                clsVG.Quantidade_Mensagens_NaoLidas = this.Respostas_Nao_Lidas_Quantidade();
            }
            else
            {
                clsVG.Quantidade_Mensagens_NaoLidas = 0;
            }
            return Retorno;
        }


        public void Atribuicao_Baixa_Encomendas()
        {
            // Uses today's date as the assignment date, in the dd/MM/yyyy form that the other
            // overload sends to the server.
            String DataAtribuicao = DateTime.Today.ToString("dd/MM/yyyy");
            this.Atribuicao_Baixa_Encomendas(DataAtribuicao);
        }


        /// <summary>
        /// Downloads the assignment for DtAtribuicao and replaces the local route only when the set
        /// of parcels has changed. Every outcome other than a successful reload is reported by
        /// throwing, including "already up to date".
        /// </summary>
        public void Atribuicao_Baixa_Encomendas(String DtAtribuicao)
        {
            Boolean Permite = true;
            // Cleared only when this call is refused for throttling or because another download is
            // running. The catch then leaves the running download's flag and timestamp alone.
            Boolean ExecutaGravacao = true;

            try
            {
                if (Acesso.Hash != "")
                {
                    DateTime Data_Atual = DateTime.Now;
                    // Throttle. The timestamp is taken at the start, so a second call within the
                    // interval is refused even while the first is still running.
                    if (Data_Atual.Subtract(clsVG.API_Ultimo_Download).TotalSeconds >= clsVG.API_Tempo_Download_Em_Segundos)
                        clsVG.API_Ultimo_Download = Data_Atual;
                    else
                        Permite = false;

                    if (Permite)
                    {
                        // Busy flag shared through clsVG. A second call while a download is in
                        // progress is refused instead of running in parallel.
                        if (clsVG.API_Download_Em_Execucao)
                            Permite = false;
                    }

                    if (Permite)
                    {
                        // Set before the first await-free network call. It is released on success
                        // below, or in the catch when ExecutaGravacao is true.
                        clsVG.API_Download_Em_Execucao = true;

                        Boolean ExisteDiferenca = true;
                        string JsonRetorno = DorvaLorDAL.Request_Call("manipula_encomenda_entregador", new { manipula = "0", funcao = "ENCOMENDAS", data = DtAtribuicao });
                        if (JsonRetorno != "")
                        {
                            ApiRetornoDTO Json_Retorno_Primario = new ApiRetornoDTO();
                            Json_Retorno_Primario = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonRetorno);

                            if (Json_Retorno_Primario.Erro_execucao == "")
                            {
                                TabelaEncomendaDTO[] Lista = JsonConvert.DeserializeObject<TabelaEncomendaDTO[]>(Json_Retorno_Primario.table.ToString());
                                if (Lista.Length != 0)
                                {
                                    if (Lista[0].ret != "0")
                                    {
                                        throw new Exception(Lista[0].msg);
                                    }
                                    else
                                    {
                                        banco.Cria_Tabela_Encomenda(false);
                                        banco.Cria_Tabela_Atribuicao(false);
                                        String DadosGravados = DtAtribuicao;
                                        // Change detection. Both sides become a string made of the
                                        // date followed by the sorted parcel ids, each padded to 8
                                        // digits. For example, stored ids 345 and 12 give
                                        // D|00000012|00000345. The same set downloaded in any
                                        // order gives the same string, so nothing is reloaded.
                                        String DadosBaixados = this.Atribuicao_Consulta_Data();
                                        //Monta string dos volumes gravados
                                        if (DadosBaixados != "")
                                        {
                                            // The comparison runs only when the stored assignment
                                            // has the requested date and the local table has rows.
                                            // In every other case ExisteDiferenca stays true and
                                            // the route is reloaded.
                                            if (DadosBaixados == DtAtribuicao)
                                            {
                                                List<TabelaEncomendaDTO> ListaDadosGravados = banco.Executa.Query<TabelaEncomendaDTO>("select * from Encomendas order by idencomenda");
                                                if (ListaDadosGravados.Count > 0)
                                                {
                                                    foreach (TabelaEncomendaDTO itemListaDadosGravados in ListaDadosGravados)
                                                        DadosGravados = DadosGravados + "|" + itemListaDadosGravados.idencomenda.ToString().PadLeft(8, '0');

                                                    //Monta string dos volumes baixados
                                                    List<Int32> ListaEncomendas = new List<Int32>();
                                                    for (int I = 0; I < Lista.Length; I++)
                                                        ListaEncomendas.Add(Lista[I].idencomenda);
                                                    // The downloaded ids are sorted to match the stored
                                                    // rows, which are read ordered by idencomenda.
                                                    ListaEncomendas = ListaEncomendas.OrderBy(c => c).ToList();
                                                    foreach (Int32 item in ListaEncomendas)
                                                        DadosBaixados = DadosBaixados + "|" + item.ToString().PadLeft(8, '0');

                                                    //Compara as strings montadas, se forem iguais são as mesmas encomendas
                                                    if (DadosBaixados == DadosGravados)
                                                        ExisteDiferenca = false;
                                                }
                                            }
                                        }

                                    
                                        
                                        if (ExisteDiferenca)
                                        {
                                            // Assignment, parcels and route path are rebuilt from
                                            // scratch, and the route variables in clsVG are
                                            // cleared, so the map does not show the previous
                                            // route.
                                            banco.Cria_Tabela_Atribuicao(true);
                                            banco.Cria_Tabela_Encomenda(true);
                                            banco.Cria_Tabela_Percurso(true);
                                            clsVG.LimpaVariaveisRota(); //Limpa o mapa depois de receber uma nova rota

                                            // One Atribuicao row per download. Its date is stored
                                            // in the compact form that Atribuicao_Consulta_Data
                                            // looks up, and its idatribuicaoconta is taken from
                                            // the first parcel.
                                            TabelaAtribuicaoDTO Tabela_Atribuicao = new TabelaAtribuicaoDTO()
                                            {
                                                dtAtribuicao = clsFuncoes.Formata_DataHora(DtAtribuicao, "compactadatahora"),
                                                dtdownload = clsFuncoes.Agora(),
                                                dtultimoupload = "",
                                                idatribuicaoconta = Lista[0].idatribuicaoconta
                                            };
                                            banco.Executa.Insert(Tabela_Atribuicao);

                                            foreach (TabelaEncomendaDTO item in Lista)
                                            {
                                                // Normalises each parcel before insert. It starts
                                                // with no occurrence, the code loses its leading
                                                // zeros, a null house number becomes "", null
                                                // coordinates become "0", and no driver order is
                                                // set.
                                                item.idocorrenciacodigo = "0";
                                                item.scdencomenda = item.scdencomenda.TrimStart('0');
                                                item.novafoto = "";
                                               
                                                item.snumlogr = item.snumlogr == null ? "" : item.snumlogr;
                                                item.latitudeEndereco = item.latitudeEndereco == null ? "0" : item.latitudeEndereco;
                                                item.longitudeEndereco = item.longitudeEndereco == null ? "0" : item.longitudeEndereco;
                                                item.idOrdemEntregaMotorista = 0;

                                                // If either coordinate evaluates to 0, both are set
                                                // to "0". The map queries filter on <>'0', so the
                                                // parcel stays in the lists but gets no map point.
                                                if (clsFuncoes.Val(item.latitudeEndereco) == 0 || clsFuncoes.Val(item.longitudeEndereco) == 0)
                                                {
                                                    item.latitudeEndereco = "0";
                                                    item.longitudeEndereco = "0";
                                                }
                                                
                                                banco.Executa.Insert(item);

                                                // Clears every occurrence, upload and response field
                                                // on the inserted row and saves it again, so server
                                                // values in those fields do not survive locally.
                                                this.Encomenda_Limpa_Dados_Transferencia(item);
                                            }
                                            // Reference tables are refreshed and address groups
                                            // are rebuilt after each reload. A failure in either
                                            // reaches the catch below, which releases the busy
                                            // flag.
                                            this.Tabelas_Complementares_Baixa();
                                            string RetornoAgrupamento = this.Atribuicao_Baixa_Cria_Agrupamento();
                                            if (RetornoAgrupamento != "")
                                            {
                                                throw new Exception(RetornoAgrupamento);
                                            }
                                        }
                                        else
                                        {
                                            // An unchanged assignment is reported through an
                                            // exception, so callers get it as an error message.
                                            throw new Exception("A relação de entrega já está atualizada!");
                                        }
                                        clsVG.API_Ultimo_Download = DateTime.Now;
                                        clsVG.API_Download_Em_Execucao = false; //Libera a variável para o outro processo poder ser executado
                                    }
                                }
                                else
                                {
                                    throw new Exception("Nenhuma encomenda encontrada nessa data!");
                                }
                            }
                            else
                            {
                                throw new Exception("Aconteceu um erro: " + Json_Retorno_Primario.Erro_execucao);
                            }


                        }
                        else
                        {
                            throw new Exception("Retorno inválido!");
                        }
                    }
                    else
                    {
                        ExecutaGravacao = false;
                        throw new Exception("Aguarde a conclusão da validação do download!");
                    }
                }
                else
                {
                    throw new Exception("Será necessário logar novamente para baixar as encomendas!");
                }
            }
            catch (Exception Erro)
            {
                if (ExecutaGravacao)
                {
                    // Restamps and releases the busy flag after any failure in this call's own
                    // download, so the next attempt waits a full interval.
                    clsVG.API_Ultimo_Download = DateTime.Now;
                    clsVG.API_Download_Em_Execucao = false; //Libera a variável para o outro processo poder ser executado
                }
                throw new Exception(Erro.Message);
            }
        }

        
        public String Atribuicao_Baixa_Cria_Agrupamento()
        {
            // Returns "" on success or an error message; it does not throw. Callers such as the
            // download rethrow a non-empty result.
            String Retorno = "";
            try
            {
                // Every parcel is first reset to group 0. A parcel left out of the new grouping
                // then cannot keep an old group id.
                List<TabelaEncomendaDTO> ListaEncomendas_Agrupamento_Reset = banco.Executa.Query<TabelaEncomendaDTO>("select * from Encomendas order by idEncomenda");
                foreach (TabelaEncomendaDTO item in ListaEncomendas_Agrupamento_Reset)
                {
                    item.idAgrupamento = 0;
                    banco.Executa.Update(item);
                    
                }
                banco.Cria_Tabela_Agrupamento(true);
                Int32 idAgrupamento = 0;
                // Groups pending and finished parcels alike by the full address: street, number,
                // postal code, district and complement. Only addresses with more than one parcel
                // form a group, numbered from 1 in postal code, street and number order.
                List<ViewAgrupaEncomendaDTO> ListaEncomendas_Agrupar = banco.Executa.Query<ViewAgrupaEncomendaDTO>("select slogradouro,snumlogr,scep,sbairro,scomplogradouro,count(*) as QtdVolumes  from Encomendas group by slogradouro,snumlogr,scep,sbairro,scomplogradouro having count(*)>1 order by scep,slogradouro,snumlogr");
                foreach (ViewAgrupaEncomendaDTO item in ListaEncomendas_Agrupar)
                {
                    idAgrupamento = idAgrupamento + 1;
                    String slogradouro = item.slogradouro.Trim();
                    String snumlogr = item.snumlogr.Trim();
                    String scomplogradouro = item.scomplogradouro.Trim();
                    String sbairro = item.sbairro.Trim();
                    String scep = item.scep.Trim();

                    // Groups are labelled by their number padded to 3 digits, so group 7 is "GRP
                    // 007". The key joins the five trimmed address parts with spaces.
                    TabelaAgrupaEncomendaDTO Agrupamento = new TabelaAgrupaEncomendaDTO()
                    {
                        IdAgrupamento = idAgrupamento,
                        DescricaoAgrupamento = "GRP " + idAgrupamento.ToString().PadLeft(3, '0'),
                        ChaveAgrupamento = slogradouro + " " + snumlogr + " " + scomplogradouro + " " + sbairro + " " + scep,
                        QtdVolumes = item.QtdVolumes,
                    };
                    banco.Executa.Insert(Agrupamento);

                    // Assigns the new group id to every parcel whose five address fields match
                    // this group's values.
                    List<TabelaEncomendaDTO> ListaEncomendas = banco.Executa.Query<TabelaEncomendaDTO>("select * from Encomendas where slogradouro=? and snumlogr=? and scomplogradouro=? and sbairro=? and scep=?", slogradouro, snumlogr, scomplogradouro, sbairro, scep);
                    foreach (TabelaEncomendaDTO itemEncomenda in ListaEncomendas)
                    {
                        itemEncomenda.idAgrupamento = idAgrupamento;
                        banco.Executa.Update(itemEncomenda);
                    }
                }

                // Parcels left ungrouped are counted under a pseudo-group with Id 0 labelled
                // "S.GRP". For example, 3 parcels at one address and single parcels at two others
                // give GRP 001 with 3 volumes and S.GRP with 2.
                List<TabelaEncomendaDTO> ListaEncomendas_Agrupar_Erro = banco.Executa.Query<TabelaEncomendaDTO>("select * from Encomendas where idAgrupamento=0");
                if (ListaEncomendas_Agrupar_Erro.Count > 0)
                {
                    TabelaAgrupaEncomendaDTO Agrupamento_Erro = new TabelaAgrupaEncomendaDTO()
                    {
                        IdAgrupamento = 0,
                        DescricaoAgrupamento = "S.GRP",
                        ChaveAgrupamento = "",
                        QtdVolumes = ListaEncomendas_Agrupar_Erro.Count(),
                    };
                    banco.Executa.Insert(Agrupamento_Erro);
                }
            }
            catch (Exception Erro)
            {
                Retorno = "Aconteceu um erro no agrupamento: " + Erro.Message;
            }
            return Retorno;
        }


        public String Atribuicao_Consulta_Data()
        {
            // An empty date selects the Atribuicao row with the lowest idatribuicaoconta. After a
            // download this is the only row, since the table is rebuilt each time.
            TabelaAtribuicaoDTO DadosAtribuicao = this.Atribuicao_Consulta_Data(""); //Pegar o último carregado
            if (DadosAtribuicao != null)
            {
                // Converts the stored compact date back to dd/mm/yyyy. Returns "" when no
                // assignment is stored.
                return clsFuncoes.Formata_DataHora(DadosAtribuicao.dtAtribuicao, "dd/mm/yyyy");
            }

            return "";
        }


        public List<TabelaAgrupaEncomendaDTO> Agrupamento_Consulta(String idAgrupamento)
        {
            // Returns null when the query throws. An empty id lists every group, including the
            // "S.GRP" row with id 0 when it exists.
            List<TabelaAgrupaEncomendaDTO> ListaRetorno = null;
            try
            {
                banco.Cria_Tabela_Agrupamento(false);
                if (idAgrupamento != "")
                {
                    ListaRetorno = banco.Executa.Query<TabelaAgrupaEncomendaDTO>("select * from Agrupamento where idAgrupamento=?", idAgrupamento);
                }
                else
                {
                    ListaRetorno = banco.Executa.Query<TabelaAgrupaEncomendaDTO>("select * from Agrupamento order by idAgrupamento");
                }
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro:" + Erro.Message);
            }
            return ListaRetorno;
        }


        public List<ViewAgrupamentoConsumidor> Agrupamento_Consulta_Consumidor_View(String idAgrupamento, string idEncomendaDif)
        {
            List<ViewAgrupamentoConsumidor> ListaRetorno = null;
            try
            {
                banco.Cria_Tabela_Encomenda(false);
                List<object> Parametros = new List<object>() { idAgrupamento };
                // Counts pending parcels per consumer inside one group. Group 0 is excluded by the
                // condition, so passing "0" always yields no rows.
                String SQLGroupPor = "select sdscconsumidor,count(*) as QtdVolumes from Encomendas where idAgrupamento=? and idAgrupamento<>0 and idocorrenciacodigo='0' ";
                if (idEncomendaDif != "")
                {
                    // Optionally leaves out one parcel, for example the one currently open, by
                    // appending the extra condition before the grouping clause.
                    SQLGroupPor = SQLGroupPor + "and idEncomenda<>?";
                    Parametros.Add(idEncomendaDif);
                }
                SQLGroupPor = SQLGroupPor + " group by sdscconsumidor order by sdscconsumidor";

                ListaRetorno = banco.Executa.Query<ViewAgrupamentoConsumidor>(SQLGroupPor, Parametros.ToArray());
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro:" + Erro.Message);
            }
            return ListaRetorno;
        }


        public List<TabelaEncomendaDTO> Agrupamento_Consulta_Encomendas_View(String idAgrupamento, string idEncomendaDif)
        {
            List<TabelaEncomendaDTO> ListaEncomendas = null;
            try
            {
                banco.Cria_Tabela_Encomenda(false);
                List<object> Parametros = new List<object>() { idAgrupamento };
                // Same filter as Agrupamento_Consulta_Consumidor_View but returns the parcel rows
                // themselves, ordered by id. Returns null on error.
                String SQLGroupPor = "select * from Encomendas where idAgrupamento=? and idAgrupamento<>0 and idocorrenciacodigo='0' ";
                if (idEncomendaDif != "")
                {
                    SQLGroupPor = SQLGroupPor + "and idEncomenda<>?";
                    Parametros.Add(idEncomendaDif);
                }
                SQLGroupPor = SQLGroupPor + " order by idEncomenda ";

                ListaEncomendas = banco.Executa.Query<TabelaEncomendaDTO>(SQLGroupPor, Parametros.ToArray());
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro no agrupamento das encomendas: " + Erro.Message);
            }
            return ListaEncomendas;
        }


        public String Agrupamento_Remove_Consumidor(String sdscconsumidor, int qtdVolumes, String idAgrupamento)
        {
            String Retorno = "";
            try
            {
                // Moves one consumer's pending parcels out of their group. Several volumes get a
                // new group of their own, while a single volume goes to group 0.
                int novoIdAgrupamento = 0;

                List<TabelaEncomendaDTO> ListaEncomendas = null;
                banco.Cria_Tabela_Encomenda(false);
                String SQLSelect = "select * from Encomendas where idAgrupamento=? and idAgrupamento=? and sdscconsumidor=? and idocorrenciacodigo='0' order by idEncomenda ";

                ListaEncomendas = banco.Executa.Query<TabelaEncomendaDTO>(SQLSelect, idAgrupamento, idAgrupamento, sdscconsumidor);
                if (ListaEncomendas != null)
                {
                    if (qtdVolumes > 1)
                    {
                        // The new id is the number of Agrupamento rows plus one. The count
                        // includes the S.GRP row when it exists, so with S.GRP and GRP 001 to 003
                        // present the new group is 5, and without S.GRP it is 4.
                        novoIdAgrupamento = this.Agrupamento_Consulta("").Count() + 1;
                        TabelaAgrupaEncomendaDTO novoAgrupamento = new TabelaAgrupaEncomendaDTO()
                        {
                            ChaveAgrupamento = "CONSUMIDOR DESTACADO GRUPO " + idAgrupamento,
                            IdAgrupamento = novoIdAgrupamento,
                            DescricaoAgrupamento = "GRP " + novoIdAgrupamento.ToString().PadLeft(3, '0'),
                            QtdVolumes = qtdVolumes
                        };
                        banco.Executa.Insert(novoAgrupamento);
                    }
                    else
                    {
                        // A single volume returns to group 0. It is then drawn as a point of its
                        // own by Mapa_Retorna_Enderecos.
                        novoIdAgrupamento = 0;
                    }
                    foreach (TabelaEncomendaDTO item in ListaEncomendas)
                    {
                        item.idAgrupamento = novoIdAgrupamento;
                        banco.Executa.Update(item);

                    }
                    // The group they leave counts those volumes no more, so the map shows what is
                    // left in it.
                    banco.Executa.Execute("update Agrupamento set QtdVolumes=QtdVolumes-? where IdAgrupamento=?", ListaEncomendas.Count, idAgrupamento);
                }
            }
            catch (Exception Erro)
            {
                // Errors are returned as a message, not thrown.
                Retorno = "Ocorreu um erro na exclusão do consumidor do grupo, erro:" + Erro.Message;
            }
            return Retorno;
        }




        /// <summary>
        /// Retorna dados da atribuição
        /// </summary>
        /// <returns></returns>
        public TabelaAtribuicaoDTO Atribuicao_Consulta_Data(String dtAtribuicao)
        {
            // Returns null when there is no row or when the query throws.
            TabelaAtribuicaoDTO Atribuicao = null;
            try
            {
                String Select = "";
                List<object> Parametros = new List<object>();
                banco.Cria_Tabela_Atribuicao(false);

                dtAtribuicao = dtAtribuicao.Trim();
                if (dtAtribuicao != "")
                {
                    // The date is converted to the compact form, which is the form written when
                    // the assignment was downloaded, so the equality matches.
                    Select = "select * from Atribuicao where dtatribuicao=? order by idatribuicaoconta limit 1";
                    Parametros.Add(clsFuncoes.Formata_DataHora(dtAtribuicao, "compactadatahora"));
                }
                else
                {
                    Select = "select * from Atribuicao order by idatribuicaoconta limit 1";
                }
                List<TabelaAtribuicaoDTO> ListaDados = banco.Executa.Query<TabelaAtribuicaoDTO>(Select, Parametros.ToArray());
                if (ListaDados.Count > 0)
                {
                    Atribuicao = ListaDados[0];
                }

            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta da data da atribuição:" + Erro.Message);
            }

            return Atribuicao;
        }


        /// <summary>
        /// Consulta encomendas sem agrupamento
        /// </summary>
        /// <returns></returns>
        public List<TabelaEncomendaDTO> Atribuicao_Consulta_Encomendas()
        {
            // Uses the default ordering of the overload, which is by postal code.
            return this.Atribuicao_Consulta_Encomendas("");
        }


        /// <summary>
        /// Consulta encomendas sem agrupamento com ordem definida
        /// </summary>
        /// <returns></returns>
        public List<TabelaEncomendaDTO> Atribuicao_Consulta_Encomendas(String Ordem)
        {
            // Ordem is placed as text after "order by", so it must be a valid column list. An
            // empty value becomes scep. Only parcels with no occurrence (code "0") are returned,
            // and the result is null on error.
            List<TabelaEncomendaDTO> ListaRetorno = null;
            try
            {
                Ordem = Ordem.Trim();
                if (Ordem == "")
                {
                    Ordem = "scep";
                }
                banco.Cria_Tabela_Encomenda(false);
                ListaRetorno = banco.Executa.Query<TabelaEncomendaDTO>("select * from Encomendas where idocorrenciacodigo='0' order by " + Ordem);

            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de atribuições:" + Erro.Message);
            }

            return ListaRetorno;
        }



        /// <summary>
        /// Consulta encomendas e inclui a descrição do grupo
        /// </summary>
        public List<ViewListadeVolumes> Atribuicao_Consulta_Encomendas_View(String Ordem)
        {
            // Returns pending parcels with their group label for the volume list, or null on
            // error. The default order is by postal code and then parcel code.
            List<ViewListadeVolumes> ListaRetorno = null;
            try
            {
                banco.Cria_Tabela_Agrupamento(false);
                banco.Cria_Tabela_Encomenda(false);
                Ordem = Ordem.Trim();
                if (Ordem == "")
                {
                    Ordem = "a.scep,a.scdencomenda";
                }
                String SQLSelect = "";
                SQLSelect += "SELECT a.idencomenda,a.idPedido,a.scdpedidotomador,a.scdencomenda,a.nqtdvolumes,a.scdremessa,a.idordematribuicao,a.scep,a.sdscconsumidor,a.slogradouro,a.snumlogr,a.scomplogradouro,a.sbairro,a.scidade,a.sestado,a.dtrespostaocorrenciaFormatada,a.respostaocorrencia,a.idAgrupamento, b.DescricaoAgrupamento,a.idOrdemEntregaMotorista,a.stelefone,a.sdsctomador ";
                // The left join keeps parcels whose group has no Agrupamento row. Their
                // DescricaoAgrupamento comes back null and is filled in below.
                SQLSelect += "FROM Encomendas a LEFT OUTER JOIN Agrupamento  b ON b.idAgrupamento=a.idAgrupamento ";
                SQLSelect += "WHERE a.idocorrenciacodigo='0' ";
                SQLSelect += "ORDER BY " + Ordem;

                ListaRetorno = banco.Executa.Query<ViewListadeVolumes>(SQLSelect);
                foreach (ViewListadeVolumes objEncomendas in ListaRetorno)
                {
                    objEncomendas.dtrespostaocorrenciaFormatada = objEncomendas.dtrespostaocorrenciaFormatada == null ? "" : objEncomendas.dtrespostaocorrenciaFormatada;
                    // The response and driver-order labels are shown only when a response text or
                    // a driver order is present.
                    objEncomendas.respostaOcorrenciaVisivel = objEncomendas.respostaocorrencia.Trim() == "" ? false : true;
                    objEncomendas.ordenacaoMotoristaVisivel = objEncomendas.idOrdemEntregaMotorista == 0 ? false : true;
                    // With no joined group row, the label is built from the id, so id 0 without an
                    // S.GRP row shows "GRP 000".
                    objEncomendas.DescricaoAgrupamento = objEncomendas.DescricaoAgrupamento == null ? "GRP " + objEncomendas.idAgrupamento.ToString().PadLeft(3, '0') : objEncomendas.DescricaoAgrupamento;
                }

                
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de atribuições:" + Erro.Message);
            }

            return ListaRetorno;
        }



        /// <summary>
        /// Retorna quantidade de transferência pendente
        /// </summary>
        /// <param name="ForcaTransmissao"></param>
        /// <returns></returns>
        public Int32 Transferencia_Pendente_Quantidade(Boolean ForcaTransmissao)
        {
            // Forced mode counts every pending upload without the sync waiting window. This also
            // refreshes clsVG.Quantidade_Transferencia_Pendentes as a side effect.
            return this.Transferencia_Pendente("", ForcaTransmissao).Count();
        }


        /// <summary>
        /// Retorna a cria das encomendas pendentes de transferência, já usando o periodo de espera
        /// </summary>
        /// <returns></returns>
        public List<TabelaEncomendaDTO> Transferencia_Pendente(String idencomenda, Boolean ForcaTransmissao)
        {
            // Lists parcels that still owe the server an occurrence or an image. An empty id lists
            // all of them, otherwise one parcel is checked. The shared pending counter is updated,
            // and the result is null on error.
            String Query = "";
            object[] Parametros = new object[0];
            banco.Cria_Tabela_Encomenda(false);
            clsVG.Quantidade_Transferencia_Pendentes = 0;
            List<TabelaEncomendaDTO> Lista = null;
            try
            {

                // Settling window. Only occurrences recorded more than
                // API_Tempo_Sincronismo_Em_Segundos ago are offered, so a just-recorded occurrence
                // can still be edited. With 300 s, for example, only those older than five minutes
                // qualify.
                DateTime DataMenos = DateTime.Now.AddSeconds(clsVG.API_Tempo_Sincronismo_Em_Segundos * -1); //Pega a data atual e pega menos segundos conforme a variável que controla o sincronismo
                if (ForcaTransmissao) //Como vira pelo forçar transmissão, devolve a data e hora de hoje sem a decremental da variável de sincronismo, significando que as encomendas que forem registradas aqui serão enviadas
                    DataMenos = DateTime.Now; //Não pega pela data forçada

                // Written as yyyyMMddHHmmss, so comparing the strings orders them the same way as
                // comparing the times in dtocorrencia.
                String dtUltimoupload = DataMenos.ToString("yyyyMMddHHmmss");//Hora que foi feito a última atualização do registro
                if (idencomenda == "")
                {
                    // Pending means an occurrence is recorded and either the occurrence itself is
                    // not uploaded, or an image is attached and not uploaded.
                    Query = "select * from Encomendas where idocorrenciacodigo<>'0' and dtocorrencia<'" + dtUltimoupload + "' and(dtuploadocorrencia='' or (dtuploadimagem='' and imagemAtribuida<>'')) order by dtocorrencia";
                }
                else
                {
                    // The single-parcel form has no time window, so one parcel can be sent right
                    // after it is recorded.
                    Query = "select * from Encomendas where idocorrenciacodigo<>'0' and (dtuploadocorrencia='' or (dtuploadimagem='' and imagemAtribuida<>'')) and idencomenda=?";
                    Parametros = new object[] { idencomenda };
                }

                Lista = banco.Executa.Query<TabelaEncomendaDTO>(Query, Parametros);
                clsVG.Quantidade_Transferencia_Pendentes = Lista.Count();
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Ocorreu um erro na leitura das pendências de transmissão, erro:" + Erro.Message);
            }

            return Lista;
        }

        public List<ViewTransferenciaPendenteDTO> Transferencia_Pendente_View(String idencomenda)
        {
            String Query = "";
            object[] Parametros = new object[0];
            banco.Cria_Tabela_Encomenda(false);
            // The view joins the reference tables, so all three tables are ensured first.
            banco.Cria_Tabela_GrauRelacionamento(false);
            banco.Cria_Tabela_Ocorrencia(false);

            List<ViewTransferenciaPendenteDTO> Lista = null;
            try
            {
                if (idencomenda == "")
                {
                    // Uses inner joins against CodigoOcorrencia and GrauRelacionamento. A pending
                    // parcel whose code or relationship id has no matching row there does not
                    // appear in this view.
                    Query = "select a.idencomenda,a.scdencomenda,a.dtuploadocorrencia,a.scep,a.sdscconsumidor,a.dtocorrencia,a.observacaoocorrencia,a.imagemAtribuida,a.errouploadimagem,a.errouploadocorrencia,b.sdscocorrencia,c.sdscGrauRelacionamento from Encomendas a, CodigoOcorrencia b, GrauRelacionamento c where a.idocorrenciacodigo<>'0' and (a.dtuploadocorrencia='' or (a.dtuploadimagem='' and a.imagemAtribuida<>'')) and a.idocorrenciacodigo=b.idocorrenciacodigo and a.idGrauRelacionamento=c.idGrauRelacionamento order by a.dtocorrencia";
                }
                else
                {
                    Query = "select a.idencomenda,a.scdencomenda,a.dtuploadocorrencia,a.scep,a.sdscconsumidor,a.dtocorrencia,a.observacaoocorrencia,a.imagemAtribuida,a.errouploadimagem,a.errouploadocorrencia,b.sdscocorrencia,c.sdscGrauRelacionamento from Encomendas a, CodigoOcorrencia b, GrauRelacionamento c where a.idocorrenciacodigo<>'0' and (a.dtuploadocorrencia='' or (a.dtuploadimagem='' and a.imagemAtribuida<>'')) and a.idocorrenciacodigo=b.idocorrenciacodigo and a.idGrauRelacionamento=c.idGrauRelacionamento and a.idEncomenda=?";
                    Parametros = new object[] { idencomenda };
                }

                Lista = banco.Executa.Query<ViewTransferenciaPendenteDTO>(Query, Parametros);
                foreach (ViewTransferenciaPendenteDTO item in Lista)
                {
                    // Formats the compact occurrence time for display.
                    item.dtocorrencia = clsFuncoes.Formata_DataHora(item.dtocorrencia, "dd/mm/yyyy hh:mm:ss");

                    // Delete is offered only while the occurrence itself is not uploaded. Swapping
                    // the image is offered only after an image upload error, and the thumbnail
                    // only when an image is attached.
                    item.BotaoApaga = item.dtuploadocorrencia.Trim() == "" ? true : false;
                    item.BotaoTroca = item.errouploadimagem.Trim() != "" ? true : false;
                    item.ImagemVisivel = item.imagemAtribuida.Trim() != "" ? true : false;


                }
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta da view de transferências pendentes:" + Erro.Message);
            }

            return Lista;
        }


        /// <summary>
        /// Removes a pending, not yet uploaded occurrence. Returns "" on success or a message, and
        /// never throws.
        /// </summary>
        public String Transferencia_Apaga(String idEncomenda)
        {
            String Erro = "";
            // EXCOCOR deletes the occurrence. When the occurrence's upload error contains "(2)",
            // ARQOCOR archives it instead of returning the parcel to the route.
            String Operacao = "EXCOCOR";
            try
            {
                TabelaEncomendaDTO Encomenda = Encomenda_Consulta(idEncomenda);
                if (Encomenda != null)
                {
                    // Only an occurrence that exists locally and has not reached the server can be
                    // removed.
                    if (Encomenda.dtuploadocorrencia == "" && Encomenda.idocorrenciacodigo != "0")
                    {
                        if (Encomenda.errouploadocorrencia.Contains("(2)"))
                            Operacao = "ARQOCOR";
                        // The action is logged on the server first. The reply is not checked, so
                        // the local change goes ahead even without a response.
                        DorvaLorDAL.Request_Call("atualiza_parceiro_x_encomenda_logmobile", new
                        {
                            Operacao = Operacao,
                            idencomenda = Encomenda.idencomenda,
                            idocorrencia = Encomenda.idocorrencia,
                            Observacao = "dtuploadocorrencia:" + Encomenda.dtuploadocorrencia + " dtuploadimagem:" + Encomenda.dtuploadimagem + " idocorrencia:" + Encomenda.idocorrencia + " idocorrenciacodigo:" + Encomenda.idocorrenciacodigo
                        });

                        // Clears all occurrence data and saves. With EXCOCOR the parcel is back
                        // among the pending deliveries with code "0".
                        Encomenda_Limpa_Dados_Transferencia(Encomenda);
                        if (Operacao == "ARQOCOR")
                        {
                            // Archiving marks both uploads as done now and sets the archived code.
                            // The parcel is then neither pending upload nor on the route.
                            Encomenda.dtuploadocorrencia = clsFuncoes.Agora();
                            Encomenda.dtuploadimagem = clsFuncoes.Agora();

                            Encomenda.idocorrencia = "0";
                            Encomenda.idocorrenciacodigo = clsVG.Ocorrencia_Arquivada;
                            this.Encomenda_Atualiza(Encomenda);
                        }

                    }
                    else
                    {
                        Erro = "A encomenda não está pendente de transmissão, atualize a relação";
                    }
                }
                else
                {
                    Erro = "A encomenda não foi encontrada!";
                }

            }
            catch (Exception ex)
            {
                Erro = "Aconteceu um erro: " + ex.Message;
            }
            return Erro;
        }




        /// <summary>
        /// Faz a transferência dos dados da encomenda para o servidor
        /// </summary>
        /// <returns></returns>
        public async Task<String> Transferencia_Executa(String idencomenda, Boolean ForcaAtualizacao)
        {
            // Returns "" on success, otherwise a message. Errors are reported through the return
            // value and never thrown.
            string retorno = "";
            int contadorSemRetorno = 0; //Conta o número de envios sem retorno do servidor
            int contadorErroimagem = 0; //Conta o número de imagens com erro no upload
            Boolean Permite = true;
            try
            {
                if (Acesso.Hash != "")
                {
                    DateTime UltimaTransferencia = DateTime.Now;
                    // Without ForcaAtualizacao the call obeys the transfer interval. With it, the
                    // interval is ignored and the timestamp is restamped at once.
                    if (!ForcaAtualizacao)
                    {
                        if (UltimaTransferencia.Subtract(clsVG.API_Ultima_Transferencia).TotalSeconds >= clsVG.API_Tempo_Transferencia_Em_Segundos) //Se passou o tempo
                            clsVG.API_Ultima_Transferencia = UltimaTransferencia;
                        else
                            Permite = false;
                    }
                    else
                        clsVG.API_Ultima_Transferencia = UltimaTransferencia;

                    if (Permite)
                    {
                        // Shared busy flag, so only one transfer runs at a time across callers.
                        if (clsVG.API_Transferencia_Execucao) //Se tiver em execução a transferência não faz assim para não repetir a função
                        {
                            Permite = false;
                            retorno = "A transferência já está em execução!";
                        }
                    }

                    if (Permite)
                    {
                        clsVG.API_Transferencia_Execucao = true;
                        
                        // Forced runs also skip the settling window when choosing parcels.
                        List<TabelaEncomendaDTO> ListaTransferencia = this.Transferencia_Pendente(idencomenda, ForcaAtualizacao);
                        if (ListaTransferencia.Count > 0)
                        {
                            foreach (TabelaEncomendaDTO item in ListaTransferencia)
                            {
                                String RetornoServidor = "";
                                String RetornoServidorImagem = "";
                                String JsonRetorno;
                                String DataHoraOcorrencia = clsFuncoes.Formata_DataHora(item.dtocorrencia, "dd/mm/yyyy hh:mm:ss");
                                String ImagemAtribuida = item.imagemAtribuida;
                                ImagemAtribuida = ImagemAtribuida == null ? "" : ImagemAtribuida;

                                // Each parcel goes through up to two steps. The occurrence is sent
                                // only if it is not uploaded yet, and the image step below can run
                                // for parcels whose occurrence was sent earlier.
                                if (item.dtuploadocorrencia == "")
                                {
                                    JsonRetorno = DorvaLorDAL.Request_Call("Manipula_parceiro_x_encomenda_x_ocorrencia_cadastro_Novo", new
                                    {
                                        idencomenda = item.idencomenda,
                                        idatribuicaoconta = item.idatribuicaoconta,
                                        idocorrenciacodigo = item.idocorrenciacodigo,
                                        dtocorrencia = DataHoraOcorrencia,
                                        observacaoocorrencia = item.observacaoocorrencia,
                                        latitude = item.latitude,
                                        longitude = item.longitude,
                                        imagemAtribuida = (ImagemAtribuida != "") ? "P" : "N"
                                    });
                                    if (JsonRetorno != "")
                                    {
                                        ApiRetornoDTO ApiRetorno = new ApiRetornoDTO();
                                        ApiRetorno = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonRetorno);
                                        if (ApiRetorno.Erro_execucao == "")
                                        {
                                            RetornoOcorrenciaDTO[] Lista = JsonConvert.DeserializeObject<RetornoOcorrenciaDTO[]>(ApiRetorno.table.ToString());
                                            // On success the server's idocorrencia is stored. The
                                            // image registration and the logs below refer to it.
                                            if (Lista[0].ret == "0")
                                            {
                                                item.dtuploadocorrencia = clsFuncoes.Agora();
                                                item.idocorrencia = Lista[0].idocorrencia;
                                            }
                                            else
                                            {
                                                RetornoServidor = Lista[0].msg;
                                            }
                                        }
                                        else
                                        {
                                            RetornoServidor = ApiRetorno.Erro_execucao;
                                        }

                                    }
                                    else
                                    {
                                        RetornoServidor = "Sem retorno do servidor!";
                                        // Counts parcels whose occurrence call got no reply at
                                        // all. This count drives the offline message at the end.
                                        contadorSemRetorno++; // Contador do número de vezes que não fez conexão com o servidor
                                    }

                                    // Failures are logged on the server and kept on the parcel as
                                    // "dd/mm/yyyy hh:mm:ss - message". The row is saved in both
                                    // cases.
                                    if (RetornoServidor != "")
                                    {
                                        JsonRetorno = DorvaLorDAL.Request_Call("atualiza_parceiro_x_encomenda_logmobile", new
                                        {
                                            Operacao = "SENDOCOR",
                                            idencomenda = item.idencomenda,
                                            idocorrencia = item.idocorrencia,
                                            Observacao = RetornoServidor
                                        });
                                        item.errouploadocorrencia = clsFuncoes.Formata_DataHora(clsFuncoes.Agora(), "dd/mm/yyyy hh:mm:ss") + " - " + RetornoServidor;

                                    }
                                    this.Encomenda_Atualiza(item);
                                }

                                // The image step runs when this pass produced no occurrence error,
                                // including when the occurrence was already uploaded, and an image
                                // is attached.
                                if (RetornoServidor == "" && ImagemAtribuida != "")//Transferiu a ocorrência sem erro e agora scontinua na imagem se tiver
                                {
                                    // The file is named after the parcel id padded to 12 digits,
                                    // so parcel 4567 uploads as "000000004567.jpg". An empty
                                    // result means the upload succeeded.
                                    RetornoServidorImagem = await DorvaLorDAL.ExecutaUploadImagemAsync(ImagemAtribuida, item.idencomenda.ToString().PadLeft(12, '0') + ".jpg");
                                    if (RetornoServidorImagem == "")
                                    {
                                        // After the upload the image is registered against the
                                        // occurrence. Only ret "0" sets dtuploadimagem; any other
                                        // result leaves it empty so the image stays pending.
                                        JsonRetorno = DorvaLorDAL.Request_Call("atualiza_parceiro_x_encomenda_x_imagem", new
                                        {
                                            status = "REGISTRA",
                                            idencomenda = item.idencomenda,
                                            idocorrencia = item.idocorrencia
                                        });
                                        if (JsonRetorno != "")
                                        {
                                            ApiRetornoDTO Json_Retorno_Primario = new ApiRetornoDTO();
                                            Json_Retorno_Primario = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonRetorno);

                                            if (Json_Retorno_Primario.Erro_execucao == "")
                                            {
                                                ApiRetornoPadraoDTO[] Lista = JsonConvert.DeserializeObject<ApiRetornoPadraoDTO[]>(Json_Retorno_Primario.table.ToString());
                                                if (Lista[0].ret == "0")
                                                {
                                                    item.dtuploadimagem = clsFuncoes.Agora();
                                                }
                                                else
                                                {
                                                    RetornoServidorImagem = Lista[0].msg;
                                                }
                                            }
                                            else
                                            {
                                                RetornoServidorImagem = Json_Retorno_Primario.Erro_execucao;
                                            }


                                        }
                                        else
                                        {
                                            RetornoServidorImagem = "Sem retorno do servidor no registro da imagem!";
                                        }
                                        

                                    }
                                    else
                                    {
                                        // Counted as an image failure for the final message. The
                                        // non-empty upload result is also logged below.
                                        contadorErroimagem++;
                                    }

                                    if (RetornoServidorImagem != "")
                                    {
                                        JsonRetorno = DorvaLorDAL.Request_Call("atualiza_parceiro_x_encomenda_logmobile", new
                                        {
                                            Operacao = "SENDIMG",
                                            idencomenda = item.idencomenda,
                                            idocorrencia = item.idocorrencia,
                                            Observacao = RetornoServidorImagem
                                        });
                                        item.errouploadimagem = clsFuncoes.Formata_DataHora(clsFuncoes.Agora(), "dd/mm/yyyy hh:mm:ss") + " - " + RetornoServidorImagem;
                                    }
                                    this.Encomenda_Atualiza(item);
                                }

                            }
                            // The offline message appears only when every parcel in the list got
                            // no reply. Parcels that skipped the occurrence step never add to the
                            // count, so a mixed batch does not trigger it.
                            if (contadorSemRetorno == ListaTransferencia.Count)//Caso tenha falhado todas as tentativas de transferência mostra mensagem
                            {
                                retorno = "O sistema está off-line no momento da transmissão!";
                            }
                            else if (contadorErroimagem != 0)
                            {
                                // Reports how many image uploads failed in this pass.
                                retorno = "Não foi possível subir " + contadorErroimagem + " imagen(s) por causa do tamanho. Baixe a resolução e tente novamente";
                            }
                        }
                        else
                        {
                            retorno = "Não existe ocorrência pendente de tramissão!";
                        }
                        clsVG.API_Ultima_Transferencia = DateTime.Now;
                        // Restamped and released only when this call took the flag. A call refused
                        // because of the throttle or the busy flag changes neither.
                        clsVG.API_Transferencia_Execucao = false; //Libera a variável para o outro processo poder ser executado
                    }
                }
                else
                {
                    retorno = "Será necessário logar novamente para transmitir as ocorrências!";
                }
                
            }
            catch (Exception Erro)
            {
                retorno = "Aconteceu um erro: " + Erro.Message;
                // After an exception the flag is released, but the timestamp is not restamped.
                clsVG.API_Transferencia_Execucao = false;
            }
            return retorno;
        }


        public void Encomenda_Atualiza(TabelaEncomendaDTO Encomenda)
        {
            // Writes the whole row back by its key. There is no try here, so errors go to the
            // caller.
            banco.Executa.Update(Encomenda);
        }


        /// <summary>
        /// Consulta e devolve encomenda pela chave
        /// </summary>
        /// <param name="idEncomenda"></param>
        /// <returns></returns>
        public TabelaEncomendaDTO Encomenda_Consulta(string idEncomenda)
        {
            // Returns the parcel with that id, or null when none exists or the query fails.
            banco.Cria_Tabela_Encomenda(false);
            List<TabelaEncomendaDTO> Lista = null;
            TabelaEncomendaDTO RetObjeto = null;
            try
            {
                Lista = banco.Executa.Query<TabelaEncomendaDTO>("select * from Encomendas where idEncomenda=?", idEncomenda);
                if (Lista.Count > 0)
                {
                    RetObjeto = Lista[0];
                }
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de ecomendas:" + Erro.Message);
            }
            return RetObjeto;
        }


        /// <summary>
        /// Consulta e devolve lista de encomendas pela condição
        /// </summary>
        /// <param name="Condicao"></param>
        /// <returns></returns>
        public List<TabelaEncomendaDTO> Encomenda_Consulta_Lista(string Condicao)
        {
            // Condicao is inserted as raw SQL after "where". An empty value returns every parcel
            // ordered by id, and the result is null on error.
            banco.Cria_Tabela_Encomenda(false);
            List<TabelaEncomendaDTO> Lista = null;
            try
            {
                String sql = "select * from Encomendas ";
                if (Condicao != "")
                {
                    sql = sql + " where " + Condicao + " ";
                }
                sql = sql + " order by idEncomenda";

                Lista = banco.Executa.Query<TabelaEncomendaDTO>(sql);
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta da lista de encomendas:" + Erro.Message);
            }
            return Lista;
        }


        /// <summary>
        /// Consulta e devolve encomenda pelo código de barras
        /// </summary>
        /// <param name="sencomendacodbarras"></param>
        /// <returns></returns>
        public TabelaEncomendaDTO Encomenda_Consulta_Codigo_Barras(string sencomendacodbarras)
        {
            banco.Cria_Tabela_Encomenda(false);
            List<TabelaEncomendaDTO> Lista = null;
            TabelaEncomendaDTO RetObjeto = null;
            try
            {
                Lista = banco.Executa.Query<TabelaEncomendaDTO>("select * from Encomendas where sencomendacodbarras=?", sencomendacodbarras);
                // A parcel is returned only when the barcode matches exactly one row. No match, or
                // several, gives null.
                if (Lista.Count == 1)
                {
                    RetObjeto = Lista[0];
                }
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de ecomendas:" + Erro.Message);
            }
            return RetObjeto;
        }


        /// <summary>
        /// Remove registros de outras transações transfíveis
        /// </summary>
        /// <param name="Encomenda"></param>
        private void Encomenda_Limpa_Dados_Transferencia(TabelaEncomendaDTO Encomenda)
        {
            // Resets every occurrence, upload and response field to its "not set" value, "0" or
            // "", and saves immediately. The parcel becomes pending delivery again with no trace
            // of earlier transfers.
            Encomenda.latitude = "0";
            Encomenda.longitude = "0";
            Encomenda.idocorrenciacodigo = "0";
            Encomenda.dtocorrencia = "";
            Encomenda.imagemAtribuida = "";
            Encomenda.errouploadimagem = "";
            Encomenda.errouploadocorrencia = "";
            Encomenda.dtuploadocorrencia = "";
            Encomenda.dtuploadimagem = "";
            Encomenda.observacaoocorrencia = "";
            Encomenda.idGrauRelacionamento = "0";
            Encomenda.dtrespostaocorrencia = "";
            Encomenda.respostaocorrencia = "";
            Encomenda.dtleiturarespostaocorrencia = "";
            Encomenda.dtuploadrespostaocorrencialeitura = "";
            Encomenda.dtdownloadrespostaocorrencia = "";
            this.Encomenda_Atualiza(Encomenda);
        }


        /// <summary>
        /// Consulta grau de relacionamento
        /// </summary>
        /// <param name="Ordem"></param>
        /// <returns></returns>
        public List<TabelaGrauRelacionamentoDTO> GrauRelacionamento_Consulta(String Ordem)
        {
            // Ordem is placed after "order by" as text. An empty value sorts by id, and the result
            // is null on error.
            Ordem = Ordem.Trim();
            if (Ordem == "")
            {
                Ordem = "idGrauRelacionamento";
            }


            banco.Cria_Tabela_GrauRelacionamento(false);
            List<TabelaGrauRelacionamentoDTO> ListaRetorno = null;
            try
            {
                ListaRetorno = banco.Executa.Query<TabelaGrauRelacionamentoDTO>("select * from GrauRelacionamento order by " + Ordem);
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de grau de relacionamento:" + Erro.Message);
            }

            return ListaRetorno;
        }



        public List<TabelaCodigoOcorrenciaDTO> CodigoOcorrencia_Consulta(String TipoConsulta)
        {
            List<TabelaCodigoOcorrenciaDTO> ListaRetorno = null;
            try
            {
                // The type is matched after trimming and lower-casing. Each branch returns only
                // active codes (ssituacao 'A'). "sucesso" keeps only code 99 and "insucesso" keeps
                // every other code.
                TipoConsulta = TipoConsulta.Trim().ToLower();
                String Select = "";

                if (TipoConsulta == "todos")
                {
                    Select = "select * from CodigoOcorrencia where ssituacao='A' order by idocorrenciacodigo";
                }
                else if (TipoConsulta == "insucesso")
                {
                    Select = "select * from CodigoOcorrencia where ssituacao='A' and idOcorrenciacodigo<>99 order by idocorrenciacodigo";
                }
                else if (TipoConsulta == "sucesso")
                {
                    Select = "select * from CodigoOcorrencia where ssituacao='A' and idOcorrenciacodigo=99 order by idocorrenciacodigo";
                }

                banco.Cria_Tabela_Ocorrencia(false);
                ListaRetorno = banco.Executa.Query<TabelaCodigoOcorrenciaDTO>(Select);
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de código de ocorrencia:" + Erro.Message);
            }

            // Returns null if the query throws.
            return ListaRetorno;
        }


        /// <summary>
        /// Registra a posição do motorista no GPS para um espelhamento utilizado pelo cliente para ver a posição do expresso no mapa
        /// </summary>
        /// <param name="RegistraPosicao"></param>
        public async Task Registra_Posicao_CelularAsync(Boolean RegistraPosicao)
        {
            string SQL;
            // At most 10 GPS rows are kept, and at most 10 are sent per call.
            int LimiteTransferencia = 10;
            int contador = 0;
            try
            {
                
                // The position is read even when RegistraPosicao is false. In that case nothing
                // else happens.
                TabelaLocalizacaoDTO Localizacao = await DorvaLorDAL.PegaLocalizacao(true);

                String Datahora = Localizacao.dtregistro;
                Datahora = clsFuncoes.Formata_DataHora(Datahora, "dd/mm/yyyy hh:mm:ss");

                String RetornoServidor = "";
                banco.Cria_Tabela_GPS(false);
                // The new position is stored first, so it is sent in this call or kept for a later
                // one.
                if (RegistraPosicao) //Grava uma posição para enviar
                {
                    TabelaRegistroGPS Posicao = new TabelaRegistroGPS()
                    {
                        Data = Datahora,
                        Latitude = Localizacao.Latitude,
                        Longitude = Localizacao.Longitude,
                        Erro = Localizacao.Erro
                    };
                    banco.Executa.Insert(Posicao);
                    SQL = "select * from RegistroGPS order by id desc"; //Inverte
                    List<TabelaRegistroGPS> Lista = banco.Executa.Query<TabelaRegistroGPS>(SQL);

                    // Keeps only the newest 10 rows. The list is newest first, so every row after
                    // the tenth is deleted; with 13 rows, the 3 oldest go.
                    if (Lista.Count > LimiteTransferencia) //Garante que os registros do GPS só serão enviádos caso tenha mais que X registros, provavelmente no mínimo off-line está acima disso
                    {
                        foreach (TabelaRegistroGPS RegistroExcluir in Lista)
                        {
                            contador++;
                            if (contador > LimiteTransferencia) //Exclui os registros antes de começar a transferência, em caso de falha no envio o registro continua no banco
                            {
                                banco.Executa.Delete(RegistroExcluir);
                            }
                        }
                    }

                    SQL = "select * from RegistroGPS order by id"; //Volta na ordem
                    contador = 0;
                    // Sends the oldest row first and deletes each one once a non-empty reply comes
                    // back. The first empty reply stops the loop, and the remaining rows wait for
                    // the next call.
                    foreach (TabelaRegistroGPS item in banco.Executa.Query<TabelaRegistroGPS>(SQL)) //Percorre sempre do primeiro ao último
                    {
                        contador++;
                        //Transfere com tratamento de erro caso de falha a quantidade de erros aceitáveis, limita em 10 vezes conforme a constante

                        RetornoServidor = DorvaLorDAL.Request_Call("registro_gps", new
                        {
                            latitude = item.Latitude,
                            longitude = item.Longitude,
                            datahora = item.Data,
                            erro = item.Erro
                        });

                        if (RetornoServidor != "") //Se retornou algo do servidor então o registro será excluido
                        {
                            banco.Executa.Delete(item);
                        }
                        else//Sai do looping porque o servidor está fora
                        {
                            break;
                        }

                        // Caps one call at 10 sends even when all of them succeed.
                        if (contador >= LimiteTransferencia) //Se passou do número de tentativas de erro em sequência sai do loop
                        {
                            break;
                        }
                    }
                }


            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro no registro do GPS:" + Erro.Message);
            }
        }


        public List<ViewExtratoMotoristaSintetico> Extrato_Consulta_Sintetico(String dtPagamento)
        {
            // Summary statement for the period in dtPagamento. Every failure path throws with a
            // user-readable message.
            List<ViewExtratoMotoristaSintetico> Retorno = new List<ViewExtratoMotoristaSintetico>();
            try
            {
                if (Acesso.Hash != "")
                {

                    string JsonRetorno = DorvaLorDAL.Request_Call("Pagamento_Consulta_Extrato_Entregador", new { idPagamentoMotorista = "0", funcao = "SINTETICO", mesAno = dtPagamento, idPagamento = "" });
                    if (JsonRetorno != "")
                    {
                        ApiRetornoDTO Json_Retorno_Primario = new ApiRetornoDTO();
                        Json_Retorno_Primario = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonRetorno);

                        if (Json_Retorno_Primario.Erro_execucao == "")
                        {
                            ViewExtratoMotoristaSintetico[] Lista = JsonConvert.DeserializeObject<ViewExtratoMotoristaSintetico[]>(Json_Retorno_Primario.table.ToString());
                            if (Lista.Length != 0)
                            {
                                // A first row with ret other than "0" carries the server's
                                // message. Otherwise every row is returned unchanged.
                                if (Lista[0].ret != "0")
                                {
                                    throw new Exception(Lista[0].msg);
                                }
                                foreach (ViewExtratoMotoristaSintetico item in Lista)
                                {
                                    Retorno.Add(item);
                                }
                            }
                            else
                            {
                                throw new Exception("Nenhuma informação encontrada nessa data!");
                            }
                        }
                        else
                        {
                            throw new Exception("Aconteceu um erro: " + Json_Retorno_Primario.Erro_execucao);
                        }


                    }
                    else
                    {
                        throw new Exception("Retorno inválido!");
                    }
                }
                else
                {
                    throw new Exception("Será necessário logar novamente para consultar o extrato!");
                }

            }
            catch (Exception Erro)
            {
                throw new Exception(Erro.Message);
            }

            return Retorno;
        }


        public List<ViewExtratoMotoristaAnalitico> Extrato_Consulta_Analitico(String dtPagamento, String id)
        {
            // Detailed statement for one payment id, read the same way as the summary statement.
            List<ViewExtratoMotoristaAnalitico> Retorno = new List<ViewExtratoMotoristaAnalitico>();
            try
            {
                if (Acesso.Hash != "")
                {

                    string JsonRetorno = DorvaLorDAL.Request_Call("Pagamento_Consulta_Extrato_Entregador", new { idPagamentoMotorista = id, funcao = "ANALITICO", mesAno = dtPagamento, idPagamento = "" });
                    if (JsonRetorno != "")
                    {
                        ApiRetornoDTO Json_Retorno_Primario = new ApiRetornoDTO();
                        Json_Retorno_Primario = JsonConvert.DeserializeObject<ApiRetornoDTO>(JsonRetorno);

                        if (Json_Retorno_Primario.Erro_execucao == "")
                        {
                            ViewExtratoMotoristaAnalitico[] Lista = JsonConvert.DeserializeObject<ViewExtratoMotoristaAnalitico[]>(Json_Retorno_Primario.table.ToString());
                            if (Lista.Length != 0)
                            {
                                if (Lista[0].ret != "0")
                                {
                                    throw new Exception(Lista[0].msg);
                                }
                                foreach (ViewExtratoMotoristaAnalitico item in Lista)
                                {
                                    Retorno.Add(item);
                                }
                            }
                            else
                            {
                                throw new Exception("Nenhuma informação encontrada nessa data!");
                            }
                        }
                        else
                        {
                            throw new Exception("Aconteceu um erro: " + Json_Retorno_Primario.Erro_execucao);
                        }


                    }
                    else
                    {
                        throw new Exception("Retorno inválido!");
                    }
                }
                else
                {
                    throw new Exception("Será necessário logar novamente para consultar o extrato!");
                }

            }
            catch (Exception Erro)
            {
                throw new Exception(Erro.Message);
            }

            return Retorno;
        }


        public List<TabelaEncomendaDTO> Mapa_Retorna_Encomendas_Pendentes_Sem_Ordenacao()
        {
            try
            {
                // Pending parcels with no driver-defined order, by id. Returns null on error.
                String SelectBuscaLocal = "select * from Encomendas where idocorrenciacodigo='0' and idOrdemEntregaMotorista=0";
                SelectBuscaLocal = SelectBuscaLocal + " order by idencomenda";
                return banco.Executa.Query<TabelaEncomendaDTO>(SelectBuscaLocal);
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta de volumes pendentes sem ordenação:" + Erro.Message);
            }
            return null;
        }



        public Boolean Mapa_Encomendas_Ordenadas_pela_API()
        {
            Boolean RetEncomendaOrdenadaAPI = false;
            try
            {
                String SelectBuscaLocal = "select * from Encomendas where idocorrenciacodigo='0' and idOrdemEntregaMotorista<>0";
                // True when at least one pending parcel has a driver-defined order. The map then
                // uses that order for its labels.
                RetEncomendaOrdenadaAPI = banco.Executa.Query<TabelaEncomendaDTO>(SelectBuscaLocal).Count() > 0 ? true : false;
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta volumes ordernados pela API:" + Erro.Message);
            }
            return RetEncomendaOrdenadaAPI;
        }


        public List<TabelaEncomendaDTO> Mapa_Retorna_Encomendas_Pendentes_Pela_LatLon(string latitudeEndereco, String longitudeEndereco)//Lista de entrega por endereço
        {
            try
            {
                List<object> Parametros = new List<object>();
                String SelectBuscaLocal = "select * from Encomendas where idocorrenciacodigo='0' ";
                // The coordinates are compared as stored text, so they must match exactly. Passing
                // an empty value for either lists every pending parcel.
                if (latitudeEndereco != "" && longitudeEndereco != "")
                {
                    SelectBuscaLocal = SelectBuscaLocal + " and latitudeEndereco=? and longitudeEndereco=? ";
                    Parametros.Add(latitudeEndereco);
                    Parametros.Add(longitudeEndereco);
                }
                SelectBuscaLocal = SelectBuscaLocal + " order by idencomenda";
                return banco.Executa.Query<TabelaEncomendaDTO>(SelectBuscaLocal, Parametros.ToArray());
            }
            catch (Exception Erro)
            {
                Console.WriteLine("Erro na consulta volumes pendentes pela latlon:" + Erro.Message);
            }
            return null;
        }


        /// <summary>
        /// Retorna todos os enderecos pendentes de entrega
        /// </summary>
        /// <returns></returns>
        public List<ViewEnderecosMapaDTO> Mapa_Retorna_Enderecos(out String Erro, out Boolean rotaOtimizada)
        {
            // Builds the map points for pending parcels that have coordinates: one point per
            // ungrouped parcel and one per group. Errors come back through Erro together with an
            // empty list.
            List<ViewEnderecosMapaDTO> ListaRetorno = new List<ViewEnderecosMapaDTO>();
            List<ViewEnderecosMapaDTO> ListaRetornoOrdenada = new List<ViewEnderecosMapaDTO>();
            // The out flag is set before the try, so callers receive it even when the list is
            // empty.
            rotaOtimizada = this.Mapa_Encomendas_Ordenadas_pela_API();
            Erro = "";
            String SelectBuscaLocal = "";
            try
            {
                //Recupera encomendas sem agrupamento
                SelectBuscaLocal = "select * from Encomendas where idAgrupamento=0 and latitudeEndereco<>'0' and longitudeEndereco<>'0' and idocorrenciacodigo='0'";
                if (!rotaOtimizada)
                {
                    SelectBuscaLocal = SelectBuscaLocal + " order by idordematribuicao";
                }
                else
                {
                    SelectBuscaLocal = SelectBuscaLocal + " order by idOrdemEntregaMotorista";
                }

                List<TabelaEncomendaDTO> ListaEncomendaSemAgrupamento = banco.Executa.Query<TabelaEncomendaDTO>(SelectBuscaLocal);
                if (ListaEncomendaSemAgrupamento.Count > 0)
                {
                    foreach (TabelaEncomendaDTO item in ListaEncomendaSemAgrupamento)
                    {
                        String sdescricao = item.sdscconsumidor;
                        if (rotaOtimizada)
                        {
                            // With a driver order, the label is prefixed with its position, such
                            // as "(3) " before the consumer name.
                            sdescricao = "(" + item.idOrdemEntregaMotorista.ToString() + ") " + sdescricao;
                        }
                        ListaRetorno.Add(new ViewEnderecosMapaDTO()
                        {
                            sdescricao = sdescricao,
                            idordematribuicao = item.idordematribuicao,
                            latitudeMapa = Double.Parse(item.latitudeEndereco, CultureInfo.InvariantCulture),
                            longitudeMapa = Double.Parse(item.longitudeEndereco, CultureInfo.InvariantCulture),
                            sbairro = item.sbairro,
                            scep = item.scep,
                            scidade = item.scidade,
                            scomplogradouro = item.scomplogradouro,
                            sestado = item.sestado,
                            slogradouro = item.slogradouro,
                            snumlogr = item.snumlogr,
                            QtdVolumes = 1,
                            idordemRealEntrega = 0,
                            latitudeEndereco = item.latitudeEndereco,
                            longitudeEndereco = item.longitudeEndereco
                        });
                    }
                }

                // One point per real group, placed at its first geocoded pending parcel in
                // assignment order. A group with none of those gets no point.
                List<TabelaAgrupaEncomendaDTO> ListaEncomendaComAgrupamento = banco.Executa.Query<TabelaAgrupaEncomendaDTO>("select * from Agrupamento where idAgrupamento<>0 order by idAgrupamento");
                if (ListaEncomendaComAgrupamento.Count > 0)
                {
                    foreach (TabelaAgrupaEncomendaDTO itemComAgrupamento in ListaEncomendaComAgrupamento)
                    {
                        List<TabelaEncomendaDTO> ListaEncomendaParaBuscarEndereco = banco.Executa.Query<TabelaEncomendaDTO>("select * from Encomendas where idAgrupamento=" + itemComAgrupamento.IdAgrupamento.ToString() + " and latitudeEndereco<>'0' and longitudeEndereco<>'0' and idocorrenciacodigo='0' order by idordematribuicao limit 1");
                        if (ListaEncomendaParaBuscarEndereco.Count > 0)
                        {
                            // The group label shows the volume count kept on the group row, not a
                            // count of the rows still pending.
                            string sdescricao = itemComAgrupamento.QtdVolumes.ToString() + " volume(s)";
                            if (rotaOtimizada)
                            {
                                sdescricao = "(" + ListaEncomendaParaBuscarEndereco[0].idOrdemEntregaMotorista.ToString() + ") " + sdescricao;
                            }

                            ListaRetorno.Add(new ViewEnderecosMapaDTO()
                            {
                                sdescricao = sdescricao,
                                idordematribuicao = ListaEncomendaParaBuscarEndereco[0].idordematribuicao,
                                latitudeMapa = Double.Parse(ListaEncomendaParaBuscarEndereco[0].latitudeEndereco, CultureInfo.InvariantCulture),
                                longitudeMapa = Double.Parse(ListaEncomendaParaBuscarEndereco[0].longitudeEndereco, CultureInfo.InvariantCulture),
                                sbairro = ListaEncomendaParaBuscarEndereco[0].sbairro,
                                scep = ListaEncomendaParaBuscarEndereco[0].scep,
                                scidade = ListaEncomendaParaBuscarEndereco[0].scidade,
                                scomplogradouro = ListaEncomendaParaBuscarEndereco[0].scomplogradouro,
                                sestado = ListaEncomendaParaBuscarEndereco[0].sestado,
                                slogradouro = ListaEncomendaParaBuscarEndereco[0].slogradouro,
                                snumlogr = ListaEncomendaParaBuscarEndereco[0].snumlogr,
                                QtdVolumes = itemComAgrupamento.QtdVolumes,
                                idordemRealEntrega = 0,
                                latitudeEndereco = ListaEncomendaParaBuscarEndereco[0].latitudeEndereco,
                                longitudeEndereco = ListaEncomendaParaBuscarEndereco[0].longitudeEndereco
                            }
                            );
                        }

                    }
                }


                if (ListaRetorno.Count > 0)
                {
                    // The final list is always ordered by assignment order, even when the route is
                    // optimised.
                    var Lista = from p in ListaRetorno
                                orderby p.idordematribuicao
                                select p;

                    int idordemRealEntrega = 0;
                    foreach (var c in Lista)
                    {
                        // Numbers the points from 1 in that order. Points with idordematribuicao
                        // 7, 2 and 5, for example, get 1, 2 and 3 as 2, 5 and 7.
                        c.idordemRealEntrega = ++idordemRealEntrega;
                        ListaRetornoOrdenada.Add(c);
                    }
                }
                else
                {
                    // An empty result becomes the message returned in Erro.
                    throw new Exception("Não existe endereços com geocodificação para exibir!");
                }

            }
            catch (Exception ex)
            {
                Erro = "Algo deu errado no mapa: " + ex.Message;
            }
            return ListaRetornoOrdenada;
        }


        // Calcula o centro da região formada pelos pontos que serão exibidos no mapa
        public ViewRegiaoeDistancia Mapa_Calcula_Regiao_e_Distancia(List<ViewEnderecosMapaDTO> listadeEnderecos)
        {
            // Defaults used when the list gives no usable bounds: a 3000 m span and no centre.
            ViewRegiaoeDistancia Distancia = new ViewRegiaoeDistancia()
            {
                DistanciaEmMetros = 3000,
                Latitude = 0,
                Longitude = 0
            };
            // Lower limit of the span, so that a single point or a tight cluster still shows a
            // sensible area.
            double MenordistanciaEmMetros = 800;
            try
            {
                double Latitude_Menor = 0;
                double Longitude_Menor = 0;
                double Latitude_Maior = 0;
                double Longitude_Maior = 0;
                double Latitude_Centro = 0;
                double Longitude_Centro = 0;
                double Distancia_em_Metros = 0;

                // Starts the bounding box at the first point. An empty list throws here, the
                // exception is swallowed, and the fallback below takes over.
                Latitude_Menor = listadeEnderecos[0].latitudeMapa;
                Longitude_Menor = listadeEnderecos[0].longitudeMapa;
                Latitude_Maior = listadeEnderecos[0].latitudeMapa;
                Longitude_Maior = listadeEnderecos[0].longitudeMapa;

                foreach (ViewEnderecosMapaDTO item in listadeEnderecos)
                {
                    if (item.latitudeMapa < Latitude_Menor)
                        Latitude_Menor = item.latitudeMapa;
                    if (item.longitudeMapa < Longitude_Menor)
                        Longitude_Menor = item.longitudeMapa;

                    if (item.latitudeMapa > Latitude_Maior)
                        Latitude_Maior = item.latitudeMapa;
                    if (item.longitudeMapa > Longitude_Maior)
                        Longitude_Maior = item.longitudeMapa;
                }

                // The centre is the middle of the bounding box, not the average of the points.
                Latitude_Centro = (Latitude_Menor + Latitude_Maior) / 2;
                Longitude_Centro = (Longitude_Menor + Longitude_Maior) / 2;

                var coordMenor = new GeoCoordinate(Latitude_Menor, Longitude_Menor);
                var coordMaior = new GeoCoordinate(Latitude_Maior, Longitude_Maior);
                // The span is the great-circle distance in metres between the box's south-west and
                // north-east corners. For example, a single point gives 0, which is raised to 800.
                Distancia_em_Metros = coordMenor.GetDistanceTo(coordMaior);

                Distancia.Latitude = Latitude_Centro;
                Distancia.Longitude = Longitude_Centro;
                Distancia.DistanciaEmMetros = Distancia_em_Metros;

                if (Distancia.DistanciaEmMetros < MenordistanciaEmMetros)
                    Distancia.DistanciaEmMetros = MenordistanciaEmMetros;
            }
            catch
            { }

            // A zero centre falls back to the driver's last known position from clsVG. Its strings
            // are parsed with the current culture.
            if (Distancia.Latitude == 0 || Distancia.Longitude == 0) //Tratamento de erro para não centralizar o mapa no Brasil e sim no motorista
            {
                Distancia.Latitude = Double.Parse(clsVG.LatitudeAtual);
                Distancia.Longitude = Double.Parse(clsVG.LongitudeAtual);

                // The tight 800 m span is used only when that position is known. Otherwise the
                // 3000 m default is kept.
                if (Distancia.Latitude != 0 && Distancia.Longitude != 0)
                    Distancia.DistanciaEmMetros = MenordistanciaEmMetros;
            }

            return Distancia;
        }

    }
}
