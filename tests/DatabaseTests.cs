using FenveTix;
using FenveTix.Helpers;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace PelvoZa.Tests;

public class DatabaseTests
{
    [Fact]
    public async Task MigrateAndSeedCreatesTheProductionDataOnce()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        var options = new DbContextOptionsBuilder<DataContext>().UseSqlite("Data Source=" + file).Options;

        // Two starts of the program, as Program.cs migrates and seeds on each.
        for (int start = 0; start < 2; start++)
        {
            using var context = new DataContext(options);
            context.Database.Migrate();
            await DatabaseHelper.SetConfigurationDefaults(context);
            DatabaseHelper.SeedProductionDatabase(context);

            Assert.Equal(3, context.Configurations.Count());
            Assert.Equal(11, context.Templates.Count());
            Assert.Equal(11, context.Importers.Count());
            Assert.Equal(4, context.Exporters.Count());
            Assert.Equal(1, context.ExcelExportProfiles.Count());

            // A report lock left set by a run that ended is released by the next start.
            var reportLock = context.Configurations.Single(x => x.ConfigName == ConfigurationHelpers.CreateReportLock);
            Assert.Equal("false", reportLock.ConfigValue);
            reportLock.ConfigValue = "true";
            context.SaveChanges();
        }
        Assert.False(new DataContext(options).Database.HasPendingModelChanges());
    }
}
