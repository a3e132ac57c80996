// Stand-in for the Plugin.ExternalMaps package (not served here): the phone's maps app is not
// available, so the destination is printed on the host's screen.
using System.Threading.Tasks;
using LorriLin.Plataforma;
using Plugin.ExternalMaps.Abstractions;

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType { Default, Driving, Walking }
}

namespace Plugin.ExternalMaps
{
    public static class CrossExternalMaps
    {
        public static AppDeMapas Current { get; } = new AppDeMapas();
    }

    public class AppDeMapas
    {
        public Task<bool> NavigateTo(string nome, string rua, string cidade, string estado, string cep, string pais, string codigoPais, NavigationType tipo)
        {
            Host.Aviso("Mapa externo (" + tipo + "): " + nome + " - " + rua + ", " + cidade + "/" + estado + " " + cep + " " + pais);
            return Task.FromResult(true);
        }
    }
}
