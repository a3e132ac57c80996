// Stand-in for the back end and the route service (servers that cannot be had here): one small HTTP
// program on 127.0.0.1 with both services, its state in memory seeded from dados.json beside it.
// Every reply is computed from the request and that state. Start: Servidor [port] (5080 by default).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace LorriLin.Servidor
{
    public class Servidor
    {
        static readonly CultureInfo Invariante = CultureInfo.InvariantCulture;
        static readonly JsonSerializerOptions ComoEscrito = new JsonSerializerOptions();
        readonly WebApplication app;

        public Estado Estado { get; }

        public Servidor(int porta, Estado estado)
        {
            Estado = estado;
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:" + porta);
            builder.Logging.ClearProviders();
            app = builder.Build();
            app.MapPost("/api/gethash", c => Responde(c, GetHash));
            app.MapPost("/api/chgpwd", c => Responde(c, MudaSenha));
            app.MapPost("/api/run", c => Responde(c, Run));
            app.MapPost("/api/putfile", PutFile);
            // Only the driving-car profile is served; openrouteservice has other profiles, which
            // get no route from this program.
            app.MapPost("/v2/matrix/driving-car", c => Mapa(c, Matriz));
            app.MapPost("/v2/directions/driving-car", c => Mapa(c, Direcoes));
        }

        public static void Main(string[] args)
        {
            var estado = Estado.Carrega(Path.Combine(AppContext.BaseDirectory, "dados.json"));
            new Servidor(args.Length > 0 ? int.Parse(args[0]) : 5080, estado).app.Run();
        }

        public Task Inicia() => app.StartAsync();

        public Task Para() => app.StopAsync();

        static string Texto(JsonNode no) => no == null ? "" : no.GetValueKind() == JsonValueKind.String ? (string)no : no.ToJsonString();

        /// <summary>The back end's envelope: the rows in table, or the failure in Erro_execucao.</summary>
        async Task Responde(HttpContext contexto, Func<JsonObject, object> acao)
        {
            var pedido = (JsonObject)await JsonNode.ParseAsync(contexto.Request.Body);
            object resposta;
            lock (Estado)
            {
                try
                {
                    resposta = new { Erro_execucao = "", table = acao(pedido) };
                }
                catch (InvalidOperationException erro)
                {
                    resposta = new { Erro_execucao = erro.Message, table = new object[0] };
                }
            }
            await contexto.Response.WriteAsJsonAsync(resposta, ComoEscrito);
        }

        static object[] Linha(object linha) => new[] { linha };

        static object Ok(string msg = "") => new { ret = "0", msg };

        object GetHash(JsonObject pedido)
        {
            string usuario = Texto(pedido["usuario"]), senha = Texto(pedido["senha"]);
            string hash;
            if (senha == Estado.validacaoHash && Estado.Sessoes.ContainsKey(usuario))
            {
                hash = usuario;
                usuario = Estado.Sessoes[hash];
            }
            else
            {
                var conferido = Estado.motoristas.FirstOrDefault(m => m.usuario == usuario && m.senha == senha);
                if (conferido == null)
                    throw new InvalidOperationException("Usuário ou senha inválidos!");
                hash = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                Estado.Sessoes[hash] = usuario;
            }
            var motorista = Estado.motoristas.First(m => m.usuario == usuario);
            return Linha(new
            {
                motorista.usuario,
                hash,
                motorista.nome,
                motorista.conta,
                tipo = "M",
                motorista.scdconta,
                smiddleapi = "",
                smodelotrabalho = "ENTREGA",
                motorista.strocasenha,
                APIMapProvedor = "openrouteservice",
                APIMapChave = Estado.chavesMapa[0]
            });
        }

        Motorista Sessao(string hash)
        {
            if (!Estado.Sessoes.TryGetValue(hash ?? "", out string usuario))
                throw new InvalidOperationException("Sessão inválida ou expirada, faça o login novamente!");
            return Estado.motoristas.First(m => m.usuario == usuario);
        }

        object MudaSenha(JsonObject pedido)
        {
            var motorista = Sessao(Texto(pedido["hash"]));
            if (Texto(pedido["passwordatual"]) != motorista.senha)
                return Linha(new { ret = "1", msg = "A senha atual não confere!" });
            motorista.senha = Texto(pedido["passwordnovo"]);
            motorista.strocasenha = "N";
            return Linha(Ok());
        }

        async Task PutFile(HttpContext contexto)
        {
            var formulario = await contexto.Request.ReadFormAsync();
            var arquivo = formulario.Files["file"];
            if (formulario["method"] != "sendimage" || arquivo == null)
            {
                contexto.Response.StatusCode = 400;
                return;
            }
            using (var dados = new MemoryStream())
            {
                await arquivo.CopyToAsync(dados);
                lock (Estado)
                    Estado.Arquivos[arquivo.FileName] = dados.ToArray();
            }
        }

        object Run(JsonObject pedido)
        {
            var motorista = Sessao(Texto(pedido["hash"]));
            var parametros = pedido["api"]["parametros"]?.AsObject() ?? new JsonObject();
            string P(string nome) => Texto(parametros[nome]);
            switch (Texto(pedido["api"]["procedimento"]))
            {
                case "data":
                    DateTime celular = DateTime.ParseExact(P("DATAS"), "dd/MM/yyyy HH:mm:ss", Invariante);
                    DateTime agora = Estado.Agora;
                    return Linha(new
                    {
                        ret = "0",
                        msg = "",
                        Agora = agora.ToString("yyyyMMddHHmmss"),
                        Hoje = agora.ToString("yyyyMMdd"),
                        HojeDMA = agora.ToString("dd/MM/yyyy", Invariante),
                        DiferencaEmHoras = ((int)Math.Abs((agora - celular).TotalHours)).ToString(),
                        ToleranciaEmHoras = Estado.toleranciaEmHoras.ToString(),
                        QualidadeImagem = Estado.qualidadeImagem.ToString()
                    });
                case "consulta_encomenda_ocorrencia_cadastro":
                    return Estado.ocorrencias.Select(o => ComRet(o.AsObject())).ToArray();
                case "consulta_grau_relacionamento":
                    return Estado.graus.Select(g => ComRet(g.AsObject())).ToArray();
                case "manipula_encomenda_entregador":
                    var doDia = Estado.encomendas.Select(e => e.AsObject()).Where(e => (string)e["motorista"] == motorista.usuario && Estado.DataDaViagem(e).ToString("dd/MM/yyyy", Invariante) == P("data"));
                    return P("funcao") == "ENCOMENDAS"
                        ? doDia.Where(e => e["retirada"] == null).Select(Viagem).ToArray()
                        : doDia.Select(PrestacaoDeContas).ToArray();
                case "Manipula_parceiro_x_encomenda_x_ocorrencia_cadastro_Novo":
                    return Linha(RegistraEvento(motorista, parametros));
                case "atualiza_parceiro_x_encomenda_x_imagem":
                    var comImagem = Estado.Eventos.FirstOrDefault(e => e.idocorrencia.ToString() == P("idocorrencia"));
                    string arquivo = P("idencomenda").PadLeft(12, '0') + ".jpg";
                    if (comImagem == null || !Estado.Arquivos.ContainsKey(arquivo))
                        return Linha(new { ret = "1", msg = "Imagem " + arquivo + " não encontrada no servidor" });
                    comImagem.imagem = arquivo;
                    return Linha(Ok());
                case "atualiza_parceiro_x_encomenda_logmobile":
                    Estado.Registros.Add(P("Operacao") + " " + P("idencomenda") + " " + P("Observacao"));
                    var registrado = Estado.Eventos.FirstOrDefault(e => e.idocorrencia.ToString() == P("idocorrencia") && e.idencomenda.ToString() == P("idencomenda"));
                    if (registrado != null && P("Operacao") == "EXCOCOR")
                        Estado.Eventos.Remove(registrado);
                    else if (registrado != null && P("Operacao") == "ARQOCOR")
                        registrado.arquivado = true;
                    return Linha(Ok());
                case "manipula_parceiro_x_encomenda_x_ocorrencia_entregador":
                    if (P("funcao") == "REGISTRA LEITURA")
                    {
                        Estado.Eventos.Where(e => e.idocorrencia.ToString() == P("manipula") && e.motorista == motorista.usuario).ToList().ForEach(e => e.lida = true);
                        return Linha(Ok());
                    }
                    return Estado.Eventos.Where(e => e.motorista == motorista.usuario && e.resposta != null && !e.lida).Select(Resposta).ToArray();
                case "registro_gps":
                    Estado.PosicoesGps.Add(new JsonObject { ["motorista"] = motorista.usuario, ["latitude"] = P("latitude"), ["longitude"] = P("longitude"), ["datahora"] = P("datahora"), ["erro"] = P("erro") });
                    return Linha(Ok());
                case "Pagamento_Consulta_Extrato_Entregador":
                    return Extrato(motorista, P("funcao"), P("mesAno"), P("idPagamentoMotorista"));
                case "Registra_Informacoes_Otimizacao_Rota":
                    Estado.Registros.Add("ROTA " + parametros.ToJsonString());
                    return Linha(Ok());
                default:
                    throw new InvalidOperationException("Procedimento desconhecido: " + Texto(pedido["api"]["procedimento"]));
            }
        }

        static JsonObject ComRet(JsonObject linha)
        {
            var copia = linha.DeepClone().AsObject();
            copia["ret"] = "0";
            copia["msg"] = "";
            return copia;
        }

        /// <summary>A parcel as the trip download gives it, without the seed's own fields.</summary>
        JsonObject Viagem(JsonObject encomenda)
        {
            var linha = ComRet(encomenda);
            foreach (var campo in new[] { "motorista", "dia", "preco", "resposta", "retirada" })
                linha.Remove(campo);
            linha["sreatribuida"] = "";
            linha["dtprevisaodistribuicao"] = Estado.DataDaViagem(encomenda).ToString("dd/MM/yyyy", Invariante);
            return linha;
        }

        /// <summary>PEND with no event, PROT when delivered, DEV when the base said to return it,
        /// INAT when taken off the driver.</summary>
        object PrestacaoDeContas(JsonObject encomenda)
        {
            var evento = Estado.EventoAtivo((int)encomenda["idencomenda"]);
            string situacao = encomenda["retirada"] != null ? "INAT"
                : evento?.idocorrenciacodigo == "99" ? "PROT"
                : Texto(evento?.resposta?["ncdstatusocorrencia"]) == "3" ? "DEV"
                : "PEND";
            var linha = Viagem(encomenda);
            linha["ssituacaoencomenda"] = situacao;
            return linha;
        }

        /// <summary>Records an event; the base's answer set on the parcel is given with its first event.</summary>
        object RegistraEvento(Motorista motorista, JsonObject parametros)
        {
            var encomenda = Estado.Encomenda(int.Parse(Texto(parametros["idencomenda"])));
            if (encomenda == null || (string)encomenda["motorista"] != motorista.usuario || encomenda["retirada"] != null)
                return new { ret = "2", msg = "(2) A encomenda não está mais atribuída a este entregador", idocorrencia = "0" };
            int idencomenda = (int)encomenda["idencomenda"];
            var evento = new Evento
            {
                idocorrencia = Estado.Eventos.Count == 0 ? 1 : Estado.Eventos.Max(e => e.idocorrencia) + 1,
                idencomenda = idencomenda,
                motorista = motorista.usuario,
                idocorrenciacodigo = Texto(parametros["idocorrenciacodigo"]),
                dtocorrencia = Texto(parametros["dtocorrencia"]),
                observacaoocorrencia = Texto(parametros["observacaoocorrencia"]),
                latitude = Texto(parametros["latitude"]),
                longitude = Texto(parametros["longitude"])
            };
            if (encomenda["resposta"] != null && !Estado.Eventos.Any(e => e.idencomenda == idencomenda && e.resposta != null))
            {
                evento.resposta = encomenda["resposta"].AsObject();
                evento.dtfechamento = Estado.Agora.ToString("dd/MM/yyyy HH:mm:ss", Invariante);
            }
            Estado.Eventos.Add(evento);
            return new { ret = "0", msg = "", idocorrencia = evento.idocorrencia.ToString() };
        }

        object Resposta(Evento evento)
        {
            var encomenda = Estado.Encomenda(evento.idencomenda);
            string status = Texto(evento.resposta["ncdstatusocorrencia"]);
            return new
            {
                ret = "0",
                msg = "",
                idocorrencia = evento.idocorrencia.ToString(),
                idencomenda = evento.idencomenda.ToString(),
                scdencomenda = Texto(encomenda["scdencomenda"]),
                sdscconsumidor = Texto(encomenda["sdscconsumidor"]),
                idocorrenciacodigo = Texto(evento.resposta["idocorrenciacodigo"] ?? evento.idocorrenciacodigo),
                ncdstatusocorrencia = status,
                sdscstatusocorrencia = status == "3" ? "DEVOLVER" : "RESPONDIDO",
                sobservacaoabertura = evento.observacaoocorrencia,
                sobservacaofechamento = Texto(evento.resposta["observacao"]),
                dtfechamentoocorrencia = evento.dtfechamento,
                dtfechamentoocorrenciaformatada = evento.dtfechamento
            };
        }

        /// <summary>The driver's deliveries of that day, priced by the seed's table: a summary row per
        /// price with the statement's totals on every row, or one price's parcels.</summary>
        object Extrato(Motorista motorista, string funcao, string data, string idPreco)
        {
            var entregas = Estado.Eventos
                .Where(e => e.motorista == motorista.usuario && e.idocorrenciacodigo == "99" && !e.arquivado && e.dtocorrencia.StartsWith(data))
                .Select(e => (evento: e, encomenda: Estado.Encomenda(e.idencomenda)))
                .Select(x => (x.evento, x.encomenda, preco: Estado.precos.First(p => (int)p["id"] == (int)x.encomenda["preco"])))
                .ToList();
            if (funcao == "ANALITICO")
                return entregas.Where(x => x.preco["id"].ToString() == idPreco).Select(x => new
                {
                    ret = "0",
                    msg = "",
                    Data = x.evento.dtocorrencia,
                    Historico = (string)x.preco["tipo"] + " NN " + (string)x.encomenda["scdencomenda"],
                    Observacao = (string)x.encomenda["sdscconsumidor"],
                    Valor = ((double)x.preco["valor"]).ToString("0.00", Invariante)
                }).ToArray();
            double total = entregas.Sum(x => (double)x.preco["valor"]);
            return entregas.GroupBy(x => (int)x.preco["id"]).Select(g => new
            {
                ret = "0",
                msg = "",
                id = g.Key,
                Documento = "EXT" + data.Replace("/", ""),
                Tipo = (string)g.First().preco["tipo"],
                Quantidade = g.Count().ToString(),
                Valor = ((double)g.First().preco["valor"]).ToString("0.00", Invariante),
                ValorTotal = (g.Count() * (double)g.First().preco["valor"]).ToString("0.00", Invariante),
                ProximaFuncao = "ANALITICO",
                ValorTotalExtrato = total.ToString("0.00", Invariante),
                QuantidadeTotal = entregas.Count.ToString()
            }).ToArray();
        }

        /// <summary>The route service: refused unless the Authorization header holds a key the data knows.</summary>
        async Task Mapa(HttpContext contexto, Func<List<(double lon, double lat)>, object> acao)
        {
            var pedido = await JsonNode.ParseAsync(contexto.Request.Body);
            if (!Estado.chavesMapa.Contains(contexto.Request.Headers.Authorization.ToString()))
            {
                contexto.Response.StatusCode = 403;
                await contexto.Response.WriteAsJsonAsync(new { error = "Chave de acesso ao mapa não reconhecida" }, ComoEscrito);
                return;
            }
            var pontos = (pedido["locations"] ?? pedido["coordinates"]).AsArray().Select(p => ((double)p[0], (double)p[1])).ToList();
            await contexto.Response.WriteAsJsonAsync(acao(pontos), ComoEscrito);
        }

        /// <summary>Great-circle distance in km.</summary>
        static double Km((double lon, double lat) a, (double lon, double lat) b)
        {
            double rad = Math.PI / 180, dLat = (b.lat - a.lat) * rad, dLon = (b.lon - a.lon) * rad;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(a.lat * rad) * Math.Cos(b.lat * rad) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        /// <summary>
        /// Whatever metrics or units the request asks for, this gives only distances, in km rounded
        /// to three decimals, measured as straight great-circle lines. Unlike this,
        /// openrouteservice measures along roads, defaults to metres, and returns durations unless
        /// asked for other metrics.
        /// </summary>
        object Matriz(List<(double lon, double lat)> pontos) => new
        {
            distances = pontos.Select(a => pontos.Select(b => Math.Round(Km(a, b), 3)).ToArray()).ToArray()
        };

        /// <summary>One route through the points in order: a segment per leg, each with one step, and
        /// the points as an encoded polyline of five decimals.</summary>
        object Direcoes(List<(double lon, double lat)> pontos)
        {
            var segmentos = Enumerable.Range(0, pontos.Count - 1).Select(i =>
            {
                // Each leg is a straight great-circle line timed at a fixed 30 km/h, so a 15 km
                // leg gives 15 / 30 * 3600 = 1800 s. Unlike this, openrouteservice follows the
                // road network and gives distances in metres unless asked for km.
                double km = Math.Round(Km(pontos[i], pontos[i + 1]), 3), segundos = Math.Round(km / 30 * 3600);
                return new
                {
                    distance = km,
                    duration = segundos,
                    steps = new[] { new { distance = km, duration = segundos, type = 6, instruction = "Siga até a parada " + (i + 1), name = "", way_points = new[] { i, i + 1 } } }
                };
            }).ToList();
            return new
            {
                routes = new[]
                {
                    new
                    {
                        summary = new { distance = segmentos.Sum(s => s.distance), duration = segmentos.Sum(s => s.duration) },
                        segments = segmentos,
                        geometry = Polilinha(pontos),
                        way_points = Enumerable.Range(0, pontos.Count).ToArray()
                    }
                }
            };
        }

        static string Polilinha(List<(double lon, double lat)> pontos)
        {
            var texto = new StringBuilder();
            int latAnterior = 0, lonAnterior = 0;
            void Codifica(int valor)
            {
                int v = valor < 0 ? ~(valor << 1) : valor << 1;
                for (; v >= 0x20; v >>= 5)
                    texto.Append((char)((0x20 | (v & 0x1f)) + 63));
                texto.Append((char)(v + 63));
            }
            foreach (var (lon, lat) in pontos)
            {
                int la = (int)Math.Round(lat * 1e5), lo = (int)Math.Round(lon * 1e5);
                Codifica(la - latAnterior);
                Codifica(lo - lonAnterior);
                (latAnterior, lonAnterior) = (la, lo);
            }
            return texto.ToString();
        }
    }
}
