/*
 * Checks that API setup is tracked process-wide: after ResetInitialization, new WriteAPI and
 * ReadAPI objects on another attachments connection string prepare that store, which starts
 * without the attachment saved on the default one.
 */
using MilaLia.Comunicacoes.Hub.API;
using MilaLia.Comunicacoes.Hub.API.V1;
using Xunit;

namespace MilaLia.Comunicacoes.Hub.Tests
{
    public class SetUpTests
    {
        /// <summary>A construção prepara as bases; depois de ResetInitialization volta a fazê-lo nas novas.</summary>
        [Fact]
        public void ConstrucaoCorreMigracoesNasConnectionStringsDadas()
        {
            API.API.ResetInitialization();
            var id = Hub.Registar("setup");
            Hub.Write().AssociarAnexoNaComunicacao("setup", id, "a.txt", new byte[] { 1 });

            try
            {
                // Resetting again lets the new APIs set up "anexos-outra-base". The finally block
                // resets and calls Hub.Write to restore the default setup, and the final read of
                // byte 1 confirms this.
                API.API.ResetInitialization();
                var write = new WriteAPI(Hub.Registos, "anexos-outra-base");
                var read = new ReadAPI(Hub.Registos, "anexos-outra-base");
                Assert.Empty(read.CarregarNomesAnexos("setup", id));

                write.AssociarAnexoNaComunicacao("setup", id, "a.txt", new byte[] { 2 });
                Assert.Equal(new byte[] { 2 }, read.CarregarAnexo("setup", id, "a.txt"));
            }
            finally
            {
                API.API.ResetInitialization();
                Hub.Write();
            }

            Assert.Equal(new byte[] { 1 }, Hub.Read().CarregarAnexo("setup", id, "a.txt"));
        }
    }
}
