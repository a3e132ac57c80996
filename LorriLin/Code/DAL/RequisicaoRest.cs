using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RestSharp;

namespace LorriLin.Code.DAL
{
    /// <summary>
    /// Posts a ready-made body to one address, with the headers given, and reads the reply.
    /// </summary>
    public class RequisicaoRest
    {
        private readonly RestClient client;
        private readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

        public RequisicaoRest(string url)
        {
            client = new RestClient(url);
        }

        public void addHeader(Dictionary<string, string> headers)
        {
            foreach (var header in headers)
                Headers[header.Key] = header.Value;
        }

        /// <summary>
        /// A reply that is not a success throws with its status and body.
        /// </summary>
        public T post<T>(string recurso, DataFormat formato, string corpo)
        {
            var request = new RestRequest(recurso, Method.POST, formato);
            foreach (var header in Headers)
                request.AddHeader(header.Key, header.Value);
            request.AddParameter("application/json", corpo, ParameterType.RequestBody);

            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful)
                throw new Exception("Erro na requisição (" + (int)response.StatusCode + "): " + response.Content + response.ErrorMessage);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }
    }
}
