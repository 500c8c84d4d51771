/*
 * Holds one lazily created SisoDb database handle for the whole process and hands out sessions
 * from it. Every entry point calls Init first, so the first call from any of them builds the
 * handle.
 */
using System;
using MilaLia.Core;
using MilaLia.Core.Shared;
using SisoDb;
using SisoDb.Sql2005;

namespace MilaLia.Comunicacoes.Hub.DAL
{

    internal static class DB
	{
        private static Boolean Created;
        private static ISisoDatabase Connection;

        internal static ISession GetSession()
        {
            Init();
            return Connection.BeginSession();
        }

        internal static ISisoDatabase GetConnection()
        {
            Init();
            return Connection;
        }

        internal static void ResetData()
        {
            Init();
            Connection.Maintenance.Reset();
        }

        private static object InitLock = new object();

        /// <summary>
        /// Double-checked: the unlocked test skips the lock once set, and the second test inside
        /// the lock stops two racing threads from both creating the database. Created is set last,
        /// after InitializeExisting has run.
        /// </summary>
        private static void Init()
        {
            if (DB.Created)
                return;

            // ReSharper disable once InconsistentlySynchronizedField
            lock (DB.InitLock)
            {
                if (DB.Created)
                    return;

                var sql2005ConnectionInfo = new Sql2005ConnectionInfo(SQL.GetConnectionString(BdItem.CnnSiso));
                DB.Connection = new Sql2005DbFactory().CreateDatabase(sql2005ConnectionInfo);
                DB.Connection.InitializeExisting();

                DB.Created = true;
            }
        }
    }
}
