/*
 * Creates migration classes that take an IDbContextSchema through their constructor, handing them
 * the schema object of the current IntegrationEventLogContext, so that their tables go into the
 * injected schema. Other migrations are created as Entity Framework creates them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;
using System;
using System.Reflection;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store.Helpers
{
#pragma warning disable EF1001 // MigrationsAssembly is internal to Entity Framework
    public class DbSchemaAwareMigrationAssembly : MigrationsAssembly
    {
        private readonly DbContext _context;

        public DbSchemaAwareMigrationAssembly(ICurrentDbContext currentContext, IDbContextOptions options,
            IMigrationsIdGenerator idGenerator, IDiagnosticsLogger<DbLoggerCategory.Migrations> logger)
            : base(currentContext, options, idGenerator, logger)
        {
            _context = currentContext.Context;
        }

        public override Migration CreateMigration(TypeInfo migrationClass, string activeProvider)
        {
            if (_context is IntegrationEventLogContext context && migrationClass.GetConstructor(new[] { typeof(IDbContextSchema) }) != null)
            {
                var migration = (Migration)Activator.CreateInstance(migrationClass.AsType(), context.Schema);
                migration.ActiveProvider = activeProvider;
                return migration;
            }

            return base.CreateMigration(migrationClass, activeProvider);
        }
    }
#pragma warning restore EF1001
}
