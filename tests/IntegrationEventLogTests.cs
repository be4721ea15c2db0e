/*
 * These tests run the library on a fresh SqlServerStandInConnection database file from
 * StandInDatabase, resolving the context, store and migrator from scopes as a host would. They
 * check the registration and the migrator first. Then they check that saved rows exist only when
 * the caller's transaction commits, that ids come back in input order, and that marking events
 * published counts each send. Each test builds and disposes its own database, so no rows carry
 * over between tests.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store.Tests
{
    /// <summary>
    /// The nested OrderPlaced serves as the event payload, so the stored type name is that of the
    /// nested class.
    /// </summary>
    public class IntegrationEventLogTests
    {
        public class OrderPlaced
        {
            public int Number { get; set; }
        }

        /// <summary>
        /// Tags each event with a number, which shows up in the stored JSON and lets rows be
        /// matched to inputs.
        /// </summary>
        private static IntegrationEvent Placed(int number) => new IntegrationEvent { Event = new OrderPlaced { Number = number } };

        [Fact]
        public void RegistrationResolvesTheJobsOnTheFactorysConnection()
        {
            // The tables are not needed, so the migration is skipped and only resolution is
            // tested.
            using var database = new StandInDatabase(migrate: false);
            var scope = database.Services.CreateScope().ServiceProvider;

            Assert.IsType<IntegrationEventLogStore>(scope.GetRequiredService<IIntegrationEventLogStore>());
            Assert.IsType<IntegrationEventLogMigrator>(scope.GetRequiredService<IIntegrationEventLogMigrator>());
            var context = scope.GetRequiredService<IntegrationEventLogContext>();
            // Assert.Same proves the context uses the very connection object the factory lambda
            // returned, not a new connection built from its string.
            Assert.Same(database.Connection, context.Database.GetDbConnection());
            // The registration gives the model the default schema "integrationevents", so the
            // table is expected there.
            Assert.Equal("integrationevents", context.Model.GetDefaultSchema());
        }

        [Fact]
        public void MigratorCreatesTheLogTableInTheDefaultSchemaOnce()
        {
            using var database = new StandInDatabase(migrate: false);
            var scope = database.Services.CreateScope().ServiceProvider;

            // Running the migrator twice must be harmless: the second run finds InitialCreate in
            // the history table and applies nothing, so there is one history entry and no
            // duplicate-table error.
            scope.GetRequiredService<IIntegrationEventLogMigrator>().ApplyMigration(database.Connection);
            scope.GetRequiredService<IIntegrationEventLogMigrator>().ApplyMigration(database.Connection);

            // The table exists but has no rows after migrating.
            Assert.Empty(database.Rows());
            Assert.Equal(new[] { "20261218000000_InitialCreate" }, scope.GetRequiredService<IntegrationEventLogContext>().Database.GetAppliedMigrations());
        }

        [Fact]
        public async Task SaveEventStoresOneRowInTheCallersTransaction()
        {
            using var database = new StandInDatabase();
            var id = Guid.Empty;

            // The id returned inside the transaction is checked against the committed row
            // afterwards.
            await database.InTransaction(async (store, transaction) => id = await store.SaveEventAsync(Placed(7), "user-1", transaction));

            var row = Assert.Single(database.Rows());
            Assert.Equal(id, row.Id);
            // Content is the payload serialized as JSON, so Placed(7) is stored as {"Number":7}.
            Assert.Equal("{\"Number\":7}", row.Content);
            // FullName of a nested class joins the outer and inner names with '+', ending in
            // IntegrationEventLogTests+OrderPlaced.
            Assert.Equal(typeof(OrderPlaced).FullName, row.EventTypeName);
            Assert.Equal(IntegrationEventState.NotPublished, row.State);
            // A freshly saved event has never been sent, so the count starts at 0.
            Assert.Equal(0, row.TimesSent);
            Assert.Equal("user-1", row.UserId);

            var scope = database.Services.CreateScope().ServiceProvider;
            var context = scope.GetRequiredService<IntegrationEventLogContext>();
            // The explicit transaction runs inside the execution strategy, as EF Core requires
            // when a retrying strategy is configured.
            await context.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
            {
                using var transaction = context.Database.BeginTransaction();
                await scope.GetRequiredService<IIntegrationEventLogStore>().SaveEventAsync(Placed(8), "user-1", transaction.GetDbTransaction());
                // The rollback discards Placed(8), so the row count below stays at one.
                transaction.Rollback();
            });
            Assert.Single(database.Rows());

            // A null transaction is rejected with ArgumentNullException, so the event is never
            // saved outside a transaction.
            await Assert.ThrowsAsync<ArgumentNullException>(() => database.InTransaction((store, _) => store.SaveEventAsync(Placed(9), "user-1", null)));
        }

        [Fact]
        public async Task SaveEventsReturnsTheIdsInOrder()
        {
            using var database = new StandInDatabase();
            IEnumerable<Guid> ids = null, none = null;

            await database.InTransaction(async (store, transaction) =>
            {
                ids = await store.SaveEventsAsync(new[] { Placed(1), Placed(2) }, "user-1", transaction);
                // An empty batch gives back an empty id list and adds no rows.
                none = await store.SaveEventsAsync(new IntegrationEvent[0], "user-1", transaction);
            });

            var rows = database.Rows();
            // Each returned id is mapped to its row's content, so the first id must lead to
            // {"Number":1} and the second to {"Number":2}.
            Assert.Equal(new[] { "{\"Number\":1}", "{\"Number\":2}" }, ids.Select(id => rows.Single(row => row.Id == id).Content));
            Assert.Equal(2, rows.Count);
            Assert.Empty(none);
        }

        [Fact]
        public async Task MarkEventAsPublishedCountsEachSend()
        {
            using var database = new StandInDatabase();

            await database.InTransaction(async (store, transaction) =>
            {
                var id = await store.SaveEventAsync(Placed(1), "user-1", transaction);
                // Marking the same event twice moves TimesSent from 0 to 1 to 2, while State stays
                // Published.
                await store.MarkEventAsPublishedAsync(id, transaction);
                await store.MarkEventAsPublishedAsync(id, transaction);
            });

            var row = Assert.Single(database.Rows());
            Assert.Equal((IntegrationEventState.Published, 2), (row.State, row.TimesSent));
        }

        [Fact]
        public async Task MarkEventsAsPublishedMarksTheKnownIds()
        {
            using var database = new StandInDatabase();
            var ids = new List<Guid>();

            await database.InTransaction(async (store, transaction) => ids.AddRange(await store.SaveEventsAsync(new[] { Placed(1), Placed(2), Placed(3) }, "user-1", transaction)));
            // The third id is a new random Guid that matches no row, and the call is expected to
            // pass over it without throwing. Placed(3) therefore stays unpublished.
            await database.InTransaction((store, transaction) => store.MarkEventsAsPublishedAsync(new List<Guid> { ids[0], ids[1], Guid.NewGuid() }, transaction));

            var rows = database.Rows();
            Assert.Equal(new[] { (IntegrationEventState.Published, 1), (IntegrationEventState.Published, 1), (IntegrationEventState.NotPublished, 0) },
                ids.Select(id => rows.Single(row => row.Id == id)).Select(row => (row.State, row.TimesSent)));
        }

        [Fact]
        public async Task ResilientTransactionCommitsOrDropsTheWork()
        {
            using var database = new StandInDatabase();

            // This first transaction commits, so its row must survive.
            await database.InTransaction((store, transaction) => store.SaveEventAsync(Placed(1), "user-1", transaction));
            await Assert.ThrowsAsync<InvalidOperationException>(() => database.InTransaction(async (store, transaction) =>
            {
                await store.SaveEventAsync(Placed(2), "user-1", transaction);
                // The exception escapes after the save, so ResilientTransaction drops that row and
                // passes the exception on to the caller.
                throw new InvalidOperationException();
            }));

            // Only the committed Placed(1) remains.
            Assert.Equal("{\"Number\":1}", Assert.Single(database.Rows()).Content);
        }
    }
}
