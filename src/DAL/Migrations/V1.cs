/*
 * Creates the COM_Anexo attachment table as migration version 1, and does nothing when a table of
 * that name already exists in the dbo schema.
 */
using System.Data.SqlClient;
using MilaLia.Core;
using MilaLia.Core.Extensions;
using MilaLia.Core.Extensions.Data;
using MilaLia.Core.Shared;

namespace MilaLia.Comunicacoes.Hub.DAL.Migrations
{
    class V1 : UpdateBase
    {
        protected override string Description
        {
            get { return "Migração inicial, cria a estrutura da versão 1 do componente de comunicações, incluindo a tabela de anexos."; }
        }

        protected override int VersionNumber
        {
            get { return 1; }
        }

        protected override void Run()
        {
            const string q = @"
select 1 
from INFORMATION_SCHEMA.TABLES 
where TABLE_SCHEMA = 'dbo' and TABLE_NAME = 'COM_Anexo'";
            if (SQL.Q(BdItem.CentralDB, q).FirstCell<int>() > 0)
                return;

            // criar a tabela de anexos:
            const string create = @"
create table dbo.COM_Anexo(
	Pk_Anexo int identity primary key,
	Fk_RegistoComunicacao int not null,
	NomeOriginal varchar(500) not null,
	Conteudo image not null)";
            // Pk_Anexo is an identity column, which AnexosDB.Save relies on when it reads back
            // max(Pk_Anexo) after an insert. Conteudo holds the attachment bytes.
            SQL.X(BdItem.CentralDB, create);
        }
    }
}
