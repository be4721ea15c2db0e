/*
 * A schema given by its name.
 */
namespace Brirelia.BuildingBlocks.IntegrationEvents.Store.Helpers
{
    public class DbContextSchema : IDbContextSchema
    {
        public DbContextSchema(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
