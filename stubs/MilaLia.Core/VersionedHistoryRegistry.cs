// Stand-in for the version history registry of the maker's core library (MilaLia.Core): the versions
// recorded under each registry name, kept in the database that BdItem.CentralDB names, so another
// connection string starts with no history.
using System.Linq;
using MilaLia.Core.Shared;

namespace MilaLia.Core
{
    public class VersionedHistoryRegistry
    {
        public class History
        {
            public int Version { get; set; }
        }

        private readonly string name;

        public VersionedHistoryRegistry(string name)
        {
            this.name = name;
        }

        /// <summary>The highest version recorded under this name, or null when none is.</summary>
        public History GetLastVersion()
        {
            var versions = SQL.Database(BdItem.CentralDB).Versions(name);
            return versions.Count == 0 ? null : new History { Version = versions.Max() };
        }

        /// <summary>Records a version; the stand-in keeps only its number.</summary>
        public void CreateVersion(string description, int version, string user)
        {
            SQL.Database(BdItem.CentralDB).AddVersion(name, version);
        }
    }
}
