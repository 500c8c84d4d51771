// Stand-in for SisoDb's SQL Server 2005 provider: one in-memory document store per connection string,
// the same string reaching the same store.
using System.Collections.Concurrent;

namespace SisoDb.Sql2005
{
    public class Sql2005ConnectionInfo
    {
        public Sql2005ConnectionInfo(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }
    }

    public class Sql2005DbFactory
    {
        private static readonly ConcurrentDictionary<string, MemoryDocumentStore> Stores = new ConcurrentDictionary<string, MemoryDocumentStore>();

        public ISisoDatabase CreateDatabase(Sql2005ConnectionInfo connectionInfo)
        {
            return Stores.GetOrAdd(connectionInfo.ConnectionString, _ => new MemoryDocumentStore());
        }
    }
}
