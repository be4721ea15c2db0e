/*
 * Registers the event log for dependency injection: one singleton schema object, a scoped store, a
 * scoped migrator, and a scoped context. The context asks the caller's factory for its connection
 * each time a scope resolves it. Without a schema argument, the default field's name is used both
 * for the schema object and for the migration history table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Data.Common;
using System.Reflection;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{
    public static class IntegrationEventsLogServiceCollectionExtensions
    {
        public static IServiceCollection AddIntegrationEventsLog(this IServiceCollection services, Func<IServiceProvider, DbConnection> connectionFactory, Helpers.IDbContextSchema sqlServerSchema = null, Action<SqlServerDbContextOptionsBuilder> sqlServerOptionsAction = null)
        {
            // Resolved once at registration, so the options lambda below captures a fixed name.
            var schema = sqlServerSchema?.Name ?? _defaultSchema;

            services.AddSingleton(x => sqlServerSchema ?? new Helpers.DbContextSchema(_defaultSchema));
            services.AddScoped<IIntegrationEventLogStore, IntegrationEventLogStore>();
            services.AddScoped<IIntegrationEventLogMigrator, IntegrationEventLogMigrator>();

            services.AddDbContext<IntegrationEventLogContext>((serviceProvider, options) =>
            {
                options
                    .UseSqlServer(connectionFactory.Invoke(serviceProvider),
                    sqlServerOptionsAction ?? new Action<SqlServerDbContextOptionsBuilder>(sqlOptions =>
                    {
                        sqlOptions.MigrationsHistoryTable("_EFMigrationHistory", schema);
                        sqlOptions.MigrationsAssembly(typeof(IntegrationEventLogContext).GetTypeInfo().Assembly.GetName().Name);
                        sqlOptions.EnableRetryOnFailure(maxRetryCount: 3, maxRetryDelay: TimeSpan.FromSeconds(5), errorNumbersToAdd: null);
                    }))
                    .ReplaceService<Microsoft.EntityFrameworkCore.Migrations.IMigrationsAssembly, Helpers.DbSchemaAwareMigrationAssembly>();
            }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            return services;
        }

        public static readonly string _defaultSchema = "integrationevents";
    }

}
