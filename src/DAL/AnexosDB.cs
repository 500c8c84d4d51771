/*
 * Reads and writes attachment rows in the COM_Anexo table of the central database, keyed by the
 * communication record id and the original file name. Lookups build the SQL text with the id and
 * the name, quotes doubled, while Save binds its values as parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MilaLia.Core;
using MilaLia.Core.Extensions;
using MilaLia.Core.Extensions.Data;
using MilaLia.Core.Shared;

namespace MilaLia.Comunicacoes.Hub.DAL
{
    internal static class AnexosDB
    {
        /// <summary>
        /// True when no row for this record has exactly this name. A null name is compared as an
        /// empty string, and each apostrophe is doubled so the name stays inside the quoted
        /// literal: O'Neil.pdf becomes O''Neil.pdf.
        /// </summary>
        internal static bool NomeAnexoLivre(int idComunicacao, string nomeAnexo)
        {
            return SQL
                .Q(BdItem.CentralDB, @"select count(*) 
                from COM_Anexo
                where Fk_RegistoComunicacao = {0} and NomeOriginal = '{1}'".FormatWith(idComunicacao, (nomeAnexo ?? "").Replace("'", "''")))
                .FirstCell<int>() == 0;
        }

        internal static int Save(int idRegistoComunicacao, string nomeOriginal, byte[] anexo)
        {
            var q = @"insert into COM_Anexo (Fk_RegistoComunicacao, NomeOriginal, Conteudo) values (@registo, @filename, @Content)";
            var paramRegisto = new SqlParameter("registo", idRegistoComunicacao);
            var paramName = new SqlParameter("filename", nomeOriginal);
            var paramContent = new SqlParameter("Content", anexo);
            SQL.I(BdItem.CentralDB, q, paramRegisto, paramName, paramContent);

            // Returns the highest Pk_Anexo for this record, which after the insert is the identity
            // of the newest attachment row for it.
            return SQL
                .Q(BdItem.CentralDB, "select max(Pk_Anexo) from COM_Anexo where Fk_RegistoComunicacao = {0}".FormatWith(idRegistoComunicacao))
                .FirstCell(0);
        }

        internal static List<string> LoadNomesAnexos(int idRegistoComunicacao)
        {
            var q = "select NomeOriginal from COM_Anexo where Fk_RegistoComunicacao = {0}".FormatWith(idRegistoComunicacao);
            var tabela = SQL.Q(BdItem.CentralDB, q);
            return tabela.ColumnAsList<string>();
        }

        internal static byte[] Load(int idRegistoComunicacao, string nomeOriginal)
        {
            var q = "select Conteudo from COM_Anexo where Fk_RegistoComunicacao = {0} and NomeOriginal = '{1}'".FormatWith(idRegistoComunicacao, (nomeOriginal ?? "").Replace("'", "''"));
            var tabela = SQL.Q(BdItem.CentralDB, q);
            // A missing attachment yields an empty array rather than null, so to callers a missing
            // name and a stored zero-length file look the same.
            if (tabela.Rows.Count == 0)
                return new byte[]{};
            return (byte[])tabela.Rows[0]["Conteudo"];
        }
    }

}
