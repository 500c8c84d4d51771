/*
 * Domain types for communications: postal delivery details, a receiver, a package summary and the
 * fixed set of communication media.
 */
using MilaLia.Core.Extensions;
using System;
using System.Linq;

namespace MilaLia.Comunicacoes.Hub.Domain
{
    public class DadosEnvioPostal
    {
        public string Destinatario { get; set; }
        public string AoCuidadoDe { get; set; }
        public string Morada { get; set; }
        public string CodigoPostal { get; set; }
        public string Localidade { get; set; }
    }

    public struct Pacote
	{
        public string Id { get; set; }
        public DateTime DataComunicacao { get; set; }
        public DateTime? DataEnvio { get; set; }
        public MeioComunicacao Meio { get; set; }
        public string Assunto { get; set; }
	}

    public class Receptor
	{
        public int UserId { get; set; }
		public string ExternalUserId { get; set; }
		public string EnderecoRecepcao { get; set; }
		public DadosEnvioPostal DadosPostais { get; set; }
	}

    /// <summary>
    /// Works like a closed enumeration: the constructor is private, so the four static instances
    /// are the only ones, and because Equals is not overridden they compare by reference.
    /// </summary>
    public class MeioComunicacao
    {
        public static MeioComunicacao Correio = new MeioComunicacao("Correio");
        public static MeioComunicacao Email = new MeioComunicacao("Email");
        public static MeioComunicacao SMS = new MeioComunicacao("SMS");
        public static MeioComunicacao Interno = new MeioComunicacao("Interno");

        /// <summary>
        /// All must stay below the four instances, because static fields initialise in textual
        /// order; declared first, it would be filled with nulls.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<MeioComunicacao> All = new[] { MeioComunicacao.Correio, MeioComunicacao.Email, MeioComunicacao.SMS, MeioComunicacao.Interno };

        public string Designacao { get; private set; }

        private MeioComunicacao(string designacao)
        {
            this.Designacao = designacao;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so Find("Email") returns the shared Email
        /// instance, while Find("email") or a null designation throws.
        /// </summary>
        public static MeioComunicacao Find(string designacao)
        {
            var result = MeioComunicacao.All.FirstOrDefault(m => m.Designacao == designacao);
            if (result == null)
                throw new Exception("Meio de Comunicação inválido: " + designacao);

            return result;
        }

        public override string ToString()
        {
            return this.Designacao;
        }
    }
}
