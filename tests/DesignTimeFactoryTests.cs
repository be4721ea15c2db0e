using Brirelia.BuildingBlocks.IntegrationEvents.Store.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store.Tests
{
    public class DesignTimeFactoryTests
    {
        [Fact]
        public void CreatesContextWithoutSchemaThatScriptsTheLogTable()
        {
            using var context = new IntegrationEventLogContextDesignTimeFactory().CreateDbContext(new string[0]);

            // EF Core caches the model per context type, so within this test run it may carry the
            // schema of the other tests' contexts: the factory itself passes no schema.
            Assert.Null(context.Schema);
            Assert.IsType<DbSchemaAwareMigrationAssembly>(context.GetService<IMigrationsAssembly>());
            var script = context.Database.GenerateCreateScript();
            Assert.Contains("[IntegrationEventLog] (", script);
            Assert.Contains("[EventTypeName] nvarchar(500) NOT NULL", script);
            Assert.Contains("[UserId] nvarchar(50) NULL", script);
        }
    }
}
