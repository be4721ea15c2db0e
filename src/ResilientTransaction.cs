/*
 * Runs caller work in a new transaction on the given context, under that context's execution
 * strategy. With retry on failure enabled, a transient error reruns the whole block: it opens a
 * fresh transaction and invokes the action again before committing.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.IntegrationEvents.Store
{
    public class ResilientTransaction
    {
        private DbContext _context;
        private ResilientTransaction(DbContext context) =>
            _context = context ?? throw new ArgumentNullException(nameof(context));

        public static ResilientTransaction New(DbContext context) => new ResilientTransaction(context);

        public async Task ExecuteAsync(Func<Task> action)
        {
            var strategy = _context.Database.CreateExecutionStrategy();

            await strategy.ExecuteAsync(async () =>
            {
                using var transaction = _context.Database.BeginTransaction();

                await action();

                transaction.Commit();
            });
        }
    }
}
