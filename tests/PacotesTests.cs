/*
 * Checks package operations: deleting and restoring packages, singly or as a list, and loading
 * records by package and packages by sender. Each test finds the package of a freshly registered
 * record through Pacote, which reads IdPacoteComunicacoes back from that record. The assertions
 * require each registration here to land in a package of its own.
 */
using System;
using System.Linq;
using MilaLia.Comunicacoes.Hub.Domain;
using Xunit;

namespace MilaLia.Comunicacoes.Hub.Tests
{
    public class PacotesTests
    {
        private static string Pacote(string sistemaCliente, int id)
        {
            return Hub.Read().CarregarRegistoComunicacao(sistemaCliente, id).IdPacoteComunicacoes;
        }

        /// <summary>Apagar um pacote esconde os seus registos e deixa o outro.</summary>
        [Fact]
        public void ApagarPacotes()
        {
            var a = Pacote("pacote-apagar", Hub.Registar("pacote-apagar"));
            var b = Pacote("pacote-apagar", Hub.Registar("pacote-apagar"));
            var c = Pacote("pacote-apagar", Hub.Registar("pacote-apagar"));
            var write = Hub.Write();

            write.ApagarPacotesComunicacao("pacote-apagar", new[] { a, b }, "ana");
            // Deleting c under another client system must return without throwing, since nothing
            // catches it, and must leave c's record visible, as the last assertion checks.
            write.ApagarPacoteComunicacao("pacote-outro", c, "ana");

            var read = Hub.Read();
            // The records of a deleted package are hidden, so loading by its id gives an empty
            // list.
            Assert.Empty(read.CarregarRegistosPorPacote("pacote-apagar", a));
            Assert.Empty(read.CarregarRegistosPorPacote("pacote-apagar", b));
            Assert.Single(read.CarregarRegistosPorPacote("pacote-apagar", c));
        }

        [Fact]
        public void RecuperarPacotes()
        {
            var a = Pacote("pacote-recuperar", Hub.Registar("pacote-recuperar"));
            var b = Pacote("pacote-recuperar", Hub.Registar("pacote-recuperar"));
            var c = Pacote("pacote-recuperar", Hub.Registar("pacote-recuperar"));
            var write = Hub.Write();
            // All three are deleted first; then the list call restores a and b and the single call
            // restores c, each by a user other than the one who deleted them.
            write.ApagarPacotesComunicacao("pacote-recuperar", new[] { a, b, c }, "ana");

            write.RecuperarPacotesComunicacao("pacote-recuperar", new[] { a, b }, "rui");
            write.RecuperarPacoteComunicacao("pacote-recuperar", c, "rui");

            var read = Hub.Read();
            Assert.All(new[] { a, b, c }, p => Assert.Single(read.CarregarRegistosPorPacote("pacote-recuperar", p)));
        }

        [Fact]
        public void CarregarRegistosPorPacote()
        {
            var id = Hub.Registar("pacote-registos");
            // A second record in the same client system must not join the first one's package.
            Hub.Registar("pacote-registos");
            var pacote = Pacote("pacote-registos", id);

            Assert.Equal(new[] { id }, Hub.Read().CarregarRegistosPorPacote("pacote-registos", pacote).Select(r => r.Id));
            // Another client system gets an empty list for this package, not an exception.
            Assert.Empty(Hub.Read().CarregarRegistosPorPacote("pacote-alheio", pacote));
        }

        [Fact]
        public void CarregarPacotesPorEmissor()
        {
            var janeiro = Pacote("pacote-emissor", Hub.Registar("pacote-emissor", 8, new DateTime(2026, 1, 1)));
            var fevereiro = Pacote("pacote-emissor", Hub.Registar("pacote-emissor", 8, new DateTime(2026, 2, 1)));
            var read = Hub.Read();

            var pacotes = read.CarregarPacotesPorEmissor("pacote-emissor", 8);
            // Sender 8's packages come back in the order registered, which is also the order of
            // their dates.
            Assert.Equal(new[] { janeiro, fevereiro }, pacotes.Select(p => p.Id));
            // Assert.Same compares references, so each package must hold the very Email instance
            // and not merely an equal value.
            Assert.All(pacotes, p => Assert.Same(MeioComunicacao.Email, p.Meio));
            // The third argument, a day between the two communications, leaves only the later
            // package.
            Assert.Equal(new[] { fevereiro }, read.CarregarPacotesPorEmissor("pacote-emissor", 8, new DateTime(2026, 1, 15)).Select(p => p.Id));
        }
    }
}
