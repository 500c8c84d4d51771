/*
 * Exposes the write operations on communication records: marking them sent, soft-deleting and
 * restoring them by record id or by package id, registering a new record and attaching files to
 * it. Record changes open one session from DB, load the matching records filtered by client
 * system, change their fields in memory and pass each one to session.Update. The single-id methods
 * wrap their id in a one-element array and delegate to the plural versions. Attachments go to a
 * separate table through AnexosDB, after an ownership check.
 */
using SisoDb;
using System;
using System.Collections.Generic;
using System.Linq;
using MilaLia.Comunicacoes.Hub.DAL;
using MilaLia.Comunicacoes.Hub.Domain;
using MilaLia.Core.Extensions;
using MilaLia.Core.Extensions.Collections;

namespace MilaLia.Comunicacoes.Hub.API.V1
{
	
    public partial class WriteAPI : API
    {
        public WriteAPI(string identCnn, string imagensCnn) : base(identCnn, imagensCnn){}

        #region operações sobre os registos de comunicações

        public void MarcarRegistoComunicacaoComoEnviado(string sistemaCliente, int id, DateTime dataEnvio, string user)
        {
            this.MarcarRegistosComunicacaoComoEnviados(sistemaCliente, new[] { id }, dataEnvio, user);
        }

        /// <summary>
        /// Ids that do not exist or belong to another client system are not returned by
        /// CarregarRegistos, so they are skipped without error; every record that is found gets the
        /// same DataEnvio.
        /// </summary>
        public void MarcarRegistosComunicacaoComoEnviados(string sistemaCliente, IEnumerable<int> ids, DateTime dataEnvio, string user)
        {
            // A null or empty id list returns before any session is opened; the other batch
            // methods below follow the same rule.
            if (ids == null || ids.Count() == 0)
                return;

            using (var session = DB.GetSession())
            {
                var registos = CarregarRegistos(session, sistemaCliente, ids);
                registos.Apply(r => r.DataEnvio = dataEnvio);
                registos.Apply(r => session.Update(r));
            }
        }

        public void ApagarRegistoComunicacao(string sistemaCliente, int id, string user)
        {
            this.ApagarRegistosComunicacao(sistemaCliente, new[] { id }, user);
        }

        public void ApagarRegistosComunicacao(string sistemaCliente, IEnumerable<int> ids, string user)
        {
            if (ids == null || ids.Count() == 0)
                return;

            using (var session = DB.GetSession())
            {
                // Deletion is a soft delete: the rows stay in the store with Apagado set, so
                // RecuperarRegistosComunicacao can undo it.
                MarcarComoApagados(session, CarregarRegistos(session, sistemaCliente, ids), user);
            }
        }

        public void ApagarPacoteComunicacao(string sistemaCliente, string id, string user)
        {
            this.ApagarPacotesComunicacao(sistemaCliente, new[] { id }, user);
        }

        /// <summary>
        /// Works on package ids, so every record sharing an IdPacoteComunicacoes within this client
        /// system is marked, however many records the package holds.
        /// </summary>
        public void ApagarPacotesComunicacao(string sistemaCliente, IEnumerable<string> ids, string user)
        {
            if (ids == null || ids.Count() == 0)
                return;

            using (var session = DB.GetSession())
            {
                var registos = session.Query<RegistoComunicacaoV1>().Where(r => r.IdPacoteComunicacoes.QxIn(ids.ToArray()) && r.SistemaCliente == sistemaCliente).ToList();
                MarcarComoApagados(session, registos, user);
            }
        }

        /// <summary>
        /// DateTime.Now is read once per record inside the lambda, so records deleted in one batch
        /// can carry slightly different ApagadoEm values.
        /// </summary>
        private static void MarcarComoApagados(ISession session, IEnumerable<RegistoComunicacaoV1> registos, string user)
        {
            registos.Apply(r => r.Apagado = true);
            registos.Apply(r => r.ApagadoEm = DateTime.Now);
            registos.Apply(r => r.ApagadoPor = user);
            registos.Apply(r => session.Update(r));
        }

        public void RecuperarRegistoComunicacao(string sistemaCliente, int id, string user)
        {
            this.RecuperarRegistosComunicacao( sistemaCliente, new[] { id }, user);
        }

        public void RecuperarRegistosComunicacao(string sistemaCliente, IEnumerable<int> ids, string user)
        {
            if (ids == null || ids.Count() == 0)
                return;

            using (var session = DB.GetSession())
            {
                MarcarComoRecuperados(session, CarregarRegistos(session, sistemaCliente, ids), user);
            }
        }

        /// <summary>
        /// Os registos com os ids dados que pertencem ao sistema cliente.
        /// </summary>
        private static List<RegistoComunicacaoV1> CarregarRegistos(ISession session, string sistemaCliente, IEnumerable<int> ids)
        {
            // With ids {3, 7} where record 7 belongs to another client system, only record 3 comes
            // back.
            return session.Query<RegistoComunicacaoV1>()
                .Where(r => r.Id.QxIn(ids.ToArray()) && r.SistemaCliente == sistemaCliente)
                .ToList();
        }

        public void RecuperarPacoteComunicacao(string sistemaCliente, string id, string user)
        {
            this.RecuperarPacotesComunicacao(sistemaCliente, new[] { id }, user);
        }

        public void RecuperarPacotesComunicacao(string sistemaCliente, IEnumerable<string> ids, string user)
        {
            if (ids == null || ids.Count() == 0)
                return;

            using (var session = DB.GetSession())
            {
                var registos = session.Query<RegistoComunicacaoV1>()
                    .Where(r => r.IdPacoteComunicacoes.QxIn(ids.ToArray()) && r.SistemaCliente == sistemaCliente)
                    .ToList();

                MarcarComoRecuperados(session, registos, user);
            }
        }

        /// <summary>
        /// Reverses MarcarComoApagados: ApagadoEm goes back to null and ApagadoPor to an empty
        /// string rather than null.
        /// </summary>
        private static void MarcarComoRecuperados(ISession session, IEnumerable<RegistoComunicacaoV1> registos, string user)
        {
            registos.Apply(r => r.Apagado = false);
            registos.Apply(r => r.ApagadoEm = null);
            registos.Apply(r => r.ApagadoPor = "");
            registos.Apply(r => session.Update(r));
        }

        #endregion


        #region registar inicialmente comunicacao

        /// <summary>
        /// Each call creates a package id from a fresh GUID, so every registration starts its own
        /// package. Meio is stored as the medium's Designacao string, which MeioComunicacao.Find
        /// maps back to the shared instance. CriadoEm is the server's local time, not a value from
        /// the caller.
        /// </summary>
        public int RegistarComunicacao(string sistemaCliente, NovoRegistoComunicacao comunicacao)
        {
            var registo = new RegistoComunicacaoV1();

            registo.SistemaCliente = sistemaCliente;
            registo.IdPacoteComunicacoes = Guid.NewGuid().ToString();
            registo.Assunto = comunicacao.Assunto;
            registo.ConteudoText = comunicacao.ConteudoText;
            registo.CriadoEm = DateTime.Now;
            registo.DataComunicacao = comunicacao.DataComunicacao;
            registo.DataEnvio = comunicacao.DataEnvio;
            registo.EmissorUserId = comunicacao.EmissorUserId;
            registo.EnderecoEmissao = comunicacao.EnderecoEmissao;
            registo.Meio = comunicacao.MeioEnvio.Designacao;
            registo.PerfisDeEmissao = comunicacao.PerfisDeEmissao;
            registo.Receptores = comunicacao.Receptores;

            using (var session = DB.GetSession())
            {
                session.Insert(registo);
            }

            // The returned id is the value the record holds once Insert has run inside the
            // session.
            return registo.Id;
        }

        /// <summary>
        /// Checks run in order: ownership first, then name uniqueness within this communication,
        /// and either failure throws before anything is written. Two attachments named a.pdf on one
        /// communication are refused, while the same name on a different communication is allowed.
        /// </summary>
        public void AssociarAnexoNaComunicacao(string sistemaCliente, int idComunicacao, string nomeAnexo, byte[] anexo)
        {
            if (!this.ComunicacaoPertenceAoSistemaCliente(sistemaCliente, idComunicacao))
                throw new Exception("O registo de comunicação não pertence ao sistema cliente que o quer alterar.");

            if (!AnexosDB.NomeAnexoLivre(idComunicacao, nomeAnexo))
                throw new Exception("Já existe anexo com o mesmo nome nesta comunicação: {0}".FormatWith(nomeAnexo));

            AnexosDB.Save(idComunicacao, nomeAnexo, anexo);
        }

        #endregion
	}
	
}
