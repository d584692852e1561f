using FenveTix.SqliteLabDataEntities;
using Microsoft.EntityFrameworkCore;

namespace FenveTix
{
    /// <summary>
    /// The SQLite lab: a database of its own that holds an assessment's query rows, so that
    /// template queries can be tried on them.
    /// </summary>
    public class SqliteLabDataContext : DbContext
    {
        public SqliteLabDataContext(DbContextOptions<SqliteLabDataContext> options) : base(options)
        {
        }

        public DbSet<SqliteLabData> SqliteLabData { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The hosts are not in this database: HostId stays a plain column.
            modelBuilder.Entity<SqliteLabData>().Ignore(x => x.Host);
        }
    }
}
