/*
 * Creates the IntegrationEventLog table with the columns IntegrationEventLogContext maps. When a
 * schema object with a name is injected, the schema is ensured and the table goes into it.
 */
using Brirelia.BuildingBlocks.IntegrationEvents.Store.Helpers;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store.Migrations
{
    /// <summary>
    /// Ties this migration to IntegrationEventLogContext. Given that context,
    /// DbSchemaAwareMigrationAssembly creates it through the IDbContextSchema constructor.
    /// </summary>
    [DbContext(typeof(IntegrationEventLogContext))]
    [Migration("20261218000000_InitialCreate")]
    public class InitialCreate : Migration
    {
        /// <summary>
        /// A null value means no schema, so the table goes into the provider's default schema.
        /// </summary>
        private readonly string _schema;

        /// <summary>
        /// Used when the migration is created through Entity Framework's own path, which leaves
        /// _schema null.
        /// </summary>
        public InitialCreate()
        {
        }

        public InitialCreate(IDbContextSchema schema)
        {
            // A null or empty name becomes null, so no empty schema is ever ensured. For example,
            // "integrationevents" yields the table integrationevents.IntegrationEventLog.
            _schema = string.IsNullOrEmpty(schema?.Name) ? null : schema.Name;
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            if (_schema != null)
            {
                // The schema must exist before CreateTable places the table in it.
                migrationBuilder.EnsureSchema(_schema);
            }

            // The column types and lengths must match the context's mapping: EventTypeName up to
            // 500 characters, and a nullable UserId up to 50.
            migrationBuilder.CreateTable(
                name: "IntegrationEventLog",
                schema: _schema,
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EventTypeName = table.Column<string>(type: "nvarchar(500)", maxLength: 500, nullable: false),
                    State = table.Column<int>(type: "int", nullable: false),
                    TimesSent = table.Column<int>(type: "int", nullable: false),
                    CreatedOn = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Content = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    UserId = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_IntegrationEventLog", x => x.Id));
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops the table from the same schema it was created in and leaves the schema itself
            // in place.
            migrationBuilder.DropTable(name: "IntegrationEventLog", schema: _schema);
        }
    }
}
