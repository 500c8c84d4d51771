/*
 * Checks the attachment calls of WriteAPI and ReadAPI on the shared test stores. An attachment
 * belongs to one record of one client system, and its name is unique within that record. Writes
 * and reads under another client system are refused. Each test registers fresh records through
 * Hub.Registar under a client system name that no other test uses.
 */
using System;
using Xunit;

namespace MilaLia.Comunicacoes.Hub.Tests
{
    public class AnexosTests
    {
        /// <summary>Recusado para o registo de outro sistema cliente.</summary>
        [Fact]
        public void AssociarAnexoRecusaRegistoDeOutroSistemaCliente()
        {
            var id = Hub.Registar("anexo-dono");

            // Assert.Throws<Exception> passes only when the thrown type is exactly Exception, not
            // a subclass; the next line then checks that the refused call stored nothing for the
            // owner.
            Assert.Throws<Exception>(() => Hub.Write().AssociarAnexoNaComunicacao("anexo-intruso", id, "a.txt", new byte[] { 1 }));
            Assert.Empty(Hub.Read().CarregarNomesAnexos("anexo-dono", id));
        }

        /// <summary>Guarda o anexo, e recusa um nome já usado no mesmo registo.</summary>
        [Fact]
        public void AssociarAnexoRecusaNomeJaUsadoNoMesmoRegisto()
        {
            var id = Hub.Registar("anexo-nome");
            var outro = Hub.Registar("anexo-nome");
            var write = Hub.Write();
            // The name holds an apostrophe and is read back by the same text, so it must be stored
            // and matched exactly.
            write.AssociarAnexoNaComunicacao("anexo-nome", id, "carta d'ordem.pdf", new byte[] { 1, 2, 3 });

            // A second attachment with the same name on the same record must throw, while the same
            // name on the other record is accepted.
            Assert.Throws<Exception>(() => write.AssociarAnexoNaComunicacao("anexo-nome", id, "carta d'ordem.pdf", new byte[] { 4 }));
            write.AssociarAnexoNaComunicacao("anexo-nome", outro, "carta d'ordem.pdf", new byte[] { 5 });

            // The first contents survive: the refused duplicate's single byte 4 did not replace 1,
            // 2, 3.
            Assert.Equal(new byte[] { 1, 2, 3 }, Hub.Read().CarregarAnexo("anexo-nome", id, "carta d'ordem.pdf"));
        }

        [Fact]
        public void CarregarNomesAnexosDaComunicacao()
        {
            var id = Hub.Registar("anexo-nomes");
            var outro = Hub.Registar("anexo-nomes");
            var write = Hub.Write();
            write.AssociarAnexoNaComunicacao("anexo-nomes", id, "a.txt", new byte[] { 1 });
            write.AssociarAnexoNaComunicacao("anexo-nomes", outro, "outro.txt", new byte[] { 2 });
            write.AssociarAnexoNaComunicacao("anexo-nomes", id, "b.txt", new byte[] { 3 });

            // Only this record's names come back, without outro.txt; a, b is both the attaching
            // order and alphabetical order, so this test does not tell which one the reader uses.
            Assert.Equal(new[] { "a.txt", "b.txt" }, Hub.Read().CarregarNomesAnexos("anexo-nomes", id));
        }

        [Fact]
        public void CarregarAnexosNaOrdemDosNomes()
        {
            var id = Hub.Registar("anexo-todos");
            var write = Hub.Write();
            write.AssociarAnexoNaComunicacao("anexo-todos", id, "a.txt", new byte[] { 1 });
            write.AssociarAnexoNaComunicacao("anexo-todos", id, "b.txt", new byte[] { 2, 2 });

            // The contents come back in name order: a.txt's one byte before b.txt's two.
            Assert.Equal(new[] { new byte[] { 1 }, new byte[] { 2, 2 } }, Hub.Read().CarregarAnexos("anexo-todos", id));
        }

        [Fact]
        public void CarregarAnexoPorNome()
        {
            var id = Hub.Registar("anexo-um");
            var write = Hub.Write();
            write.AssociarAnexoNaComunicacao("anexo-um", id, "a.txt", new byte[] { 1 });
            write.AssociarAnexoNaComunicacao("anexo-um", id, "b.txt", new byte[] { 2 });

            Assert.Equal(new byte[] { 2 }, Hub.Read().CarregarAnexo("anexo-um", id, "b.txt"));
            // An unknown name gives an empty array, not an exception, and not null, since
            // Assert.Empty fails on null.
            Assert.Empty(Hub.Read().CarregarAnexo("anexo-um", id, "c.txt"));
        }

        [Fact]
        public void LeiturasDeAnexosRecusamOutroSistemaCliente()
        {
            var id = Hub.Registar("anexo-leitura");
            Hub.Write().AssociarAnexoNaComunicacao("anexo-leitura", id, "a.txt", new byte[] { 1 });
            var read = Hub.Read();

            // Unlike CarregarRegistosPorPacote, which answers another client system with an empty
            // list, every attachment read here must throw exactly Exception.
            Assert.Throws<Exception>(() => read.CarregarNomesAnexos("anexo-outro", id));
            Assert.Throws<Exception>(() => read.CarregarAnexos("anexo-outro", id));
            Assert.Throws<Exception>(() => read.CarregarAnexo("anexo-outro", id, "a.txt"));
        }
    }
}
