using System;
using System.Collections.Generic;
using System.Linq;
using MilaLia.Comunicacoes.Hub.DAL;
using SisoDb;
using Domain = MilaLia.Comunicacoes.Hub.Domain;

namespace MilaLia.Comunicacoes.Hub.API.V1
{
    /// <summary>
    /// API responsável pelas consultas de informações da base de comunicação.
    /// </summary>
    public class ReadAPI : API
    {
        #region Construtores
        /// <summary>
        /// Both connection strings only take effect on the first construction since start-up or
        /// since ResetInitialization; later values are ignored.
        /// </summary>
        public ReadAPI(string identCnn, string imagensCnn)
            : base(identCnn, imagensCnn) { }
        #endregion



        /// <summary>
        /// Método que tem como objetivo devolver os pacotes(comunicações), para mais informações ver :<see cref="Pacote"/>
        /// onde o identificador do userId é o emissor
        /// </summary>
        /// <param name="sistemaCliente"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<Domain.Pacote> CarregarPacotesPorEmissor(string sistemaCliente, int userId, DateTime? inicio = null, DateTime? fim = null)
        {
            // Excludes deleted records and filters by client system and the optional date range.
            // Each record becomes one package, then duplicates are removed.
            using (var session = DB.GetSession())
            {
                var query = session.Query<Domain.RegistoComunicacaoV1>()                                   
                                    .Where(r => r.EmissorUserId == userId);
                                   
                return AplicarInicioFimDevolverPacotes(query, sistemaCliente, inicio, fim);
            }
        }

        /// <summary>
        /// Carrega um registo de comunicação numa determidado sistema.
        /// </summary>
        /// <param name="sistemaCliente">Sitema que onde a comunicação está associada</param>        
        /// <param name="id">Identificador do registo de comunicação.</param>
        /// <returns>Registo da comunicação</returns>
        public Domain.RegistoComunicacaoV1 CarregarRegistoComunicacao(string sistemaCliente, int id)
        {            
            // Yields null when the id is deleted, unknown or belongs to another client system.
            return CarregarRegistosComunicacao(sistemaCliente, new List<int>() { id }).FirstOrDefault();
        }

        /// <summary>
        /// Carrega vários registos de comunicação numa determidado sistema.
        /// </summary>
        /// <param name="sistemaCliente">Sitema que onde a comunicação está associada</param>        
        /// <param name="ids">Coleção de identificadores das comunicações.</param>
        /// <returns>Registo da comunicação</returns>
        public List<Domain.RegistoComunicacaoV1> CarregarRegistosComunicacao(string sistemaCliente, IEnumerable<int> ids)
        {
            // Only records not marked deleted; ids from other client systems are dropped silently,
            // and the result can be shorter than ids.
            return CarregarRegistosComunicacao(sistemaCliente, ids, false);
        }

        /// <summary>
        /// Carrega um registo de comunicação já apagado numa determidado sistema.
        /// </summary>
        /// <param name="sistemaCliente">Sitema que onde a comunicação está associada</param>        
        /// <param name="id">Identificador do registo de comunicação.</param>
        /// <returns>Registo da comunicação</returns>
        public Domain.RegistoComunicacaoV1 CarregarRegistoComunicacaoApagado(string sistemaCliente, int id)
        {
            // Yields null unless the record is marked deleted and belongs to this client system.
            return CarregarRegistosComunicacaoApagados(sistemaCliente, new List<int>() { id }).FirstOrDefault();
        }

        /// <summary>
        /// Carrega vários registo de comunicações já apagados numa determidado sistema.
        /// </summary>
        /// <param name="sistemaCliente">Sitema que onde a comunicação está associada</param>        
        /// <param name="ids">Coleção de identificadores das comunicações.</param>
        /// <returns>Registo da comunicação</returns>
        public List<Domain.RegistoComunicacaoV1> CarregarRegistosComunicacaoApagados(string sistemaCliente, IEnumerable<int> ids)
        {
            // Only records marked deleted, so this and the non-deleted overload never return the
            // same record.
            return CarregarRegistosComunicacao(sistemaCliente, ids, true);
        }

        /// <summary>
        /// Carrega os registos de comunicação com os ids dados, do sistema cliente, cujo Apagado é igual a apagado.
        /// </summary>
        private static List<Domain.RegistoComunicacaoV1> CarregarRegistosComunicacao(string sistemaCliente, IEnumerable<int> ids, bool apagado)
        {
            using (var session = DB.GetSession())
            {
                return session.Query<Domain.RegistoComunicacaoV1>()
                        .Where(r => r.Id.QxIn(ids.ToArray()) && r.Apagado == apagado && r.SistemaCliente == sistemaCliente).ToList();
            }
        }


        /// <summary>
        /// Carregar todos os registos de um dado pacote de comunicação, em principio serão os receptores
        /// constantes nos mesmo
        /// </summary>
        /// <param name="sistemaCliente">Id do sistema para onde se pretende carregar os registos</param>
        /// <param name="idPacote">Id do pacote a carregar , guid criado no momento de gravação no sistema atual </param>
        /// <returns></returns>
        public List<Domain.RegistoComunicacaoV1> CarregarRegistosPorPacote(string sistemaCliente, string idPacote)

        {
            using (var session = DB.GetSession())
            {
                // Deleted records are always left out here.
                return session.Query<Domain.RegistoComunicacaoV1>()
                        .Where(r => !r.Apagado && r.SistemaCliente == sistemaCliente && r.IdPacoteComunicacoes == idPacote).ToList();
            }
        }
       

        /// <summary>
        /// Carrega o registo das comunicação emitidas por um determinado utilizador.
        /// </summary>
        /// <param name="sistemaCliente">Sitema que onde a comunicação está associada.</param>
        /// <param name="userId">Identificador do utilizador emissor.</param>
        /// <param name="apagado">Indica se são carregados os registos apagados.</param>
        /// <param name="inicio">Data de início da pesquisa</param>
        /// <param name="fim">Data final da pequisa</param>
        /// <returns>Registo da comunicação</returns>
        public List<Domain.RegistoComunicacaoV1> CarregarRegistosPorEmissor(string sistemaCliente,
            int userId, bool apagado, DateTime? inicio = null, DateTime? fim = null)
        {
            using (var session = DB.GetSession())
            {
                var query = session.Query<Domain.RegistoComunicacaoV1>()
                                   .Where(r => r.EmissorUserId == userId);
                
                // The apagado flag selects exactly one set: true returns only deleted records, and
                // false returns only non-deleted ones.
                return AplicarInicioFimDevolverRegistos(query, sistemaCliente, apagado, inicio, fim);
            }
        }


        /// <summary>
        /// Método utilizado para devolver os nomes dos anexos de uma determinada comunicação.
        /// </summary>
        /// <param name="idComunicacao">Id da comunicação a devolver os anexos</param>        
        public IEnumerable<string> CarregarNomesAnexos(string sistemaCliente, int idComunicacao)
        {
            // The ownership check runs before any attachment access, so names are never listed for
            // another client system's record.
            if (!ComunicacaoPertenceAoSistemaCliente(sistemaCliente, idComunicacao))
                throw new Exception("O registo de comunicação não pertence a este sistema cliente.");

            return AnexosDB.LoadNomesAnexos(idComunicacao);
        }


        /// <summary>
        /// Método utilizado para devolver os anexos de uma determinada comunicação.
        /// </summary>
        /// <param name="idComunicacao">Id da comunicação a devolver os anexos</param>        
        public IEnumerable<byte[]> CarregarAnexos(string sistemaCliente, int idComunicacao)
        {
            // A record that is unknown or belongs to another client system throws before any
            // attachment is read.
            if (!ComunicacaoPertenceAoSistemaCliente(sistemaCliente, idComunicacao))
                throw new Exception("O registo de comunicação não pertence a este sistema cliente.");

            // One load per attachment name, so the byte arrays follow the order of the names that
            // LoadNomesAnexos returns.
            var res = new List<byte[]>();
            foreach (var nomeAnexo in AnexosDB.LoadNomesAnexos(idComunicacao))
            {
                res.Add(AnexosDB.Load(idComunicacao, nomeAnexo));
            }

            return res;
        }


        /// <summary>
        /// Método utilizado para devolver os anexos de uma determinada comunicação.
        /// </summary>
        /// <param name="sistemaCliente">Id do sistema para onde se pretende carregar os registos</param>
        /// <param name="idComunicacao">Id da comunicação a devolver os anexos</param>
        /// <param name="nomeAnexo">nome do anexo a carregar</param>
        /// <returns></returns>
        public byte[] CarregarAnexo(string sistemaCliente, int idComunicacao, string nomeAnexo)
        {
            // Ownership is checked on the record only. The attachment name itself is passed
            // through to AnexosDB.Load unchanged.
            if (!ComunicacaoPertenceAoSistemaCliente(sistemaCliente, idComunicacao))
                throw new Exception("O registo de comunicação não pertence a este sistema cliente.");

            return AnexosDB.Load(idComunicacao, nomeAnexo);            
        }


       /// <summary>
        /// Aplica os filtros de início e final e devolve o registo das comunicações associados a um determinado utilizador
        /// </summary>
        /// <param name="query">Query a ser "aplicado" os filtros</param>
        /// <param name="sistemaCliente">Sistema cliente dos registos</param>
        /// <param name="apagado">Indica se são devolvidos os registos apagados</param>
        /// <param name="inicio">Data de início da pesquisa</param>
        /// <param name="fim">Data final da pequisa</param>
        /// <returns>Lista de registos das comunicações</returns>
        static List<Domain.RegistoComunicacaoV1> AplicarInicioFimDevolverRegistos(SisoDb.ISisoQueryable<Domain.RegistoComunicacaoV1> query, string sistemaCliente, bool apagado,
                            DateTime? inicio = null, DateTime? fim = null)
        {
            // Both bounds are inclusive. With inicio and fim both set to 2020-01-01 00:00, only
            // records stamped exactly at that instant match.
            if (inicio.HasValue)
                query = query.Where(r => r.DataComunicacao >= inicio);

            if (fim.HasValue)
                query = query.Where(r => r.DataComunicacao <= fim);

            // The client system filter is always applied, whatever query the caller built.
            query = query.Where(r => r.Apagado == apagado && r.SistemaCliente == sistemaCliente);

            return query.ToList();
        }

        /// <summary>
        /// Aplica os filtros de início e final e devolve os pacotes das comunicações associados a um determinado utilizador
        /// </summary>
        /// <param name="query">Query a ser "aplicado" os filtros</param>
        /// <param name="sistemaCliente">Sistema cliente dos registos</param>
        /// <param name="inicio">Data de início da pesquisa</param>
        /// <param name="fim">Data final da pequisa</param>
        /// <returns>Lista de pacotes das comunicações</returns>
        static List<Domain.Pacote> AplicarInicioFimDevolverPacotes(SisoDb.ISisoQueryable<Domain.RegistoComunicacaoV1> query, string sistemaCliente,
                            DateTime? inicio = null, DateTime? fim = null)
        {
            // Deleted records never become packages. The Meio string stored on each record is
            // mapped back to its MeioComunicacao.
            var pacotes = AplicarInicioFimDevolverRegistos(query, sistemaCliente, false, inicio, fim)
                .Select(c => new Domain.Pacote
                {
                    Id = c.IdPacoteComunicacoes,
                    Assunto = c.Assunto,
                    DataComunicacao = c.DataComunicacao,
                    DataEnvio = c.DataEnvio,
                    Meio = Domain.MeioComunicacao.Find(c.Meio)
                });

            // Several records that share one package id become one Pacote only when Pacote
            // equality treats them as equal. Otherwise each record gives its own entry.
            return pacotes.Distinct().ToList();
        }
    }

}
