/*
 * Talks to a remote JSON API and reads device state for the app. A static constructor picks the
 * server and builds the endpoint addresses once. Request_Login, Request_EndPoint and Request_Call
 * post JSON with RestSharp and return the raw body or "", while Muda_Senha_Acesso and
 * ExecutaUploadImagemAsync return "" on success and a message otherwise. Server time is cached in
 * Retorno_API_data_Ret: each Servidor_* getter runs RecuperaHorarioServidor, which calls the
 * "data" procedure when the cache is empty or stale and otherwise extrapolates from the last
 * answer. Device details and GPS readings are written into clsVG fields.
 */
using System;
using Newtonsoft.Json;
using System.Net;
using RestSharp;
using System.Linq;
using System.Net.Http;

using LorriLin.Code.DTO;

using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms;

using LorriLin.Code.Interfaces;
using Plugin.DeviceInfo;
using System.Net.NetworkInformation;

using Xamarin.Essentials;

namespace LorriLin.Code.DAL
{
    public static class DorvaLorDAL
    {
        /// <summary>
        /// The constructor chooses one of these base addresses from clsVG.Producao, unless the
        /// setting LORRILIN_SERVIDOR names another.
        /// </summary>
        private static string Request_Server_Homologacao = "https://hmlg.api.servidor.example";              
        private static string Request_Server_Producao = "https://api.servidor.example";
        private static string Request_Server = "";
        /// <summary>
        /// The static constructor derives these from Request_Server: Request_Api is the server plus
        /// "/api/", and the run, gethash, putfile and chgpwd endpoints are appended to it.
        /// </summary>
        private static string Request_Api = "";
        private static string Request_Run = "";
        private static string Request_GetHash = "";
        private static string Request_PutFile = "";
        private static string Request_ChangePWD = "";
        private static string DataServidor = "";

        /// <summary>
        /// Device time of the last successful "data" query. It starts at DateTime.MinValue, so the
        /// first elapsed time is huge and forces a query.
        /// </summary>
        private static DateTime UltimaConsultaDataServidor;
        /// <summary>
        /// Server time parsed from that query's Agora field; later server times are extrapolated
        /// from it.
        /// </summary>
        private static DateTime UltimaDataServidor;
        /// <summary>
        /// Cached server time as four '|'-separated fields: timestamp, yyyyMMdd date, dd/MM/yyyy
        /// date and hour difference. Empty means there is no valid answer, and the next
        /// RecuperaHorarioServidor call then asks the server.
        /// </summary>
        private static string Retorno_API_data_Ret = "";

        static DorvaLorDAL()
        {
            // ToUpper makes "s" and "S" both select production; any other value selects
            // homologation.
            if (clsVG.Producao.ToUpper() == "S")
            {
                Request_Server = Request_Server_Producao;
            }
            else
            {
                Request_Server = Request_Server_Homologacao;
            }
            // The ?? only applies when the variable is unset. A variable set to an empty string
            // replaces the server with "", which yields relative endpoints such as "/api/run".
            Request_Server = Environment.GetEnvironmentVariable("LORRILIN_SERVIDOR") ?? Request_Server;

            Request_Api = Request_Server + "/api/";
            Request_Run = Request_Api + "run";
            Request_GetHash = Request_Api + "gethash";
            Request_PutFile = Request_Api + "putfile";
            Request_ChangePWD = Request_Api + "chgpwd";

        }

        /// <summary>
        /// Fills the device fields of clsVG from the DeviceInfo plugin, passing each value through
        /// clsFuncoes.Formata_Texto.
        /// </summary>
        public static void Carrega_Informacoes_Dispositivo()
        {
            // These are cleared first so a failure leaves blanks rather than values from an
            // earlier call. Fields read before a property throws keep their new values.
            clsVG.Dipositivo_Nome = "";
            clsVG.Dipositivo_Fabricante = "";
            clsVG.Dipositivo_Id = "";
            clsVG.Dipositivo_Modelo = "";
            clsVG.Dipositivo_Plataforma = "";
            clsVG.Dipositivo_Versao = "";

            try
            {

                clsVG.Dipositivo_Nome = clsFuncoes.Formata_Texto(CrossDeviceInfo.Current.DeviceName);
                clsVG.Dipositivo_Fabricante = clsFuncoes.Formata_Texto(CrossDeviceInfo.Current.Manufacturer);
                clsVG.Dipositivo_Id = clsFuncoes.Formata_Texto(CrossDeviceInfo.Current.Id);
                clsVG.Dipositivo_Modelo = clsFuncoes.Formata_Texto(CrossDeviceInfo.Current.Model);
                clsVG.Dipositivo_Plataforma = clsFuncoes.Formata_Texto(CrossDeviceInfo.Current.Platform.ToString());
                clsVG.Dipositivo_Versao = clsFuncoes.Formata_Texto(CrossDeviceInfo.Current.Version);

            }
            catch (Exception e)
            {
                Console.WriteLine("Erro ao carregar as informações do dispositivo, erro:" + e.Message);
            }

        }

        /// <summary>
        /// Posts the given object as JSON to the gethash endpoint and returns the raw response
        /// body. Any other status, a null body or an exception gives "". Parsing the reply is left
        /// to the caller.
        /// </summary>
        public static string Request_Login(Object _ologinpost)
        {
            string retorno = "";

            try
            {
                var client = new RestClient(Request_GetHash);
                var request = new RestRequest();

                request.Method = Method.POST;
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(_ologinpost);

                IRestResponse response = client.Execute(request);
                // Only 200, 201, 202 and 206 count as success; every other status, including
                // redirects and 204, yields "".
                if (new[] { HttpStatusCode.Accepted, HttpStatusCode.Created, HttpStatusCode.OK, HttpStatusCode.PartialContent }.Contains(response.StatusCode)
                && response.Content != null)
                {
                    retorno = response.Content;
                }

            }
            catch
            {
                retorno = "";
            }

            return retorno;
        }

        /// <summary>
        /// Returns "" when the change succeeded, and otherwise a message for the user. The message
        /// is one of: a not-logged-in notice when Acesso.Hash is empty, the server's execution
        /// error, the msg of the first result row, or a no-response notice.
        /// </summary>
        public static string Muda_Senha_Acesso(string Senha_Atual, string Senha_Nova)
        {
            string retorno = "";
            if (Acesso.Hash != "")
            {
                string response = "";
                try
                {
                    var client = new RestClient(Request_ChangePWD);
                    var request = new RestRequest();
                    var body = new
                    {
                        hash = Acesso.Hash,
                        passwordatual = Senha_Atual,
                        passwordnovo = Senha_Nova
                    };
                    request.Method = Method.POST;
                    request.RequestFormat = DataFormat.Json;
                    request.AddJsonBody(body);
                    IRestResponse httpresponse = client.Execute(request);
                    if (new[] { HttpStatusCode.Accepted, HttpStatusCode.Created, HttpStatusCode.OK, HttpStatusCode.PartialContent }.Contains(httpresponse.StatusCode)
                    && httpresponse.Content != null)
                    {
                        response = httpresponse.Content;

                        ApiRetornoDTO Retorno;
                        Retorno = new ApiRetornoDTO();
                        Retorno = JsonConvert.DeserializeObject<ApiRetornoDTO>(response);

                        // An empty Erro_execucao means the procedure ran. Its table then holds
                        // rows, and the first row's ret must be "0" for success; any other value
                        // returns that row's msg.
                        if (Retorno.Erro_execucao == "")
                        {
                            ApiRetornoPadraoDTO[] vRetornoPadraoArray = JsonConvert.DeserializeObject<ApiRetornoPadraoDTO[]>(Retorno.table.ToString());

                            if (vRetornoPadraoArray[0].ret != "0")
                            {
                                retorno = vRetornoPadraoArray[0].msg;
                            }

                        }
                        else
                        {
                            retorno = Retorno.Erro_execucao;
                        }

                    }

                }
                catch (Exception e)
                {
                    // Clearing response here sends parse failures to the same no-response message
                    // as a failed request.
                    response = "";
                    Console.WriteLine(e);
                }

                // Both are still empty when the status wasn't a success or an exception occurred.
                // A success leaves response filled, so retorno stays "".
                if (response == "" && retorno == "")
                {
                    retorno = "Sem resposta do servidor. Existe conexão com a internet?";
                }

            }
            else
            {
                retorno = "Para alterar a senha é necessário estar conectado!";
            }

            return retorno;
        }


        /// <summary>
        /// Wraps the procedure name and its parameters in a RunDTO together with Acesso.Hash and
        /// posts it to the given endpoint. Returns the raw body, or "" on the same failures as
        /// Request_Login.
        /// </summary>
        public static string Request_EndPoint(string _endpoint, string _procedimento, Object _parametros)
        {
            string retorno = "";

            try
            {
                var client = new RestClient(_endpoint);
                var request = new RestRequest();

                var body = new RunDTO();
                var api = new APIDTO();

                api.procedimento = _procedimento;
                api.parametros = _parametros;
                body.api = api;
                body.hash = Acesso.Hash;

                request.Method = Method.POST;
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(body);

                IRestResponse response = client.Execute(request);
                if (new[] { HttpStatusCode.Accepted, HttpStatusCode.Created, HttpStatusCode.OK, HttpStatusCode.PartialContent }.Contains(response.StatusCode)
                && response.Content != null)
                {
                    retorno = response.Content;
                }

            }
            catch
            {
                retorno = "";
            }

            return retorno;
        }

        /// <summary>
        /// Runs a server procedure through the run endpoint; RecuperaHorarioServidor uses it with
        /// "data".
        /// </summary>
        public static string Request_Call(string _procedimento, Object _parametros)
        {
            return Request_EndPoint(Request_Run, _procedimento, _parametros);
        }

        /// <summary>
        /// Shape of each row the "data" procedure returns. Every value arrives as a string and is
        /// converted where it is used.
        /// </summary>
        private class Retorno_API_data
        {
            public string ret { get; set; }
            public string msg { get; set; }
            public string Agora { get; set; }
            public string Hoje { get; set; }
            public string HojeDMA { get; set; }
            public string DiferencaEmHoras { get; set; }
            public string ToleranciaEmHoras { get; set; }
            public string QualidadeImagem { get; set; }
            public Retorno_API_data()
            {
                //init
            }

        }

        /// <summary>
        /// Keeps the server-time cache current. It queries the server when the cache is empty or
        /// when at least clsVG.API_Tempo_Sincronismo_Em_Segundos have passed since the last
        /// successful query. Otherwise it shifts the last server time forward by the device's
        /// elapsed time. Any failure empties the cache, so the next call queries again.
        /// </summary>
        private static void RecuperaHorarioServidor()
        {
            try
            {
                DateTime vAgora = DateTime.Now;
                TimeSpan vTempoDecorrido = vAgora.Subtract(UltimaConsultaDataServidor);

                if ((Retorno_API_data_Ret == "") || (vTempoDecorrido.TotalSeconds >= clsVG.API_Tempo_Sincronismo_Em_Segundos))
                {
                    // The parameter sends the device's current time as dd/MM/yyyy HH:mm:ss.
                    string vRetorno_Request_Call = DorvaLorDAL.Request_Call("data", new
                    {
                        DATAS = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")
                    });

                    if (vRetorno_Request_Call != "")
                    {
                        ApiRetornoDTO vApiRetorno = new ApiRetornoDTO();
                        vApiRetorno = JsonConvert.DeserializeObject<ApiRetornoDTO>(vRetorno_Request_Call);
                        if (vApiRetorno.Erro_execucao == "")
                        {
                            Retorno_API_data[] vRetornoData_array = JsonConvert.DeserializeObject<Retorno_API_data[]>(vApiRetorno.table.ToString());

                            if (vRetornoData_array[0].ret == "0")
                            {
                                Retorno_API_data_Ret = vRetornoData_array[0].Agora + "|" + vRetornoData_array[0].Hoje + "|" + vRetornoData_array[0].HojeDMA + "|" + vRetornoData_array[0].DiferencaEmHoras;
                                String vToleranciadoServer = vRetornoData_array[0].ToleranciaEmHoras ?? "";
                                String vQualidadedoServer = vRetornoData_array[0].QualidadeImagem ?? "";
                                // Tolerance and image quality are only updated from positive
                                // values, so a missing or zero field keeps the previous setting.
                                if (clsFuncoes.Val(vToleranciadoServer) > 0)
                                {
                                    clsVG.ToleranciaEmHorasdoCelularEmRelacaoAoServidor = int.Parse(vToleranciadoServer);
                                }
                                if (clsFuncoes.Val(vQualidadedoServer) > 0)
                                {
                                    clsVG.API_Qualidade_Imagem = int.Parse(vQualidadedoServer);
                                }
                                // Out-of-range quality falls back to 100, not to the minimum. With
                                // a minimum of 30, a server value of 20 becomes 100, and so does
                                // 150.
                                if (clsVG.API_Qualidade_Imagem < clsVG.API_Qualidade_Imagem_Minima || clsVG.API_Qualidade_Imagem > 100)
                                {
                                    clsVG.API_Qualidade_Imagem = 100;
                                }
                                // Both are set only after a successful parse, so the extrapolation
                                // below always starts from a real server answer.
                                UltimaConsultaDataServidor = System.DateTime.Now;
                                UltimaDataServidor = clsFuncoes.Retorna_Formato_Data(vRetornoData_array[0].Agora, "yyyymmddhhmmss");
                            }
                            else
                            {
                                Retorno_API_data_Ret = "";
                            }
                        }
                        else
                        {
                            Retorno_API_data_Ret = "";
                        }
                    }
                    else
                    {
                        Retorno_API_data_Ret = "";
                    }
                }
                else
                {//Recalcula a hora do servidor para evitar consultas demasiadas na API
                    if (Retorno_API_data_Ret != "")
                    {
                        // Example: the last query at 10:00:00 device time returned 10:02:00. At
                        // 10:01:30, the elapsed 90 seconds give 10:03:30. That is 2 minutes (0.03
                        // hours) from device time, so the last field becomes "0". This field is
                        // always an absolute, rounded hour count.
                        DateTime vAgoraServidorCorreto = UltimaDataServidor.AddSeconds(vTempoDecorrido.TotalSeconds);
                        TimeSpan Duracao = vAgoraServidorCorreto.Subtract(vAgora);
                        Retorno_API_data_Ret = vAgoraServidorCorreto.ToString("yyyyMMddHHmmss") + "|" + vAgoraServidorCorreto.ToString("yyyyMMdd") + "|" + vAgoraServidorCorreto.ToString("dd/MM/yyyy") + "|" + (Math.Round(Math.Abs(Duracao.TotalHours), 0).ToString());
                    }


                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Erro ao recuperar o horário do servidor " + e.Message);
                Retorno_API_data_Ret = "";
            }
        }
        //----------
        public static void Servidor_Reconsulta_Horario()
        {
            // Emptying the cache forces the next lookup to query the server, whatever the
            // interval.
            Retorno_API_data_Ret = "";
            RecuperaHorarioServidor();
        }

        //----------
        public static string Servidor_Agora()
        {
            string retorno = "";

            // Each getter may trigger a network call here. It returns "" when no valid server time
            // is available.
            RecuperaHorarioServidor();

            if (Retorno_API_data_Ret != "")
            {
                string[] Campos = Retorno_API_data_Ret.Split('|');
                // A cache without exactly four fields yields "" instead of a wrong field.
                if (Campos.Length == 4)
                {
                    retorno = Campos[0];
                }
            }

            return retorno;
        }

        //----------
        public static string Servidor_Hoje()
        {
            // Same path as Servidor_Agora, but returns the yyyyMMdd date field.
            string retorno = "";

            RecuperaHorarioServidor();

            if (Retorno_API_data_Ret != "")
            {
                string[] Campos = Retorno_API_data_Ret.Split('|');
                if (Campos.Length == 4)
                {
                    retorno = Campos[1];
                }
            }

            return retorno;
        }

        //----------
        public static string Servidor_Hoje_DMA()
        {
            // Same path, returning the dd/MM/yyyy date field.
            string retorno = "";

            RecuperaHorarioServidor();

            if (Retorno_API_data_Ret != "")
            {
                string[] Campos = Retorno_API_data_Ret.Split('|');
                if (Campos.Length == 4)
                {
                    retorno = Campos[2];
                }
            }

            return retorno;

        }

        //----------
        public static int Servidor_Diferenca_Horas()
        {
            // 0 is returned for a zero difference and also when the time or the field is missing
            // or not an integer, so callers can't tell these apart.
            string wretorno = "";
            int retorno = 0;
            RecuperaHorarioServidor();

            if (Retorno_API_data_Ret != "")
            {
                string[] Campos = Retorno_API_data_Ret.Split('|');
                if (Campos.Length == 4)
                {
                    wretorno = Campos[3];
                    if (wretorno != "")
                    {
                        if (!int.TryParse(wretorno, out retorno))
                            retorno = 0;
                    }

                }
            }

            return retorno;

        }
        //----------
        public static async Task<string> ExecutaUploadImagemAsync(string nomedoArquivocomDiretorio, string nomeAlternativo)
        {
            // Returns "" after a successful upload and an error message otherwise. Every failure,
            // including the exceptions thrown below, ends in the outer catch.
            string retorno = "";

            try
            {
                if (nomedoArquivocomDiretorio != "")
                {
                    // FileInfo.Length throws for a missing file. That happens outside the inner
                    // try, so the system's message is returned without the upload prefix.
                    FileInfo arquivo = new FileInfo(nomedoArquivocomDiretorio);
                    string nomedoArquivo = arquivo.Name;
                    long tamanhoDoArquivo = arquivo.Length;
                    if (tamanhoDoArquivo != 0)
                    {
                        try
                        {
                            // A non-empty nomeAlternativo replaces the file name sent in the form;
                            // the file is still read from the original path.
                            if (nomeAlternativo != "")
                                nomedoArquivo = nomeAlternativo;

                            // Both are released when this block ends, whether the post worked or
                            // threw.
                            using HttpClient vHttpClient = new HttpClient();

                            using MultipartFormDataContent form = new MultipartFormDataContent();

                            // The whole file is read into memory before the post.
                            BinaryReader br = new BinaryReader(new FileStream(nomedoArquivocomDiretorio, FileMode.Open, FileAccess.Read));
                            // read the file content into a byte array
                            byte[] FileBytes = br.ReadBytes((int)tamanhoDoArquivo);
                            br.Close();
                            // The form carries a "method" field of "sendimage" and the bytes as
                            // "file" under the chosen name.
                            form.Add(new StringContent("sendimage"), "method");
                            form.Add(new ByteArrayContent(FileBytes), "file", nomedoArquivo);

                            HttpResponseMessage vHttpresponseMessage = await vHttpClient.PostAsync(DorvaLorDAL.Request_PutFile, form);

                            // Any non-success status throws here and comes back as "Erro no upload
                            // da imagem, erro: " plus the message.
                            vHttpresponseMessage.EnsureSuccessStatusCode();
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Erro no upload da imagem, erro: " + e.Message);
                        }
                    }
                    else
                    {
                        throw new Exception("Não foi possível ler a imagem para transferência");
                    }
                }
                else
                {
                    throw new Exception("Não há nada para transferir");
                }

            }
            catch (Exception e)
            {
                retorno = e.Message;
            }

            return retorno;

        }

        //----------
        public static async Task<TabelaLocalizacaoDTO> PegaLocalizacao(bool posicaoReal)
        {

            // The globals are reset first and set again at the end on every path, so they always
            // reflect this call's outcome.
            clsVG.ErroGPS = false;
            clsVG.LatitudeAtual = "0";
            clsVG.LongitudeAtual = "0";

            TabelaLocalizacaoDTO LocalizacaoAtual = new TabelaLocalizacaoDTO
            {
                dtregistro = clsFuncoes.Agora(),
                Latitude = "0",
                Longitude = "0",
                Altitude = "0",
                Erro = "Dados não disponíveis"
            };

            try
            {
                // Medium accuracy applies only to a fresh fix; the last-known branch doesn't use
                // this request.
                GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium);

                if (posicaoReal)
                {
                    Xamarin.Essentials.Location location = await Xamarin.Essentials.Geolocation.GetLocationAsync(request);

                    if (location != null)
                    {
                        // Replacing ',' with '.' keeps a dot decimal separator on cultures that
                        // format doubles with a comma, so -23,55 becomes -23.55.
                        LocalizacaoAtual.Latitude = location.Latitude.ToString().Replace(',', '.');
                        LocalizacaoAtual.Longitude = location.Longitude.ToString().Replace(',', '.');
                        LocalizacaoAtual.Altitude = location.Altitude.ToString().Replace(',', '.');
                        LocalizacaoAtual.Erro = "";
                    }
                    else
                    {
                        // A null location is not an error: ErroGPS stays false, and only Erro says
                        // there is no information.
                        LocalizacaoAtual.Latitude = "0";
                        LocalizacaoAtual.Longitude = "0";
                        LocalizacaoAtual.Altitude = "0";
                        LocalizacaoAtual.Erro = "Sem informação";
                    }
                }
                else
                {
                    // The last known location may be old. It is null when the device has none,
                    // which gives "Sem informação".
                    Xamarin.Essentials.Location location = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();

                    if (location != null)
                    {
                        LocalizacaoAtual.Latitude = location.Latitude.ToString().Replace(',', '.');
                        LocalizacaoAtual.Longitude = location.Longitude.ToString().Replace(',', '.');
                        LocalizacaoAtual.Altitude = location.Altitude.ToString().Replace(',', '.');
                        LocalizacaoAtual.Erro = "";
                    }
                    else
                    {
                        LocalizacaoAtual.Latitude = "0";
                        LocalizacaoAtual.Longitude = "0";
                        LocalizacaoAtual.Altitude = "0";
                        LocalizacaoAtual.Erro = "Sem informação";
                    }
                }
            }
            catch (Exception e)
            {
                LocalizacaoAtual.Latitude = "0";
                LocalizacaoAtual.Longitude = "0";
                LocalizacaoAtual.Altitude = "0";
                LocalizacaoAtual.Erro = "Erro gps: " + clsFuncoes.Formata_Texto(e.Message);
                // Only exceptions set ErroGPS.
                clsVG.ErroGPS = true;
            }

            clsVG.LatitudeAtual = LocalizacaoAtual.Latitude;
            clsVG.LongitudeAtual = LocalizacaoAtual.Longitude;

            return LocalizacaoAtual;

        }

    }

}
