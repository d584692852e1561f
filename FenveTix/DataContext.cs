/*
 * Maps the application's entities and the ASP.NET Core Identity tables onto one EF Core database
 * context. Each DbSet exposes one table. OnModelCreating adds to the Identity model only the links
 * that conventions would not set up alone: the one-sided template favourites, the user-to-licence
 * link and the text rewrite link. The schema built by the Initial migration has the same shape,
 * down to the join table names and the delete rules.
 */
using FenveTix.Entities;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace FenveTix
{
    /// <summary>
    /// Deriving from IdentityDbContext with ApplicationUser makes users keyed by a string id, which
    /// is why every user foreign key in the schema is a text column.
    /// </summary>
    public class DataContext : IdentityDbContext<ApplicationUser>
    {
        public DataContext(DbContextOptions<DataContext> options) : base(options)
        {
        }

        public DbSet<Project> Projects { get; set; }
        public DbSet<Assessment> Assessments { get; set; }
        public DbSet<Host> Hosts { get; set; }
        public DbSet<Vulnerability> Vulnerabilities { get; set; }
        public DbSet<Template> Templates { get; set; }
        public DbSet<Importer> Importers { get; set; }
        public DbSet<Exporter> Exporters { get; set; }
        public DbSet<ExcelExportProfile> ExcelExportProfiles { get; set; }
        public DbSet<Configuration> Configurations { get; set; }
        public DbSet<License> Licenses { get; set; }
        public DbSet<QuarantinedLicense> QuarantinedLicenses { get; set; }
        public DbSet<Transform> Transforms { get; set; }
        public DbSet<TransformInput> TransformInputs { get; set; }
        public DbSet<TransformTextRewrite> TransformTextRewrites { get; set; }
        public DbSet<ProjectTransformLog> ProjectTransformLogs { get; set; }
        public DbSet<AvailableUpdate> AvailableUpdates { get; set; }
        // Report templates query these two tables by name in raw SQL.
        public DbSet<ReportQueryData> ReportQueryData { get; set; }
        public DbSet<ReportQueryDataFullTable> ReportQueryDataFullTable { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Runs before the custom mappings so the Identity entities are already in the model
            // when ApplicationUser is configured below.
            base.OnModelCreating(builder);

            // Favourite templates are kept per user; a user has no list of them.
            builder.Entity<Template>().HasMany(x => x.MadeFavoriteByUsers).WithMany();

            // Deleting a user deletes the user's licence row.
            builder.Entity<ApplicationUser>()
                .HasOne(x => x.License)
                .WithOne(x => x.ApplicationUser)
                .HasForeignKey<License>(x => x.ApplicationUserId)
                .OnDelete(DeleteBehavior.Cascade);

            // A text rewrite can be deleted while transforms still use it.
            builder.Entity<Transform>()
                .HasOne(x => x.TextRewrite)
                .WithMany()
                .HasForeignKey(x => x.TextRewriteId)
                .OnDelete(DeleteBehavior.SetNull);
        }
    }
}
