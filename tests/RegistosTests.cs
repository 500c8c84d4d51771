/*
 * Exercises the communication-record store through write and read APIs obtained from Hub:
 * registering, marking as sent, deleting, restoring and loading records, each call scoped by a
 * client-system string. Each test uses its own client-system names, which keeps records from other
 * tests out of its id-based and sender-based queries. Ordinary loaders hide deleted records.
 * Deleted records are reached only through the "Apagados" loaders or the true flag of the sender
 * query.
 */
using System;
using System.Linq;
using MilaLia.Comunicacoes.Hub.Domain;
using Xunit;

namespace MilaLia.Comunicacoes.Hub.Tests
{
    public class RegistosTests
    {
        [Fact]
        public void RegistarComunicacaoGuardaOQueFoiDado()
        {
            var nova = Hub.Nova(5, new DateTime(2026, 3, 4, 10, 30, 0), "Convocatória");

            // The returned id is the key for every later load. The second registration is there
            // only to show that ids and package ids differ between records.
            var id = Hub.Write().RegistarComunicacao("registar", nova);
            var outro = Hub.Registar("registar");

            var registo = Hub.Read().CarregarRegistoComunicacao("registar", id);
            Assert.Equal(id, registo.Id);
            Assert.NotEqual(id, outro);
            Assert.Equal("registar", registo.SistemaCliente);
            Assert.Equal(new DateTime(2026, 3, 4, 10, 30, 0), registo.DataComunicacao);
            Assert.Equal("Email", registo.Meio);
            Assert.Equal("Convocatória", registo.Assunto);
            Assert.Equal("Conteúdo de Convocatória", registo.ConteudoText);
            Assert.Equal(5, registo.EmissorUserId);
            Assert.Equal("emissor@exemplo.pt", registo.EnderecoEmissao);
            Assert.Equal(new[] { "Director" }, registo.PerfisDeEmissao);
            Assert.Equal(new[] { "a@exemplo.pt", "b@exemplo.pt" }, registo.Receptores.Select(r => r.EnderecoRecepcao));
            Assert.Equal("ext-9", registo.Receptores[1].ExternalUserId);
            // The package id must parse as a GUID, and the next assert checks that two separate
            // registrations get different ones.
            Assert.True(Guid.TryParse(registo.IdPacoteComunicacoes, out _));
            Assert.NotEqual(registo.IdPacoteComunicacoes, Hub.Read().CarregarRegistoComunicacao("registar", outro).IdPacoteComunicacoes);
        }

        [Fact]
        public void MarcarRegistosComoEnviados()
        {
            var a = Hub.Registar("enviados");
            var b = Hub.Registar("enviados");
            var c = Hub.Registar("enviados");
            var write = Hub.Write();

            // The batch call and the single-record call both set DataEnvio: a and b get 1 Feb and
            // c gets 2 Feb. The assert also relies on the load returning records in the order a,
            // b, c.
            write.MarcarRegistosComunicacaoComoEnviados("enviados", new[] { a, b }, new DateTime(2026, 2, 1), "ana");
            write.MarcarRegistoComunicacaoComoEnviado("enviados", c, new DateTime(2026, 2, 2), "ana");

            Assert.Equal(new DateTime?[] { new DateTime(2026, 2, 1), new DateTime(2026, 2, 1), new DateTime(2026, 2, 2) },
                Hub.Read().CarregarRegistosComunicacao("enviados", new[] { a, b, c }).Select(r => r.DataEnvio));
        }

        /// <summary>Um registo de outro sistema cliente, entre os ids, fica como estava.</summary>
        [Fact]
        public void ApagarRegistos()
        {
            var a = Hub.Registar("apagar");
            var b = Hub.Registar("apagar");
            var c = Hub.Registar("apagar");
            var alheio = Hub.Registar("apagar-outro");
            var write = Hub.Write();

            // alheio belongs to "apagar-outro", so passing its id under "apagar" must leave it
            // untouched, as the last assert checks.
            write.ApagarRegistosComunicacao("apagar", new[] { a, b, alheio }, "ana");
            write.ApagarRegistoComunicacao("apagar", c, "ana");

            // Deleted records are dropped from ordinary loads, so the result is empty rather than
            // three records flagged as deleted.
            Assert.Empty(Hub.Read().CarregarRegistosComunicacao("apagar", new[] { a, b, c }));
            Assert.False(Hub.Read().CarregarRegistoComunicacao("apagar-outro", alheio).Apagado);
        }

        [Fact]
        public void RecuperarRegistos()
        {
            var a = Hub.Registar("recuperar");
            var b = Hub.Registar("recuperar");
            var c = Hub.Registar("recuperar");
            var write = Hub.Write();
            // All three are deleted first so recovery has something to undo. Recovered records
            // come back through the ordinary loader with ApagadoEm cleared.
            write.ApagarRegistosComunicacao("recuperar", new[] { a, b, c }, "ana");

            write.RecuperarRegistosComunicacao("recuperar", new[] { a, b }, "rui");
            write.RecuperarRegistoComunicacao("recuperar", c, "rui");

            var registos = Hub.Read().CarregarRegistosComunicacao("recuperar", new[] { a, b, c });
            Assert.Equal(new[] { a, b, c }, registos.Select(r => r.Id));
            Assert.All(registos, r => Assert.Null(r.ApagadoEm));
        }

        [Fact]
        public void CarregarRegistosPorId()
        {
            var a = Hub.Registar("carregar");
            var b = Hub.Registar("carregar");
            var apagado = Hub.Registar("carregar");
            var alheio = Hub.Registar("carregar-outro");
            Hub.Write().ApagarRegistoComunicacao("carregar", apagado, "ana");
            var read = Hub.Read();

            // Only a and b come back: apagado is filtered out as deleted, and alheio as belonging
            // to another client system. A single load of a foreign id gives null rather than
            // throwing.
            Assert.Equal(new[] { a, b }, read.CarregarRegistosComunicacao("carregar", new[] { a, b, apagado, alheio }).Select(r => r.Id));
            Assert.Null(read.CarregarRegistoComunicacao("carregar", alheio));
        }

        [Fact]
        public void CarregarRegistosApagadosPorId()
        {
            var a = Hub.Registar("apagados");
            var b = Hub.Registar("apagados");
            var vivo = Hub.Registar("apagados");
            Hub.Write().ApagarRegistosComunicacao("apagados", new[] { a, b }, "ana");
            var read = Hub.Read();

            // This loader mirrors the ordinary one: vivo, still live, is left out, and ApagadoPor
            // keeps the user passed to the delete call.
            var registos = read.CarregarRegistosComunicacaoApagados("apagados", new[] { a, b, vivo });
            Assert.Equal(new[] { a, b }, registos.Select(r => r.Id));
            Assert.All(registos, r => Assert.Equal("ana", r.ApagadoPor));
            Assert.Equal(a, read.CarregarRegistoComunicacaoApagado("apagados", a).Id);
            // Asking for the deleted record under a different client system gives null, so the
            // client-system scope applies to deleted records too.
            Assert.Null(read.CarregarRegistoComunicacaoApagado("apagados-outro", a));
        }

        [Fact]
        public void CarregarRegistosPorEmissor()
        {
            // Sender 3 gets records on 1 Jan, 1 Feb and 1 Mar. The one record of sender 4 must not
            // appear in sender-3 results.
            var janeiro = Hub.Registar("emissor", 3, new DateTime(2026, 1, 1));
            var fevereiro = Hub.Registar("emissor", 3, new DateTime(2026, 2, 1));
            var marco = Hub.Registar("emissor", 3, new DateTime(2026, 3, 1));
            Hub.Registar("emissor", 4, new DateTime(2026, 1, 1));
            Hub.Write().ApagarRegistoComunicacao("emissor", marco, "ana");
            var read = Hub.Read();

            // The boolean selects live (false) or deleted (true) records. With both bounds at 1
            // Feb, fevereiro, dated exactly 1 Feb, is still returned, so a record on a bound date
            // is included.
            Assert.Equal(new[] { janeiro, fevereiro }, read.CarregarRegistosPorEmissor("emissor", 3, false).Select(r => r.Id));
            Assert.Equal(new[] { marco }, read.CarregarRegistosPorEmissor("emissor", 3, true).Select(r => r.Id));
            Assert.Equal(new[] { fevereiro }, read.CarregarRegistosPorEmissor("emissor", 3, false, new DateTime(2026, 2, 1), new DateTime(2026, 2, 1)).Select(r => r.Id));
        }

        [Fact]
        public void EncontrarMeioPelaDesignacao()
        {
            Assert.Same(MeioComunicacao.SMS, MeioComunicacao.Find("SMS"));
            // A known designation gives back the shared SMS instance, while an unknown one such as
            // "Fax" must throw exactly System.Exception, because Assert.Throws does not accept
            // derived types.
            Assert.Throws<Exception>(() => MeioComunicacao.Find("Fax"));
        }
    }
}
