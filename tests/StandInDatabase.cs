using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using SqlServerStandIn;
using System;
using System.IO;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store.Tests
{
    // A new database file on the SQL Server stand-in, with the library registered on it.
    public sealed class StandInDatabase : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public StandInDatabase()
        {
            Connection = new SqlServerStandInConnection(_file);
            Services = new ServiceCollection().AddIntegrationEventsLog(_ => Connection).BuildServiceProvider();
        }

        public SqlServerStandInConnection Connection { get; }
        public ServiceProvider Services { get; }

        public object Query(string sql)
        {
            using var connection = new SqliteConnection("Data Source=" + _file);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }

        public void Dispose()
        {
            Services.Dispose();
            Connection.Dispose();
            SqliteConnection.ClearAllPools();
            File.Delete(_file);
        }
    }
}
