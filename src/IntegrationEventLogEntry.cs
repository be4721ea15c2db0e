/*
 * Captures one outgoing event as a row. The constructor serializes the event to JSON, records the
 * full name of its runtime type, stamps a new Guid id and the local creation time, and starts the
 * entry as not published with zero sends. The two-argument constructor supplies an empty header
 * dictionary.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{
    public class IntegrationEventLogEntry
    {
        /// <summary>
        /// Used when Entity Framework materializes rows; Headers stays unset here because it is not
        /// stored.
        /// </summary>
        protected IntegrationEventLogEntry() { }
        public IntegrationEventLogEntry(object @event, string userId)
            :this(@event, userId, new Dictionary<string, string>())
        {
        }

        public IntegrationEventLogEntry(object @event, string userId, Dictionary<string, string> headers) 
        {
            Id = Guid.NewGuid();
            CreatedOn = DateTime.Now;
            EventTypeName = @event.GetType().FullName;
            Content = JsonConvert.SerializeObject(@event);
            State = IntegrationEventState.NotPublished;
            TimesSent = 0;
            Headers = headers;
            UserId = userId;
        }

        public Guid Id { get; private set; }
        public string EventTypeName { get; private set; }
        public IntegrationEventState State { get; set; }
        public int TimesSent { get; set; }
        public DateTime CreatedOn { get; private set; }
        public string Content { get; private set; }
        public Dictionary<string, string> Headers { get; private set; }
        public string UserId { get; private set; }
    }
}
