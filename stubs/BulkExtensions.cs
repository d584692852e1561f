// Stand-in for the EFCore.BulkExtensions package, which the NuGet registry here does not serve.
// It holds only what the service layer calls: BulkInsert and BulkInsertAsync with the two
// BulkConfig options it sets, handing the rows on to EF Core.
using Microsoft.EntityFrameworkCore;

namespace EFCore.BulkExtensions;

public class BulkConfig
{
    /// <summary>
    /// Write the keys the database gives the rows back onto the inserted objects. EF Core always
    /// does so; the option is kept for the callers.
    /// </summary>
    public bool SetOutputIdentity { get; set; }

    /// <summary>
    /// Insert the rows in the order of the list. EF Core writes added rows of one table in the
    /// order they were added.
    /// </summary>
    public bool PreserveInsertOrder { get; set; }
}

public static class DbContextBulkExtensions
{
    public static void BulkInsert<T>(this DbContext context, IList<T> entities, BulkConfig bulkConfig = null) where T : class
    {
        BulkInsertAsync(context, entities, bulkConfig).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Inserts exactly the given rows, not the objects they point to, and leaves none of them
    /// tracked, as a bulk insert does. A row whose key is set is inserted with that key.
    /// </summary>
    public static async Task BulkInsertAsync<T>(this DbContext context, IList<T> entities, BulkConfig bulkConfig = null) where T : class
    {
        var autoDetectChanges = context.ChangeTracker.AutoDetectChangesEnabled;
        context.ChangeTracker.AutoDetectChangesEnabled = false;
        try
        {
            foreach (var entity in entities)
            {
                context.Entry(entity).State = EntityState.Added;
            }
            await context.SaveChangesAsync();
        }
        finally
        {
            foreach (var entity in entities)
            {
                context.Entry(entity).State = EntityState.Detached;
            }
            context.ChangeTracker.AutoDetectChangesEnabled = autoDetectChanges;
        }
    }
}
