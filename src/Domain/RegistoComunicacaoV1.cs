/*
 * Holds one communication record as a plain property bag with no behaviour, validation or
 * defaults, so callers set every value themselves.
 */
using System;
using System.Collections.Generic;

namespace MilaLia.Comunicacoes.Hub.Domain
{
    public class RegistoComunicacaoV1
    {
        public Int32 Id { get; set; }

        public string SistemaCliente { get; set; }

        public DateTime DataComunicacao { get; set; }
        /// <summary>
        /// These two timestamps are nullable, unlike DataComunicacao, so they can stay unset.
        /// </summary>
        public DateTime? DataEnvio { get; set; }
        public DateTime? DataRecepcao { get; set; }

        public string IdPacoteComunicacoes { get; set; }

        public string Meio { get; set; }
        public string Assunto { get; set; }
        public string ConteudoText { get; set; }

        public int EmissorUserId { get; set; }
        
        public string EnderecoEmissao { get; set; }

        /// <summary>
        /// Neither list is initialised here, so both are null until assigned.
        /// </summary>
        public List<string> PerfisDeEmissao { get; set; }

        public List<Receptor> Receptores { get; set; }

        public DateTime CriadoEm { get; set; }

        /// <summary>
        /// Nothing ties ApagadoEm or ApagadoPor to this flag, so callers must keep them consistent.
        /// </summary>
        public Boolean Apagado { get; set; }
        public DateTime? ApagadoEm { get; set; }
        public string ApagadoPor { get; set; }
    }
}
