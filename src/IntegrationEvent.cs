/*
 * An event handed to the store: the event object, stored as JSON, and its headers.
 */
using System.Collections.Generic;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{
    public class IntegrationEvent
    {
        public object Event { get; set; }
        public Dictionary<string, string> Headers { get; set; }
    }
}
