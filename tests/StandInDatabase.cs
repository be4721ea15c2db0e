/*
 * Gives each test its own database file in the temp folder and a service provider with the event
 * log registered on one connection to that file. It applies the migration unless told not to.
 * InTransaction and Rows each open a new scope, so writes and reads go through separate contexts
 * that share the same connection. Dispose releases the provider, then the connection, then deletes
 * the file.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using SqlServerStandIn;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store.Tests
{
    // A new database file on the SQL Server stand-in, with the library registered on it.
    public sealed class StandInDatabase : IDisposable
    {
        /// <summary>
        /// A new Guid name per instance keeps parallel or repeated tests apart.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public StandInDatabase(bool migrate = true)
        {
            Connection = new SqlServerStandInConnection(_file);
            // The factory returns this same Connection for every context the provider creates.
            Services = new ServiceCollection().AddIntegrationEventsLog(_ => Connection).BuildServiceProvider();
            if (migrate)
                Services.CreateScope().ServiceProvider.GetRequiredService<IIntegrationEventLogMigrator>().ApplyMigration(Connection);
        }

        public SqlServerStandInConnection Connection { get; }
        public ServiceProvider Services { get; }

        // Runs the work in a ResilientTransaction on a new scope's context, as a service would.
        public Task InTransaction(Func<IIntegrationEventLogStore, DbTransaction, Task> work)
        {
            var scope = Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<IntegrationEventLogContext>();
            var store = scope.ServiceProvider.GetRequiredService<IIntegrationEventLogStore>();
            // The context has a current transaction only while ExecuteAsync runs, so it is read
            // inside the lambda rather than before it.
            return ResilientTransaction.New(context).ExecuteAsync(() => work(store, context.Database.CurrentTransaction.GetDbTransaction()));
        }

        /// <summary>
        /// A fresh scope and AsNoTracking read what was committed, not entities cached by an
        /// earlier context.
        /// </summary>
        public List<IntegrationEventLogEntry> Rows() =>
            Services.CreateScope().ServiceProvider.GetRequiredService<IntegrationEventLogContext>().IntegrationEventLogs.AsNoTracking().ToList();

        public void Dispose()
        {
            Services.Dispose();
            Connection.Dispose();
            // The file is deleted only after the provider's contexts and the connection that used
            // it have been disposed.
            File.Delete(_file);
        }
    }
}
