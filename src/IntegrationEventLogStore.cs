/*
 * Writes event log rows through the shared context inside a transaction the caller owns, so event
 * rows commit or roll back with the caller's other data. Saving wraps each event's payload and
 * headers in a new entry and returns the generated ids. Marking looks entries up by id, bumps
 * their send count and sets them published.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{
    public class IntegrationEventLogStore : IIntegrationEventLogStore
    {
        private readonly IntegrationEventLogContext _integrationEventLogContext;

        public IntegrationEventLogStore(IntegrationEventLogContext context)
        {
            _integrationEventLogContext = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task<Guid> SaveEventAsync(IntegrationEvent @event, string userId, DbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction), $"A {typeof(DbTransaction).FullName} is required as a pre-requisite to save the event.");
            }

            var eventLogEntry = new IntegrationEventLogEntry(@event.Event, userId, headers: @event.Headers);

            // Enlists only when the context holds no transaction yet. Later calls in the same
            // scope keep using the transaction already attached.
            if (_integrationEventLogContext.Database.CurrentTransaction == null)
                _integrationEventLogContext.Database.UseTransaction(transaction);

            _integrationEventLogContext.IntegrationEventLogs.Add(eventLogEntry);

            await _integrationEventLogContext.SaveChangesAsync();

            return eventLogEntry.Id;
        }
        
        public async Task<IEnumerable<Guid>> SaveEventsAsync(IEnumerable<IntegrationEvent> events, string userId, DbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction), $"A {typeof(DbTransaction).FullName} is required as a pre-requisite to save the event.");
            }

            if (_integrationEventLogContext.Database.CurrentTransaction == null)
                _integrationEventLogContext.Database.UseTransaction(transaction);

            // Ids can be collected before saving because the entry constructor assigns them. All
            // entries go in with one SaveChangesAsync call, so an empty input saves nothing and
            // returns an empty list.
            List<Guid> eventsIds = new List<Guid>();

            foreach (var evt in events)
            {
                var eventLogEntry = new IntegrationEventLogEntry(evt.Event, userId, headers: evt.Headers);
                _integrationEventLogContext.IntegrationEventLogs.Add(eventLogEntry);
                eventsIds.Add(eventLogEntry.Id);
            }

            await _integrationEventLogContext.SaveChangesAsync();

            return eventsIds;
        }

        public async Task MarkEventAsPublishedAsync(Guid eventId, DbTransaction transaction)
        {
            _integrationEventLogContext.Database.UseTransaction(transaction);

            var eventLogEntry = await _integrationEventLogContext.IntegrationEventLogs.FirstOrDefaultAsync(ie => ie.Id == eventId);

            // An id with no matching row is skipped, as in MarkEventsAsPublishedAsync.
            if (eventLogEntry == null)
                return;

            // The count grows on every marking; an entry marked twice shows 2 sends.
            eventLogEntry.TimesSent++;
            eventLogEntry.State = IntegrationEventState.Published;

            _integrationEventLogContext.IntegrationEventLogs.Update(eventLogEntry);

            await _integrationEventLogContext.SaveChangesAsync();
        }

        public async Task MarkEventsAsPublishedAsync(IEnumerable<Guid> eventsIds, DbTransaction transaction)
        {
            _integrationEventLogContext.Database.UseTransaction(transaction);

            // The query runs when the loop enumerates it, with the id list translated into an IN
            // clause. Ids with no matching row are skipped.
            var eventLogEntries = _integrationEventLogContext.IntegrationEventLogs.Where(ie => eventsIds.Contains(ie.Id));

            foreach (var eventLogEntry in eventLogEntries)
            {
                eventLogEntry.TimesSent++;
                eventLogEntry.State = IntegrationEventState.Published;
                _integrationEventLogContext.IntegrationEventLogs.Update(eventLogEntry);
            }

            // All updated entries are written in one save inside the caller's transaction.
            await _integrationEventLogContext.SaveChangesAsync();
        }
    }
}
