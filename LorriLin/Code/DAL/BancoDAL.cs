/*
 * Creates and resets the app's local SQLite tables. The constructor opens one connection and keeps
 * it in Executa for every other method; its path comes from the platform's ICaminho service for
 * clsVG.NomedoBanco. Each Cria_Tabela_* method can drop one DTO's table and then creates it.
 * Exceptions are logged to the console instead of thrown, so callers get no failure signal.
 * Limpa_Banco chains seven of these with dropping turned on to empty most of the database.
 */
using System;
using SQLite;
using Xamarin.Forms;
using LorriLin.Code.Interfaces;
using LorriLin.Code.DTO;

namespace LorriLin.Code.DAL
{
    public class BancoDAL
    {
        /// <summary>
        /// Shared connection opened in the constructor. It is public, so other code can run its
        /// queries on this same database handle.
        /// </summary>
        public SQLiteConnection Executa;
        public BancoDAL()
        {
            // DependencyService returns null when no ICaminho implementation is registered by the
            // platform project, and this line then throws, so the class can't be built without
            // one.
            var vCaminho = DependencyService.Get<ICaminho>().ObterCaminho(clsVG.NomedoBanco);
            // The second argument makes sqlite-net store DateTime values as ticks, which fixes how
            // any DateTime column is written and read back.
            Executa = new SQLiteConnection(vCaminho, true);
        }

        /// <summary>
        /// Drops the user table when ApagaTabela is true, then creates it from TabelaUsuarioDTO.
        /// With false, existing rows are kept, because sqlite-net's CreateTable leaves an existing
        /// table in place and only adds columns the DTO has gained.
        /// </summary>
        public void Cria_Tabela_Usuario(bool ApagaTabela)
        {
            try
            {
                if (ApagaTabela == true)
                    Executa.DropTable<TabelaUsuarioDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // This is a separate try so a failed drop is only logged and the create still runs.
            try
            {
                if (Executa != null)
                        Executa.CreateTable<TabelaUsuarioDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Same drop-then-create steps for the table mapped by TabelaEncomendaDTO (Encomendas).
        /// </summary>
        public void Cria_Tabela_Encomenda(bool ApagaTabela)
        {
            try
            {
                if (ApagaTabela == true)
                    Executa.DropTable<TabelaEncomendaDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (Executa != null)
                    Executa.CreateTable<TabelaEncomendaDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        public void Cria_Tabela_Percurso(bool ApagaTabela)
        {
            try
            {
                if (ApagaTabela == true)
                    Executa.DropTable<TabelaPercurso>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (Executa != null)
                    Executa.CreateTable<TabelaPercurso>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// The grouping table follows the same pattern, but Limpa_Banco does not call this method,
        /// so a reset leaves its rows in place.
        /// </summary>
        public void Cria_Tabela_Agrupamento(bool ApagaTabela)
        {
            try
            {
                if (ApagaTabela == true)
                    Executa.DropTable<TabelaAgrupaEncomendaDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (Executa != null)
                    Executa.CreateTable<TabelaAgrupaEncomendaDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        public void Cria_Tabela_Atribuicao(bool ApagaTabela)
        {
            try
            {
                if (ApagaTabela == true)
                    Executa.DropTable<TabelaAtribuicaoDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (Executa != null)
                    Executa.CreateTable<TabelaAtribuicaoDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        public void Cria_Tabela_Ocorrencia(bool ApagaTabela)
        {
            try
            {
                if (ApagaTabela == true)
                    Executa.DropTable<TabelaCodigoOcorrenciaDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (Executa != null)
                    Executa.CreateTable<TabelaCodigoOcorrenciaDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        public void Cria_Tabela_GrauRelacionamento(bool ApagaTabela)
        {
            try
            {
                if (ApagaTabela == true)
                    Executa.DropTable<TabelaGrauRelacionamentoDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (Executa != null)
                    Executa.CreateTable<TabelaGrauRelacionamentoDTO>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Same pattern for the table mapped by TabelaRegistroGPS.
        /// </summary>
        public void Cria_Tabela_GPS(bool ApagaTabela)
        {
            try
            {
                if (ApagaTabela == true)
                    Executa.DropTable<TabelaRegistroGPS>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (Executa != null)
                    Executa.CreateTable<TabelaRegistroGPS>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Resets the database by calling seven creators with ApagaTabela true, in the order below;
        /// each table is dropped and recreated empty. Every creator swallows its own errors, so one
        /// failing table doesn't stop the rest.
        /// </summary>
        public void Limpa_Banco()
        {

            Cria_Tabela_Usuario(true);
            Cria_Tabela_Encomenda(true);
            Cria_Tabela_Atribuicao(true);
            Cria_Tabela_Ocorrencia(true);
            Cria_Tabela_GrauRelacionamento(true);
            Cria_Tabela_GPS(true);
            Cria_Tabela_Percurso(true);

        }

    }
}
