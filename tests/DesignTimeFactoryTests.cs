using Brirelia.BuildingBlocks.IntegrationEvents.Store.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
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

            Assert.Null(context.GetService<IDesignTimeModel>().Model.GetDefaultSchema());
            Assert.IsType<DbSchemaAwareMigrationAssembly>(context.GetService<IMigrationsAssembly>());
            var script = context.Database.GenerateCreateScript();
            Assert.Contains("CREATE TABLE [IntegrationEventLog]", script);
            Assert.Contains("[EventTypeName] nvarchar(500) NOT NULL", script);
            Assert.Contains("[UserId] nvarchar(50) NULL", script);
        }
    }
}
