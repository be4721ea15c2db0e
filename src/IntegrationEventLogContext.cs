/*
 * Maps event log entries onto one SQL Server table named IntegrationEventLog. When a schema object
 * with a non-empty name is injected, that name becomes the model's default schema; otherwise the
 * connection's default schema applies. Content, creation time, state, send count and event type
 * name are required columns.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{
    public class IntegrationEventLogContext : DbContext
    {
        public Helpers.IDbContextSchema Schema { get; }
        
        public IntegrationEventLogContext(DbContextOptions<IntegrationEventLogContext> options, Helpers.IDbContextSchema schema = null) : base(options) 
        {
            Schema = schema;
        }

        public DbSet<IntegrationEventLogEntry> IntegrationEventLogs { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            if (Schema != null && !string.IsNullOrEmpty(Schema.Name))
            { 
                builder.HasDefaultSchema(Schema.Name);
            }
            builder.Entity<IntegrationEventLogEntry>(ConfigureIntegrationEventLogEntry);
        }

        private void ConfigureIntegrationEventLogEntry(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<IntegrationEventLogEntry> builder)
        {
            builder.ToTable("IntegrationEventLog");

            builder.HasKey(e => e.Id);

            // Ids are assigned with Guid.NewGuid in the entry constructor, so the database never
            // generates them. The id a caller gets back therefore matches the stored key.
            builder.Property(e => e.Id)
                .ValueGeneratedNever()
                .IsRequired();

            builder.Property(e => e.Content)
                .IsRequired();

            builder.Property(e => e.CreatedOn)
                .IsRequired();

            builder.Property(e => e.State)
                .IsRequired();

            builder.Property(e => e.TimesSent)
                .IsRequired();

            builder.Property(e => e.EventTypeName)
                .IsRequired()
                .HasMaxLength(500);

            builder.Property(e => e.UserId)
               .HasMaxLength(50);

            // Headers has no column, so it is left out of the model. An entry read back from the
            // table has no headers.
            builder.Ignore(e => e.Headers);
        }
    }
}
