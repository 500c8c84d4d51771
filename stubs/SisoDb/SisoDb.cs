// Stand-in for the SisoDb document store, which no registry here serves: the interfaces that this
// project calls and a store that keeps each document in memory as JSON, so that queries hand back
// copies as a document store does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;

namespace SisoDb
{
    public interface ISisoDatabase
    {
        ISisoDatabaseMaintenance Maintenance { get; }

        void InitializeExisting();

        ISession BeginSession();
    }

    public interface ISisoDatabaseMaintenance
    {
        /// <summary>Drops every document.</summary>
        void Reset();
    }

    public interface ISession : IDisposable
    {
        ISisoQueryable<T> Query<T>() where T : class;

        /// <summary>Gives the entity the next Int32 Id of its type and stores it.</summary>
        void Insert<T>(T item) where T : class;

        /// <summary>Replaces the stored document with the same Id.</summary>
        void Update<T>(T item) where T : class;
    }

    public interface ISisoQueryable<T> where T : class
    {
        ISisoQueryable<T> Where(Expression<Func<T, bool>> predicate);

        List<T> ToList();
    }

    public static class QxExtensions
    {
        /// <summary>True when the value is one of the values given.</summary>
        public static bool QxIn<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }
    }

    internal class MemoryDocumentStore : ISisoDatabase, ISisoDatabaseMaintenance
    {
        private readonly Dictionary<Type, SortedDictionary<int, string>> documents = new Dictionary<Type, SortedDictionary<int, string>>();
        private readonly Dictionary<Type, int> lastIds = new Dictionary<Type, int>();

        public ISisoDatabaseMaintenance Maintenance => this;

        /// <summary>Nothing to do: the store exists from its creation.</summary>
        public void InitializeExisting() { }

        public ISession BeginSession() => new MemorySession(this);

        public void Reset()
        {
            lock (documents)
            {
                documents.Clear();
                lastIds.Clear();
            }
        }

        internal void Insert<T>(T item)
        {
            lock (documents)
            {
                lastIds.TryGetValue(typeof(T), out var id);
                lastIds[typeof(T)] = ++id;
                typeof(T).GetProperty("Id").SetValue(item, id);
                Documents<T>()[id] = JsonSerializer.Serialize(item);
            }
        }

        internal void Update<T>(T item)
        {
            lock (documents)
            {
                var id = (int)typeof(T).GetProperty("Id").GetValue(item);
                if (!Documents<T>().ContainsKey(id))
                    throw new InvalidOperationException("No " + typeof(T).Name + " with Id " + id + " is stored.");
                Documents<T>()[id] = JsonSerializer.Serialize(item);
            }
        }

        internal List<T> Read<T>()
        {
            lock (documents)
                return Documents<T>().Values.Select(d => JsonSerializer.Deserialize<T>(d)).ToList();
        }

        private SortedDictionary<int, string> Documents<T>()
        {
            if (!documents.TryGetValue(typeof(T), out var ofType))
                documents[typeof(T)] = ofType = new SortedDictionary<int, string>();
            return ofType;
        }
    }

    internal class MemorySession : ISession
    {
        private readonly MemoryDocumentStore store;

        public MemorySession(MemoryDocumentStore store)
        {
            this.store = store;
        }

        public ISisoQueryable<T> Query<T>() where T : class => new MemoryQueryable<T>(store, new List<Func<T, bool>>());

        public void Insert<T>(T item) where T : class => store.Insert(item);

        public void Update<T>(T item) where T : class => store.Update(item);

        /// <summary>Each write is stored at once, so there is nothing left to commit.</summary>
        public void Dispose() { }
    }

    internal class MemoryQueryable<T> : ISisoQueryable<T> where T : class
    {
        private readonly MemoryDocumentStore store;
        private readonly List<Func<T, bool>> predicates;

        public MemoryQueryable(MemoryDocumentStore store, List<Func<T, bool>> predicates)
        {
            this.store = store;
            this.predicates = predicates;
        }

        public ISisoQueryable<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new MemoryQueryable<T>(store, predicates.Append(predicate.Compile()).ToList());
        }

        /// <summary>The type's documents in Id order, through the predicates in the order given.</summary>
        public List<T> ToList()
        {
            return store.Read<T>().Where(d => predicates.All(p => p(d))).ToList();
        }
    }
}
