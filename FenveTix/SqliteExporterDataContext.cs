using FenveTix.SqliteExporterEntities;
using Microsoft.EntityFrameworkCore;

namespace FenveTix
{
    /// <summary>
    /// The database file the SQLite export writes: one table, QueryTable.
    /// </summary>
    public class SqliteExporterDataContext : DbContext
    {
        public SqliteExporterDataContext(DbContextOptions<SqliteExporterDataContext> options) : base(options)
        {
        }

        public DbSet<QueryTable> QueryTable { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The hosts are not exported as a table: HostId stays a plain column.
            modelBuilder.Entity<QueryTable>().Ignore(x => x.Host);
        }
    }
}
