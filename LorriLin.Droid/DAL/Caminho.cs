using LorriLin.Code.Interfaces;
using System;
using System.IO;

namespace LorriLin.Droid.DAL
{
    /// <summary>
    /// Builds file paths under the app's private Personal folder, which on Android is internal
    /// storage, so no storage permission is needed.
    /// </summary>
    public class Caminho :ICaminho
    {
        /// <summary>
        /// Permite obter o caminho do aquivo .db
        /// </summary>
        /// <param name="NomeArquivoBanco"></param>
        /// <returns></returns>
        public string ObterCaminho(string NomeArquivoBanco)
        {
            //Comaando o caminho para salvar o banco de dados
            string docFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            //Compactiando o nome do banco de dados com o caminho.
            var caminho = Path.Combine(docFolder, NomeArquivoBanco);

            //retornando o metodo
            return caminho;
        }

        /// <summary>
        /// The path includes an "assinatura" subfolder, but this method does not create it; the
        /// caller must create the directory before writing, or the save fails.
        /// </summary>
        public string ObterCaminhoAssinatura(string NomeArquivoImagem)
        {
            //Comaando o caminho para salvar a assinatura
            string docFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            //Compactiando o assinatura com diretorio de arquivo com o nome do arquivo.

            var caminho = Path.Combine(docFolder, "assinatura", NomeArquivoImagem);

            //retornando o metodo
            return caminho;
        }

    }
}
