/*
 * Declares two methods that each return a path string for a given file name.
 */
namespace LorriLin.Code.Interfaces
{
    public interface ICaminho
    {
        string ObterCaminho(string NomeArquivoBanco);
        string ObterCaminhoAssinatura(string NomeArquivoImagem);
    }
}
