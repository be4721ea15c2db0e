/*
 * Saves integration events inside the caller's transaction and marks them published once sent.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{
    /// <summary>
    /// Every method takes the caller's DbTransaction, so log writes commit or roll back together
    /// with the caller's own work.
    /// </summary>
    public interface IIntegrationEventLogStore
    {
        /// <summary>
        /// Returns the id of the new row.
        /// </summary>
        Task<Guid> SaveEventAsync(IntegrationEvent @event, string userId, DbTransaction transaction);
        /// <summary>
        /// Ids come back in the order of the input events, and an empty input gives an empty
        /// result.
        /// </summary>
        Task<IEnumerable<Guid>> SaveEventsAsync(IEnumerable<IntegrationEvent> events, string userId, DbTransaction transaction);
        Task MarkEventAsPublishedAsync(Guid eventId, DbTransaction transaction);
        /// <summary>
        /// Ids that match no row are skipped.
        /// </summary>
        Task MarkEventsAsPublishedAsync(IEnumerable<Guid> eventsIds, DbTransaction transaction);
    }
}
