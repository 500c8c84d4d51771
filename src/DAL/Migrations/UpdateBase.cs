/*
 * Runs database migrations: each subclass supplies a version number, a description and a Run body.
 * RunMigrations finds the subclasses by reflection, runs those newer than the last version in the
 * registry in ascending order, and records each one after it runs.
 */
using System;
using System.Linq;
using System.Reflection;
using MilaLia.Core;

namespace MilaLia.Comunicacoes.Hub.DAL.Migrations
{
    /// <summary>
    ///     classe base que deve ser subclassed pelas classes que efectuarão updates à base de dados da aplicação  
    /// </summary>
    abstract class UpdateBase
    {
        static internal void RunMigrations()
        {
            var registry = new MilaLia.Core.VersionedHistoryRegistry("Comunicacoes.Hub");
            var lastMigration = registry.GetLastVersion();

            var assembly = Assembly.GetExecutingAssembly();
            var baseType = typeof(UpdateBase);

            if (lastMigration == null)
                lastMigration = new VersionedHistoryRegistry.History();

            // Every non-base type in this assembly deriving from UpdateBase is instantiated
            // through its parameterless constructor. With version 1 recorded and subclasses
            // numbered 1, 2 and 3, only 2 and then 3 run. The query is lazy, so it is evaluated
            // again by each Count and by the loop.
            var migrations = assembly.GetTypes()
                .Where(t => t != baseType && baseType.IsAssignableFrom(t))
                .Select(t => (UpdateBase)Activator.CreateInstance(t))
                .Where(m => m.VersionNumber > lastMigration.Version)
                .OrderBy(m => m.VersionNumber);

            // The duplicate check happens before any migration runs, so two classes both numbered
            // 2 make the whole batch throw.
            var count = migrations.Select(m => m.VersionNumber).Distinct().Count();
            if (count != migrations.Count())
                throw new Exception("Há migrações com numeros de versão repetidos.");

            // A version is recorded only after its Run returns, so an exception leaves that
            // version and every later one pending for the next call.
            foreach (var migration in migrations)
            {
                migration.Run();
                registry.CreateVersion(migration.Description, migration.VersionNumber, "Sistema Exemplo");
            }
        }

        protected abstract string Description { get;}
        protected abstract int VersionNumber { get; }
        protected abstract void Run();
    }
}
