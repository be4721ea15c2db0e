/*
 * Applies pending log-table migrations over a connection supplied by the caller, with the same
 * settings the dependency-injection registration uses. The history table lives in the injected
 * schema, this assembly is the migrations source, and transient errors get up to 3 retries with at
 * most 5 seconds' delay. A new schema object with the same name is given to the context, so the
 * model's default schema matches the history table's.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Data.Common;
using System.Reflection;
using Brirelia.BuildingBlocks.IntegrationEvents.Store.Helpers;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{

    public class IntegrationEventLogMigrator : IIntegrationEventLogMigrator
    {
        private readonly IDbContextSchema _schema;

        public IntegrationEventLogMigrator(IDbContextSchema schema)
        {
            _schema = schema;
        }

        public void ApplyMigration(DbConnection dbConnection)
        {
            var optionsBuilder = new DbContextOptionsBuilder<IntegrationEventLogContext>();
            optionsBuilder
                .UseSqlServer(dbConnection, options =>
                {
                    options.MigrationsHistoryTable("_EFMigrationHistory", _schema.Name);
                    options.MigrationsAssembly(typeof(IntegrationEventLogContext).GetTypeInfo().Assembly.GetName().Name);
                    options.EnableRetryOnFailure(maxRetryCount: 3, maxRetryDelay: TimeSpan.FromSeconds(5), errorNumbersToAdd: null);
                })
                .ReplaceService<Microsoft.EntityFrameworkCore.Migrations.IMigrationsAssembly, DbSchemaAwareMigrationAssembly>();

            using var context = new IntegrationEventLogContext(optionsBuilder.Options, new DbContextSchema(_schema.Name));
            context.Database.Migrate();
        }
    }
}
