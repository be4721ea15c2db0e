using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store.Tests
{
    public class MigratorTests
    {
        [Fact]
        public void CreatesTheLogTableInTheDefaultSchemaOnce()
        {
            using var database = new StandInDatabase(migrate: false);
            var migrator = database.Services.CreateScope().ServiceProvider.GetRequiredService<IIntegrationEventLogMigrator>();

            migrator.ApplyMigration(database.Connection);
            migrator.ApplyMigration(database.Connection);

            Assert.Equal(1L, database.Query("SELECT count(*) FROM sqlite_master WHERE name = 'integrationevents.IntegrationEventLog'"));
            Assert.Equal("20261218000000_InitialCreate", database.Query("SELECT group_concat(MigrationId) FROM \"integrationevents._EFMigrationHistory\""));
        }
    }
}
