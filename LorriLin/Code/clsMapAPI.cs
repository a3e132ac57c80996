using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;


using System.Net.Http;
using Newtonsoft.Json;
using GeoCoordinatePortable;
using RestSharp;
using LorriLin.Code.DTO;

namespace LorriLin.Code
{
    /// <summary>
    /// Builds delivery routes in three steps. Stops are added with AdicionaPonto, reordered by
    /// nearest road distance with the matrix service, then turned into a driving route whose points
    /// carry turn instructions and stop details. The instance keeps state between calls, so call
    /// LimpaPontos before reusing it for a new set of stops.
    /// </summary>
    public class clsMapAPI
    {
        const string ApiEngine = "https://api.openrouteservice.org/v2/";

        public string APIMapProvedor { get; set; }

        public string APIMapChave { get; set; }

        public int limitedePontosMatrix { get; set; }

        public int limitedePontosCaminho { get; set; }

        private class GeoPontoDif
        { 

            public double Longitude { get; set; }

            public double Latitude { get; set; }

            public double DistanciaemMetros { get; set; }

        }
        private class Destination
        {
            public List<double> location { get; set; }
            public double snapped_distance { get; set; }
        }

        private class Source
        {
            public List<double> location { get; set; }
            public double snapped_distance { get; set; }
        }

        private class Query
        {
            public List<List<double>> locations { get; set; }
            public string profile { get; set; }
            public string responseType { get; set; }
            public List<string> metrics { get; set; }
            public string units { get; set; }
        }

        private class Engine
        {
            public string version { get; set; }
            public DateTime build_date { get; set; }

        }

        private class Metadata
        {
            public string attribution { get; set; }
            public string service { get; set; }
            public long timestamp { get; set; }
            public Query query { get; set; }
            public Engine engine { get; set; }
        }

        private class RetornoMatrix
        {
            //distância 
            //Cada array filho representa pontos de origem e seus valores representam a distância de cada ponto de origem para qualquer ponto de destino
            //Exemplo: distances[0] representa o primeiro ponto de origem e sua distância para cada ponto de destino.distances[0][0] representa a distância do primeiro ponto de origem até o primeiro destination.
            public List<List<double>> distances { get; set; }

            //Lista dos destinos
            public List<Destination> destinations { get; set; }
            public List<Source> sources { get; set; }
            public Metadata metadata { get; set; }
        }

        //Classe de pontos a ser pesquisado na matrix
        //Númerico dos pontos para baixo
        private class PontosMatrix
        {
            public List<List<double>> locations { get; set; }
            public string units { get; set; }
            public List<string> metrics { get; set; }
        }

        //Classe de pontos a ser pesquisado no caminho
        private class PontosCaminho
        {
            public string language { get; set; }            
            public string preference { get; set; }
            public string suppress_warnings { get; set; }
            public string units { get; set; }
            public string geometry { get; set; }
            public List<List<double>> coordinates { get; set; }
        }

        private class Summary
        {
            public double distance { get; set; }
            public double duration { get; set; }
        }

        private class Step
        {
            public double distance { get; set; }
            public double duration { get; set; }
            public int type { get; set; }
            public string instruction { get; set; }
            public string name { get; set; }
            public List<int> way_points { get; set; }
        }

        private class Segment
        {
            public double distance { get; set; }
            public double duration { get; set; }
            public List<Step> steps { get; set; }
        }

        private class Route
        {
            public Summary summary { get; set; }
            public List<Segment> segments { get; set; }
            public List<double> bbox { get; set; }
            public string geometry { get; set; }
            public List<int> way_points { get; set; }
        }

        private class QueryCaminho
        {
            public List<List<double>> coordinates { get; set; }
            public string profile { get; set; }
            public string format { get; set; }
        }

        private class MetadataCaminho
        {
            public string attribution { get; set; }
            public string service { get; set; }
            public long timestamp { get; set; }
            public QueryCaminho query { get; set; }
            public Engine engine { get; set; }
        }

        //Retorno do caminho
        private class RetornoCaminho
        {
            //bbox Coordenates do boudry box
            public List<Route> routes { get; set; }
            public List<double> bbox { get; set; }
            public MetadataCaminho metadata { get; set; }
        }

        //Lat longs a serem pesquias na matrix
        List<PontoMapa> pontos = new List<PontoMapa>();

        //Lat LOngs ordenado 
        List<PontoMapa> pontosOtimizados = new List<PontoMapa>();

        //Lat LOngs a serem pesquias pela direção
        List<PontoMapa> pontosCaminho = new List<PontoMapa>();

        //Lista de ordem de pesquisa 
        List<int> Ordem = new List<int>();

        //Class para montar o request de pesquisa
        PontosMatrix pontosParaOtimizar = new PontosMatrix();

        //Pontos em cache para evitar pesquisa de pontos duplicados
        string cachedePontos = "";


        /// <summary>
        /// The matrix and directions endpoints are fixed to the driving-car profile, under ApiEngine
        /// or the address in the setting LORRILIN_MAPA. APIMapProvedor is not read here.
        /// </summary>
        static string ApiServico = Environment.GetEnvironmentVariable("LORRILIN_MAPA") ?? ApiEngine;
        string Api_Matrix = ApiServico + "matrix/driving-car";
        string Api_Direcao = ApiServico + "directions/driving-car";

        public clsMapAPI()
        {
            // The key is sent as the Authorization header on every request.
            APIMapChave = "YOUR_OPENROUTESERVICE_API_KEY";
            pontosParaOtimizar.units = "km";
            if (pontosParaOtimizar.metrics == null)
                pontosParaOtimizar.metrics = new List<string>();
            pontosParaOtimizar.metrics.Clear();

            //Pesquisa apenas a distancia
            pontosParaOtimizar.metrics.Add("distance");

            if (pontosParaOtimizar.locations == null)
                pontosParaOtimizar.locations = new List<List<double>>();
            pontosParaOtimizar.locations.Clear();

            pontos.Clear();

            //Valores por tipo de Mapa
            limitedePontosMatrix = 40;
            // Each directions request carries at most this many coordinates. Longer routes are
            // split into chained requests in GerarCaminho.
            limitedePontosCaminho = 50;

        }

        /// <summary>
        /// Codifica uma lista de pontos no formato polyline
        /// </summary>
        /// <param name="points">Lista de Pontos</param>
        /// <returns>String codificada</returns>
        private string Encode(IEnumerable<PontoMapa> points)
        {
            // https://developers.google.com/maps/documentation/utilities/polylinealgorithm

            var str = new StringBuilder();

            Action<int> encode = new Action<int>((diff) =>
            {
                // Zig-zag sign folding: doubling and inverting negatives puts the sign in bit 0.
                // Example: -1 becomes ~(-2) = 1 and 1 becomes 2, so small magnitudes of either
                // sign stay short.
                int shifted = diff << 1;
                if (diff < 0)
                    shifted = ~shifted;

                int rem = shifted;


                // Polyline chunking: each 5-bit group is emitted low bits first, with 0x20 set
                // while more groups follow, and 63 is added to keep every char printable. Example:
                // diff 3 shifts to 6, which fits in one group and becomes char 69 'E'.
                while (rem >= 0x20)
                {
                    str.Append((char)((0x20 | (rem & 0x1f)) + 63));
                    rem >>= 5;
                }

                str.Append((char)(rem + 63));
            });


            int lastLat = 0;
            int lastLng = 0;

            foreach (var point in points)
            {


                // Coordinates are scaled to five decimals, so precision is about one metre. Only
                // the difference from the previous point is encoded, so the first point is encoded
                // against zero.
                int lat = (int)Math.Round(point.Latitude * 1E5);
                int lng = (int)Math.Round(point.Longitude * 1E5);

                encode(lat - lastLat);
                encode(lng - lastLng);

                lastLat = lat;
                lastLng = lng;
            }

            return str.ToString();
        }

        //Retorna o Caminho Decodificado
        private IEnumerable<PontoMapa> Decode(string polylineString)
        {
            // An empty geometry throws. In GerarCaminho this lands in its catch, which returns -1.
            if (string.IsNullOrEmpty(polylineString))
                throw new ArgumentNullException("polylineString");

            char[] polylineChars = polylineString.ToCharArray();
            int index = 0;

            int currentLat = 0;
            int currentLng = 0;
            int next5bits;

            while (index < polylineChars.Length)
            {
                int sum = 0;
                int shifter = 0;

                do
                {
                    // Reverses Encode: subtracting 63 recovers the group, the low 5 bits are
                    // accumulated low group first, and bit 0x20 (value >= 32) means another group
                    // follows.
                    next5bits = polylineChars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < polylineChars.Length);

                // If the latitude consumed the last char there is no longitude, so the point is
                // dropped instead of reading past the end of the array.
                if (index >= polylineChars.Length)
                    break;

                // Undoes the zig-zag fold: an odd sum means negative. Example: sum 1 gives ~0 = -1
                // and sum 6 gives 3. The running totals make each point absolute again.
                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                sum = 0;
                shifter = 0;

                do
                {
                    next5bits = polylineChars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < polylineChars.Length);

                // A longitude cut off mid-sequence (still flagged to continue at end of input) is
                // discarded. A complete final longitude is still yielded.
                if (index >= polylineChars.Length && next5bits >= 32)
                    break;

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                yield return new PontoMapa()
                {
                    Latitude = Convert.ToDouble(currentLat) / 1E5,
                    Longitude = Convert.ToDouble(currentLng) / 1E5
                };
            }
        }

        //Limpa os Pontos no Cache e limpa objetos de pesquisa
        public void LimpaPontos()
        {
            cachedePontos = "";
            pontos.Clear();

            pontosOtimizados.Clear();
            pontosCaminho.Clear();

            Ordem.Clear();

            pontosParaOtimizar.locations.Clear();
        }

        //Verifica ao adicionar ponto se o ponto é exclusivo
        //salva em cache o ponto de pesquisa
        /// <summary>
        /// Adiciona um ponto para busca
        /// </summary>
        /// <param name="Latitude">Latitude do Ponto</param>
        /// <param name="Longitude">Longitude do Ponto</param>
        public void AdicionaPonto(string Latitude, string Longitude, string Titulo, string Dados, string Imagem)
        {
            AdicionaPonto(Latitude, Longitude, Titulo, Dados, Imagem, true);
        }

        //Verifica se o ponto é exclusivo
        //Adiciona ponto a lista de Caminho
        //salva em cache o ponto de pesquisa
        /// <summary>
        /// Adiciona um ponto para busca
        /// </summary>
        /// <param name="Latitude">Latitude do Ponto</param>
        /// <param name="Longitude">Longitude do Ponto</param>
        /// <param name="PontoExclusivo">Caso verdadeiro, apenas adiciona pontos exclusivos sem repetição</param>
        public void AdicionaPonto(string Latitude, string Longitude, string Titulo, string Dados, string Imagem, bool PontoExclusivo)
        {
            bool add = true;

            // Accepts decimal commas. The strings are normalised before they form the cache key,
            // so "1,5" and "1.5" count as the same stop.
            Latitude = Latitude.Replace(',', '.');
            Longitude = Longitude.Replace(',', '.');

            // The angle brackets delimit the key so that Contains on the concatenated cache cannot
            // match across the boundary of two keys.
            string CacheKey = "<" + Latitude + "|" + Longitude + ">";

            if (PontoExclusivo)
                add = !cachedePontos.Contains(CacheKey);

            // Parsing is culture invariant, which pairs with the comma replacement above. Input
            // that is not numeric throws here, and nothing is added.
            var lat = double.Parse(Latitude, System.Globalization.CultureInfo.InvariantCulture);
            var lon = double.Parse(Longitude, System.Globalization.CultureInfo.InvariantCulture);

            if (add)
            {
                // The matrix service takes [longitude, latitude]. A duplicate is only kept out of
                // the matrix request; it is still added to pontos, so several stops at one
                // location all get details later.
                pontosParaOtimizar.locations.Add(new List<double> { lon, lat });
                cachedePontos += CacheKey;
            }

            pontos.Add(new PontoMapa()
            {
                Imagem = Imagem,
                Contador = 0,
                Latitude = lat,
                Longitude = lon,
                Titulo = Titulo,
                Dados = Dados,
                latitudeEndereco = Latitude,
                longitudeEndereco = Longitude
            });
        }

        /// <summary>
        /// Retorna os pontos adicionados
        /// </summary>
        /// <returns>Lista de PontoMapa</returns>
        public List<PontoMapa> Retorna_Pontos()
        {
            return pontos;
        }

        /// <summary>
        /// Retorna os pontos otimizados adicionados
        /// </summary>
        /// <returns>Lista de PontoMapa</returns>
        public  List<PontoMapa> Retorna_Pontos_Otimizados()
        {
            // The optimised order is computed lazily on first request. It stays cached until
            // LimpaPontos clears it, even if more stops are added afterwards.
            if (pontosOtimizados.Count == 0)
                OtimizarPontos();
            return pontosOtimizados;
        }


        /// <summary>
        /// Retorna os pontos utilizados no caminho
        /// </summary>
        /// <returns>Lista de PontoMapa</returns>
        public List<PontoMapa> Retorna_Caminho()
        {

            // pontosCaminho is also reused while it is non-empty. Calling with different
            // pontosRecebidos returns the old route until LimpaPontos is called.
            if (pontosCaminho.Count == 0)

                GerarCaminho();
            return pontosCaminho;
        }

        /// <summary>
        /// Retorna os pontos utilizados no caminho
        /// </summary>
        /// <returns>Lista de PontoMapa</returns>
        public List<PontoMapa> Retorna_Caminho(List<PontoMapa> pontosRecebidos)
        {
            if (pontosCaminho.Count == 0)
                GerarCaminho(pontosRecebidos);
            return pontosCaminho;
        }

        //Ordena os pontos pela menor distância
        private void OtimizarPontos()
        {
            try
            { 
                // Index 0, the first stop added, is always the start of the route.
                Ordem.Clear();
                Ordem.Add(0);

                //Pelo menos deve ter 2 pontos para fazer alguma otimização
                if (pontosParaOtimizar.locations != null && pontosParaOtimizar.locations.Count > 1)
                {
                    //Quando o limite de total de pesquisa for maior que os pontos, realiza a pesquisa diretamente
                    if (pontosParaOtimizar.locations.Count <= limitedePontosMatrix)
                        API_OrdenaListapelaMenorDistancia(pontosParaOtimizar, 0);                      

                    else
                    {
                        //Quando for maior que o limite, calcula primeiro a lat long de todos os pontos pela via mais próxima
                        List<GeoPontoDif> geoPontoDif = new List<GeoPontoDif>();

                        //Classe a ser pesquisado 
                        PontosMatrix PM = new PontosMatrix();

                        //Realiza pesquisa por partes de acordo com o limite. unidade e metrics são parametros da pesquisa
                        PM.units = pontosParaOtimizar.units;
                        PM.metrics = new List<string>();
                        PM.locations = new List<List<double>>();

                        foreach (string str in pontosParaOtimizar.metrics)
                        {
                            PM.metrics.Add(str);
                        }

                        //Pesquisa na matix, e locations vem sempre com Longitude e latitude em valores númericos
                        List<double> Location = pontosParaOtimizar.locations[0];
                        double longOrigem = Location[0];
                        double latOrigem = Location[1];

                        //Para cada ponto, faz um geoCalculo entre o Start e o ponto, essa distancia desta forma é apenas de linha reta
                        //não de vias  porém ordena-lo com esta premissa garante que os pontos fiquem mais próximos no processo de pesquisa
                        //e dessa forma evita-se tum loop de até o limite de pesquisa de vias diretas
                        for (int x = 0; x < pontosParaOtimizar.locations.Count; x++)
                        {
                            List<double> Lo = pontosParaOtimizar.locations[x];

                            double lon = Lo[0];
                            double lat = Lo[1];

                            GeoCoordinatePortable.GeoCoordinate Origem = new GeoCoordinatePortable.GeoCoordinate(latOrigem, longOrigem);
                            GeoCoordinatePortable.GeoCoordinate destino = new GeoCoordinatePortable.GeoCoordinate(lat, lon);

                            double distancia = Origem.GetDistanceTo(destino);

                            geoPontoDif.Add(new GeoPontoDif()
                            {
                                Latitude = lat,
                                Longitude = lon,
                                DistanciaemMetros = distancia
                            });
                        }

                        //Ordena o Array pela distancia simples obtida no algoritimo acima
                        geoPontoDif = geoPontoDif.OrderBy(geoPonto => geoPonto.DistanciaemMetros).ToList();
                        // The windows below give Ordem indices into this sorted list, so the
                        // locations take the same order.
                        pontosParaOtimizar.locations = geoPontoDif.Select(geoPonto => new List<double> { geoPonto.Longitude, geoPonto.Latitude }).ToList();


                        int deslocamento = 0;
                        int quantPontosPesquisados = 0;

                        //Inicia a pesquisa por partes, limite por vez é de 40 por pesquisa até alcançar a quantidade de pontos em PontosParaotimizar dentro de geoPontoDif
                        while (deslocamento < geoPontoDif.Count)
                        {
                            PM.locations.Clear();

                            //Inicia a secção de Pontos pelo limite de cada vez
                            for (int x = 0; x < limitedePontosMatrix; x++)
                            {
                                if ((x + deslocamento) < geoPontoDif.Count)
                                {
                                    double lon = geoPontoDif[x + deslocamento].Longitude;
                                    double lat = geoPontoDif[x + deslocamento].Latitude;

                                    PM.locations.Add(new List<double> { lon, lat });
                                    quantPontosPesquisados++;
                                }
                            }

                            //Verifica se nao ultrapçassou o limite de Locations a ser pesquisado
                            //pesquisa e adiciona a diferença de pontos pesquisados no deslocamento
                            if (PM.locations.Count > 1)
                            {
                                API_OrdenaListapelaMenorDistancia(PM, deslocamento);
                                // The next window starts on the last point of this one, so
                                // consecutive windows overlap by one stop and the chain stays
                                // connected. Example: with a limit of 40 and 90 points, the
                                // windows start at 0, 39 and 78.
                                deslocamento = deslocamento + quantPontosPesquisados - 1;
                            }
                            else
                            {
                                // A window with a single point has nothing to compare, so the loop
                                // ends here.
                                deslocamento = geoPontoDif.Count;
                            }

                            quantPontosPesquisados = 0;

                        }
                    }

                    //Verifica ao adicionar os pontos ordenados em PontosOtimizados se os pontos são realmente exclusivos
                    foreach (int x in Ordem)
                    {
                        // Ordem holds indices into pontosParaOtimizar.locations; in the windowed
                        // branch that list was put in the pre-sorted order the windows used.
                        List<double> Ponto = pontosParaOtimizar.locations[x];
                        double lon = Ponto[0];
                        double lat = Ponto[1];

                        foreach (var MapaPonto in pontos)
                        {
                            // Exact equality on the stored doubles brings every stop at the same
                            // location into the order, including those skipped as duplicates in
                            // the matrix request.
                            if ((MapaPonto.Latitude == lat) && (MapaPonto.Longitude == lon))
                            {
                                MapaPonto.Contador = 0;
                                pontosOtimizados.Add(MapaPonto);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Gera o caminho dos pontos inseridos
        /// </summary>
        public double GerarCaminho()
        {
            return GerarCaminho(pontosOtimizados);
        }



        //Limpa a lista de pontos removendo duplicidade
        public List<PontoMapa> Retorna_Pontos_Unicos(List<PontoMapa> pontosRecebidos)
        {
            List<PontoMapa> retornoPontos = new List<PontoMapa>();
            // This resets the shared cachedePontos, which API_Retorna_Caminho_Pontos later uses to
            // avoid printing the same stop twice. It is cleared again on exit so that use starts
            // from empty.
            cachedePontos = "";

            foreach (var MapaPonto in pontosRecebidos)
            {
                // The key uses culture-dependent ToString of the doubles, unlike the string key in
                // AdicionaPonto. Exact equality decides what counts as a duplicate.
                string CacheKey = "<" + MapaPonto.Latitude.ToString() + "|" + MapaPonto.Longitude.ToString() + ">";
                if (!cachedePontos.Contains(CacheKey))
                {
                    retornoPontos.Add(MapaPonto);
                    cachedePontos += CacheKey;
                }
            }

            cachedePontos = "";
            return retornoPontos;
        }

        /// <summary>
        /// Gera o caminho utilizando os pontos informados
        /// </summary>
        /// <param name="pontosRecebidos">Lista de Pontos</param>
        /// <returns>Retorna a distância total</returns>
        public double GerarCaminho(List<PontoMapa> pontosRecebidos)
        {
            double totaldistancia = 0;

            try
            { 
                pontosCaminho.Clear();

                //Lista pontos unicos para remover duplicidades
                List<PontoMapa> pontosOtimizadosUnicos = Retorna_Pontos_Unicos(pontosRecebidos);

                if (pontosOtimizadosUnicos.Count > 1)
                {
                    PontosCaminho pontosParaCaminho = new PontosCaminho();
                    pontosParaCaminho.coordinates = new List<List<double>>();

                    foreach (var ponto in pontosOtimizadosUnicos)
                    {
                        if (pontosParaCaminho.coordinates.Count < limitedePontosCaminho)
                        {
                            pontosParaCaminho.coordinates.Add(new List<double> { ponto.Longitude, ponto.Latitude });
                        }
                        else
                        {
                            //Main adiciona pontos igual ao limite, assim consegue calcular o grow da onde parou
                            totaldistancia += API_Retorna_Caminho_Pontos(pontosParaCaminho, pontosRecebidos);
                            List<double> Lo = pontosParaCaminho.coordinates[pontosParaCaminho.coordinates.Count - 1];
                            double lon = Lo[0];
                            double lat = Lo[1];

                            pontosParaCaminho.coordinates.Clear();

                            pontosParaCaminho.coordinates.Add(new List<double> { lon, lat });
                            pontosParaCaminho.coordinates.Add(new List<double> { ponto.Longitude, ponto.Latitude });
                        }
                    }

                    //Chama a API para gerar os pontos de caminho

                    if (pontosParaCaminho.coordinates.Count > 0)
                    {
                        // A lone leftover point cannot form a route, so the last two unique points
                        // are resent as a two-point route. Their segment distance is then added
                        // again to the total.
                        if (pontosParaCaminho.coordinates.Count == 1)
                        {
                            //Caso contenha apenas 1 ponto neste ultimo loop, recalcula com os 2 ultimos pontos adicionados
                            pontosParaCaminho.coordinates.Clear();
                            if (pontosOtimizadosUnicos.Count >= 2)
                            {
                                pontosParaCaminho.coordinates.Add(new List<double> { pontosOtimizadosUnicos[pontosOtimizadosUnicos.Count - 2].Longitude, pontosOtimizadosUnicos[pontosOtimizadosUnicos.Count - 2].Latitude });
                                pontosParaCaminho.coordinates.Add(new List<double> { pontosOtimizadosUnicos[pontosOtimizadosUnicos.Count - 1].Longitude, pontosOtimizadosUnicos[pontosOtimizadosUnicos.Count - 1].Latitude });
                            }
                        }
                        if (pontosParaCaminho.coordinates.Count > 1)
                        {
                            totaldistancia += API_Retorna_Caminho_Pontos(pontosParaCaminho, pontosRecebidos);
                        }
                        pontosParaCaminho.coordinates.Clear();
                    }

                }
            }   
            catch (Exception ex)
            {
                // -1 marks a failure. Callers must not add it to other distances, and the part of
                // the route already built is dropped, so Retorna_Caminho never keeps it as whole.
                totaldistancia = -1;
                pontosCaminho.Clear();
                System.Console.WriteLine(ex.Message);
            }
            return totaldistancia;
        }


        //Razao de eliminar a chamada do método pelo parametro no cachedePontos, pois é o cachedepontos principal
        private double API_Retorna_Caminho_Pontos(PontosCaminho pontosParaCaminho, List<PontoMapa> pontos)
        {
            List<PontoMapa> pontosCaminhoExtraidos = new List<PontoMapa>();

            JsonSerializerSettings op = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            Dictionary<string, string> Headers = new Dictionary<string, string>();
            Headers.Add("Authorization", APIMapChave);

            Code.DAL.RequisicaoRest requisicaoRest = new Code.DAL.RequisicaoRest(Api_Direcao);

            requisicaoRest.addHeader(Headers);

            pontosParaCaminho.language = "pt";
            // Asks for the shortest route, not the fastest. Instructions come back in Portuguese,
            // and distances in km.
            pontosParaCaminho.preference = "shortest";
            pontosParaCaminho.suppress_warnings = "true";
            pontosParaCaminho.units = "km";
            pontosParaCaminho.geometry = "true";

            String JsonRequisicao = JsonConvert.SerializeObject(pontosParaCaminho, Formatting.Indented, op);

            var rotaCoordinates = requisicaoRest.post<RetornoCaminho>(string.Empty, DataFormat.Json, JsonRequisicao);

            double Distancia = 0;

            // Only the first route in the response is used. Its geometry is an encoded polyline
            // with five-decimal precision, matching Decode.
            foreach (PontoMapa ponto in Decode(rotaCoordinates.routes[0].geometry))
            {
                string dados = "";
                string imagem = "";
                string titulo = "";

                // A stop is matched by tolerance, not equality: 0.0002 degrees is about 22 m of
                // latitude. If several stops fall in range, only the first stop's details are
                // used.
                List<PontoMapa> pontoCache = pontos.Where(pontoPesquisa => Math.Abs(pontoPesquisa.Latitude - ponto.Latitude) < 0.0002 && Math.Abs(pontoPesquisa.Longitude - ponto.Longitude) < 0.0002).ToList();
                if (pontoCache.Count > 0)
                {
                    dados = pontoCache[0].Dados;
                    imagem = pontoCache[0].Imagem;
                    titulo = pontoCache[0].Titulo;
                    //verifica cache para evitar duplicidade de prints no mesmo ponto
                    string CacheKey = "<" + dados + "|" + imagem + "|" + titulo + ">";
                    // Each stop's details are attached once, at the first nearby route point.
                    // Later nearby points get empty fields.
                    if (cachedePontos.Contains(CacheKey))
                    {
                        dados = ""; imagem = ""; titulo = "";
                    }
                    else
                        cachedePontos += CacheKey;
                }

                pontosCaminhoExtraidos.Add(new PontoMapa()
                {
                    Contador = 0,
                    Dados = dados,
                    Imagem = imagem,
                    Latitude = ponto.Latitude,
                    Longitude = ponto.Longitude,
                    Titulo = titulo,
                    latitudeEndereco = ponto.latitudeEndereco,
                    longitudeEndereco = ponto.longitudeEndereco
                });

            }

            //Lista de pontos está acima de 1
            if (pontosCaminhoExtraidos.Count > 1)
            {
                //pecorre todos segmentos
                foreach (Segment segment in rotaCoordinates.routes[0].segments)
                {
                    // The returned distance is the sum of segment distances in km. It is only
                    // added when the decoded route has more than one point.
                    Distancia = Distancia + segment.distance;

                    foreach (Step step in segment.steps)
                    {
                        //Percorre apenas os pontos diferentes ja que algumas rotas como loop etc... repetem a mesma rota, isso remove repetição
                        for (int posicao = step.way_points[0]; posicao < step.way_points[1]; posicao++)
                        {
                            PontoMapa ponto = pontosCaminhoExtraidos[posicao];
                            string instrucao = RetornaInstrucao(step.type, step.name, step.instruction);

                            // A route point that is not a stop becomes a plain instruction marker,
                            // and only on its step's first point. Every other point keeps the
                            // stop's details, with the instruction appended in parentheses.
                            if (posicao == step.way_points[0] && ponto.Titulo == "")
                            {
                                pontosCaminho.Add(new PontoMapa()
                                {
                                    Contador = 0,
                                    Dados = instrucao,
                                    Imagem = "p2.png",
                                    Latitude = ponto.Latitude,
                                    Longitude = ponto.Longitude,
                                    Titulo = "",
                                    Distancia = step.distance,
                                    latitudeEndereco = ponto.latitudeEndereco,
                                    longitudeEndereco = ponto.longitudeEndereco,

                                });
                            }
                            else
                            {
                                pontosCaminho.Add(new PontoMapa()
                                {
                                    Contador = 0,
                                    Dados = ponto.Dados + "(" + instrucao + ")",
                                    Imagem = ponto.Imagem,
                                    Latitude = ponto.Latitude,
                                    Longitude = ponto.Longitude,
                                    Titulo = ponto.Titulo,
                                    Distancia = step.distance,
                                    latitudeEndereco = ponto.latitudeEndereco,
                                    longitudeEndereco = ponto.longitudeEndereco,
                                });
                            }
                        }
                    }
                }
            }

            return Distancia;
        }

        private string RetornaInstrucao(int type, string name, string instruction)
        {
            String Instrucao = instruction;
            String InstrucaoOuNome = "";

            // Only names longer than one character are used, so an empty or one-letter name falls
            // back to the service's own instruction. A null name throws.
            if (name.Length > 1)
            {

                switch (type)
                {
                    case 0: InstrucaoOuNome = "Vire à esquerda em direção a {0}"; break;
                    case 1: InstrucaoOuNome = "Vire à direita em direção a {0}"; break;
                    case 2: InstrucaoOuNome = "Vire acentuadamente à esquerda em direção a {0}"; break;
                    case 3: InstrucaoOuNome = "Vire acentuadamente à direita em direção a {0}"; break;
                    case 4: InstrucaoOuNome = "Vire ligeiramente à esquerda em direção a {0}"; break;
                    case 5: InstrucaoOuNome = "Vire ligeiramente à direita em direção a {0}"; break;
                    case 6: InstrucaoOuNome = "Continue em frente para {0}"; break;
                    case 10: InstrucaoOuNome = "Chegar em  {0}"; break;
                    case 11: InstrucaoOuNome = "Siga na {0}"; break;
                    case 12: InstrucaoOuNome = "Mantenha-se à esquerda em direção a {0}"; break;
                    case 13: InstrucaoOuNome = "Mantenha-se à direita em direção a {0}"; break;
                }

            }
            if (InstrucaoOuNome != "")
                Instrucao = String.Format(InstrucaoOuNome, name);
            // Apostrophes are replaced with spaces, which keeps the text safe to embed in quoted
            // strings.
            return Instrucao.Replace('\'', ' ').Trim();
        }

        //Os pontos são variáveis da função sem limite
        //Deslocamento de pesquisa sequencial <= limitedePontosMatrix
        private void API_OrdenaListapelaMenorDistancia(PontosMatrix pontos, int Deslocamento)
        {

            JsonSerializerSettings op = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            Dictionary<string, string> Headers = new Dictionary<string, string>();
            Headers.Add("Authorization", APIMapChave);

            Code.DAL.RequisicaoRest requisicaoRest = new Code.DAL.RequisicaoRest(Api_Matrix);

            requisicaoRest.addHeader(Headers);

            String JsonRequisicao = JsonConvert.SerializeObject(pontos, Formatting.Indented, op);

            var rotaCoordinates = requisicaoRest.post<RetornoMatrix>(string.Empty, DataFormat.Json, JsonRequisicao);


            // A greedy nearest-neighbour walk over the matrix. Each pass starts from the last
            // chosen point and picks the nearest destination not yet in Ordem. Indices are offset
            // by Deslocamento so they refer to the whole list.
            int menorFora = 0;

            //Loop de toda a lista de coordenadas, como a resposta é start-destino. Se eu possuo dois pontos, querr dizer que eu uso dois loops, ponto origem e destino
            //meio matriz em duas dimensões invés de todas quando a distancia entre eles é 0, pega os dois menores ordem vai de 0 até dois, total = 4
            //a distancia entre 0 e 0 é 0 e a distancia entre o 1 e 1 é 0 , fica de fora. Total final de resposta seriam jogos dois step de distancia, 0 e 1 e 2
            for (int x = 0; x < pontos.locations.Count; x++)
            {

                //Get startpoint. Que passa a ser o ponto A final da funcao da matrix Ex: Origem ---> destino. rotaCoordinates.Sources[0].location[0] = Origem, o outro loop é destino
                // A distancia entre eles é //rotaCoordinates.Distances[0][0] que é a posição da origem na distancia, ou seja a distancia no endereço origem de origem é 0;
                //porém a distancia é o ponto do endereco posição 0 destino

                List<double> pontosOrigem = pontos.locations[menorFora];

                //Pega as distancias. 
                List<double> distancias = rotaCoordinates.distances[menorFora];

                // 1000000 km is far above any real road distance, so it acts as infinity.
                double comparacao = 1000000;
                int proxmenorFora = 0;

                //Verifica a menor distância
                //Armazena a ordem de pontos pelas respostas dentro da lista Ordem e descarta quem já está nela
                foreach (var diff in distancias)
                {
                    // The point itself is already in Ordem, so it is skipped there and not by its
                    // zero distance; a separate stop at zero road distance is still chosen.
                    if (diff < comparacao)
                        if (!Ordem.Contains((proxmenorFora+ Deslocamento)))
                        {
                            comparacao = diff ;
                            menorFora = proxmenorFora;
                        }
                    proxmenorFora++;

                }

                //Caso exista o menor index de fora como zero significa que é o ponto inicial Ponto 0, se a ordem ainda nao possui
                //o Ponto 0 inicial na Ordem de Comparação acima é adicionado a Ordem a resposta
                if (!Ordem.Contains(menorFora + Deslocamento))
                    Ordem.Add(menorFora + Deslocamento);

            }

        }


    }


}
