/*
 * The database schema that the event log context maps its table into and that its migrations
 * create.
 */
namespace Brirelia.BuildingBlocks.IntegrationEvents.Store.Helpers
{
    public interface IDbContextSchema
    {
        string Name { get; }
    }
}
