/*
 * Gives the tests a new WriteAPI or ReadAPI on each call, always built on the same two fixed
 * strings, and a ready-made communication to register under a given client system. The stubs map
 * each string to one in-memory store for the whole process, so all tests share data and keep their
 * records apart by client system name.
 */
using System;
using System.Collections.Generic;
using MilaLia.Comunicacoes.Hub.API.V1;
using MilaLia.Comunicacoes.Hub.Domain;
using Xunit;

// A API guarda estado do processo (connection strings, migrações, base de documentos).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MilaLia.Comunicacoes.Hub.Tests
{
    /// <summary>
    /// As connection strings dos testes e uma nova comunicação de exemplo.
    /// </summary>
    internal static class Hub
    {
        internal const string Registos = "registos-testes";
        internal const string Anexos = "anexos-testes";

        internal static WriteAPI Write() => new WriteAPI(Registos, Anexos);

        internal static ReadAPI Read() => new ReadAPI(Registos, Anexos);

        /// <summary>
        /// The communication has two receivers, one known by UserId and one by ExternalUserId; the
        /// subject also feeds the content text.
        /// </summary>
        internal static NovoRegistoComunicacao Nova(int emissor, DateTime data, string assunto = "Aviso")
        {
            return new NovoRegistoComunicacao
            {
                DataComunicacao = data,
                MeioEnvio = MeioComunicacao.Email,
                Assunto = assunto,
                ConteudoText = "Conteúdo de " + assunto,
                EmissorUserId = emissor,
                EnderecoEmissao = "emissor@exemplo.pt",
                PerfisDeEmissao = new List<string> { "Director" },
                Receptores = new List<Receptor>
                {
                    new Receptor { UserId = 7, EnderecoRecepcao = "a@exemplo.pt" },
                    new Receptor { ExternalUserId = "ext-9", EnderecoRecepcao = "b@exemplo.pt" }
                }
            };
        }

        internal static int Registar(string sistemaCliente, int emissor = 1, DateTime? data = null)
        {
            // A null date falls back to a fixed day; the id of the new record is returned.
            return Write().RegistarComunicacao(sistemaCliente, Nova(emissor, data ?? new DateTime(2026, 1, 1)));
        }
    }
}
