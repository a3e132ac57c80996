// Stand-in for the back end's data (the real server cannot be had here): the seed read from
// dados.json, and the sessions, events, files and logs that the app's calls leave, all in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LorriLin.Servidor
{
    public class Motorista
    {
        public string usuario, senha, nome, conta, scdconta, strocasenha;
    }

    public class Evento
    {
        public int idocorrencia, idencomenda;
        public string motorista, idocorrenciacodigo, dtocorrencia, observacaoocorrencia, latitude, longitude, imagem = "", dtfechamento;
        public bool arquivado, lida;
        public JsonObject resposta;
    }

    public class Estado
    {
        public string validacaoHash;
        public int toleranciaEmHoras, qualidadeImagem;
        public List<string> chavesMapa;
        public List<Motorista> motoristas;
        public JsonArray ocorrencias, graus, precos, encomendas;

        /// <summary>Hours the server's clock runs ahead of this machine's.</summary>
        public double DeslocamentoHoras;
        public readonly Dictionary<string, string> Sessoes = new Dictionary<string, string>();
        public readonly List<Evento> Eventos = new List<Evento>();
        public readonly Dictionary<string, byte[]> Arquivos = new Dictionary<string, byte[]>();
        public readonly List<string> Registros = new List<string>();
        public readonly List<JsonObject> PosicoesGps = new List<JsonObject>();

        public static Estado Carrega(string arquivo) => JsonSerializer.Deserialize<Estado>(File.ReadAllText(arquivo), new JsonSerializerOptions { IncludeFields = true });

        public DateTime Agora => DateTime.Now.AddHours(DeslocamentoHoras);

        public JsonObject Encomenda(int id) => encomendas.Select(e => e.AsObject()).FirstOrDefault(e => (int)e["idencomenda"] == id);

        public DateTime DataDaViagem(JsonObject encomenda) => Agora.Date.AddDays((int)encomenda["dia"]);

        /// <summary>The parcel's latest event that was neither dropped nor archived.</summary>
        public Evento EventoAtivo(int idencomenda) => Eventos.LastOrDefault(e => e.idencomenda == idencomenda && !e.arquivado);

        /// <summary>Takes a parcel off its driver, as the base does.</summary>
        public void Retira(int idencomenda) => Encomenda(idencomenda)["retirada"] = true;
    }
}
