using System;
using System.Collections.Generic;
using MilaLia.Comunicacoes.Hub.Domain;

namespace MilaLia.Comunicacoes.Hub.API.V1
{
    /// <summary>
    /// Eentidade usada para passar os dados para registo de uma nova comunicação.
    /// </summary>
    public class NovoRegistoComunicacao
    {
        /// <summary>
        /// Data que data da comunicação
        /// </summary>
        public DateTime DataComunicacao { get; set; }

        /// <summary>
        /// Data em que a comunicação foi emviada
        /// </summary>
        public DateTime? DataEnvio { get; set; }

        /// <summary>
        /// Meio por onde a comunicação foi enviada.
        /// </summary>
        public MeioComunicacao MeioEnvio { get; set; }
                
        /// <summary>
        /// Assunto da comunicação
        /// </summary>
        public string Assunto { get; set; }

        /// <summary>
        /// Conteúdo em formato de texto da comunicação.
        /// </summary>
        public string ConteudoText { get; set; }

        /// <summary>
        /// Id do utilizador que toma imputável a emissão da comunicação
        /// </summary>
        public int EmissorUserId { get; set; }

        /// <summary>
        /// Endereço de quem emitiu a comunicação.
        /// </summary>
        public string EnderecoEmissao { get; set; }

        /// <summary>
        /// Cargos usados para emissão da comunicação
        /// </summary>
        public List<string> PerfisDeEmissao { get; set; }

        /// <summary>
        /// Lista de receptores da comunicação.
        /// </summary>
        public List<Receptor> Receptores { get; set; }

        /// <summary>
        /// Devolve o nome do meio de comunicação.
        /// NOTA: Necessário para conversão de tods os dados para serem salvos na base.
        /// </summary>
        internal string Meio
        {
            // Reads the designation of MeioEnvio, so a null MeioEnvio throws here.
            get { return MeioEnvio.Designacao; }
        }
    }
}
