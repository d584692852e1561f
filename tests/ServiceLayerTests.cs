/*
 * Checks the service layer against real infrastructure. One test builds the AutoMapper
 * configuration through dependency injection and asserts that every map is valid. The other
 * migrates a fresh SQLite file, saves an assessment, adds hosts in bulk through HostService and
 * reads them back to check that each host kept its own vulnerabilities.
 */
using AutoMapper;
using FenveTix;
using FenveTix.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ServiceLayer.Helpers;
using ServiceLayer.Services;
using Xunit;

namespace PelvoZa.Tests;

public class ServiceLayerTests
{
    [Fact]
    public void EveryAutoMapperMapIsValid()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddAutoMapper(typeof(AutoMapperProfiles).Assembly);
        services.BuildServiceProvider().GetRequiredService<IMapper>().ConfigurationProvider.AssertConfigurationIsValid();
    }

    [Fact]
    public async Task HostsAddedInBulkKeepTheirVulnerabilities()
    {
        // A new file name on every run gives the test its own database, which Migrate then creates
        // with the full schema.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        using var context = new DataContext(new DbContextOptionsBuilder<DataContext>().UseSqlite("Data Source=" + file).Options);
        context.Database.Migrate();
        var assessment = new Assessment { Name = "a", Project = new Project { Name = "p" } };
        context.Add(assessment);
        // Saving first gives the assessment its Id, which every host below refers to through
        // AssessmentId.
        context.SaveChanges();

        var hosts = new List<Host>();
        for (int i = 1; i <= 3; i++)
        {
            var host = new Host { Ip = "10.0.0." + i, AssessmentId = assessment.Id };
            // Host i gets i vulnerabilities, so the three hosts carry 1, 2 and 3 of them, 6 in
            // all.
            for (int v = 0; v < i; v++)
            {
                host.Vulnerabilities.Add(new Vulnerability { PluginId = "p" + v });
            }
            hosts.Add(host);
        }
        var mapper = new MapperConfiguration(cfg => cfg.AddProfile<AutoMapperProfiles>()).CreateMapper();
        await new HostService(context, mapper).AddAsync(hosts);

        var stored = context.Hosts.Include(x => x.Vulnerabilities).AsNoTracking().OrderBy(x => x.Ip).ToList();
        Assert.Equal(new[] { 1, 2, 3 }, stored.Select(x => x.Vulnerabilities.Count));
        Assert.Equal(6, context.Vulnerabilities.Count());
        Assert.Equal(167772163, stored[2].IpSortValue);
    }
}
