/*
 * Uses the event log as a service would, on the SQL Server stand-in with a database file: registers
 * it, applies its migration, saves three events in one transaction, marks them published in
 * another, and prints the stored rows.
 */
using Brirelia.BuildingBlocks.IntegrationEvents.Store;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using SqlServerStandIn;
using System;
using System.Collections.Generic;
using System.IO;

// Deleting the file first means each run starts empty, so the migration creates the table anew.
// File.Delete does nothing if the file does not exist.
var file = Path.Combine(Path.GetTempPath(), "integration-events-example.db");
File.Delete(file);
using var connection = new SqlServerStandInConnection(file);
// The factory lambda hands this one connection to every context, so the migrator, context and
// store all work on the same file.
using var services = new ServiceCollection().AddIntegrationEventsLog(_ => connection).BuildServiceProvider();
using var scope = services.CreateScope();

// The migration must come first, because the store writes to the table that the migration creates.
scope.ServiceProvider.GetRequiredService<IIntegrationEventLogMigrator>().ApplyMigration(connection);

var context = scope.ServiceProvider.GetRequiredService<IntegrationEventLogContext>();
// The context and store come from the same scope, so the store can be handed the transaction
// opened on this context.
var store = scope.ServiceProvider.GetRequiredService<IIntegrationEventLogStore>();
var ids = new List<Guid>();

await ResilientTransaction.New(context).ExecuteAsync(async () =>
{
    // The transaction exists only inside ExecuteAsync, so it is unwrapped to a DbTransaction here
    // for the store to use.
    var transaction = context.Database.CurrentTransaction.GetDbTransaction();
    // The ids come back in input order, so ids[0] belongs to order 1's OrderPlaced.
    ids.AddRange(await store.SaveEventsAsync(new[]
    {
        new IntegrationEvent { Event = new OrderPlaced { OrderId = 1, Total = 12.5m } },
        new IntegrationEvent { Event = new OrderPlaced { OrderId = 2, Total = 40m } }
    }, "user-1", transaction));
    ids.Add(await store.SaveEventAsync(new IntegrationEvent { Event = new OrderShipped { OrderId = 1 } }, "user-1", transaction));
});

await ResilientTransaction.New(context).ExecuteAsync(async () =>
{
    var transaction = context.Database.CurrentTransaction.GetDbTransaction();
    await store.MarkEventAsPublishedAsync(ids[0], transaction);
    // GetRange(1, 2) takes ids[1] and ids[2], the second OrderPlaced and the OrderShipped.
    await store.MarkEventsAsPublishedAsync(ids.GetRange(1, 2), transaction);
});

// AsNoTracking reads the stored rows, each of which should now show Published with a send count of
// 1.
foreach (var row in context.IntegrationEventLogs.AsNoTracking())
{
    Console.WriteLine($"{row.Id} {row.EventTypeName} {row.State} sent {row.TimesSent} by {row.UserId}: {row.Content}");
}

public class OrderPlaced
{
    public int OrderId { get; set; }
    public decimal Total { get; set; }
}

public class OrderShipped
{
    public int OrderId { get; set; }
}
