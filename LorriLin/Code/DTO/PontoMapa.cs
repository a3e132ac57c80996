/*
 * Mutable map point with coordinates, a counter and a distance; its text fields start as empty
 * strings, not null.
 */
namespace LorriLin.Code.DTO
{
 public class PontoMapa
 {
        public double Latitude;
        public double Longitude;
        public int Contador;
        public double Distancia;
        public string Imagem = "";
        public string Titulo = "";
        public string Dados = "";
        public string latitudeEndereco = "";
        public string longitudeEndereco = "";
    }
}
