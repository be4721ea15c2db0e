/*
 * Builds a context for the design-time migration tools. It points at a local SQL Server database
 * over Windows authentication and swaps in the same schema-aware migrations assembly service the
 * runtime registrations use. No schema object is passed, so no default schema is set on the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{
    public class IntegrationEventLogContextDesignTimeFactory : IDesignTimeDbContextFactory<IntegrationEventLogContext>
    {
        public IntegrationEventLogContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<IntegrationEventLogContext>();
            optionsBuilder
                .UseSqlServer(@"Server=localhost;Database=brireliacrm;Trusted_Connection=True;")
                .ReplaceService<Microsoft.EntityFrameworkCore.Migrations.IMigrationsAssembly, Helpers.DbSchemaAwareMigrationAssembly>();

            return new IntegrationEventLogContext(optionsBuilder.Options);
        }
    }
}
