using System.Linq;
using MilaLia.Comunicacoes.Hub.DAL;
using MilaLia.Comunicacoes.Hub.DAL.Migrations;
using MilaLia.Core;

namespace MilaLia.Comunicacoes.Hub.API
{
    /// <summary>
    /// Base for the hub APIs. The first construction in the process sets both connection strings
    /// and runs the migrations; later constructions skip that work.
    /// </summary>
    public class API
    {
        /// <summary>
        /// Voltar a executar migrations e a criar as transportas de dados requeridas
        /// </summary>
        public static void ResetInitialization()
        {
            // Only clears the flag. The next constructed API sets the connection strings again and
            // reruns the migrations.
            initialized = false;
        }

        private static object gate = new object();

        private static bool initialized = false;

        /// <summary>
        /// Checks the flag before and after taking the lock, so concurrent first callers set up
        /// once and later callers never wait on the lock.
        /// </summary>
        protected API(string identCnn, string imagensCnn)
        {
            if (initialized)
                return;

            lock (gate)
            {
                if (initialized)
                    return;

                SQL.SetConnectionString(MilaLia.Core.Shared.BdItem.CnnSiso, identCnn);
                SQL.SetConnectionString(MilaLia.Core.Shared.BdItem.CentralDB, imagensCnn);
                UpdateBase.RunMigrations();

                // Set only after the migrations return, so a failed migration leaves the flag
                // false and the next construction retries.
                initialized = true;
            }                       
        }

        /// <summary>
        /// Proteção da informação na base comunicações.
        /// </summary>
        /// <param name="sistemaCliente">Sistema cliente a verificar.</param>
        /// <param name="idComunicacao">Identificador do registo de comunicação.</param>
        /// <returns>True se o registo de comunicação pertence ao sistema cliente</returns>
        protected bool ComunicacaoPertenceAoSistemaCliente(string sistemaCliente, int idComunicacao)
        {
            using (var session = DB.GetSession())
            {
                var comunicacoes = session.Query <Domain.RegistoComunicacaoV1>()
                    .Where(r => r.Id == idComunicacao && r.SistemaCliente == sistemaCliente).ToList();

                // A record matches only when both the id and the client system agree, so an id
                // from another client system counts as not belonging.
                return comunicacoes.Count != 0;
            }
        }      
    }
}
