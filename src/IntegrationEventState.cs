/*
 * Whether a logged event has been sent; stored as an int.
 */
namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{
    public enum IntegrationEventState
    {
        NotPublished = 0,
        Published = 1
    }
}
