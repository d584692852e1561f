/*
 * Builds file exports of an assessment's data and manages the catalog of exporters. Each export
 * method fetches data for one assessment through the host, vulnerability or host-vulnerability
 * services, filtered by assessment and by the caller's licence flag. It then hands that data to
 * the matching format exporter, which returns the file as a byte array. The exporter catalog comes
 * straight from the data context. Favourites are kept as the link between a user and an exporter,
 * edited through the exporter's MadeFavoriteByUsers collection.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Enums;
using ServiceLayer.Exporters;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;

namespace ServiceLayer.Services;

public class ExportService(
    IHostVulnerabilityService hostVulnerabilityService,
    IHostService hostService,
    IVulnerabilityService vulnerabilityService,
    INessusExporter nessusExporter,
    ICsvExporter csvExporter, 
    ISqliteExporter sqliteExporter,
    IReportQueryDataService reportQueryDataService,
    DataContext dataContext,
    IMapper mapper,
    IExcelExporter excelExporter)
    : IExportService

{
    private readonly IHostVulnerabilityService _hostVulnerabilityService = hostVulnerabilityService;
    private readonly IHostService _hostService = hostService;
    private readonly IVulnerabilityService _vulnerabilityService = vulnerabilityService;
    private readonly INessusExporter _nessusExporter = nessusExporter;
    private readonly ICsvExporter _csvExporter = csvExporter;
    private readonly ISqliteExporter _sqliteExporter = sqliteExporter;
    private readonly IReportQueryDataService _reportQueryDataService = reportQueryDataService;
    private readonly DataContext _dataContext = dataContext;
    private readonly IMapper _mapper = mapper;
    private readonly IExcelExporter _excelExporter = excelExporter;

    public async Task<List<ExporterDto>> ListExportersAsync()
    {
        return await _dataContext.Exporters
            .Select(x => x)
            .OrderBy(x=>x.Name)
            .ProjectTo<ExporterDto>(_mapper.ConfigurationProvider)
            .ToListAsync();
    }

    /// <summary>
    /// Both sides are lower-cased so the name matches regardless of case. SingleOrDefaultAsync
    /// gives the default when nothing matches and throws if more than one exporter matches.
    /// </summary>
    public async Task<ExporterDto> GetExporterInformationAsync(string name)
    {
        return await _dataContext.Exporters
        .Where(x => x.Name.ToLower() == name.ToLower())
        .ProjectTo<ExporterDto>(_mapper.ConfigurationProvider)
        .SingleOrDefaultAsync();
    }

    public async Task<bool> AddRemoveFavoriteAsync(bool addToFavorite, string exporterName, string userId)
    {
        try
        {

            var loggedInUser = await _dataContext.Users
                .Include(x => x.FavoriteExporters)
                .Where(x => x.Id == userId)
                .FirstOrDefaultAsync();

            // SingleAsync throws when no exporter, or more than one, has this name ignoring case.
            var exporter = await _dataContext.Exporters
                .Include(x => x.MadeFavoriteByUsers)
                .Where(x => x.Name.ToLower() == exporterName.ToLower())
                .SingleAsync();


            if (addToFavorite)
            {

                // Adding or removing the user on the exporter's collection changes the link, which
                // SaveChangesAsync then writes.
                exporter.MadeFavoriteByUsers.Add(loggedInUser);

            }
            else
            {
                exporter.MadeFavoriteByUsers.Remove(loggedInUser);
            }

            await _dataContext.SaveChangesAsync();

            return true;
        }
        catch (Exception)
        {
            // The bare rethrow keeps the original stack trace, so this method either returns true
            // or throws.
            throw;
        }
        
    }

    public async Task<byte[]> ExportToCsvAsync(int assessmentId, string delimiter, bool userHasValidLicense)
    {
        // PageSize of int.MaxValue asks for the whole assessment in a single page.
        var data = await _hostVulnerabilityService.GetAsync(assessmentId, FilterType.Assessment, userHasValidLicense, new PaginationAndSortingParameters { PageSize = int.MaxValue});

     
        return await _csvExporter.ExportAsync(delimiter, data);
    }

    public async Task<byte[]> ExportToNessusAsync(int assessmentId, bool userHasValidLicense)
    {
        // These empty lists are replaced by the two awaited results below.
        List<HostDto> hosts = [];
        List<VulnerabilityDto> vulnerabilities = [];

        hosts = await _hostService.GetAsync(assessmentId, FilterType.Assessment, userHasValidLicense, new PaginationAndSortingParameters { PageSize = int.MaxValue });
        vulnerabilities = await _vulnerabilityService.GetAsync(assessmentId, FilterType.Assessment, userHasValidLicense, new PaginationAndSortingParameters { PageSize = int.MaxValue });

        return await _nessusExporter.ExportAsync("N/A", hosts, vulnerabilities);
    }

    public async Task<byte[]> ExportToSqliteAsync(int assessmentId, bool userHasValidLicense)
    {
        // Unlike the other exports, this passes null instead of page settings.
        var data = await _hostVulnerabilityService.GetAsync(assessmentId, FilterType.Assessment, userHasValidLicense, null);
              
        // Converts the host-vulnerability rows into ReportQueryData records, which the SQLite
        // exporter writes out.
        List<ReportQueryData> reportQueryData = _reportQueryDataService.GetReportQueryData(data);

        return await _sqliteExporter.ExportAsync(reportQueryData);

    }

    /// <summary>
    /// The two flags and the column list are passed unchanged to the Excel exporter, which decides
    /// how they select columns.
    /// </summary>
    public async Task<byte[]> ExportToExcelAsync(
        int assessmentId,
        bool userHasValidLicense,
        bool includeAllColumnsExcept,
        bool excludeAllColumnsExcept,
        List<string> selectedColumns)
    {
        var data = await _hostVulnerabilityService.GetAsync(assessmentId, FilterType.Assessment, userHasValidLicense, new PaginationAndSortingParameters { PageSize = int.MaxValue });

     
        return await _excelExporter.ExportAsync(data, includeAllColumnsExcept, excludeAllColumnsExcept, selectedColumns);
    }
}
