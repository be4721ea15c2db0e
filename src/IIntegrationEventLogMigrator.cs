/*
 * Applies the event log table's migrations over a connection the caller supplies.
 */
using System.Data.Common;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{
    public interface IIntegrationEventLogMigrator
    {
        void ApplyMigration(DbConnection dbConnection);
    }
}
