/*
 * Walks one communication through the hub's two APIs. WriteAPI records it with its receivers,
 * attaches a file and marks it as sent. ReadAPI then loads sender 1's records and packages and the
 * new record's attachment names. Every call names the same client system, and the reads run after
 * the writes, so the printed lines show what those writes stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MilaLia.Comunicacoes.Hub.API.V1;
using MilaLia.Comunicacoes.Hub.Domain;

namespace MilaLia.Comunicacoes.Hub.Example
{
    /// <summary>
    /// Exemplo: um sistema cliente regista uma comunicação, anexa um ficheiro, marca-a como enviada
    /// e carrega de volta o que ficou guardado.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Passed to every call below; the tests show that attachment calls and reads under
            // another client system name are refused for a record.
            const string sistema = "Exemplo";
            var write = new WriteAPI("comunicacoes", "anexos");
            var read = new ReadAPI("comunicacoes", "anexos");

            // The returned id keys the attachment, the sending mark and the attachment reads that
            // follow.
            var id = write.RegistarComunicacao(sistema, new NovoRegistoComunicacao
            {
                DataComunicacao = DateTime.Today,
                MeioEnvio = MeioComunicacao.Email,
                Assunto = "Convocatória",
                ConteudoText = "Reunião na sexta-feira.",
                EmissorUserId = 1,
                EnderecoEmissao = "secretaria@exemplo.pt",
                Receptores = new List<Receptor>
                {
                    new Receptor { UserId = 2, EnderecoRecepcao = "ana@exemplo.pt" },
                    new Receptor { ExternalUserId = "ext-3", EnderecoRecepcao = "rui@exemplo.pt" }
                }
            });
            // Four bytes, so the last loop prints this name with a length of 4.
            write.AssociarAnexoNaComunicacao(sistema, id, "ordem-de-trabalhos.txt", new byte[] { 1, 2, 3, 4 });
            write.MarcarRegistoComunicacaoComoEnviado(sistema, id, DateTime.Now, "secretaria");

            foreach (var r in read.CarregarRegistosPorEmissor(sistema, 1, false))
                Console.WriteLine("Registo {0}: {1} por {2} a {3}, enviado {4}, pacote {5}", r.Id, r.Assunto, r.Meio,
                    string.Join(", ", r.Receptores.Select(x => x.EnderecoRecepcao)), r.DataEnvio, r.IdPacoteComunicacoes);

            foreach (var p in read.CarregarPacotesPorEmissor(sistema, 1))
                Console.WriteLine("Pacote {0}: {1} ({2})", p.Id, p.Assunto, p.Meio);

            // Each name is loaded again on its own to print its length, one read per attachment.
            foreach (var nome in read.CarregarNomesAnexos(sistema, id))
                Console.WriteLine("Anexo {0}: {1} bytes", nome, read.CarregarAnexo(sistema, id, nome).Length);
        }
    }
}
